namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// On which hosts noggings are placed: always, or only on structural or only on non-structural hosts.
    /// </summary>
    public enum FrameHostStructuralFilter
    {
        Always,
        Structural,
        NonStructutral
    }
}
