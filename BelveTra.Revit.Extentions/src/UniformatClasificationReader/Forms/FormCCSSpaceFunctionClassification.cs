using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.UniformatClasificationReader.Forms
{
    /// <summary>
    /// Shows the CCS space function classification of the library (the classes and their
    /// subclasses, each with a code and a description) and returns the row picked.
    /// </summary>
    public class FormCCSSpaceFunctionClassification : Form
    {
        private readonly UIApplication _uiApp;
        private readonly string _libraryLocation;
        private readonly string _fileName;
        public DataGridView dataGridView = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };

        public bool InitBidBrowser { get; set; } = true;
        /// <summary>Read the downloaded (Cuneco) classification instead of the library's own file.</summary>
        public bool FromWeb { get; set; }
        public List<CCSSEntry> UniformatEntries { get; private set; }
        public DataGridViewRow selectedRow;

        public FormCCSSpaceFunctionClassification(UIApplication uiApp, string libraryLocation, string fileName)
        {
            _uiApp = uiApp;
            _libraryLocation = libraryLocation;
            _fileName = fileName;
            Text = Ac.Mui.Localization.GetString("menuItemCCSSpaceFunctionClassification");
            var buttonOk = new Button { Dock = DockStyle.Bottom, Text = "OK" };
            buttonOk.Click += (s, e) => { selectedRow = dataGridView.CurrentRow; DialogResult = DialogResult.OK; };
            Controls.AddRange(new Control[] { dataGridView, buttonOk });
            Shown += (s, e) =>
            {
                if (FromWeb) RetrieveDataFromWeb(); else UniformatEntries = ReadEntries(Path.Combine(_libraryLocation ?? "", _fileName));
                dataGridView.DataSource = FormDataTableFromEntries(UniformatEntries);
            };
        }

        /// <summary>The classification as last downloaded into the library.</summary>
        public void RetrieveDataFromWeb()
        {
            UniformatEntries = ReadEntries(Path.Combine(_libraryLocation ?? "", GlobalParameters.File_CunecoClassificationFileName));
        }

        /// <summary>Every element of the file with a code and a description, under the coded element that holds it.</summary>
        public static List<CCSSEntry> ReadEntries(string path)
        {
            var entries = new List<CCSSEntry>();
            if (!File.Exists(path))
                return entries;
            var parents = new Dictionary<XElement, CCSSEntry>();
            foreach (XElement x in XDocument.Load(path).Descendants().Where(x => x.Attribute("Code") != null))
            {
                XElement parentX = x.Ancestors().FirstOrDefault(parents.ContainsKey);
                var entry = new CCSSEntry((string)x.Attribute("IFDGUID") ?? "", (string)x.Attribute("ID") ?? "", (string)x.Attribute("Code"),
                    (string)x.Attribute("Description") ?? (string)x.Attribute("DescriptionUK") ?? "", null, parentX == null ? null : parents[parentX]);
                entry.Parent?.Childs.Add(entry);
                parents[x] = entry;
                entries.Add(entry);
            }
            return entries;
        }

        /// <summary>One row a subclass (an entry under a class): its code and description and those of its class.</summary>
        public DataTable FormDataTableFromEntries(List<CCSSEntry> entries)
        {
            var table = new DataTable();
            foreach (string column in new[] { GlobalParameters.column_ID, GlobalParameters.column_CCSMainClassCode, GlobalParameters.column_CCSSpaceMainClassDescription,
                GlobalParameters.column_CCSSpaceClassCode, GlobalParameters.column_CCSSpaceClassDescription })
                table.Columns.Add(column);
            foreach (CCSSEntry entry in entries.Where(e => e.Parent != null))
                table.Rows.Add(entry.ID, entry.Parent.Code, entry.Parent.Description, entry.Code, entry.Description);
            return table;
        }
    }
}
