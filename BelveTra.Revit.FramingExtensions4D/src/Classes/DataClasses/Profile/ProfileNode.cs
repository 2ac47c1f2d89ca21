/*
 * A node joining two profile segments, linked to them through LeftSegmentUID and RightSegmentUID,
 * with a ridge and perpendicular-segment flags. Members marked XmlIgnore are working values and
 * are not saved. CloneWithUID makes a shallow copy that keeps this node's UID and values.
 */
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class ProfileNode
    {
        public bool Deleted { get; set; }
        public string UID { get; set; }
        [XmlIgnore] public double DLR { get; set; }

        [XmlIgnore] public double HalfPitchForVertical { get; set; } = 0.0;
        public bool NeedsVerticalStud { get; set; } = false;
        [XmlIgnore] public int Number { get; set; }
        [XmlIgnore] public bool IsHighestRidge { get; set; }

        public string LeftSegmentUID { get; set; }
        public string RightSegmentUID { get; set; }
        public Ridge Ridge { get; set; }

        public PerpendicularSegmentsProfileNodeData PerpendicularInfo { get; set; }

        /// <summary>
        /// When the argument is a TopProfileNode or BottomProfileNode, the copy is made as that
        /// type and takes the argument's Ridge in place of this node's.
        /// </summary>
        public T CloneWithUID<T>(T additionalData) where T : ProfileNode
        {
            if (additionalData is TopProfileNode)
            {
                var result = MemberwiseClone() as TopProfileNode;
                result.Ridge = additionalData.Ridge;
                return (T)(object)result;
            }
            else if (additionalData is BottomProfileNode)
            {
                var result = MemberwiseClone() as BottomProfileNode;
                result.Ridge = additionalData.Ridge;
                return (T)(object)result;
            }

            // For other types this is a plain shallow copy; Ridge and PerpendicularInfo still
            // refer to the same objects.
            return (T)MemberwiseClone();
            
        }
    }
}
