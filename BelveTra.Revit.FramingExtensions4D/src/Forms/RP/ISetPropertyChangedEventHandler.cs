using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Forms.RP;

/// <summary>
/// A rule parameter that holds nested parameters and hands a property-changed handler on to them.
/// </summary>
public interface ISetPropertyChangedEventHandler
{
    void SetPropertyChangedEventHandler(PropertyChangedEventHandler handler);
}
