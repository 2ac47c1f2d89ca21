namespace BelveTra.SplitExtentions.View
{
    /// <summary>
    /// Holds the split settings edited on a configuration's split tab.
    /// </summary>
    public class SplitSettingViewModel
    {
        public SplitSettings SplitS { get; set; } = new SplitSettings();
    }
}
