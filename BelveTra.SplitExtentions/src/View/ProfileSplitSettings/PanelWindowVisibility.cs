/*
 * Flags that say which split sections a settings window shows. The two factories give presets for
 * roof and floor splitting. The floor preset sets only five flags.
 * WhenSplitIntersectsElementVisible and both ridge-offset flags stay at the bool default of false,
 * so floor windows hide those sections. Roof windows show both ridge offsets but hide door and
 * intersection options.
 */
namespace BelveTra.SplitExtentions.View.ProfileSplitSettings
{
    public class PanelWindowVisibility
    {
        public bool SplitByElementsVisible { get; set; }

        public bool SplitByWindowVisible { get; set; }

        public bool SplitByDoorVisible { get; set; }

        public bool SplitByGenericVisible { get; set; }

        public bool SplitBySystemVisible { get; set; }
        
        public bool WhenSplitIntersectsElementVisible { get; set; }

        public bool SplitByBottomRidgesOffsetVisible { get; set; }

        public bool SplitByTopRidgesOffsetVisible { get; set; }

        public static PanelWindowVisibility CreateDefaultPanelWindowVisibilityForRoofSplit()
        {
            var v = new PanelWindowVisibility();

            v.SplitByElementsVisible = true;
            v.SplitByWindowVisible = true;
            v.SplitByDoorVisible = false;
            v.SplitByGenericVisible = true;
            v.SplitBySystemVisible = true;
            v.WhenSplitIntersectsElementVisible = false;
            v.SplitByBottomRidgesOffsetVisible = true;
            v.SplitByTopRidgesOffsetVisible = true;

            return v;
        }

        public static PanelWindowVisibility CreateDefaultPanelWindowVisibilityForFloorSplit()
        {
            // The intersection and ridge-offset flags are not assigned here, so they remain false.
            var v = new PanelWindowVisibility();

            v.SplitByElementsVisible = true;
            v.SplitByWindowVisible = true;
            v.SplitByDoorVisible = false;
            v.SplitByGenericVisible = true;
            v.SplitBySystemVisible = true;

 
            return v;

        }
    }
}
