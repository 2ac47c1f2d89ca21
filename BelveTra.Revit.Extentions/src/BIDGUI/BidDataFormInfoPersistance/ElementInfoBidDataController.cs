using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    /// <summary>
    /// Controller of the bid data grid: the element info catalogue with the two settings files of
    /// the shown categories and the library folder of the default configurations.
    /// </summary>
    public class ElementInfoBidDataController : ElementInfoController
    {
        public string groupingFileName;
        public string selectedParametersFileName;
        public string LibraryLocation;
        public List<ParameterInfo> FormDefaultParameters;
        public Dictionary<string, List<string>> FormDefaultGrouping;
        public DefaultConfigurationController DefaultConfiguration;

        /// <summary>
        /// "sp_&lt;category&gt;.xml" and "grouping_sp_&lt;category&gt;.xml" for one category,
        /// the "Default" files for several.
        /// </summary>
        public void GetCategorySelectedParameterXmlFile(List<Category> categories, ref string selectedParametersFileName, ref string groupingFileName)
        {
            string name = categories != null && categories.Count == 1 ? categories[0].Name : "Default";
            selectedParametersFileName = "sp_" + name + ".xml";
            groupingFileName = "grouping_" + selectedParametersFileName;
            if (DefaultConfiguration != null && categories != null && categories.Count == 1)
                DefaultConfiguration.SetCategoryData(categories[0].Id.IntegerValue);
        }

        public void Init(string selectedParametersFileName, string groupingFileName)
        {
            this.selectedParametersFileName = selectedParametersFileName;
            this.groupingFileName = groupingFileName;
            serializationName = groupingFileName;
        }

        /// <summary>The library's default configurations, when a library is set.</summary>
        public void InitializeFilters()
        {
            if (DefaultConfiguration == null && !string.IsNullOrEmpty(LibraryLocation))
                DefaultConfiguration = new DefaultConfigurationController(this, "BidData");
        }

        /// <summary>
        /// The element info catalogue with the chosen parameters as fields of the group
        /// "Parameters". Without a saved choice the form's default grouping is saved.
        /// </summary>
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            base.GetFilter(out filter, out filterSelected);
            if (filter == null)
                return;
            Group parameters = new Group { Name = "Parameters", mlCode = "globalCaptionParameters" };
            filter.Groups.Add(parameters);
            foreach (ParameterInfo parameterInfo in LoadSelectedParameters() ?? new List<ParameterInfo>())
                if (!filter.Fields.Any(f => f.Name == parameterInfo.Name))
                    filter.Fields.Add(new Field { Name = parameterInfo.Name, mlCode = parameterInfo.mlCode, GroupCollection = new List<string> { parameters.Name } });
            if (FormDefaultGrouping != null && filterSelected != null && filterSelected.Fields.SequenceEqual(new[] { "Level" }) && FormDefaultGrouping.TryGetValue("Fields", out List<string> fields))
            {
                filterSelected.Fields = new List<string>(fields);
                filter.SerializeSelected(filterSelected);
            }
        }

        /// <summary>The chosen parameters; the form's default ones (saved) when none are.</summary>
        public List<ParameterInfo> LoadSelectedParameters()
        {
            List<ParameterInfo> selected = null;
            try
            {
                selected = ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), selectedParametersFileName) as List<ParameterInfo>;
            }
            catch { }
            if (selected == null && FormDefaultParameters != null)
            {
                selected = FormDefaultParameters;
                SaveSelectedParameters(selected);
            }
            return selected;
        }

        public void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            ApplicationData.SerializeXml(selectedParameters, selectedParametersFileName);
        }

        /// <summary>Opens the grouping dialog; true when it was closed with OK.</summary>
        public bool InvokeGroupingSelection(string caption, string configurationName, bool showConfiguration)
        {
            GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected);
            using (var form = new FormSortDgv(filter, filterSelected, caption))
                return form.ShowDialog() == System.Windows.Forms.DialogResult.OK;
        }
    }
}
