/*
 * A left-side bottom profile segment. The curve constructor wraps the curve in a ProfileCurve and
 * sets the side (Left unless given), a new GUID as UID and the number. L_L and PitchL read and
 * write the base Length and Pitch.
 */
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    public class BottomLeftProfileSegment : BottomProfileSegment
    {
        /// <summary>
        /// Leaves every member at its default, which is the parameterless form XmlSerializer needs
        /// to create instances.
        /// </summary>
        public BottomLeftProfileSegment()
        {

        }

        public BottomLeftProfileSegment(Curve curve, int number, FrameSide frameSide = FrameSide.Left)
        {
            ProfileCurve = new ProfileCurve(curve);
            Side = frameSide;
            UID = System.Guid.NewGuid().ToString();
            Number = number;
        }

        public double L_L
        {
            get => Length;
            set => Length = value;
        }

        public double PitchL
        {
            get => Pitch;
            set => Pitch = value;
        }
    }
}
