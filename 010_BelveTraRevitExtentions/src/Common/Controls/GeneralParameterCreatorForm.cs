using System;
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
    }
}
