namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    /// <summary>
    /// A Smart Assemblies workshop configuration, as the configuration pickers list and choose it.
    /// </summary>
    public interface IWorkShopmanager
    {
        string ConfigurationName { get; }
    }
}
