using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Utilities.AppDomainUtils;
using ElementFilter = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.ElementFilter;
using Group = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.Group;
using DefaultConfigurationController = BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance.DefaultConfigurationController;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Controller of the Modify elements browser. It names the two settings files of a category,
    /// "sp_&lt;category&gt;.xml" (the chosen parameter columns) and "grouping_sp_&lt;category&gt;.xml"
    /// (the chosen grouping), and builds the grouping filter from the field groups and the chosen
    /// parameters. Subclasses add grid commands (IModifyElementsController2) and other defaults.
    /// </summary>
    public class ElementInfoControlerModify2 : ElementInfoControler
    {
        public string groupingFileName;
        public string selectedParametersFileName;

        /// <summary>
        /// Library folder of the tool; default configurations are read from it.
        /// </summary>
        public string LibraryLocation;

        /// <summary>
        /// Columns shown when no selection of parameters was saved yet.
        /// </summary>
        public List<ParameterInfo> FormDefaultParameters;

        /// <summary>
        /// Grouping used when none was saved yet: "Fields" and "Groups" lists.
        /// </summary>
        public Dictionary<string, List<string>> FormDefaultGrouping;

        public DefaultConfigurationController DefaultConfiguration;

        public ElementInfoControlerModify2() { }

        public ElementInfoControlerModify2(string groupingFileName, string selectedParametersFileName, List<ParameterInfo> defaultParameters = null)
        {
            Init(groupingFileName, selectedParametersFileName);
            FormDefaultParameters = defaultParameters;
        }

        public void Init(string groupingFileName, string selectedParametersFileName)
        {
            this.groupingFileName = groupingFileName;
            this.selectedParametersFileName = selectedParametersFileName;
        }

        /// <summary>
        /// Field groups of ElementInfoCS and the chosen parameters (group "Parameters"). Without a
        /// saved grouping the default one is saved first.
        /// </summary>
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            filter = new ElementFilter { SerializationName = groupingFileName, Fields = new List<Field>(), Groups = new List<Group>() };
            var fieldsByGroup = new Dictionary<string, string[]>
            {
                { "Common", new[] { "Document", "Category", "Family", "Type", "Level", "Phase", "Mark", "Id" } },
                { "Architectural", new[] { "Room Name", "Room Number", "Department" } },
                { "Mechanical", new[] { "Space Name", "Space Number", "Zone Name", "System Type", "System Name" } },
                { "Host", new[] { "Host Family", "Host Type", "Host Mark", "Host ID" } },
                { "Costs", new[] { "BID_Phase", "BID_Keynote" } },
                { "Assembly", new[] { "Assembly Name" } },
            };
            foreach (var item in fieldsByGroup)
            {
                filter.Groups.Add(new Group { Name = item.Key, mlCode = "globalCaption" + item.Key });
                foreach (string name in item.Value)
                    filter.Fields.Add(new Field { Name = name, mlCode = "globalCaption" + name.Replace(" ", ""), GroupCollection = new List<string> { item.Key } });
            }
            Group parameters = new Group { Name = "Parameters", mlCode = "globalCaptionParameters" };
            filter.Groups.Add(parameters);
            List<ParameterInfo> selected = LoadSelectedParameters();
            if (selected == null)
                SetDefaultSelectedParameters(parameters, ref filter);
            else
                foreach (ParameterInfo parameterInfo in selected)
                    if (filter.GetField(parameterInfo.Name) == null)
                        filter.Fields.Add(new Field { Name = parameterInfo.Name, mlCode = parameterInfo.mlCode, GroupCollection = new List<string> { parameters.Name } });

            filterSelected = null;
            try { filterSelected = filter.DeserializeSelected(); } catch { }
            if (filterSelected == null)
                SetDefaultFilterSelected(filter, ref filterSelected);
        }

        public List<ParameterInfo> LoadSelectedParameters()
        {
            try
            {
                return ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), selectedParametersFileName) as List<ParameterInfo>;
            }
            catch { return null; }
        }

        public void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            ApplicationData.SerializeXml(selectedParameters, selectedParametersFileName);
        }

        /// <summary>
        /// Without a saved selection the form's default parameters become the selection.
        /// </summary>
        public virtual void SetDefaultSelectedParameters(Group groupingSelectedParameters, ref ElementFilter elementFilter)
        {
            if (FormDefaultParameters == null)
                return;
            SaveSelectedParameters(FormDefaultParameters);
            foreach (ParameterInfo parameterInfo in FormDefaultParameters)
                elementFilter.Fields.Add(new Field { Name = parameterInfo.Name, mlCode = parameterInfo.mlCode, GroupCollection = new List<string> { groupingSelectedParameters.Name } });
        }

        /// <summary>
        /// Without a saved grouping the form's default grouping is saved (or Level alone).
        /// </summary>
        public virtual void SetDefaultFilterSelected(ElementFilter filter, ref ElementFilterSelected filterSelected)
        {
            filterSelected = new ElementFilterSelected { Fields = new List<string>(), Groups = new List<string>() };
            if (FormDefaultGrouping != null)
            {
                if (FormDefaultGrouping.TryGetValue("Fields", out List<string> fields)) filterSelected.Fields.AddRange(fields);
                if (FormDefaultGrouping.TryGetValue("Groups", out List<string> groups)) filterSelected.Groups.AddRange(groups);
            }
            else
                filterSelected.Fields.Add("Level");
            filter.SerializeSelected(filterSelected);
        }

        /// <summary>
        /// "sp_&lt;category&gt;.xml" for the one category of the elements (or of categoryIds),
        /// "sp_Default.xml" for several.
        /// </summary>
        public virtual string GetCategorySelectedParameterXmlFile(HashSet<ElementId> categories, List<Element> elements, ref string selectedCategoriesName, ref string message, UIApplication uiApp = null, HashSet<int> categoryIds = null)
        {
            List<Category> found = (elements ?? new List<Element>()).Where(e => e?.Category != null).Select(e => e.Category).GroupBy(c => c.Id.IntegerValue).Select(g => g.First()).ToList();
            if (found.Count == 0 && categoryIds != null && categoryIds.Count == 1 && uiApp != null)
                found.Add(uiApp.ActiveUIDocument.Document.Settings.Categories.get_Item((BuiltInCategory)categoryIds.First()));
            if (found.Count == 1 && found[0] != null)
            {
                selectedCategoriesName = found[0].Name;
                return "sp_" + found[0].Name + ".xml";
            }
            selectedCategoriesName = "";
            return "sp_Default.xml";
        }

        /// <summary>
        /// The field groups the saved grouping of the file asks for, with Common always; all groups
        /// with getAllGroups. The controller is set to the file (grouping under the prefix) first.
        /// </summary>
        public BelveTra.Global.ElementFieldGroups GetAgregattedGroups(string selectedParametersXmlFile, bool getAllGroups, ElementInfoControlerModify2 controller, string groupingPrefix)
        {
            controller.Init(groupingPrefix + selectedParametersXmlFile, selectedParametersXmlFile);
            controller.GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected);
            var groups = BelveTra.Global.ElementFieldGroups.Common;
            if (filterSelected == null) return groups;
            foreach (string group in filterSelected.Groups)
                if (System.Enum.TryParse(group, out BelveTra.Global.ElementFieldGroups fieldGroup)) groups |= fieldGroup;
            if (getAllGroups)
                groups |= BelveTra.Global.ElementFieldGroups.Architectural | BelveTra.Global.ElementFieldGroups.Host | BelveTra.Global.ElementFieldGroups.Mechanical | BelveTra.Global.ElementFieldGroups.Costs | BelveTra.Global.ElementFieldGroups.Assembly;
            if (filterSelected.Groups.Count == 0 && filterSelected.Fields.Count != 0)
                groups = GroupUtils.GetAgregattedGroupsFromFields(filterSelected, filter);
            return groups;
        }
    }
}
