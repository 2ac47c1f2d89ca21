/*
 * View model for the CNC nailing configuration window. It builds a single tree node holding one
 * CncNailingTab bound to the settings' CncNailingSettings, and it keeps the tab images in step
 * with the settings. The constructor subscribes to the settings' PropertyChanged before building
 * the tabs. SettingsChangeed then asks every tab provider of every node to refresh its images,
 * once at startup and again on each property change.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using System.Reflection;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration
{
    public class CncNailingConfigurationTreeWindowVM : TreeWindowVM
    {
        private WPF_DOC_HACk _RDOC;

        public WPF_DOC_HACk RDOC
        {
            get
            {
                return _RDOC;
            }

            set
            {
                _RDOC = value;
            }
        }

        #region Properties

        public CncNailingConfigurationVM SAS
        {
            get { return _sas; }
            set { _sas = value; }
        }
        /// <summary>
        /// The constructor replaces this initial instance with its argument.
        /// </summary>
        private CncNailingConfigurationVM _sas = new CncNailingConfigurationVM();

        #endregion Properties

        #region Constructors

        public CncNailingConfigurationTreeWindowVM(CncNailingConfigurationVM sas)
        {
            // _sas must be set before InitTabs, which reads _sas.CncNailingSettings; a null sas
            // throws at the subscription on the next line.
            _sas = sas;
            _sas.PropertyChanged += SettingsChangeed;
            InitTabs();
        }

        #endregion Constructors

        #region Methods

        string TreeImagesBasePath
        { get { return "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images\\Tree\\"; } }


        private void InitTabs()
        {
            //---- CNC Settings -> CNC Windowss

            CncNailingTab nailingTab = new CncNailingTab();
            nailingTab.Data = _sas.CncNailingSettings;

            var nailingHeader = Ac.Mui.Localization.GetString("globalCaptionSheathingCncNailing");
            var nailingTabs = new ObservableCollectionEx<ITreeViewTabProvider>();
            nailingTabs.Add(nailingTab);


            var nailingTreeProvider = new TreeViewNodeProvider(nailingHeader, nailingTabs, "SheathingCncNailing");
            // Image names are appended to TreeImagesBasePath, which already ends in a separator.
            nailingTreeProvider.ImageResourceName = TreeImagesBasePath + "SheathingLayoutTree.png";
            nailingTreeProvider.Data = _sas.CncNailingSettings;
            TreeNodes.Add(nailingTreeProvider);

            // Called directly once so the tab images match the initial settings before any
            // property change fires.
            SettingsChangeed(null, null);
        }

        public void SettingsChangeed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                foreach (var node in TreeNodes)
                {
                    foreach (var tabP in node.TabsProvider)
                    {
                        try
                        {
                            // Tabs are reached by reflection, so any provider type with a public
                            // RefreshTabImages method taking the settings is refreshed. A provider
                            // without that method makes GetMethod return null, and the resulting
                            // exception is swallowed for that tab only.
                            var method = tabP.GetType().GetMethod("RefreshTabImages");
                            method.Invoke(tabP, new object[] { SAS });
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion Methods
    }
}
