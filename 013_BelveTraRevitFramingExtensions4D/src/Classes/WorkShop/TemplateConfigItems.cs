using System.IO;
using Autodesk.Revit.DB;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// The sheet template of a workshop configuration (SheetTemplate.xml in the tool's folder).
    /// </summary>
    public class SheetTemplateConfigItem
    {
        public static SheetTemplateConfigItem GetConfig(Document doc)
        {
            return TemplateConfigFile.Read<SheetTemplateConfigItem>("SheetTemplate.xml");
        }
    }

    /// <summary>
    /// The tag template of a workshop configuration (TagTemplate.xml in the tool's folder).
    /// </summary>
    public class TagTemplateConfigItem
    {
        public static TagTemplateConfigItem GetConfig(Document doc)
        {
            return TemplateConfigFile.Read<TagTemplateConfigItem>("TagTemplate.xml");
        }
    }

    /// <summary>
    /// The material takeoff template of a workshop configuration (MaterialTakeOffTemplate.xml in
    /// the tool's folder).
    /// </summary>
    public class MaterialTakeOffTemplateConfigItem
    {
        public static MaterialTakeOffTemplateConfigItem GetConfig(Document doc)
        {
            return TemplateConfigFile.Read<MaterialTakeOffTemplateConfigItem>("MaterialTakeOffTemplate.xml");
        }
    }

    /// <summary>
    /// A schedule template of a workshop configuration; the part list and the single schedule
    /// are read from different files of the tool's folder.
    /// </summary>
    public class ScheduleTemplateConfigItem
    {
        public static ScheduleTemplateConfigItem GetConfig(Document doc, string fileName)
        {
            return TemplateConfigFile.Read<ScheduleTemplateConfigItem>(fileName);
        }
    }

    /// <summary>
    /// Reads a template file from the tool's folder (the unit folder when metric and imperial
    /// configurations are kept apart); a new item when none is saved.
    /// </summary>
    internal static class TemplateConfigFile
    {
        public static string GetPath(string fileName)
        {
            var folder = ApplicationData.GetApplicationDataAndToolFolder();
            if (AssemblyViewConfig.ASSEMBLY_VIEW_CONFIGS_SPARATE_FOR_METRIC_IMPERIAL)
                folder = Path.Combine(folder, GLOBAL_PARAMETERS.CONF_PREFIX);
            return Path.Combine(folder, fileName);
        }

        public static T Read<T>(string fileName) where T : class, new()
        {
            var path = GetPath(fileName);
            T config = null;
            try
            {
                if (File.Exists(path))
                    config = ApplicationData.DeserializeXmlFromPath(typeof(T), path) as T;
            }
            catch
            {
            }
            return config ?? new T();
        }
    }
}
