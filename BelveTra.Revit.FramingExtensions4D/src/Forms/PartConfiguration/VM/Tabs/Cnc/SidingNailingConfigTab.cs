/*
 * Defines the siding nailing tab as a tree-view tab with add and remove support, unlike the other
 * CNC tabs, which change image on mouse move. Its caption is localized with "Siding Nailing" as
 * the default.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class SidingNailingConfigTab : TreeViewTabProviderWithAddRemove
    {
        /// <summary>
        /// The add and remove callbacks are passed unchanged to the base constructor.
        /// </summary>
        public SidingNailingConfigTab(WeakAction<TreeViewTabProviderWithAddRemove> addTabAction, WeakAction<TreeViewTabProviderWithAddRemove> removeTabAction) : base(addTabAction, removeTabAction)
        {
            TAG = "SidingNailingConfigTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionSidingNailingConfig", "Siding Nailing");
            // One fixed PNG is assigned as TabInnerImage. There is no base path, image name or
            // SetDefaultImages call as in the other CNC tabs.
            TabInnerImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\SidingNailing_Tab_2D.png";
        }

        public void RefreshTabImages(AdvancedConfigVM settings)
        {
            try
            {

            }
            catch { }
        }
    }
}
