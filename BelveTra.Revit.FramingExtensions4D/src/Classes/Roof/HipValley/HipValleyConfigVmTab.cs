using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    /// <summary>
    /// Tab of the hip/valley configuration window with the beam types and their single or double placement; its Data is the HipValleyConfigVm.
    /// </summary>
    public class HipValleyConfigVmTab : TreeViewTabProviderBase
    {
        public HipValleyConfigVmTab()
        {
            TAG = "HipValleyConfigVmTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionHipValleyConfiguration", "Hip/Valley Configuration");
        }
    }
}
