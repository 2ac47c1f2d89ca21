namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel
{
    /// <summary>
    /// Kind of Opening opening join (members as the framing code uses them).
    /// </summary>
    public enum OpeningOpeningJoinType
    {
        Invalid,
        WindowToWindow,
        DoorToWindow
    }
}
