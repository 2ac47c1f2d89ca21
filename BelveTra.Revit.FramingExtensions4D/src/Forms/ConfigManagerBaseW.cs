using Autodesk.Revit.DB;
using BelveTra.Utilities.AppDomainUtils;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    /// Holds the document, the framing window and the settings folder of a manager of saved
    /// configurations shown in the framing window (MainWindow).
    /// </summary>
    public class ConfigManagerBaseW
    {
        public MainWindow _form;
        public Document _doc;
        public ComboBox cbConfigs;

        public string _defaultConfigName = "";

        public ConfigManagerBaseW(Document doc, MainWindow form)
        {
            _doc = doc;
            _form = form;
        }

        public string PathToConfigs { get; set; }

        /// <summary>
        /// Deletes the configuration file fileName.xml of PathToConfigs; a file that can't be deleted is left.
        /// </summary>
        public void DeleteFile(string fileName)
        {
            try
            {
                ApplicationData.DeleteFileByFullPath(System.IO.Path.Combine(PathToConfigs, fileName) + ".xml");
            }
            catch
            {
            }
        }
    }
}
