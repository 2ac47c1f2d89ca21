/*
 * Filters the align-type choices a WPF combo box offers for one join item, based on where that
 * item sits in its parent connection's item list, and corrects the item's stored align type when
 * its current choice is no longer offered. Convert reads the enum members, the item, its parent
 * and the combo box from the multi-binding values. It asks the three static CanHave checks what
 * the neighbouring items allow and strips the disallowed members. It then writes any fallback both
 * to the item's definition and to the combo's SelectedValue. The static checks only read the item
 * list, so they can be called elsewhere with any index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.Windows.Data;
using static BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions.MultilangEnumerationExtension;
using System.Windows.Markup;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.UserControls
{
    public class AllignTypeMultiBindingConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Expected binding slots: 0 is the full EnumerationMember array, 1 the edited
                // item, 2 its parent connection and 4 the combo box showing the choices.
                var baseItems = values[0] as EnumerationMember[];
                var allAllignTypes = baseItems.ToList();
                var parentCollection = values[2] as CustomConnectionBaseBase;
                var item = values[1] as CustomJoinItemWithType;

                // Index stays -1 when the item is not in the parent's Items; then the unfiltered
                // members are returned and nothing is corrected.
                int index = -1;
                for (int i = 0; i < parentCollection.Items.Count; i++)
                {
                    if (parentCollection.Items[i] == item)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                {
                    var valuesToHide = new List<JoinItemAllignType>();

                    bool canHaveNone = CanHaveNone(parentCollection.Items, index);
                    bool canHaveAttachToPrevious = CanHaveAttachToPrevious(parentCollection.Items, index);
                    bool canHaveAttachToNext = CanHaveAttachToNext(parentCollection.Items, index);
                    // Core-joining choices are offered only for L and free-L connection types.
                    bool canUseCoreJoining = WallJoinTypeUtils.IsFreeLJoin(parentCollection.Identity.ConnectionType) || WallJoinTypeUtils.IsLJoin(parentCollection.Identity.ConnectionType);

                    if (!canHaveAttachToNext)
                    {
                        valuesToHide.Add(JoinItemAllignType.AttachToNext);
                    }
                    if (!canHaveAttachToPrevious)
                    {
                        valuesToHide.Add(JoinItemAllignType.AttachToPrevious);
                        // JoinWithPrevious is hidden under the same condition as AttachToPrevious,
                        // and the correction further down treats both alike.
                        valuesToHide.Add(JoinItemAllignType.JoinWithPrevious);
                    }
                    if (!CanHaveNone(parentCollection.Items, index))
                    {
                        valuesToHide.Add(JoinItemAllignType.None);
                    }

                    if (!canUseCoreJoining)
                    {
                        valuesToHide.Add(JoinItemAllignType.JoinCoreInside);
                        valuesToHide.Add(JoinItemAllignType.JoinWithCoreOutside);
                    }

                    RemoveValues(allAllignTypes, valuesToHide);

                    ComboBox currentCombo = (ComboBox)values[4];
                    // When the current value was just hidden, an allowed fallback is written to
                    // the model and mirrored in the combo box; if no fallback is allowed the value
                    // is left as it is. Each fallback is one the later blocks accept, so the three
                    // blocks never undo each other's change.
                    if (!canHaveNone && item.JoinItemDefinition.AllignType == JoinItemAllignType.None)
                    {
                        if (canHaveAttachToPrevious)
                        {
                            item.JoinItemDefinition.AllignType = JoinItemAllignType.AttachToPrevious;
                            currentCombo.SelectedValue = JoinItemAllignType.AttachToPrevious;
                        }
                        else if (canHaveAttachToNext)
                        {
                            item.JoinItemDefinition.AllignType = JoinItemAllignType.AttachToNext;
                            currentCombo.SelectedValue = JoinItemAllignType.AttachToNext;
                        }
                    }

                    if (!canHaveAttachToNext && item.JoinItemDefinition.AllignType == JoinItemAllignType.AttachToNext)
                    {
                        if (canHaveNone)
                        {
                            item.JoinItemDefinition.AllignType = JoinItemAllignType.None;
                            currentCombo.SelectedValue = JoinItemAllignType.None;
                        }
                        else if (canHaveAttachToPrevious)
                        {
                            item.JoinItemDefinition.AllignType = JoinItemAllignType.AttachToPrevious;
                            currentCombo.SelectedValue = JoinItemAllignType.AttachToPrevious;
                        }
                    }

                    if (!canHaveAttachToPrevious && (item.JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithPrevious
                        || item.JoinItemDefinition.AllignType == JoinItemAllignType.AttachToPrevious))
                    {
                        if (canHaveNone)
                        {
                            item.JoinItemDefinition.AllignType = JoinItemAllignType.None;
                            currentCombo.SelectedValue = JoinItemAllignType.None;
                        }
                        else if (canHaveAttachToNext)
                        {
                            item.JoinItemDefinition.AllignType = JoinItemAllignType.AttachToNext;
                            currentCombo.SelectedValue = JoinItemAllignType.AttachToNext;
                        }
                    }
                }

                return allAllignTypes.ToArray();
            }
            catch
            {

            }
            // Any exception, for example a missing or mistyped binding value, falls back to the
            // unfiltered input.
            return values[0];
        }

        /// <summary>
        /// The first item can never attach to a previous one. A Standart-position item always can;
        /// any other needs an earlier item with the same position. For example, positions [Center,
        /// Standart, Center] at index 2 match index 0, so the result is true.
        /// </summary>
        public static bool CanHaveAttachToPrevious(ObservableCollectionEx<CustomJoinItemWithType> joinDefinitionItems, int currentIndex)
        {
            if (currentIndex == 0)
            {
                return false;
            }
            else if (joinDefinitionItems[currentIndex].JoinItemDefinition.Position == JoinItemPossition.Standart)
            {
                return true;
            }
            else
            {
                for (int i = currentIndex - 1; i >= 0; i--)
                {
                    if (joinDefinitionItems[i].JoinItemDefinition.Position == joinDefinitionItems[currentIndex].JoinItemDefinition.Position)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The last item has no next item. If the next item is not Standart the answer is true. If
        /// it is Standart, attaching is allowed only when that item itself attaches to its next,
        /// checked recursively down the chain. Example: [X, Standart AttachToNext, Standart None]
        /// at index 0 recurses to index 1, whose next item is None, so the result is false.
        /// </summary>
        public static bool CanHaveAttachToNext(ObservableCollectionEx<CustomJoinItemWithType> joinDefinitionItems, int currentIndex)
        {
            if (currentIndex == joinDefinitionItems.Count - 1)
            {
                return false;
            }
            else if (
                joinDefinitionItems[currentIndex + 1].JoinItemDefinition.Position == JoinItemPossition.Standart
                && joinDefinitionItems[currentIndex + 1].JoinItemDefinition.Position == JoinItemPossition.Standart
                )
            {
                bool currentItemIsParralel = joinDefinitionItems[currentIndex + 1].JoinItemDefinition.AllignType == JoinItemAllignType.AttachToPrevious
                    || joinDefinitionItems[currentIndex + 1].JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithPrevious;
                if (currentItemIsParralel)
                {
                    return false;
                }
                else if (joinDefinitionItems[currentIndex + 1].JoinItemDefinition.AllignType == JoinItemAllignType.AttachToNext)
                {
                    return CanHaveAttachToNext(joinDefinitionItems, currentIndex + 1);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// None is allowed for the first item and for every non-Standart item; a Standart item
        /// after the first must align to a neighbour.
        /// </summary>
        public static bool CanHaveNone(ObservableCollectionEx<CustomJoinItemWithType> joinDefinitionItems, int currentIndex)
        {
            if (currentIndex == 0 || joinDefinitionItems[currentIndex].JoinItemDefinition.Position != JoinItemPossition.Standart)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries not yet visited. Members are matched
        /// by parsing the text of Value as an align-type name, and members that don't parse are
        /// kept.
        /// </summary>
        private static void RemoveValues(List<EnumerationMember> allAllignTypes, List<JoinItemAllignType> removeItems)
        {
            for (int i = allAllignTypes.Count - 1; i >= 0; i--)
            {
                JoinItemAllignType currentAllignType;
                if (Enum.TryParse(allAllignTypes[i].Value.ToString(), out currentAllignType))
                {
                    if (removeItems.Contains(currentAllignType))
                    {
                        allAllignTypes.RemoveAt(i);
                    }
                }
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not implemented");
        }

        /// <summary>
        /// Returning the instance lets XAML use the converter inline as a markup extension without
        /// declaring it as a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
