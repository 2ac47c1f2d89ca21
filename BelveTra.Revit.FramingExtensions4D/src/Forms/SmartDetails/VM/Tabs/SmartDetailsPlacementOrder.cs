/*
 * Stores the sequence in which tree node types are placed. It falls back to a fixed nine-entry
 * default when no order has been set.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    public class SmartDetailsPlacementOrder
    {
        /// <summary>
        /// Stays null until Init runs or a caller assigns a list.
        /// </summary>
        private List<SmartDetailsTreeNodeType> _order;

        public List<SmartDetailsTreeNodeType> Order
        {
            get => _order;
            set => _order = value;
        }

        public SmartDetailsPlacementOrder()
        {
        }

        public static List<SmartDetailsTreeNodeType> GetDefaultOrder()
        {
            // A new list is built on every call, so callers may change the result freely.
            return new List<SmartDetailsTreeNodeType>
            {
                SmartDetailsTreeNodeType.HorizontalLineSideRules,
                SmartDetailsTreeNodeType.LineEndRules,
                SmartDetailsTreeNodeType.LineHeightRules,
                SmartDetailsTreeNodeType.LineHeightRulesCopy,
                SmartDetailsTreeNodeType.VerticalLineSideRules,
                SmartDetailsTreeNodeType.PointSideRules,
                SmartDetailsTreeNodeType.PointEndRules,
                SmartDetailsTreeNodeType.PointHeightRules,
                SmartDetailsTreeNodeType.ConfigurationGroup,
            };
        }

        public void Init()
        {
            // Only a null order is replaced, so an empty but non-null list stays empty.
            if (Order == null)
            {
                Order = GetDefaultOrder();
            }
        }
    }
}
