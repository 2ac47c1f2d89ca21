/*
 * A view model that binds the tree window's list box selection to SelectedRule and builds tree
 * nodes from a tagging configuration, talking to other parts through the event aggregator. The
 * constructor creates the tab factory and image path provider and then runs Initialize. Initialize
 * subscribes to configuration-change and details-order-change events, makes each SelectedRule
 * change publish TaggingRuleChangeEvent, creates an empty TreeWindowVM and binds the list box.
 * When a configuration arrives, its rules are grouped into one node per category and group id, and
 * the flattened rule order is published. That order is published again whenever nodes are added to
 * the tree.
 */
#region USING
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Events;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.TreeViewFactories;
using BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using GongSolutions.Wpf.DragDrop;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using BelveTra.CommonControls.UI.TreeConfiguration;
using Autodesk.Revit.UI;
#endregion

namespace BelveTra.Revit.SmartTags.TreeView
{
    public class TaggingTreeViewModel : ViewModelFirstBase<TreeConfigMainWindow>
    {
        private readonly TaggingTreeViewTabProviderFactory _treeViewTabProviderFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly UIApplication _uiApp;

        /// <summary>
        /// Backing field for SelectedRule. CreateTabProvider puts a TaggingRuleWrapper into Data of
        /// every node it builds.
        /// </summary>
        private TreeViewNodeProvider _selectedRule;

        readonly IValueProvider<IRuleTaggingMeasure, string> _imagePathProvider;
 

        public TaggingTreeViewModel(TreeConfigMainWindow view, IEventAggregator eventAggregator, UIApplication uiApp) : base(view)
        {
            _treeViewTabProviderFactory = new TaggingTreeViewTabProviderFactory();

            _eventAggregator = eventAggregator;
            _uiApp = uiApp;
            _imagePathProvider = new TaggingRuleNodeImagePathProvider();

            // Runs last because the subscriptions and handlers set up in Initialize use the fields
            // assigned above.
            Initialize();
        }

        public TreeViewNodeProvider SelectedRule
        {
            get => _selectedRule;

            set
            {
                _selectedRule = value;
                // Raising PropertyChanged first lets the handler from InitializeHandlers publish
                // TaggingRuleChangeEvent before the tab colours are rebound.
                OnPropertyChanged("SelectedRule");
                RebindNestedTabColor(_selectedRule);
            }
        }

        /// <summary>
        /// Acts only when the node's first tab holds a NestedTreeViewTabModel. For each nested
        /// model it raises the header colour change and hooks TaggingSettingChanged to
        /// TaggingTab123SettingChanged on every TaggingDetails' aggregator.
        /// </summary>
        public void RebindNestedTabColor(TreeViewNodeProvider selectedRule = null)
        {
            try
            {
                // A null argument falls back to the current selection.
                selectedRule = selectedRule ?? SelectedRule;

                // With an empty tab list, FirstOrDefault returns null and the Data access throws.
                // The empty catch then ends the method with nothing changed.
                if (selectedRule?.TabsProvider?.FirstOrDefault().Data is TaggingTreeViewTabProviderFactory.NestedTreeViewTabModel nmodel)
				{
                    foreach (var model in selectedRule.TabsProvider)
					{
                        if (model.Data is TaggingTreeViewTabProviderFactory.NestedTreeViewTabModel m)
						{
                            m.TaggingSettingChanged();

                            foreach (var item in m)
                            {
                                if (item.Data is TaggingDetails td)
								{
                                    // Unsubscribing before subscribing means that selecting the
                                    // same rule again does not add a second subscription for the
                                    // same handler.
                                    td.EventAggregator.GetEvent<TaggingTab123SettingChanged>().Unsubscribe(m.TaggingSettingChanged);
                                    td.EventAggregator.GetEvent<TaggingTab123SettingChanged>().Subscribe(m.TaggingSettingChanged);
                                }
                            }
						}
                    }
				}
            }
            catch { }
        }

        /// <summary>
        /// Requires SelectedRule to be non-null and to hold a TaggingRuleWrapper in Data. Otherwise
        /// the cast or the member access throws.
        /// </summary>
        public TaggingRuleWrapper SelectedTaggingRule => (TaggingRuleWrapper)SelectedRule.Data;

        public TreeWindowVM TreeNodeViewModel { get; private set; }

        /// <summary>
        /// The nodes are rebuilt first, so that TreeNodesChangeEvent and the published rule order
        /// both reflect the new configuration.
        /// </summary>
        void ChangeTaggingConfiguration(TaggingConfigurationWrapper taggingConfiguration)
        {
            UpdateTreeNodes(taggingConfiguration.Model);

            SmartTagsConfigManager.LastSelectedTaggingConfigName = taggingConfiguration.Name;

            _eventAggregator.GetEvent<TreeNodesChangeEvent>().Publish();

            // Any exception from building or publishing the rule order is swallowed.
            try
            {
                var taggingRules = GetTaggingRulesFromTreeNodes();

                _eventAggregator.GetEvent<TaggingRulesOrderChangeEvent>().Publish(taggingRules);
            }
            catch { }
        }

        /// <summary>
        /// Flattens each node's tabs in node order into their rules. The LINQ query is deferred, so
        /// the tree is read only when a subscriber enumerates it.
        /// </summary>
        private IEnumerable<TaggingRule> GetTaggingRulesFromTreeNodes() =>
            TreeNodeViewModel.TreeNodes.SelectMany(node => node.TabsProvider.Select(tp => (tp as TaggingTreeViewTabViewModel).Rule));

        public void UpdateTreeNodes(TaggingConfiguration configuration)
        {
            // The handler is detached so that the collection being replaced stops publishing order
            // changes. It is attached again only to the new collection.
            TreeNodeViewModel.TreeNodes.CollectionChanged -= TreeNodeOrderChanged;
            var treeNodes = new List<TreeViewNodeProvider>();

            // The key is the string form of Category followed by GroupId. For example, category -1
            // with GroupId 3 gives "-13".
            var rulesByCategory = configuration.TaggingRules.GroupBy(x => x.Category.ToString() + x.GroupId.ToString());

            // GroupBy keeps the order in which each key first appears, so nodes follow the
            // configuration's rule order.
            foreach (var ruleGroup in rulesByCategory)
            {
                var node = CreateTabProvider(ruleGroup);
                treeNodes.Add(node);
            }

            TreeNodeViewModel.TreeNodes = new ObservableCollectionEx<TreeViewNodeProvider>(treeNodes);

            TreeNodeViewModel.TreeNodes.CollectionChanged += TreeNodeOrderChanged;
        }

        /// <summary>
        /// The node takes its name and image from the first rule, gets one tab per rule, and wraps
        /// all rules in Data. Groups from GroupBy are never empty, so the first rule exists.
        /// </summary>
        private TreeViewNodeProvider CreateTabProvider(IEnumerable<TaggingRule> rules)
        {
            IRuleTaggingMeasure firstRule = rules.FirstOrDefault();

            IEnumerable<TaggingTreeViewTabViewModel> treeViewTabProviders = _treeViewTabProviderFactory.CreateTabProviders(rules);

            var tabsProvider = new ObservableCollectionEx<ITreeViewTabProvider>(treeViewTabProviders);

            return new TreeViewNodeProvider(rules.FirstOrDefault().Name, tabsProvider, "")
                {
                    Data = new TaggingRuleWrapper(rules.ToList()),
                    ShowNotificationCircle = false,
                    ImageResourceName = _imagePathProvider.Provide(firstRule)
                };
        }

        public void ReorderTabProviders()
        {
            ReorderTabProviders(1);
        }

        /// <summary>
        /// Builds fresh tab view models from the selected rules and copies them into the bound
        /// collection in place, leaving indexes below startFrom untouched. Example with startFrom
        /// 1, four existing tabs and three new ones: indexes 1 and 2 are replaced, index 3 is
        /// removed and index 0 is kept.
        /// </summary>
        public void ReorderTabProviders(int startFrom = 1)
        {
            var tabsProvider = new ObservableCollectionEx<ITreeViewTabProvider>(_treeViewTabProviderFactory.CreateTabProviders(SelectedTaggingRule.GetRules()));

            for (int i = startFrom; i < tabsProvider.Count; i++)
            {
                if (SelectedRule.TabsProvider.Count > i)
                    SelectedRule.TabsProvider[i] = tabsProvider[i];
                else
                    SelectedRule.TabsProvider.Add(tabsProvider[i]);
            }

            if (tabsProvider.Count < SelectedRule.TabsProvider.Count)
            {
                // Removing from the end keeps the remaining indexes stable during the loop.
                for (int i = SelectedRule.TabsProvider.Count - 1; i >= tabsProvider.Count; i--)
                {
                    SelectedRule.TabsProvider.RemoveAt(i);
                }
            }
        }

        void TreeNodeOrderChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add republishes the order. Remove, Replace, Move and Reset actions are ignored
            // here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var taggingRules = GetTaggingRulesFromTreeNodes();

                _eventAggregator.GetEvent<TaggingRulesOrderChangeEvent>().Publish(taggingRules);
            }
        }

        #region INITIALIZE
        /// <summary>
        /// Called once from the constructor. TreeNodeViewModel exists before the constructor
        /// returns, so UpdateTreeNodes can use it later.
        /// </summary>
        private void Initialize()
        {
            SubscribeEvents();
            InitializeHandlers();

            InitializeTreeNodes();

            InitializeView();
        }

        private void SubscribeEvents()
        {
            _eventAggregator.GetEvent<TaggingConfigurationChangeEvent>().Subscribe(ChangeTaggingConfiguration);
            _eventAggregator.GetEvent<TaggingDetailsOrderChangeEvent>().Subscribe(ReorderTabProviders);
        }

        private void InitializeHandlers()
        {
            PropertyChanged += (s, e) =>
            {
                // The null check skips publishing when the selection is cleared, because
                // SelectedTaggingRule would throw on a null node.
                if (e.PropertyName == "SelectedRule" && SelectedRule != null)
                {
                    _eventAggregator.GetEvent<TaggingRuleChangeEvent>().Publish(SelectedTaggingRule);
                }
            };
        }

        private void InitializeTreeNodes()
        {
            TreeNodeViewModel = new TreeWindowVM();
            TreeNodeViewModel.TreeNodes = new ObservableCollectionEx<TreeViewNodeProvider>();
        }

        private void InitializeView()
        {
            var binding = new System.Windows.Data.Binding();
            binding.Source = this;
            binding.Path = new System.Windows.PropertyPath("SelectedRule");

            // ListBox.SelectedItem binds two-way by default, so a user's selection writes
            // SelectedRule, which triggers the rebind and the publish.
            System.Windows.Data.BindingOperations.SetBinding(View.listBox, ListBox.SelectedItemProperty, binding);
        }
        #endregion
    }
}
