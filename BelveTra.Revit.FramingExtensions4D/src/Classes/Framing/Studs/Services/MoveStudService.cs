using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
    public static class MoveStudService
    {
        public const string MoveThisElementSetting = "MoveThisElement";
        public const string MoveDistanceThisElementSetting = "MoveDistanceThisElement";

        /// <summary>
        /// A member the user moved keeps its move: its insert line is shifted along the frame's
        /// left-to-right direction by the stored distance. Other members keep their line.
        /// </summary>
        public static Line MoveStudLineIfHasSettings(Line insertLine, FramingBeam framingBeam, XYZ leftToRight)
        {
            if (insertLine != null && framingBeam != null && framingBeam.GetBoolSetting(MoveThisElementSetting)
                && framingBeam.GetSetting(MoveDistanceThisElementSetting, out double distance))
            {
                return (Line)insertLine.CreateTransformed(Transform.CreateTranslation(leftToRight * distance));
            }
            return insertLine;
        }
    }
}
