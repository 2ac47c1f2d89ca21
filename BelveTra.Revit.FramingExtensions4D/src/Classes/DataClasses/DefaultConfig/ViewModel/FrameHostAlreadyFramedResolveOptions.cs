using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// Answer given without asking when a host to frame is already framed.
    /// </summary>
    public enum FrameHostAlreadyFramedResolveOptions
    {
        [Description("Skip")]
        Skip,
        [Description("Delete and reframe")]
        Delete,
        [Description("Update")]
        Update
    }
}
