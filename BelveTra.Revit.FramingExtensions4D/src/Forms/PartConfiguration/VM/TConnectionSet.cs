/*
 * Wraps a CornerConnectionSettings for a T connection. It relabels the two layer settings with
 * T-specific captions and the image suffixes T1 and T2.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    public class TConnectionSet
    {
        public TConnectionSet()
        {

        }

        public CornerConnectionSettings Settings
        {
            get { 
                return settings; }
            set { settings = value; }
        }

        CornerConnectionSettings settings = new CornerConnectionSettings();

        public void InitDisplayAttributes()
        {
            // Runs first, so the captions and images assigned below replace any it set on the two
            // layer settings. Reversing the order would lose the T labels.
            Settings.InitDisplayAttributes(false);
         
            //Connection first layer specific
            Settings.LConnectionFirstLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionTConnectedWall");
         
            //Connection second layer specific
            Settings.LConnectionSecondLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionTConnectedWallSecondLayer");

            Settings.LConnectionFirstLayerSettings.DisplayImage = "T1";
            Settings.LConnectionSecondLayerSettings.DisplayImage = "T2";
        }
    }
}
