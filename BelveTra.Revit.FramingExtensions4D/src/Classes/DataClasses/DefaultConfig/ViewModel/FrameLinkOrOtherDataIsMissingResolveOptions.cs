using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// Answer given without asking when a host's configuration link or other framing data is missing.
    /// </summary>
    public enum FrameLinkOrOtherDataIsMissingResolveOptions
    {
        [Description("Cancel")]
        Cancel,
        [Description("Continue")]
        Continue
    }
}
