namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Frame whose members free vertical noggings are added by and aligned with.
    /// </summary>
    public enum FrameSource
    {
        MainFrame,
        CurrentFrame
    }
}
