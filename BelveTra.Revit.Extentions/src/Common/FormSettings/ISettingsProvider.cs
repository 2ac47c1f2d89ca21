using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Common.FormSettings
{
    /// <summary>A form that keeps settings of its own beside its position and size.</summary>
    public interface ISettingsProvider
    {
        SerializableDictionary<string, object> Settings { get; set; }
    }
}
