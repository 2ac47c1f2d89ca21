/*
 * Converts the beam Z-justification choice to Revit's structural ZJustification and decides which
 * choices the active tool may offer.
 */
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public static class BeamZJustificationExtensions
    {
        public static ZJustification GetRevitZJustification(this BeamZJustification enu)
        {
            // Top, Origin and Bottom map by name; every other value, including Center or any
            // unnamed number, falls through to ZJustification.Center.
            return enu switch
            {
                BeamZJustification.Top => ZJustification.Top,
                BeamZJustification.Origin => ZJustification.Origin,
                BeamZJustification.Bottom => ZJustification.Bottom,
                _ => ZJustification.Center,
            };
        }
        public static bool IsValidForCurrentTool(this BeamZJustification enu)
        {
            // Top is allowed only when GLOBAL_STATE.IsFloor() reports true; Bottom is never
            // allowed, and every other value always is.
            if (enu == BeamZJustification.Top) return GLOBAL_STATE.IsFloor();
            if (enu == BeamZJustification.Bottom) return false;
            return true;
        }
    }
}
