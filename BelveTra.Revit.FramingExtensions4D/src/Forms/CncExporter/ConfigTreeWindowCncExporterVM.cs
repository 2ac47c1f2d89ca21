/*
 * Builds the view model for the CNC export configuration tree window around a given
 * ConfigurationVM. The constructor subscribes to the settings' PropertyChanged and then builds one
 * tree node, which holds a single MainExportSettingsTab; both the node and the tab take
 * MainSettings as Data. On each settings change, and once at the end of InitTabs, SettingsChangeed
 * walks the tabs of every node and calls each tab's public RefreshTabImages by reflection, passing
 * SAS.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using Ac.Mui;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.ComponentModel;
using System.Reflection;

namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter
{
    public class ConfigTreeWindowCncExporterVM : TreeWindowVM
    {
        private ElementExtentions.WPF_DOC_HACk _RDOC;
        public ElementExtentions.WPF_DOC_HACk RDOC
        {
            get { return _RDOC; }
            set { _RDOC = value; }
        }

        /// <summary>
        /// View model ka configuracni trida
        /// </summary>
        public ConfigurationVM SAS
        {
            get { return _sas; }
            set { _sas = value; }
        }
        /// <summary>
        /// This default instance is created before the constructor body runs, and the constructor's
        /// argument then replaces it.
        /// </summary>
        private ConfigurationVM _sas = new ConfigurationVM();

        /// <summary>
        /// sas must not be null, because the next lines dereference it.
        /// </summary>
        public ConfigTreeWindowCncExporterVM(ConfigurationVM sas)
        {
            _sas = sas;

            // pri zmene v nastaveni se koukni jestli je treba nechat prekreslit nejakong tabu
            _sas.PropertyChanged += SettingsChangeed;

            // This must run after _sas is set, because InitTabs reads _sas.MainSettings.
            InitTabs();
        }

        // prida taby pro zaznamy
        private void InitTabs()
        {
            // The tab and the node share the same MainSettings object, so edits made through
            // either one change a single instance.
            MainExportSettingsTab tabMain = new MainExportSettingsTab();
            tabMain.Data = _sas.MainSettings;
            string nodeDisplayNameMain = Localization.GetString("globalCaptionMainSettings", "Export settings");
            ObservableCollectionEx<BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces.ITreeViewTabProvider> tabsMain = new ObservableCollectionEx<BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces.ITreeViewTabProvider>();
            tabsMain.Add(tabMain);

            TreeViewNodeProvider nodeMain = new TreeViewNodeProvider(nodeDisplayNameMain, tabsMain, "MainExportSettings");
            nodeMain.ImageResourceName = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\CutOpening\Resources\Images\Tree\MainSettings.png";
            nodeMain.Data = _sas.MainSettings;
            // Adding the node here makes its tabs part of the walk in SettingsChangeed.
            this.TreeNodes.Add(nodeMain);


            //refreshet jeste jednou znovu na cely strom
            SettingsChangeed(null, null);

        }

        /// <summary>
        /// Refresh obrazku v tabech
        /// </summary>
        public void SettingsChangeed(object sender, PropertyChangedEventArgs e)
        {
            // sender and e are never read, so calling with (null, null) is valid. The outer catch
            // also swallows an InvalidCastException from the typed foreach when a node is not a
            // TreeViewNodeProvider, which ends the walk early.
            try
            {
                foreach (TreeViewNodeProvider node in this.TreeNodes)
                {
                    foreach (BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces.ITreeViewTabProvider tab in node.TabsProvider)
                    {
                        // kontrola metody
                        try
                        {
                            // invoke metody jestli je implementovana
                            MethodInfo method = tab.GetType().GetMethod("RefreshTabImages");
                            // A tab without a public RefreshTabImages makes GetMethod return null.
                            // The NullReferenceException from Invoke is swallowed here, so that
                            // tab is skipped and the loop goes on.
                            method.Invoke(tab, new object[] { SAS });
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
