using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Creates parameters from a data table file: the data reader shows the file, OK accepts it.
    /// </summary>
    public class GeneralParameterCreatorForm : Form
    {
        public DataReaderControl dataReader = new DataReaderControl { Dock = DockStyle.Fill };
        private readonly UIApplication _uiApp;
        private readonly List<Element> _elements;

        /// <summary>Whether project parameters were created while the form was open.</summary>
        public bool CreateProjectParametersRun { get; set; }

        public GeneralParameterCreatorForm(UIApplication uiApp, string caption, List<Element> elements = null, bool useOpeningFileExistMap = false)
        {
            _uiApp = uiApp;
            _elements = elements;
            Text = caption;
            dataReader.UiApp = uiApp;
            var buttonOk = new Button { Dock = DockStyle.Bottom, Text = "OK", DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { dataReader, buttonOk });
            AcceptButton = buttonOk;
        }
    }
}
