/*
 * Makes the tabs of a tree-configuration window reorderable by drag and drop, and writes each new
 * tab order back into the numbered rule slots of a smart-details configuration. The constructor
 * registers the instance as the drop handler of the window's tab control. After the library's
 * default drop has moved the tab in the bound collection, Drop reads the reordered collection and
 * uses the first tab's data object to find which rule family the tabs hold. It then hands off to a
 * per-family method that stores the tab at index n in slot n+1. A static helper maps a rule object
 * to one of eight rule types.
 */
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM
{
    /// <summary>
    /// Extends the GongSolutions default drop handler, so the item move itself is done by the base
    /// class and this class only adds the configuration update afterwards.
    /// </summary>
    public class SmartDetailsTabDragDrop : DefaultDropHandler
    {
        /// <summary>
        /// Window whose tc tab control is both drag source and drop target; its Nodes view model
        /// supplies the configuration that gets reordered.
        /// </summary>
        private readonly TreeConfigMainWindow _window;

        /// <summary>
        /// Wiring happens in the constructor, so creating an instance is enough to make the tabs
        /// draggable; no further call is needed.
        /// </summary>
        public SmartDetailsTabDragDrop(TreeConfigMainWindow window)
        {
            _window = window;
            EnableTabsDragDrop();
        }

        /// <summary>
        /// Sets the GongSolutions attached properties on tc: drag source, drop target, and this
        /// instance as handler, which routes every drop on the tab control into the Drop override
        /// below.
        /// </summary>
        private void EnableTabsDragDrop()
        {
            DragDrop.SetIsDragSource(_window.tc, true);
            DragDrop.SetIsDropTarget(_window.tc, true);
            DragDrop.SetDropHandler(_window.tc, this);
        }

        /// <summary>
        /// Runs on every drop onto the tab control, including drops that leave the order unchanged;
        /// the slots are then rewritten with the same objects.
        /// </summary>
        public override void Drop(IDropInfo dropInfo)
        {
            // Must run first: the default handler moves the item inside the bound collection, so
            // the order read below is already the new one.
            base.Drop(dropInfo);
            try
            {
                // The as casts yield null when ItemsSource or Nodes has a different type or is
                // unset, and the null check then skips reordering entirely.
                var tabViewModels = _window.tc.ItemsSource as ObservableCollection<ITreeViewTabProvider>;
                var sdc = (_window.Nodes as ConfigurationTreeWindowVM)?.SAS;
                if (sdc != null && tabViewModels != null)
                {
                    // All tabs in one control are taken to belong to one rule family, so the first
                    // tab's data is enough to identify it. An empty collection throws here, and
                    // the catch below swallows it, so nothing in the configuration changes.
                    object anyTabInTreeNode = tabViewModels[0].Data;
                    OrderConfigurationByViewModels(sdc, anyTabInTreeNode, tabViewModels);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Finds the rule family by looking the data object up in each of the configuration's rule
        /// lists, comparing object identity. The checks are independent ifs rather than else-ifs,
        /// so if the same object were in more than one list, every matching family would be
        /// rewritten from the same tab order.
        /// </summary>
        private void OrderConfigurationByViewModels(SmartDetailsConfiguration smartDetailsConfiguration, object anyTabInTreeNode,
            ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            if (smartDetailsConfiguration.GetPointSideRules().Any(r => r == anyTabInTreeNode))
                OrderPointSideRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            if (smartDetailsConfiguration.GetPointEndRules().Any(r => r == anyTabInTreeNode))
                OrderPointEndRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            // Both height lookups hold PointBased objects, so the type cannot tell the plain list
            // from the split list; only membership in the list returned for (false, false) or
            // (true, true) decides which slot set is written.
            if (smartDetailsConfiguration.GetPointHeightRules(false, false).Any(r => r == anyTabInTreeNode))
                OrderPointHeightRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            if (smartDetailsConfiguration.GetPointHeightRules(true, true).Any(r => r == anyTabInTreeNode))
                OrderPointHeightSplitRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            if (smartDetailsConfiguration.GetHorizontalLineSideRules().Any(r => r == anyTabInTreeNode))
                OrderHorizontalLineSideRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            if (smartDetailsConfiguration.GetLineEndRules().Any(r => r == anyTabInTreeNode))
                OrderLineEndRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            if (smartDetailsConfiguration.GetLineHeightRules().Any(r => r == anyTabInTreeNode))
                OrderLineHeightRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            if (smartDetailsConfiguration.GetLineHeightRulesCopy().Any(r => r == anyTabInTreeNode))
                OrderLineHeightRulesCopyByViewModelOrder(smartDetailsConfiguration, tabViewModels);
            if (smartDetailsConfiguration.GetVerticalLineSideRules().Any(r => r == anyTabInTreeNode))
                OrderVerticalLineSideRulesByViewModelOrder(smartDetailsConfiguration, tabViewModels);
        }


        /// <summary>
        /// Writes tabs into the ten point-side slots by position: tab index 0 goes to
        /// PointSideFaces, index 1 to PointSideFaces2, and so on. For example, with tabs [C, A, B]
        /// the result is PointSideFaces = C, PointSideFaces2 = A, PointSideFaces3 = B, while slots
        /// 4 to 10 keep their old values. Tabs past the tenth are not written. A tab whose data is
        /// not PointSideFaces throws at its cast; the catch stops the loop there, leaving earlier
        /// slots updated and later ones unchanged.
        /// </summary>
        private void OrderPointSideRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.PointSideFaces = (PointSideFaces)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.PointSideFaces2 = (PointSideFaces)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.PointSideFaces3 = (PointSideFaces)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.PointSideFaces4 = (PointSideFaces)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.PointSideFaces5 = (PointSideFaces)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.PointSideFaces6 = (PointSideFaces)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.PointSideFaces7 = (PointSideFaces)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.PointSideFaces8 = (PointSideFaces)tabViewModels[7].Data;
                if (tabViewModels.Count > 8)
                    sdc.PointSideFaces9 = (PointSideFaces)tabViewModels[8].Data;
                if (tabViewModels.Count > 9)
                    sdc.PointSideFaces10 = (PointSideFaces)tabViewModels[9].Data;
            }
            catch { }
        }

        /// <summary>
        /// Same positional mapping for the ten point-end slots. For example, 12 tabs fill
        /// PointEndFaces to PointEndFaces10 and drop tabs 11 and 12, while 3 tabs fill only the
        /// first three slots. A failed cast ends the assignments at that slot.
        /// </summary>
        private void OrderPointEndRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.PointEndFaces = (PointEndFaces)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.PointEndFaces2 = (PointEndFaces)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.PointEndFaces3 = (PointEndFaces)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.PointEndFaces4 = (PointEndFaces)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.PointEndFaces5 = (PointEndFaces)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.PointEndFaces6 = (PointEndFaces)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.PointEndFaces7 = (PointEndFaces)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.PointEndFaces8 = (PointEndFaces)tabViewModels[7].Data;
                if (tabViewModels.Count > 8)
                    sdc.PointEndFaces9 = (PointEndFaces)tabViewModels[8].Data;
                if (tabViewModels.Count > 9)
                    sdc.PointEndFaces10 = (PointEndFaces)tabViewModels[9].Data;
            }
            catch { }
        }

        /// <summary>
        /// Positional mapping onto the ten PointBased slots of the plain height list. The split
        /// list has its own slots in the next method, even though it uses the same PointBased type.
        /// </summary>
        private void OrderPointHeightRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.PointBased = (PointBased)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.PointBased2 = (PointBased)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.PointBased3 = (PointBased)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.PointBased4 = (PointBased)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.PointBased5 = (PointBased)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.PointBased6 = (PointBased)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.PointBased7 = (PointBased)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.PointBased8 = (PointBased)tabViewModels[7].Data;
                if (tabViewModels.Count > 8)
                    sdc.PointBased9 = (PointBased)tabViewModels[8].Data;
                if (tabViewModels.Count > 9)
                    sdc.PointBased10 = (PointBased)tabViewModels[9].Data;
            }
            catch { }
        }

        /// <summary>
        /// Only eight split slots exist, so with ten tabs, indexes 0 to 7 go to PointBasedSplit
        /// through PointBasedSplit8 and the last two tabs are not stored.
        /// </summary>
        private void OrderPointHeightSplitRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.PointBasedSplit = (PointBased)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.PointBasedSplit2 = (PointBased)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.PointBasedSplit3 = (PointBased)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.PointBasedSplit4 = (PointBased)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.PointBasedSplit5 = (PointBased)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.PointBasedSplit6 = (PointBased)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.PointBasedSplit7 = (PointBased)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.PointBasedSplit8 = (PointBased)tabViewModels[7].Data;
            }
            catch { }
        }

        /// <summary>
        /// The horizontal side family is stored in the LineSideFaces slots, not in slots with
        /// "Horizontal" in their names; eight positions, mapped by tab index.
        /// </summary>
        private void OrderHorizontalLineSideRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.LineSideFaces = (LineSideFaces)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.LineSideFaces2 = (LineSideFaces)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.LineSideFaces3 = (LineSideFaces)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.LineSideFaces4 = (LineSideFaces)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.LineSideFaces5 = (LineSideFaces)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.LineSideFaces6 = (LineSideFaces)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.LineSideFaces7 = (LineSideFaces)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.LineSideFaces8 = (LineSideFaces)tabViewModels[7].Data;
            }
            catch { }
        }

        /// <summary>
        /// Eight line-end slots filled by tab position. A shorter tab list leaves the higher slots
        /// as they were, and any tab after the eighth is ignored.
        /// </summary>
        private void OrderLineEndRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.LineEndFaces = (LineEndFaces)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.LineEndFaces2 = (LineEndFaces)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.LineEndFaces3 = (LineEndFaces)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.LineEndFaces4 = (LineEndFaces)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.LineEndFaces5 = (LineEndFaces)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.LineEndFaces6 = (LineEndFaces)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.LineEndFaces7 = (LineEndFaces)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.LineEndFaces8 = (LineEndFaces)tabViewModels[7].Data;
            }
            catch { }
        }

        /// <summary>
        /// Eight LineTopBottomBased slots filled by tab position; this is the family matched
        /// through GetLineHeightRules.
        /// </summary>
        private void OrderLineHeightRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.LineTopBottomBased = (LineTopBottomBased)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.LineTopBottomBased2 = (LineTopBottomBased)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.LineTopBottomBased3 = (LineTopBottomBased)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.LineTopBottomBased4 = (LineTopBottomBased)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.LineTopBottomBased5 = (LineTopBottomBased)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.LineTopBottomBased6 = (LineTopBottomBased)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.LineTopBottomBased7 = (LineTopBottomBased)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.LineTopBottomBased8 = (LineTopBottomBased)tabViewModels[7].Data;
            }
            catch { }
        }

        /// <summary>
        /// Eight LineTopBottomBasedCopy slots, matched through GetLineHeightRulesCopy. The cast
        /// uses the Copy type, so a tab holding a plain LineTopBottomBased fails here and is
        /// caught.
        /// </summary>
        private void OrderLineHeightRulesCopyByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.LineTopBottomBasedCopy = (LineTopBottomBasedCopy)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.LineTopBottomBasedCopy2 = (LineTopBottomBasedCopy)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.LineTopBottomBasedCopy3 = (LineTopBottomBasedCopy)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.LineTopBottomBasedCopy4 = (LineTopBottomBasedCopy)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.LineTopBottomBasedCopy5 = (LineTopBottomBasedCopy)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.LineTopBottomBasedCopy6 = (LineTopBottomBasedCopy)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.LineTopBottomBasedCopy7 = (LineTopBottomBasedCopy)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.LineTopBottomBasedCopy8 = (LineTopBottomBasedCopy)tabViewModels[7].Data;
            }
            catch { }
        }

        /// <summary>
        /// The vertical side family maps onto the eight LineVerticalSideFaces slots by tab
        /// position, following the same pattern as the other families.
        /// </summary>
        private void OrderVerticalLineSideRulesByViewModelOrder(SmartDetailsConfiguration sdc, ObservableCollection<ITreeViewTabProvider> tabViewModels)
        {
            try
            {
                if (tabViewModels.Count > 0)
                    sdc.LineVerticalSideFaces = (LineVerticalSideFaces)tabViewModels[0].Data;
                if (tabViewModels.Count > 1)
                    sdc.LineVerticalSideFaces2 = (LineVerticalSideFaces)tabViewModels[1].Data;
                if (tabViewModels.Count > 2)
                    sdc.LineVerticalSideFaces3 = (LineVerticalSideFaces)tabViewModels[2].Data;
                if (tabViewModels.Count > 3)
                    sdc.LineVerticalSideFaces4 = (LineVerticalSideFaces)tabViewModels[3].Data;
                if (tabViewModels.Count > 4)
                    sdc.LineVerticalSideFaces5 = (LineVerticalSideFaces)tabViewModels[4].Data;
                if (tabViewModels.Count > 5)
                    sdc.LineVerticalSideFaces6 = (LineVerticalSideFaces)tabViewModels[5].Data;
                if (tabViewModels.Count > 6)
                    sdc.LineVerticalSideFaces7 = (LineVerticalSideFaces)tabViewModels[6].Data;
                if (tabViewModels.Count > 7)
                    sdc.LineVerticalSideFaces8 = (LineVerticalSideFaces)tabViewModels[7].Data;
            }
            catch { }
        }

        /// <summary>
        /// Returns the first listed type that the rule is an instance of, checked top to bottom. A
        /// rule derived from one of these types therefore reports that listed type, and the check
        /// order decides the result when a rule matches more than one. A null rule, or one matching
        /// none of the types, makes every is test false and returns null.
        /// </summary>
        public static Type GetTypeForRuleComparison(SDRule rule)
        {
            if (rule is PointSideFaces)
                return typeof(PointSideFaces);
            else if (rule is PointEndFaces)
                return typeof(PointEndFaces);
            else if (rule is PointBased)
                return typeof(PointBased);
            else if (rule is LineSideFaces)
                return typeof(LineSideFaces);
            else if (rule is LineEndFaces)
                return typeof(LineEndFaces);
            else if (rule is LineTopBottomBased)
                return typeof(LineTopBottomBased);
            else if (rule is LineTopBottomBasedCopy)
                return typeof(LineTopBottomBasedCopy);
            else if (rule is LineVerticalSideFaces)
                return typeof(LineVerticalSideFaces);
            else return default;
        }
    }
}
