namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// A tool whose settings are kept as named configurations: the multi-configuration panel
    /// renames and names them through it, and the default configuration is read from its library.
    /// </summary>
    public interface IMulticonfigurationController
    {
        bool ChangeConfigurationName(string newName);
        string GetConfigurationName();
        string GetLibraryLocation();
        string GetSerializationName();
        IDefaultConfigurationControler DefaultConfiguration { get; set; }
    }
}
