/*
 * Reorders tree nodes to match a saved placement order, saves a dragged order back into a
 * configuration, and keeps each rule's SelectedTreeNodeIndex equal to its node's position. Nodes
 * and order entries are matched by comparing a node's TAG with the name of a
 * SmartDetailsTreeNodeType value. Both Reorder and SavePlacementOrder finish by renumbering the
 * rules, and GetTreeNodeIndexFromSingleRule reads those numbers back through a configuration's
 * matching rule. Most methods swallow exceptions, so a failure leaves collections and indexes as
 * far as they got.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class SmartDetailsTreeNodesDragDropReorderer
    {
        private readonly SmartDetailsPlacementOrder _placementOrder;

        public SmartDetailsTreeNodesDragDropReorderer(
            SmartDetailsPlacementOrder placementOrder)
        {
            // The order is not copied; Reorder may initialise it in place.
            _placementOrder = placementOrder;
        }
        public static void EnableDragDropOrdering(UIElement tree)
        {
            // Uses the GongSolutions attached properties so the same element can both start and
            // accept drags.
            DragDrop.SetIsDragSource(tree, true);
            DragDrop.SetIsDropTarget(tree, true);
        }

        public ObservableCollectionEx<TreeViewNodeProvider> Reorder(ObservableCollectionEx<TreeViewNodeProvider> treeNodes)
        {
            // Makes sure Order is non-null, filling it with the default order when unset.
            _placementOrder.Init();
            var orderedList = treeNodes.ToList();
            var ordered = new ObservableCollectionEx<TreeViewNodeProvider>();
            foreach (var item in _placementOrder.Order)
            {
                // Takes the first remaining node whose TAG equals the enum name; since matched
                // nodes are removed, a type listed twice only matches a second node with the same
                // TAG.
                var index = orderedList.FindIndex(x => x.TAG == item.ToString());
                if (index == EndIndexConst)
                    continue;

                ordered.Add(orderedList[index]);
                orderedList.RemoveAt(index);
            }

            // Nodes whose TAG matches no order entry keep their original relative order after the
            // ordered ones, e.g. order [A,B,C] with nodes [C,X,A] gives [A,C,X].
            orderedList.ForEach(x => ordered.Add(x));

            // Indexes are assigned from the reordered result, not from the original collection
            // order.
            SetTreeNodeIndex(ordered);

            return ordered;
        }

        public static void SavePlacementOrder(ObservableCollectionEx<TreeViewNodeProvider> treeNodes, 
            SmartDetailsConfiguration configuration)
        {
            try
            {
                if (treeNodes != null && configuration != null)
                {
                    // Nodes with blank TAGs, or TAGs that Enum.TryParse cannot read, are left out
                    // of the saved order.
                    var order = new List<SmartDetailsTreeNodeType>();

                    foreach (var item in treeNodes)
                    {
                        if (!string.IsNullOrWhiteSpace(item.TAG))
                        {
                            if (Enum.TryParse<SmartDetailsTreeNodeType>(item.TAG, out var type))
                            {
                                order.Add(type);
                            }
                        }
                    }

                    var def = SmartDetailsPlacementOrder.GetDefaultOrder();
                    // Default types missing from the tree are appended in default order, e.g. tree
                    // [PointEndRules, LineEndRules] becomes those two followed by the other seven
                    // defaults.
                    order.AddRange(def.Where(x => order.All(y => x != y)));
                    // Removes repeats caused by nodes sharing a TAG, keeping the first position of
                    // each type.
                    order = order.Distinct().ToList();

                    configuration.PlacementOrder.Order = order;
                    // Renumbers the rules by their current tree positions so they agree with the
                    // saved order.
                    SetTreeNodeIndex(treeNodes);
                }
            }
            catch { }
        }

        private static void SetTreeNodeIndex(ObservableCollectionEx<TreeViewNodeProvider> treeNodes)
        {
            try
            {
                // The counter advances for every node, including nodes without tabs, so an index
                // is always the node's position in the collection.
                var index = 0;
                foreach (var item in treeNodes)
                {
                    var tabs = item.TabsProvider;
                    if (tabs != null)
                    {
                        foreach (var tab in tabs)
                        {
                            if (tab.Data is SDRule sdRule)
                            {
                                // Every SDRule tab under one node receives that node's index.
                                sdRule.SelectedTreeNodeIndex = index;
                            }
                        }
                    }
                    index++;
                }
            }
            catch { }
        }

        public static int GetTreeNodeIndexFromSingleRule(SDRule modifyOneRule, SmartDetailsConfiguration configuration)
        {
            try
            {
                var modifyOneRuleType = modifyOneRule.GetType();

                // First looks for a configuration rule of exactly the same runtime type.
                var sameRuleType = configuration.GetAllConfigRules().FirstOrDefault(x => x.GetType() == modifyOneRuleType);
                if (sameRuleType == null)
                {
                    // If there is no exact match, both sides are mapped through
                    // GetTypeForRuleComparison and compared again.
                    modifyOneRuleType = SmartDetailsTabDragDrop.GetTypeForRuleComparison(modifyOneRule);
                    sameRuleType = configuration.GetAllConfigRules().FirstOrDefault(x => SmartDetailsTabDragDrop.GetTypeForRuleComparison(x) == modifyOneRuleType);
                }

                if (sameRuleType != null)
                {
                    return sameRuleType.SelectedTreeNodeIndex;
                }
            }
            catch { }
            // Used when no matching rule is found or any step throws: the rule's own stored index.
            return modifyOneRule.SelectedTreeNodeIndex;
        }

        /// <summary>
        /// The value List.FindIndex returns when no element matches.
        /// </summary>
        const int EndIndexConst = -1;
    }
}
