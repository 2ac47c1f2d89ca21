namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// Which plates of a row a split applies to: all of them, or the one whose number the split
    /// settings name (SettingsConstants.PlateNumber).
    /// </summary>
    public enum SplitPlateTypes
    {
        All,
        OneWithNumber
    }
}
