using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.ElementsFilter
{
    /// <summary>
    /// The filtering dialog: one row a filter (the settings' data filters), one column a filtering
    /// field. OK gives the elements of the document that match any filter row.
    /// </summary>
    public class FormElementFiltering : Form
    {
        public enum ElementInfoTypeEnum
        {
            FromExtentions
        }

        /// <summary>The dialog's settings as saved: the categories, fields and filters.</summary>
        public class ElementFilterFormSettings
        {
            public agaChoosedCategories FilterSettings;
        }

        public Button buttonSaveFile;
        public Button buttonLoadFile;
        public DataGridView dgFilters;
        public List<ElementInfoCS> SelectedElementsInfo = new List<ElementInfoCS>();

        private readonly UIApplication _uiApp;
        private ElementFilterFormSettings _settings;
        private string _fileName;

        /// <summary>
        /// elements: the elements to filter, or null for the elements of the active document;
        /// documents, captions and showDocuments describe the documents filtered (the active one).
        /// </summary>
        public FormElementFiltering(UIApplication uiApp, List<ElementInfoCS> elements, List<ElementFilterInfo> documents, List<string> captions,
            bool showDocuments, ElementInfoTypeEnum elementInfoType)
        {
            _uiApp = uiApp;
            _elements = elements;
            Name = "FormElementFiltering";
            Text = Ac.Mui.Localization.GetString("globalCaptionFilter", "Filter");
            dgFilters = new DataGridView { Name = "dgFilters", Dock = DockStyle.Fill };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            var buttonOk = new Button { Name = "buttonOk", Text = "OK" };
            var buttonCancel = new Button { Name = "buttonCancel", Text = Ac.Mui.Localization.GetString("globalCaptionCancel", "Cancel"), DialogResult = DialogResult.Cancel };
            buttonSaveFile = new Button { Name = "buttonSaveFile", Text = Ac.Mui.Localization.GetString("globalCaptionSave", "Save") };
            buttonLoadFile = new Button { Name = "buttonLoadFile", Text = Ac.Mui.Localization.GetString("globalCaptionLoad", "Load") };
            buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOk, buttonSaveFile, buttonLoadFile });
            Controls.Add(dgFilters);
            Controls.Add(buttons);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            buttonOk.Click += (s, e) => { SelectedElementsInfo = GetSelectedElements(); SaveSettings(); DialogResult = DialogResult.OK; };
        }

        private readonly List<ElementInfoCS> _elements;

        /// <summary>The data filters of the settings; null while no settings are given.</summary>
        public List<ElementFilterInfo> Filter => _settings?.FilterSettings?.dataFilters.Count > 0 ? _settings.FilterSettings.dataFilters : null;

        public ElementFilterFormSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
                SetGrid();
            }
        }

        /// <summary>Reads the settings saved in the application data file; false when there are none.</summary>
        public bool LoadSettings(string fileName, bool showMessage)
        {
            _fileName = fileName;
            var settings = ApplicationData.DeserializeXml(typeof(ElementFilterFormSettings), fileName) as ElementFilterFormSettings;
            if (settings?.FilterSettings == null)
            {
                if (showMessage)
                    Utilities.MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageCannotLoadConfigurationData"), MessageBoxIcon.Warning);
                return false;
            }
            Settings = settings;
            return true;
        }

        private void SaveSettings()
        {
            if (_fileName != null)
                ApplicationData.SerializeXml(_settings, _fileName);
        }

        /// <summary>The filtering fields name properties of ElementFilterInfo, with or without the "globalCaption" prefix.</summary>
        private static PropertyInfo FieldProperty(agaChoosedCategoryGroupingField field) =>
            typeof(ElementFilterInfo).GetProperty(field.FieldName.Replace("globalCaption", ""));

        private void SetGrid()
        {
            dgFilters.Rows.Clear();
            dgFilters.Columns.Clear();
            foreach (var field in _settings.FilterSettings.FilteringFields)
                dgFilters.Columns.Add(field.FieldName, Ac.Mui.Localization.GetString(field.FieldName, field.FieldName.Replace("globalCaption", "")));
            foreach (ElementFilterInfo filter in _settings.FilterSettings.dataFilters)
            {
                var row = dgFilters.Rows[dgFilters.Rows.Add()];
                foreach (var field in _settings.FilterSettings.FilteringFields)
                    row.Cells[field.FieldName].Value = FieldProperty(field)?.GetValue(filter);
            }
        }

        /// <summary>The grid's rows back into the data filters, then the elements that match any of them.</summary>
        private List<ElementInfoCS> GetSelectedElements()
        {
            var filters = new List<ElementFilterInfo>();
            foreach (DataGridViewRow row in dgFilters.Rows)
            {
                if (row.IsNewRow) continue;
                var filter = new ElementFilterInfo();
                foreach (var field in _settings.FilterSettings.FilteringFields)
                    FieldProperty(field)?.SetValue(filter, row.Cells[field.FieldName].Value?.ToString());
                filters.Add(filter);
            }
            _settings.FilterSettings.dataFilters = filters;

            // The elements placed in the model (a family is no placed element, though it names its category).
            List<ElementInfoCS> elements = _elements ?? new FilteredElementCollector(_uiApp.ActiveUIDocument.Document).WhereElementIsNotElementType()
                .ToElements().Where(e => e.Category != null && !(e is Family)).Select(e => new ElementInfoCS(e, true)).ToList();
            // One column a string property of the filters, holding the element's field of that name.
            var table = new DataTable();
            var properties = typeof(ElementFilterInfo).GetProperties().Where(p => p.PropertyType == typeof(string)).ToList();
            foreach (var property in properties)
                table.Columns.Add(property.Name);
            table.Columns.Add("ElementInfo", typeof(ElementInfoCS));
            foreach (ElementInfoCS element in elements)
                table.Rows.Add(properties.Select(p => typeof(ElementInfoCS).GetField(p.Name)?.GetValue(element) as string)
                    .Cast<object>().Concat(new object[] { element }).ToArray());
            return filters.SelectMany(f => table.Select(f.GetRowFilter(table))).Select(r => (ElementInfoCS)r["ElementInfo"]).Distinct().ToList();
        }
    }
}
