namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    /// <summary>
    /// A VB form that keeps settings of its own beside its position and size (agaFormData reads
    /// and restores them).
    /// </summary>
    public interface ISettingsProvider
    {
        SerializableDictionary<string, object> Settings { get; set; }
    }
}
