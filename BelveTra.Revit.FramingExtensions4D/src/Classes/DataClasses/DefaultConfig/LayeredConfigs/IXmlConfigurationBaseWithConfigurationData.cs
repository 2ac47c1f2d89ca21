namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs
{
    /// <summary>
    /// An XML preset whose storage folder depends on the framing configuration data
    /// (configuration type, material, join type and bearing type). The preset manager
    /// XMConfigurationManagerBaseW uses it to save, save as and rename presets.
    /// </summary>
    /// <typeparam name="T">The preset type itself.</typeparam>
    public interface IXmlConfigurationBaseWithConfigurationData<T> : IXmlConfigurationBase
    {
        /// <summary>
        /// Writes the preset to the folder chosen by <paramref name="confData"/>.
        /// </summary>
        /// <param name="confData">Picks the folder the file goes into.</param>
        /// <param name="name">File name without extension; empty uses ConfigurationName.</param>
        /// <param name="getPerisitedItemBack">When true, the written file is read back and returned.</param>
        /// <returns>The preset read back from disk, or the preset itself when not asked for; null when saving failed.</returns>
        T Persist(FrameConfigurationData confData, string name = "", bool getPerisitedItemBack = false);
    }
}
