/*
 * Turns a measure configuration into the tree window's nodes and announces the picked group of
 * rules. A MeasureConfigurationChangeEvent triggers UpdateTreeNodes, which replaces the node list,
 * rebinds the view and then publishes TreeNodesChangeEvent. Picking a node in the view's list box
 * sets SelectedRule through a binding made in the constructor. The PropertyChanged handler then
 * publishes that node's MeasureRuleWrapper as a MeasureRuleChangeEvent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Events;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.TreeViewFactories;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels
{
    /// <summary>
    /// The rules of the selected configuration in the tree window: one node per group of rules
    /// with the same category and group id, one tab per rule of the group.
    /// </summary>
    public class TreeViewModel : ViewModelFirstBase<TreeConfigMainWindow>
    {
        private readonly TreeViewTabProviderFactory _treeViewTabProviderFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly MeasureRuleNodeImagePathProvider _imagePathProvider = new MeasureRuleNodeImagePathProvider();
        private TreeViewNodeProvider _selectedRule;

        public TreeViewModel(TreeConfigMainWindow view, TreeViewTabProviderFactory treeViewTabProviderFactory, IEventAggregator eventAggregator) : base(view)
        {
            _treeViewTabProviderFactory = treeViewTabProviderFactory;
            _eventAggregator = eventAggregator;
            TreeNodeViewModel = new TreeWindowVM();

            _eventAggregator.GetEvent<MeasureConfigurationChangeEvent>().Subscribe(c => UpdateTreeNodes(c.Model));
            PropertyChanged += (s, e) =>
            {
                // A cleared selection publishes nothing, so listeners keep the last rule.
                if (e.PropertyName == nameof(SelectedRule) && SelectedRule != null)
                    _eventAggregator.GetEvent<MeasureRuleChangeEvent>().Publish((MeasureRuleWrapper)SelectedRule.Data);
            };

            // ListBox.SelectedItem binds two-way by default, so the list box writes SelectedRule
            // and a value set from code selects the matching item.
            var binding = new System.Windows.Data.Binding(nameof(SelectedRule)) { Source = this };
            System.Windows.Data.BindingOperations.SetBinding(View.listBox, ListBox.SelectedItemProperty, binding);
        }

        public TreeWindowVM TreeNodeViewModel { get; private set; }

        public TreeViewNodeProvider SelectedRule
        {
            get => _selectedRule;
            set
            {
                _selectedRule = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Groups keep the order in which their first rule stands in the configuration.
        /// </summary>
        public void UpdateTreeNodes(MeasureConfiguration configuration)
        {
            // The key is the Category text followed by the GroupId text with no separator; a
            // category shown as Walls with group id 3 is keyed Walls3.
            var treeNodes = configuration.Rules
                .GroupBy(r => r.Category.ToString() + r.GroupId.ToString())
                .Select(CreateNode);

            // A new collection replaces the old one, and the view gets TreeNodeViewModel again
            // before listeners hear that the nodes changed.
            TreeNodeViewModel.TreeNodes = new ObservableCollectionEx<TreeViewNodeProvider>(treeNodes);
            View.BindCurrentConfig(TreeNodeViewModel);
            _eventAggregator.GetEvent<TreeNodesChangeEvent>().Publish();
        }

        private TreeViewNodeProvider CreateNode(IEnumerable<MeasureRule> rules)
        {
            // GroupBy never yields an empty group, so First cannot throw; the node takes its
            // caption and image from the first rule, while every rule of the group becomes a tab
            // and goes into the wrapper.
            MeasureRule firstRule = rules.First();
            var tabs = new ObservableCollectionEx<ITreeViewTabProvider>(_treeViewTabProviderFactory.CreateTabProviders(rules));

            return new TreeViewNodeProvider(firstRule.Name, tabs)
            {
                Data = new MeasureRuleWrapper(rules.ToList()),
                ImageResourceName = _imagePathProvider.Provide(firstRule)
            };
        }
    }
}
