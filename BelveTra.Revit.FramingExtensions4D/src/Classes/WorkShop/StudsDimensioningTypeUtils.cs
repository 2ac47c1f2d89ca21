using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public static class StudsDimensioningTypeUtils
    {
        /// <summary>
        /// The direction the studs are measured in, given the frame's left direction: studs on
        /// their location line are measured along it, studs on their facing side from the side
        /// that faces the other way (the frame's start-to-end side).
        /// </summary>
        public static XYZ GetMeasurementDirectionFromLeftDirection(XYZ leftDirection, StudsDimensioningType studsDimensioningType)
        {
            return studsDimensioningType == StudsDimensioningType.OnFacingSide ? leftDirection.Negate() : leftDirection;
        }
    }
}
