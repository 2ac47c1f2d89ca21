using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using Prism.Events;

namespace BelveTra.Revit.SmartTags.TreeView
{
    /// <summary>
    /// The tagging configuration window: the configuration choice on top, its rules in the tree.
    /// The window's result is the one its selection view model closes it with (OK saves, true).
    /// </summary>
    public class TaggingMainTreeViewModel : ViewModelFirstBase<TreeConfigMainWindow>
    {
        public TaggingMainTreeViewModel(TreeConfigMainWindow view, IEventAggregator eventAggregator,
            TaggingTreeViewModel treeViewModel, TaggingTreeConfigurationSelectionViewModel configurationSelectionViewModel) : base(view)
        {
            TreeViewModel = treeViewModel;
            ConfigurationSelectionViewModel = configurationSelectionViewModel;
            ConfigurationSelectionViewModel.Close += result => ShowResult = result;
        }

        public TaggingTreeViewModel TreeViewModel { get; }

        public TaggingTreeConfigurationSelectionViewModel ConfigurationSelectionViewModel { get; }

        public override bool ShowView()
        {
            View.ShowDialog();
            return ShowResult;
        }
    }
}
