namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// Why the configuration window is shown: to edit a type configuration, an instance one, or the type before an instance is placed.
    /// </summary>
    public enum FormShowReason
    {
        ModifyTypeConfiguration,
        ModifyInstanceConfiguration,
        ModifyTypeBeforePlacingInstanceConfiguration
    }
}
