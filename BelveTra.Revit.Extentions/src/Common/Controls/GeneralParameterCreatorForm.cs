using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Controls.DataReader;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Creates parameters from a data table file: the data reader shows the file, OK accepts it and
    /// creates its value columns as shared parameters of the project.
    /// </summary>
    public class GeneralParameterCreatorForm : Form
    {
        public DataReaderControl dataReader = new DataReaderControl { Dock = DockStyle.Fill };
        private readonly UIApplication _uiApp;
        /// <summary>The elements the parameters are created for.</summary>
        public List<Element> _elementsList;

        /// <summary>Whether project parameters were created while the form was open.</summary>
        public bool CreateProjectParametersRun { get; set; }

        /// <summary>Accepts the opened file at once when shown (library files run one after another).</summary>
        public bool AutoRun { get; set; }

        public bool CreateParametersToolTips { get; set; }

        public bool DisableButtons { get => dataReader.DisableButtons; set => dataReader.DisableButtons = value; }

        public bool InsertOnlyYellowFieldsToConfigure { get => dataReader.InsertOnlyYellowFieldsToConfigure; set => dataReader.InsertOnlyYellowFieldsToConfigure = value; }

        public GeneralParameterCreatorForm(UIApplication uiApp, string caption, bool useOpeningFileExistMap, int unused) : this(uiApp, caption, null, useOpeningFileExistMap)
        {
        }

        public GeneralParameterCreatorForm(UIApplication uiApp, string caption, List<Element> elements = null, bool useOpeningFileExistMap = false)
        {
            _uiApp = uiApp;
            _elementsList = elements;
            Text = caption;
            dataReader.UiApp = uiApp;
            var buttonOk = new Button { Dock = DockStyle.Bottom, Text = "OK", DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { dataReader, buttonOk });
            AcceptButton = buttonOk;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (AutoRun)
                DialogResult = DialogResult.OK;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (DialogResult == DialogResult.OK)
                CreateParameters();
        }

        /// <summary>
        /// Binds the columns of the opened table (not its Guid and ID columns) as shared text
        /// parameters to the categories of the elements, or else to the category the file's name
        /// holds; parameters bound already gain the categories they lack.
        /// </summary>
        private void CreateParameters()
        {
            Document document = _uiApp.ActiveUIDocument.Document;
            CategorySet categories = document.Application.Create.NewCategorySet();
            foreach (Element element in _elementsList ?? new List<Element>())
                if (element.Category != null)
                    categories.Insert(element.Category);
            var fileNameData = DataReaderData.FileNameInfoData.Init(dataReader._openFiles.FirstOrDefault() ?? dataReader.InitialFilePath);
            if (categories.IsEmpty && fileNameData != null)
                categories.Insert(document.Settings.Categories.get_Item(fileNameData.Category));
            if (dataReader.dataTable == null || categories.IsEmpty)
                return;

            var definitions = new Dictionary<string, SharedParameters.Definition>();
            foreach (DataColumn column in dataReader.dataTable.Columns)
                if (!column.ColumnName.Equals(DataReaderGlobalParameters.columnName_Guid, StringComparison.OrdinalIgnoreCase) && !column.ColumnName.Contains(DataReaderGlobalParameters.header_ID))
                    definitions[column.ColumnName] = new SharedParameters.Definition(column.ColumnName, SpecTypeId.String.Text, categories, GroupTypeId.Data);
            SharedParameters.CreateSharedParametersNew(document, SharedParameters.tools4RevitSharedFile, "", definitions, false, true, false, true);
            CreateProjectParametersRun = SharedParameters.CreatedParameters.Length > 0;
        }
    }
}
