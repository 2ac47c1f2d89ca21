namespace BelveTra.Revit.FramingExtensions4D.Classes.Actions
{
    /// <summary>
    /// What to do with a host that is already framed.
    /// </summary>
    public enum FrameAction
    {
        Frame,
        Update,
        Skip,
        DeleteAndReframe,
        ClearAndReFrame,
        PromtToSelectAction
    }
}
