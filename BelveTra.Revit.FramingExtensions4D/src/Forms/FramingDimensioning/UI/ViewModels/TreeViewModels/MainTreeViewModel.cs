using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels
{
    /// <summary>
    /// The configuration tree window: the configuration choice on top, its rules in the tree.
    /// OK saves the selected configuration and closes the window with true.
    /// </summary>
    public class MainTreeViewModel : ViewModelFirstBase<TreeConfigMainWindow>
    {
        public MainTreeViewModel(TreeConfigMainWindow view, IEventAggregator eventAggregator,
            TreeViewModel treeViewModel, TreeConfigurationSelectionViewModel configurationSelectionViewModel) : base(view)
        {
            TreeViewModel = treeViewModel;
            ConfigurationSelectionViewModel = configurationSelectionViewModel;

            View.buttonOk.Click += (s, e) =>
            {
                ConfigurationSelectionViewModel.SaveConfigCommand.Execute(null);
                View.DialogResult = true;
            };
        }

        public TreeViewModel TreeViewModel { get; }

        public TreeConfigurationSelectionViewModel ConfigurationSelectionViewModel { get; }

        public override bool ShowView()
        {
            return View.ShowDialog() == true;
        }
    }
}
