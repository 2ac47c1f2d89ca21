/*
 * Reports whether the trimmer definition for a given side holds any beams, reading that side
 * directly whatever IsSymetrical says.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public static class CustomTopBottomTrimmerTypeExtensions
    {
        public static bool HasCount(this CustomTopBottomTrimmerType config, FrameSide side)
        {
            if (side == FrameSide.Left)
            {
                return config.Left.Definition.GetTotalBeamCount() > 0;
            }
            else
            {
                return config.Right.Definition.GetTotalBeamCount() > 0;
            }
        }
    }
}
