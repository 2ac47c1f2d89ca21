namespace BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces
{
    /// <summary>
    /// One tab of a tree node in the tree configuration window. TAG names the DataTemplate that
    /// shows the tab's Data.
    /// </summary>
    public interface ITreeViewTabProvider
    {
        string TAG { get; set; }
        string DisplayName { get; set; }
        bool IsVisible { get; set; }
        bool ShowNotificationCircle { get; set; }
        string TabInnerImage { get; set; }
        string TabOutterImage { get; set; }
        object Data { get; set; }
    }
}
