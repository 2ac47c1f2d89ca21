/*
 * A left-side top profile segment. The curve constructor wraps the curve in a ProfileCurve and
 * sets the number, the side (Left unless given) and a new GUID as UID. L_L and PitchL read and
 * write the base Length and Pitch.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    public class LeftTopProfileSegment : TopProfileSegment
    {
        /// <summary>
        /// Leaves every member at its default, which is the parameterless form XmlSerializer needs
        /// to create instances.
        /// </summary>
        public LeftTopProfileSegment()
        {
        }

        public LeftTopProfileSegment(Curve curve, int number, FrameSide frameSide = FrameSide.Left)
        {
            ProfileCurve = new ProfileCurve(curve);
            Number = number;
            Side = frameSide;
            UID = System.Guid.NewGuid().ToString();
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
