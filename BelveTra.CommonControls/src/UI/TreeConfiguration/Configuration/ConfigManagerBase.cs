/*
 * Holds the Revit document, the configuration window, a configuration combo box and the folder
 * where configurations are kept as XML files, and deletes a named configuration file from that
 * folder.
 */
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using System.IO;
using System.Windows.Controls;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Configuration
{
    public class ConfigManagerBase
    {
        public TreeConfigMainWindow _form;
        public Document _doc;
        public ComboBox cbConfigs;

        private string _pathToConfigs;

        public string _defaultConfigName = "";

        public ConfigManagerBase(Document doc, TreeConfigMainWindow form)
        {
            _doc = doc;
            _form = form;
        }

        public string PathToConfigs
        {
            get
            {
                return _pathToConfigs;
            }
            set
            {
                _pathToConfigs = value;
            }
        }

        /// <summary>
        /// The name is passed without extension: with PathToConfigs "cfg" and name "A", the deleted
        /// path is cfg\A.xml. Every exception is swallowed, including the one from an unset
        /// PathToConfigs, so callers get no signal that nothing was deleted.
        /// </summary>
        public void DeleteFile(string fileName)
        {
            try
            {
                string fileFullName = System.IO.Path.Combine(PathToConfigs, fileName) + ".xml";

                ApplicationData.DeleteFileByFullPath(fileFullName);
            }
            catch
            {
                // File couldn't be deleted.
            }
        }
    }
}
