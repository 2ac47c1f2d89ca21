namespace BelveTra.Revit.Extentions.InsertElements.InsertElements
{
    /// <summary>
    /// Which ends of a run also get an element; rule parameter "SEExtensionOption" holds the
    /// integer value. The Extend* names are the same options under the names the VB rules use.
    /// </summary>
    public enum SEExtensionOption
    {
        Unknown = -1,
        Undefined = Unknown,
        NotSet = Unknown,
        None = 0,
        Start = 1,
        End = 2,
        StartEnd = 3,
        ExtendToStart = Start,
        ExtendToEnd = End,
        ExtendToStartAndEnd = StartEnd,
        AtFirst = Start,
    }
}
