/*
 * A right-side bottom profile segment. The curve constructor wraps the curve in a ProfileCurve,
 * sets the side (Right unless given) and assigns a new GUID as UID. L_R and PitchR read and write
 * the base Length and Pitch.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    public class BottomRightProfileSegment : BottomProfileSegment
    {
        /// <summary>
        /// Leaves every member at its default, which is the parameterless form XmlSerializer needs
        /// to create instances.
        /// </summary>
        public BottomRightProfileSegment()
        {

        }

        public BottomRightProfileSegment(Curve curve, int number, FrameSide frameSide = FrameSide.Right)
        {
            ProfileCurve = new ProfileCurve(curve);
            Side = frameSide;
            UID = System.Guid.NewGuid().ToString();
        }
        public double L_R
        {
            get => Length;
            set => Length = value;
        }

        public double PitchR
        {
            get => Pitch;
            set => Pitch = value;
        }
    }
}
