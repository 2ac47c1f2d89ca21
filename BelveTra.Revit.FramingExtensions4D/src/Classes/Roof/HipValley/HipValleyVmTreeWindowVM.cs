/*
 * View model for the hip and valley configuration tree window. The constructor stores the
 * configuration view model and the mark repository, then builds one tree node with two tabs. The
 * general tab is bound to the configuration, and the mark tab to the member mark parameters for
 * the configuration's frame layer type. SettingsChangeed then asks every tab to refresh its images
 * from the current configuration.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.ElementExtentions;
using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyVmTreeWindowVM : TreeWindowVM
    {
        public WPF_DOC_HACk RDOC { get; set; }
        public HipValleyConfigVm SAS { get => _sas; set => _sas = value; }

        private HipValleyConfigVm _sas = new HipValleyConfigVm();
        private readonly HipValleyMarkRepository _marksRepo;

        public HipValleyVmTreeWindowVM(HipValleyConfigVm sas, HipValleyMarkRepository marksRepo)
        {
            _sas = sas;
            _marksRepo = marksRepo;
            InitTabs();
        }

        private string TreeImagesBasePath { get => @"PartConfiguration\Resources\Images\Tree\"; }

        private void InitTabs()
        {
            var cfg = new HipValleyConfigVmTab() { Data = _sas };
            // The null-conditional chain leaves the mark tab with null data when there is no
            // repository or no configuration for this frame layer type.
            var cfgMark = new HipValleyMarkConfigurationTab() { Data = _marksRepo?.GetConfiguration(_sas.FrameLayerType)?.Marks?.MemberMarkParameters };

            var lst = new Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<CommonControls.UI.TreeConfiguration.Classes.Interfaces.ITreeViewTabProvider>
                    {
                        cfg,
                        cfgMark,
                    };

            var x = new CommonControls.UI.TreeConfiguration.Classes.TreeViewNodeProvider("Custom Join", lst, "CustomJoin") { Data = _sas };
            TreeNodes.Add(x);

            // Called once with null arguments so tab images match the configuration as soon as the
            // tree is built.
            SettingsChangeed(null, null);
        }

        /// <summary>
        /// The signature fits a PropertyChanged handler. Tabs are reached by reflection: each tab
        /// with a public RefreshTabImages method is called with SAS, tabs without one are skipped,
        /// and a failure in one tab does not stop the others.
        /// </summary>
        public void SettingsChangeed(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                foreach (var node in TreeNodes)
                {
                    foreach (var tab in node.TabsProvider)
                    {
                        try
                        {
                            var met = tab.GetType().GetMethod("RefreshTabImages");
                            met?.Invoke(tab, new object[] { SAS });
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
        }
    }
}
