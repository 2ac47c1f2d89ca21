using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    /// <summary>
    /// Tab of the hip/valley configuration window with the mark parameters written on each kind of roof beam; its Data is that list.
    /// </summary>
    public class HipValleyMarkConfigurationTab : TreeViewTabProviderBase
    {
        public HipValleyMarkConfigurationTab()
        {
            TAG = "HipValleyMarkConfigurationTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionMark", "Mark");
        }
    }
}
