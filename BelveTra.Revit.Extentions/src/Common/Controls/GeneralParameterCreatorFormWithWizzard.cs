using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// The parameter creator that steps through a list of data files (the table's "FullPath"
    /// column): picking a file opens it in the data reader.
    /// </summary>
    public class GeneralParameterCreatorFormWithWizzard : GeneralParameterCreatorForm
    {
        public ListBox listBoxFiles = new ListBox { Dock = DockStyle.Left, DisplayMember = "Files", ValueMember = "FullPath" };

        /// <summary>Opens the form in the middle of the screen.</summary>
        public bool CenterForm
        {
            get => StartPosition == FormStartPosition.CenterScreen;
            set => StartPosition = value ? FormStartPosition.CenterScreen : FormStartPosition.WindowsDefaultLocation;
        }

        public GeneralParameterCreatorFormWithWizzard(UIApplication uiApp, string caption, DataTable files) : this(uiApp, caption, null, files)
        {
        }

        public GeneralParameterCreatorFormWithWizzard(UIApplication uiApp, string caption, List<Element> elements, DataTable files) : base(uiApp, caption, elements)
        {
            listBoxFiles.DataSource = files;
            listBoxFiles.SelectedIndexChanged += (s, e) => dataReader.InitialFilePath = listBoxFiles.SelectedValue?.ToString() ?? dataReader.InitialFilePath;
            Controls.Add(listBoxFiles);
        }
    }
}
