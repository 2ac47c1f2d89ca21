namespace BelveTra.CommonControls.UI.TreeConfiguration.Classes
{
    /// <summary>
    /// State of a tab or list entry, shown as a colour by the Enum*ColorConverter classes.
    /// </summary>
    public enum CustomTabControlHeaderColor
    {
        Default,
        Normal,
        NotSelected,
        NewItem,
        Ready,
        Empty,
        Set,
        Green,
        FullGreen,
        GroupBoxOrange,
        AquaMarine
    }
}
