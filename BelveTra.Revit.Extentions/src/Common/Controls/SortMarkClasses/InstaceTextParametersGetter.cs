using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses
{
    /// <summary>
    /// Lets the user choose one parameter of a category's instances to write into: the names of
    /// the visible parameters of the wanted kind are listed, the first that starts with the
    /// preferred name preselected. Returns null when the category has none or the user cancels.
    /// </summary>
    public static class InstaceTextParametersGetter
    {
        /// <summary>The tools' shared-parameter file (<see cref="Utilities.SharedParameters.tools4RevitSharedFile"/>).</summary>
        public static string tools4RevitSharedFile => Utilities.SharedParameters.tools4RevitSharedFile;

        public static string GetTextParameter(Document doc, Category category, string elementCategoryForSortMarkCombobox, string caption = null)
        {
            return GetParameter(doc, category, elementCategoryForSortMarkCombobox, SpecTypeId.String.Text, caption ?? string.Empty, 0, 0, false, false);
        }

        /// <summary>Any visible, writable parameter, or only those of the given data type.</summary>
        public static string GetAllVisibleNotReadOnlyParameters(Document doc, Category category, string preferredName = "", ForgeTypeId dataType = null, string captionMessage = "")
        {
            return Choose(GetParameterNames(doc, category, dataType, false, false), preferredName, captionMessage, 0, 0);
        }

        /// <summary>
        /// Text data types take every string parameter. The dialog opens at (x, y) on the screen
        /// when either is set; type parameters and read-only ones are listed only when asked for.
        /// </summary>
        public static string GetParameter(Document doc, Category category, string preferredName, ForgeTypeId dataType, string caption, int x = 0, int y = 0, bool withTypeParameters = false, bool withReadOnly = false)
        {
            return Choose(GetParameterNames(doc, category, dataType, withTypeParameters, withReadOnly), preferredName, caption, x, y);
        }

        /// <summary>Visible instance parameters of the category's elements of the given data type, by name.</summary>
        public static Dictionary<string, ParameterInfo> GetAllVisibleInstanceParameters(Document doc, Category category, ForgeTypeId dataType)
        {
            Dictionary<string, ParameterInfo> parameters = new Dictionary<string, ParameterInfo>();
            if (doc == null || category == null)
            {
                return parameters;
            }
            foreach (Element element in new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType().ToElements())
            {
                foreach (Parameter parameter in element.Parameters)
                {
                    if ((parameter.Definition as InternalDefinition)?.Visible != false && parameter.Definition.GetDataType() == dataType && !parameters.ContainsKey(parameter.Definition.Name))
                    {
                        parameters.Add(parameter.Definition.Name, new ParameterInfo(parameter, true));
                    }
                }
            }
            return parameters;
        }

        /// <summary>The parameters of the element's type that show under the given parameter group.</summary>
        public static List<ParameterInfo> GetAllTypeParameters(Document doc, Element element, ForgeTypeId groupTypeId)
        {
            Element type = doc?.GetElement(element.GetTypeId());
            if (type == null)
            {
                return new List<ParameterInfo>();
            }
            return type.Parameters.Cast<Parameter>().Where(p => p.Definition.GetGroupTypeId() == groupTypeId).Select(p => new ParameterInfo(p, false)).ToList();
        }

        public static List<string> GetParameterNames(Document doc, Category category, ForgeTypeId dataType, bool withTypeParameters, bool withReadOnly)
        {
            SortedSet<string> names = new SortedSet<string>();
            if (doc == null || category == null)
            {
                return names.ToList();
            }
            List<Element> elements = new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType().ToElements().ToList();
            if (withTypeParameters)
            {
                elements.AddRange(elements.Select(e => doc.GetElement(e.GetTypeId())).Where(t => t != null).ToList());
            }
            foreach (Element element in elements)
            {
                foreach (Parameter parameter in element.Parameters)
                {
                    if (parameter.IsReadOnly && !withReadOnly)
                    {
                        continue;
                    }
                    bool isText = dataType == SpecTypeId.String.Text;
                    if (dataType == null || (isText ? parameter.StorageType == StorageType.String : parameter.Definition.GetDataType() == dataType))
                    {
                        names.Add(parameter.Definition.Name);
                    }
                }
            }
            return names.ToList();
        }

        /// <summary>
        /// The visible parameters of the category's instances (with isExtended also of their
        /// types) whose values fit a parameter of the given storage type: the same storage, or
        /// Integer and Double mixed (not Yes/No), by name with the parameter as value.
        /// </summary>
        public static List<KeyValuePair<string, object>> GetAllVisibleInstanceParametersCalculateValue(Document doc, Category category, StorageType storageType, bool isExtended)
        {
            var parameters = new Dictionary<string, object>();
            if (doc == null || category == null)
            {
                return parameters.ToList();
            }
            List<Element> elements = new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType().ToElements().ToList();
            return GetParametersCalculateValue(elements, storageType, isExtended);
        }

        /// <summary>The visible parameters of the elements (and with isExtended of their types) fitting the storage type.</summary>
        public static Dictionary<string, ParameterInfo> GetAllVisibleParametersInfoForCalculateValue(List<Element> elements, StorageType storageType, bool isExtended)
        {
            return GetParametersCalculateValue(elements, storageType, isExtended)
                .ToDictionary(p => p.Key, p => new ParameterInfo((Parameter)p.Value, !(((Parameter)p.Value).Element is ElementType)));
        }

        static List<KeyValuePair<string, object>> GetParametersCalculateValue(List<Element> elements, StorageType storageType, bool isExtended)
        {
            var parameters = new Dictionary<string, object>();
            elements = new List<Element>(elements);
            if (isExtended)
            {
                elements.AddRange(elements.Select(e => e.Document.GetElement(e.GetTypeId())).Where(t => t != null).ToList());
            }
            foreach (Element element in elements)
            {
                foreach (Parameter parameter in element.Parameters)
                {
                    bool numeric = (storageType == StorageType.Integer || storageType == StorageType.Double)
                        && (parameter.StorageType == StorageType.Integer || parameter.StorageType == StorageType.Double)
                        && parameter.Definition.GetDataType() != SpecTypeId.Boolean.YesNo;
                    if ((parameter.Definition as InternalDefinition)?.Visible != false && (parameter.StorageType == storageType || numeric)
                        && !parameters.ContainsKey(parameter.Definition.Name))
                    {
                        parameters.Add(parameter.Definition.Name, parameter);
                    }
                }
            }
            return parameters.ToList();
        }

        public static Dictionary<string, ParameterInfo> GetAllVisibleParametersInfoForCalculateValue(Document doc, Category category, StorageType storageType, bool isExtended)
        {
            return GetAllVisibleInstanceParametersCalculateValue(doc, category, storageType, isExtended)
                .ToDictionary(p => p.Key, p => new ParameterInfo((Parameter)p.Value, !(((Parameter)p.Value).Element is ElementType)));
        }

        /// <summary>
        /// A double click in a pick list takes the clicked row.
        /// </summary>
        public static void FormShowData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && sender is Form form)
            {
                form.DialogResult = DialogResult.OK;
                form.Close();
            }
        }

        private static string Choose(List<string> names, string preferredName, string caption, int x, int y)
        {
            if (names.Count == 0)
            {
                return null;
            }
            using (Form form = new Form { Text = caption, Width = 300, Height = 400, StartPosition = FormStartPosition.CenterScreen })
            {
                if (x != 0 || y != 0)
                {
                    form.StartPosition = FormStartPosition.Manual;
                    form.Location = new System.Drawing.Point(x, y);
                }
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                list.Items.AddRange(names.ToArray());
                string preselected = names.FirstOrDefault(n => !string.IsNullOrEmpty(preferredName) && n.StartsWith(preferredName)) ?? names[0];
                list.SelectedItem = preselected;
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                list.DoubleClick += (s, e) => { form.DialogResult = DialogResult.OK; };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK ? list.SelectedItem as string : null;
            }
        }
    }
}
