using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory
{
    /// <summary>
    /// The panel beside the family-type grid of the insert form: the preview of the current type,
    /// and the button that fills the grid with the project's types that a rule places by the
    /// related category.
    /// </summary>
    public class FamilySymbolManagementControl : UserControl
    {
        public PictureBox pictureBoxPicture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        public Button buttonAddTypes = new Button { Dock = DockStyle.Bottom, Text = "Add types", Name = "buttonAddTypes" };
        private UIApplication _uiApp;
        private ElementBrowser4Symbols _elementBrowser;

        public FamilySymbolManagementControl()
        {
            Controls.Add(pictureBoxPicture);
            Controls.Add(buttonAddTypes);
            buttonAddTypes.Click += (s, e) => AddTypes();
        }

        public void Init(UIApplication uiApp, ElementBrowser4Symbols elementBrowser)
        {
            _uiApp = uiApp;
            _elementBrowser = elementBrowser;
        }

        /// <summary>Adds the family types of the project that have a rule (SetRowData leaves the others out).</summary>
        public void AddTypes()
        {
            Document document = _uiApp.ActiveUIDocument.Document;
            List<ElementInfoCS> types = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Select(e => new ElementInfoCS(e)).ToList();
            var allParameters = new Dictionary<string, ParameterInfo>();
            var commonParameters = new Dictionary<string, ParameterInfo>();
            var groupingFields = new Dictionary<string, ParameterInfo>();
            DataTable source = new ElementsToDataTable4Symbols(false).BuildTable(types, new HashSet<string>(), ref allParameters, ref commonParameters, new List<Document> { document }, false, true, ref groupingFields);
            DataTable rows = null;
            foreach (DataRow row in source.Rows)
            {
                DataRow typeRow = _elementBrowser.SetRowData(row);
                if (typeRow == null) continue;
                rows = rows ?? typeRow.Table.Clone();
                rows.Rows.Add(typeRow.ItemArray);
            }
            if (rows != null)
                _elementBrowser.AddNewDataRowsToGrid(rows);
        }
    }
}
