/*
 * Builds the tree of rule nodes shown for one smart-details configuration and keeps the tab images
 * in step with it. The constructor resolves the tree-view filter settings, subscribes
 * SettingsChanged to the configuration's PropertyChanged, and then runs InitTabs once. InitTabs
 * reads each rule list from the configuration and wraps every rule in a tab provider. It passes
 * each list to InitTreeNode, which decides the node's visibility and appends the node to the
 * inherited TreeNodes. After the configuration-group node is added, the whole collection is
 * reordered by the configuration's placement order, and every tab is asked to refresh its images.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.ConfigurationGroup;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Ac.Mui;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using Localization = Ac.Mui.Localization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM
{
    public class ConfigurationTreeWindowVM
        : TreeWindowVM
    {
        private WPF_DOC_HACk _RDOC;
        public WPF_DOC_HACk RDOC
        {
            get
            {
                return this._RDOC;
            }
            set
            {
                this._RDOC = value;
            }
        }
        /// <summary>
        /// Tree-view filter settings read by InitTabs and InitTreeNode; the two-argument
        /// constructor makes sure this field is not null.
        /// </summary>
        private FilterSmartDetailsTreeViewModel _smartDetailsTreeViewSettings;

        public SmartDetailsConfiguration SAS
        {
            get
            {
                return _sas;
            }
            set
            {
                _sas = value;
            }
        }

        /// <summary>
        /// Loads the stored filter settings from the repository and passes them to the two-argument
        /// constructor, which falls back to defaults if the stored value is null.
        /// </summary>
        public ConfigurationTreeWindowVM(SmartDetailsConfiguration sas)
            : this(sas, new FilterSmartDetailsTreeViewModelRepository().Get().Value)
        { }

        /// <summary>
        /// The constructor replaces the initializer's instance before anything reads it, so every
        /// node and tab shares the configuration that was passed in.
        /// </summary>
        SmartDetailsConfiguration _sas = new SmartDetailsConfiguration();

        public ConfigurationTreeWindowVM(
            SmartDetailsConfiguration sas,
            FilterSmartDetailsTreeViewModel filterTreeViewSettings)
        {
            _smartDetailsTreeViewSettings = filterTreeViewSettings;
            // A null settings object is replaced with defaults, so the later reads of
            // HideLineBased and ShowOnlyNodesWithInsertDetails never dereference null.
            if (_smartDetailsTreeViewSettings == null)
            {
                _smartDetailsTreeViewSettings = new FilterSmartDetailsTreeViewModel();
            }

            _sas = sas;
            // Subscribing before InitTabs means any later change to the configuration re-runs
            // SettingsChanged; sas must not be null because it is dereferenced here.
            _sas.PropertyChanged += SettingsChanged;
            InitTabs();
        }

        /// <summary>
        /// Builds one node per rule family in a fixed order and then reorders them. Every family
        /// follows the same pattern: number the rules, wrap them in a tab type, pick the label key
        /// and icon, and hand them to InitTreeNode.
        /// </summary>
        private void InitTabs()
        {
            // Icon folder for ordinary categories. MEP system categories switch to the Mep folder
            // and MEP fitting categories to its Fitting subfolder; every node icon below is
            // resolved against the chosen folder.
            string imageFolder = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tree\";

            bool isMepSystem = ConfigurationsGroupingByCategory.GetMepSystemsCategories().Contains(_sas.ElementCategory);
            bool isFittingCategory = false;

            // The category name is resolved to a built-in category before the fabrication-part
            // test. A true result hides the tabs of several line and point families and also hides
            // the point side and point end nodes.
            bool isFabPart = SmartDetailSupportedCategories.IfFabricationParts(SmartDetailSupportedCategories.GetBuiltInCategoryFromName(_sas.ElementCategory));

            if (isMepSystem)
            {
                imageFolder = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tree\Mep\";

                isFittingCategory = ConfigurationsGroupingByCategory.GetMepSystemsFittingsCategories().Contains(_sas.ElementCategory);

                if (isFittingCategory)
                {
                    imageFolder = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\SmartDetails\Resources\Images\Tree\Mep\Fitting\";
                }
            }

            // For categories listed as swapping end and top, the end-based and height-based nodes
            // exchange their label keys and icons. The rule lists themselves are not swapped, only
            // how they are labelled.
            bool IsStartTopEndBottom = SmartDetailsGlobalSettings.GetSwapEndTopCategoryNames().Contains(_sas.ElementCategory);

            #region HorizontalLineSideRules

            ObservableCollectionEx<ITreeViewTabProvider> HorizontalLineSideRules = new ObservableCollectionEx<ITreeViewTabProvider>();

            int Path1TabIndex = 0;

            foreach (SDRule item in _sas.GetHorizontalLineSideRules())
            {
                // Each rule's SelectedTabIndex is its zero-based position and its caption uses the
                // one-based number, so the third rule gets index 2 and the caption "Detail
                // Priority 3".
                item.SelectedTabIndex = Path1TabIndex;

                HorizontalLineSideRules.Add
                    (
                    new LineSideFacesTabProvider()
                    {
                        Data = item,
                        DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), Path1TabIndex + 1),
                        IsVisible = !isMepSystem
                    }
                    );

                Path1TabIndex++;
            }

            // Line-based nodes are offered only for non-MEP categories and only when the filter
            // settings do not hide line-based nodes; InitTreeNode may still hide them.
            InitTreeNode(HorizontalLineSideRules, imageFolder + "LineSideFacesTree.png", "treenodeLineSideBased", !isMepSystem && !_smartDetailsTreeViewSettings.HideLineBased,
                SmartDetailsTreeNodeType.HorizontalLineSideRules);
            #endregion

            #region LineEndRules
            ObservableCollectionEx<ITreeViewTabProvider> LineEndRules = new ObservableCollectionEx<ITreeViewTabProvider>();

            Path1TabIndex = 0;

            foreach (SDRule item in _sas.GetLineEndRules())
            {
                item.SelectedTabIndex = Path1TabIndex;

                LineEndRules.Add
                    (
                    new LineEndFacesTab()
                    {
                        Data = item,
                        DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), Path1TabIndex + 1),
                        IsVisible = !isFabPart
                    }
                    );

                Path1TabIndex++;
            }

            // Example: with the swap active, the end-rule node gets the top/bottom key and
            // LineTopBottomFacesTree.png, while the height-rule node below takes the end key and
            // the end icon.
            string nodeKey1 = IsStartTopEndBottom
                                ? "treenodeLineTopBottomBased"
                                : "treenodeLineEndBased";

            string imagePath1 = IsStartTopEndBottom
                                ? (imageFolder + "LineTopBottomFacesTree.png")
                                : (imageFolder + "LineEndFacesTree.png");

            InitTreeNode(LineEndRules, imagePath1, nodeKey1, !isMepSystem && !_smartDetailsTreeViewSettings.HideLineBased,
                SmartDetailsTreeNodeType.LineEndRules);
            #endregion

            #region LineHeightRules

            ObservableCollectionEx<ITreeViewTabProvider> LineHeightRules = new ObservableCollectionEx<ITreeViewTabProvider>();

            int LineHeightRulesTabIndex = 0;

            foreach (SDRule item in _sas.GetLineHeightRules())
            {
                item.SelectedTabIndex = LineHeightRulesTabIndex;

                LineHeightRules.Add(
                    new LineTopBottomBasedTab()
                    {
                        Data = item,
                        DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), LineHeightRulesTabIndex + 1),
                        IsVisible = !isFabPart
                    }
                    );

                LineHeightRulesTabIndex++;
            }

            string nodeKey2 = IsStartTopEndBottom
                                ? "treenodeLineEndBased"
                                : "treenodeLineTopBottomBased";

            string imagePath2 = IsStartTopEndBottom
                                ? (imageFolder + "LineEndFacesTree.png")
                                : (imageFolder + "LineTopBottomFacesTree.png");

            InitTreeNode(LineHeightRules, imagePath2, nodeKey2, !isMepSystem && !_smartDetailsTreeViewSettings.HideLineBased,
                SmartDetailsTreeNodeType.LineHeightRules);
            #endregion

            #region LineHeightRulesCopy

            ObservableCollectionEx<ITreeViewTabProvider> LineHeightRulesCopy = new ObservableCollectionEx<ITreeViewTabProvider>();

            int LineHeightRulesCopyTabIndex = 0;

            foreach (SDRule item in _sas.GetLineHeightRulesCopy())
            {
                item.SelectedTabIndex = LineHeightRulesCopyTabIndex;

                // Every copied height rule has its maximal-gap setting switched off before it is
                // shown, overwriting whatever value the configuration held.
                item.ConnTypeSettings.IsEnabledMaximalGap = false;

                LineHeightRulesCopy.Add(
                    new LineTopBottomBasedCopyTab()
                    {
                        Data = item,
                        DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), LineHeightRulesCopyTabIndex + 1)
                    }
                    );

                LineHeightRulesCopyTabIndex++;
            }

            InitTreeNode(LineHeightRulesCopy, imageFolder + "LineTopBottomRotatedFacesTree.png", "treenodeLineTopBottomBasedCopy",
                !isMepSystem && !_smartDetailsTreeViewSettings.HideLineBased,
                SmartDetailsTreeNodeType.LineHeightRulesCopy);
            #endregion

            #region VerticalLineSideRules

            ObservableCollectionEx<ITreeViewTabProvider> VerticalLineSideRules = new ObservableCollectionEx<ITreeViewTabProvider>();

            int line2TabIndex = 0;
            foreach (SDRule item in _sas.GetVerticalLineSideRules())
            {
                item.SelectedTabIndex = line2TabIndex;

                // The caption uses ++line2TabIndex, so the counter advances inside the initializer
                // after SelectedTabIndex has been set. The numbering therefore matches the other
                // families: index 0, caption 1.
                VerticalLineSideRules.Add(
                    new LineVerticalSideFacesTab()
                    {
                        Data = item,
                        DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), ++line2TabIndex),
                        IsVisible = !isFabPart
                    }
                    );
            }

            // Uses the same side-based label key as the horizontal side node, so both nodes show
            // the same localized name and differ only by icon and TAG.
            InitTreeNode(VerticalLineSideRules, imageFolder + "LineVerticalSideFacesTree.png", "treenodeLineSideBased",
                !isMepSystem && !_smartDetailsTreeViewSettings.HideLineBased,
                SmartDetailsTreeNodeType.VerticalLineSideRules);
            #endregion

            #region PointSideRules

            ObservableCollectionEx<ITreeViewTabProvider> PointSideRules = new ObservableCollectionEx<ITreeViewTabProvider>();

            int PointSideRulesTabIndex = 0;

            foreach (SDRule item in _sas.GetPointSideRules())
            {
                item.SelectedTabIndex = PointSideRulesTabIndex;

                PointSideRules.Add(
                    new PointSideFacesTab()
                    {
                        Data = item,
                        DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), PointSideRulesTabIndex + 1),
                        IsVisible = !isFabPart
                    }
                    );

                PointSideRulesTabIndex++;
            }

            // Point side and end nodes are hidden for MEP fittings and fabrication parts,
            // independently of the line-based settings.
            InitTreeNode(PointSideRules, imageFolder + "PointSideFacesTree.png", "treenodePointBasedSideFace",
                !isFittingCategory && !isFabPart,
                SmartDetailsTreeNodeType.PointSideRules);
            #endregion

            #region PointEndRules
            ObservableCollectionEx<ITreeViewTabProvider> PointEndRules = new ObservableCollectionEx<ITreeViewTabProvider>();

            int PointEndRulesTabIndex = 0;

            foreach (SDRule item in _sas.GetPointEndRules())
            {
                item.SelectedTabIndex = PointEndRulesTabIndex;

                PointEndRules.Add(
                    new PointEndFacesTab()
                    {
                        Data = item,
                        DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), PointEndRulesTabIndex + 1),
                        IsVisible = !isFabPart
                    }
                    );

                PointEndRulesTabIndex++;
            }

            string nodeKey3 = IsStartTopEndBottom
                                ? "treenodePointBasedTopBottomFaces"
                                : "treenodePointBasedEndFaces";

            string imagePath3 = IsStartTopEndBottom
                                ? (imageFolder + "PointTopBottomFacesTree.png")
                                : (imageFolder + "PointEndFacesTree.png");

            InitTreeNode(PointEndRules, imagePath3, nodeKey3, !isFittingCategory && !isFabPart, SmartDetailsTreeNodeType.PointEndRules);
            #endregion

            #region PointHeightRules

            ObservableCollectionEx<ITreeViewTabProvider> PointBasedRules = new ObservableCollectionEx<ITreeViewTabProvider>();

            int tabIndex2 = 0;
            // Passing false, false requests the non-split point height rules. These tabs set no
            // IsVisible, and the node is passed as visible in every category, so only the
            // insert-details filter in InitTreeNode can hide it.
            foreach (SDRule item in _sas.GetPointHeightRules(false, false))
            {
                item.SelectedTabIndex = tabIndex2;
                PointBasedRules.Add(new PointBasedTabProvider()
                {
                    Data = item,
                    DisplayName = String.Format("{0} {1}", Localization.GetString("labelDetailPriority", "Detail Priority"), tabIndex2 + 1),
                });

                tabIndex2++;
            }

            string nodeKey4 = IsStartTopEndBottom
                                ? "treenodePointBasedEndFaces"
                                : "treenodePointBasedTopBottomFaces";

            string imagePath4 = IsStartTopEndBottom
                                ? (imageFolder + "PointEndFacesTree.png")
                                : (imageFolder + "PointTopBottomFacesTree.png");

            InitTreeNode(PointBasedRules, imagePath4, nodeKey4, true,
                SmartDetailsTreeNodeType.PointHeightRules);
            #endregion

            #region PointHeightRulesSplit
            // Split rules are listed only for MEP system categories that are not fittings; for
            // every other category this node is not created at all.
            if (isMepSystem && !isFittingCategory)
            {
                ObservableCollectionEx<ITreeViewTabProvider> PointBasedRulesSplit = new ObservableCollectionEx<ITreeViewTabProvider>();

                tabIndex2 = 0;
                foreach (SDRule item in _sas.GetPointHeightRules(true, true))
                {
                    item.SelectedTabIndex = tabIndex2;
                    // Each rule is flagged as a split rule as it is listed. Its caption is the
                    // fixed English text "Split Priority n" rather than a localized string.
                    item.IsSplitRule = true;
                    PointBasedRulesSplit.Add(new PointBasedTabProvider()
                    {
                        Data = item,
                        DisplayName = "Split Priority " + (tabIndex2 + 1).ToString()
                    });

                    tabIndex2++;
                }

                string nodeKey5 = "treenodePointBasedSplitTopBottomFaces";

                string imagePath5 = imageFolder + "PointBasedSplitTree.png";

                // This node carries the same PointHeightRules TAG as the regular point height
                // node.
                InitTreeNode(PointBasedRulesSplit, imagePath5, nodeKey5, true,
                    SmartDetailsTreeNodeType.PointHeightRules);
            }
            #endregion

            #region Configuration Group

            string header = Localization.GetString("globalCaptionConfigurationGroup");
            var conf = new ConfigurationGroupTab
            {
                Data = new ConfigurationGroupVm(_sas.ConfigurationGroup, ConfigurationsGroupRepository.GetRepository())
            };
            // The configuration-group node is built directly rather than through InitTreeNode. It
            // therefore bypasses the insert-details filter, does not set Data, and holds a single
            // tab that edits the configuration's group assignment.
            var configurationGroup = new TreeViewNodeProvider(header, new ObservableCollectionEx<ITreeViewTabProvider> { conf}, header)
            {
                ImageResourceName = imageFolder + "ConfigGroupTree.png",
                TextBlockWidth = 85,
                TAG = SmartDetailsTreeNodeType.ConfigurationGroup.ToString()
            };

            // Appended last, so before reordering it sits after every rule node.
            TreeNodes.Add(configurationGroup);

            #endregion

            // Reordering must run after every node has been added, because Reorder takes the
            // complete collection and its result replaces TreeNodes in the configuration's
            // placement order.
            TreeNodes = new SmartDetailsTreeNodesDragDropReorderer(_sas.PlacementOrder).Reorder(TreeNodes);

            // Called once with null arguments, which SettingsChanged never reads, so every tab
            // renders its images for the initial configuration without waiting for a property
            // change.
            SettingsChanged(null, null);
        }

        /// <summary>
        /// Appends one rule node to TreeNodes, so the order of calls in InitTabs becomes the
        /// default node order before reordering.
        /// </summary>
        void InitTreeNode(ObservableCollectionEx<ITreeViewTabProvider> rules,
            string imagePath, 
            string displaNameKey,
            bool isVisible,
            SmartDetailsTreeNodeType treeNodeType)
        {
            // When only nodes that insert details are wanted, an otherwise visible node stays
            // visible only if at least one of its rules has InsertDetails set. An empty rule list,
            // or one whose tab data are not SDRule, hides the node; a node already passed as
            // hidden is never made visible.
            if (_smartDetailsTreeViewSettings.ShowOnlyNodesWithInsertDetails && isVisible)
            {
                isVisible = rules.Select(x => x.Data as SDRule)
                    .Where(x => x != null)
                    .Any(x => x.DetailSettings.InsertDetails);
            }

            var name = Localization.GetString(displaNameKey);

            // Data points every rule node at the same configuration, and TAG holds the enum name
            // that identifies the node type.
            var treeNode = new TreeViewNodeProvider(name, rules, name)
            {
                ImageResourceName = imagePath,
                TextBlockWidth = 85,
                Data = _sas,
                IsVisible = isVisible,
                TAG = treeNodeType.ToString()
            };

            TreeNodes.Add(treeNode);
        }

        /// <summary>
        /// Refreshes every tab of every node by calling a public method named RefreshTabImages with
        /// the current configuration. The method is found by reflection, so tab types without it
        /// are skipped.
        /// </summary>
        public void SettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // The outer try swallows failures while walking the nodes themselves, so a
            // configuration change never throws out of this handler.
            try
            {
                foreach (var treeNode in TreeNodes)
                {
                    foreach (var tabProvider in treeNode.TabsProvider)
                    {
                        // Each tab has its own try, so a failure in one tab is swallowed and the
                        // rest still refresh; this covers an ambiguous overload match as well as
                        // an exception thrown by the method.
                        try
                        {
                            var mi = tabProvider.GetType().GetMethod("RefreshTabImages");
                            if (mi != null)
                            {
                                mi.Invoke(tabProvider, new object[] { SAS });
                            }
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
