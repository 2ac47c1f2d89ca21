using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// The views of a Smart Assemblies workshop configuration (AssemblyViewsConfig.xml in the
    /// tool's folder), with the settings that hold for all assemblies made by it. It is also the
    /// workshop tab of the framing configuration window.
    /// </summary>
    public class AssemblyViewConfig : IViewConfig, IRuleParameterExtendedProvider
    {
        public static string FileName = "AssemblyViewsConfig.xml";

        /// <summary>
        /// When set, metric and imperial configurations are kept in separate unit folders.
        /// </summary>
        public static bool ASSEMBLY_VIEW_CONFIGS_SPARATE_FOR_METRIC_IMPERIAL = false;

        public List<AssemblyViewConfigItem> AssemblyViewConfigItems { get; set; } = new List<AssemblyViewConfigItem>();

        public bool Lock3DViews { get; set; }

        public bool ReverseFrontBackViews { get; set; }

        public ViewSectionRotation ViewSectionRotationType { get; set; } = ViewSectionRotation.None;

        public DetailViewNameModel DetailViewNameSettings { get; set; }

        [XmlIgnore]
        public string TAG { get; set; } = "";

        [XmlIgnore]
        public string DisplayName { get; set; } = "";

        [XmlIgnore]
        public StudType StudsType { get; set; }

        [XmlIgnore]
        public string GroupName { get; set; } = "";

        public bool ExtendViewers { get; set; }

        public bool TagWithLeaders { get; set; }

        public bool IncludeOpeningsToAssembly { get; set; }

        public bool CreateDetailViewsLaterWithOtherCommand { get; set; }

        /// <summary>
        /// When set, the 3D views of an assembly take the orientation of the 3D views on the
        /// template sheet.
        /// </summary>
        public bool Sync3DViewsOrientationFromTemplate { get; set; }

        public bool TransferAnnotationsFromTemplateSheet { get; set; }

        /// <summary>
        /// The views of a template sheet that no configuration item makes (legends, drafting
        /// views...): they are placed on the assembly's sheet as they are.
        /// </summary>
        public List<View> GetAllViewsToCopyToNewSheet(ViewSheet templateSheet, Document doc)
        {
            return ViewUtils.GetViewsOnSheet(templateSheet).Where(v => AssemblyViewConfigItem.GetViewType(v) == RevitAssemblyViewType.Invalid).ToList();
        }

        /// <summary>
        /// True when two template sheets hold the same view (a legend aside), as when two sheet
        /// items name one template sheet: each such sheet is reported and none is applied.
        /// </summary>
        public static bool CheckSheetTemplates(Document doc, List<ViewSheet> templateSheets)
        {
            bool invalid = false;
            var placed = new HashSet<ElementId>();
            foreach (var sheet in templateSheets)
            {
                var views = ViewUtils.GetViewsOnSheet(sheet).Where(v => v.ViewType != ViewType.Legend).ToList();
                if (views.Count(v => !placed.Add(v.Id)) > 0)
                {
                    invalid = true;
                    AssemblyErrorLoger.Log(ReportItemType.SheetTemplatesContainsSameView, sheet, sheet.Name);
                }
            }
            return invalid;
        }

        /// <summary>
        /// Gives every item the choices of its dimensioning, tagging and tag type templates: the
        /// dimensioning configurations (None first), the tagging configurations, and the
        /// document's structural framing, structural column and wall tag types.
        /// </summary>
        public void SetAllDimensioningAndTaggingTemplates(Document doc)
        {
            var dimensionings = new List<GuidAndName> { new DimensioningConfigItem().DimensioningGUID };
            dimensionings.AddRange(SmartAssembliesCache.GetAllDimensioningConfigsFull(doc).Select(x => new GuidAndName(x.GUID, x.ConfigurationName)));
            var taggings = SmartTags.TaggingRepository.GetAllTaggingConfigs(true);
            var framingTags = TagTemplateConfigItem.GetAllTemplatesInProject(doc, BuiltInCategory.OST_StructuralFramingTags);
            var columnTags = TagTemplateConfigItem.GetAllTemplatesInProject(doc, BuiltInCategory.OST_StructuralColumnTags);
            var wallTags = TagTemplateConfigItem.GetAllTemplatesInProject(doc, BuiltInCategory.OST_WallTags);
            foreach (var item in AssemblyViewConfigItems.Where(x => x != null))
            {
                (item.DimensioningTemplate ?? (item.DimensioningTemplate = new DimensioningConfigItem())).SetAllTemplates(dimensionings);
                item.SetAllTaggingTemplates(taggings);
                item.TagTemplate.SetAllTemplates(framingTags, doc);
                item.TagTemplateSecond.SetAllTemplates(columnTags, doc);
                item.TagTemplateThird.SetAllTemplates(wallTags, doc);
            }
        }

        public bool GetReverseFrontBackViews(FramingHost frameHost)
        {
            return ReverseFrontBackViews;
        }

        public bool GetReverseFrontBackViews(Element mainElement)
        {
            return ReverseFrontBackViews;
        }

        public AssemblyViewConfigItem GetViewParameters(View view)
        {
            return SmartViewConfig.FindItemOfView(AssemblyViewConfigItems, view);
        }

        public IViewConfigItem GetIViewParameters(View view)
        {
            return GetViewParameters(view);
        }

        public static List<ElementAndIdAndName> InitAllViewTemplates(Document doc)
        {
            return SmartViewConfig.InitAllViewTemplatesInner(doc);
        }

        private static string GetPath() => TemplateConfigFile.GetPath(FileName);

        /// <summary>
        /// The saved configuration (a new, empty one when none is saved), its items bound to the
        /// document's view templates.
        /// </summary>
        public static AssemblyViewConfig GetConfig(Document doc)
        {
            AssemblyViewConfig config = TemplateConfigFile.Read<AssemblyViewConfig>(FileName);
            var templates = InitAllViewTemplates(doc);
            foreach (var item in config.AssemblyViewConfigItems.Where(x => x != null))
            {
                item.SetDoc(doc);
                item.ViewTemplate?.SetAllViewTemplates(doc, templates, item.AssemblieViewType);
            }
            return config;
        }

        public void Persist()
        {
            ApplicationData.SerializeXmlWithPath(this, GetPath());
        }

        /// <summary>
        /// Marks each item that makes a view which another such item would make too (same
        /// comparison as the update uses to find a view); true when there is none.
        /// </summary>
        public bool IsAllItemsUniquelyComparable(Document doc, string configurationName)
        {
            var comparer = UniqueComparer.GetComparer();
            var created = AssemblyViewConfigItems.Where(x => x != null && x.IsCreateViewOrCreateFreeView()).ToList();
            foreach (var item in AssemblyViewConfigItems.Where(x => x != null))
                item.IsDuplicateConfigItem = created.Contains(item) && created.Any(other => other != item && (comparer(item, other, doc) || comparer(other, item, doc)));
            return !created.Any(x => x.IsDuplicateConfigItem);
        }

        /// <summary>
        /// The dimensioning configurations that the items choose, each once.
        /// </summary>
        public List<SmartAssembliesSettingsVM> GetDistinctDimensionConfigs(List<SmartAssembliesSettingsVM> allConfigs)
        {
            var guids = AssemblyViewConfigItems.Where(x => x?.DimensioningTemplate != null).Select(x => x.DimensioningTemplate.DimensioningGUID.GUID).ToList();
            return allConfigs.Where(c => c != null && guids.Contains(c.GUID)).GroupBy(c => c.GUID).Select(g => g.First()).ToList();
        }
    }
}
