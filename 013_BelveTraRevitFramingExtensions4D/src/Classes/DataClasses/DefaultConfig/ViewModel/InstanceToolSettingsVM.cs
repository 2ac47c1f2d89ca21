namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// The tool settings kept on one framed instance (CommonFrameInfo.ToolsSettings).
    /// </summary>
    public class InstanceToolSettingsVM
    {
        /// <summary>
        /// Frame data read from an older file may lack the instance tool settings; it then takes
        /// the tool-wide ones. Either way the missing switches get their defaults.
        /// </summary>
        public static void CheckAndFixToolSettingsCompatability(CommonFrameInfo commonFrameInfo)
        {
            if (commonFrameInfo == null)
            {
                return;
            }

            commonFrameInfo.ToolsSettings ??= ToolSettings.GetConfig();
            commonFrameInfo.ToolsSettings.CheckAndFixToolSettingsCompatability();
        }
    }
}
