namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Settings kept on a frame data object in memory only (AdditionalSettingsBase).
    /// </summary>
    public interface IAdditionalSettings
    {
        bool GetSetting<T>(string key, out T value);

        void SetSetting<T>(string key, T value);

        bool HasSetting(string key);

        void RemoveSetting(string key);
    }
}
