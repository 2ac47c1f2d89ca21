using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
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
        [XmlIgnore()]
        public Document _doc;

        /// <summary>
        /// The chosen tag type by id; the name finds it again in another project.
        /// </summary>
        public int TagTemplateId { get; set; } = -1;

        public string TagTemplateName { get; set; } = "";

        [XmlIgnore()]
        public List<ElementAndIdAndName> AllTemplates { get; set; }

        public static TagTemplateConfigItem GetConfig(Document doc)
        {
            return TemplateConfigFile.Read<TagTemplateConfigItem>("TagTemplate.xml");
        }

        public void SetAllTemplates(List<ElementAndIdAndName> allTemplates, Document doc)
        {
            _doc = doc;
            AllTemplates = allTemplates;
        }

        /// <summary>
        /// The tag types of the document of one tag category.
        /// </summary>
        public static List<ElementAndIdAndName> GetAllTemplatesInProject(Document doc, BuiltInCategory tagCategory)
        {
            return new FilteredElementCollector(doc).OfCategory(tagCategory).OfClass(typeof(FamilySymbol))
                .Select(x => new ElementAndIdAndName(x, x.Id, x.Name)).ToList();
        }

        /// <summary>
        /// The chosen tag type of the document (by id, else by name); null when none is chosen or
        /// found.
        /// </summary>
        public FamilySymbol GetTemplate(Document doc)
        {
            if (doc == null || (TagTemplateId == -1 && string.IsNullOrWhiteSpace(TagTemplateName)))
                return null;
            return doc.GetElement(new ElementId(TagTemplateId)) as FamilySymbol
                ?? new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                    .FirstOrDefault(x => x.Name == TagTemplateName);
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
