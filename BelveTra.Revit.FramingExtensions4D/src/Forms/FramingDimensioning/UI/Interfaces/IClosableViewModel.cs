using System;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Interfaces
{
    /// <summary>
    /// A view model that asks its view to close, with the dialog result.
    /// </summary>
    public interface IClosableViewModel
    {
        event Action<bool> Close;
    }
}
