/*
 * Records where each drawn group of join items ended so that a later group can be placed against
 * the most recent group on the same side. One pair of classes works with WPF Points for drawing on
 * a grid, and the other works with Revit XYZ points for analysis. After a group is drawn,
 * OnGroupDrawEnd must be called to store its top corners. GetLast then scans those records from
 * the newest back and picks an anchor corner from the align type and the draw direction. For
 * positions that are not external or internal sides, GetLast returns the default point unchanged.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    /// <summary>
    /// Records are kept in draw order; GetLast depends on this order to find the newest match.
    /// </summary>
    public class CustomJoinDrawInfo
    {
        public List<CustomJoinItemDrawInfo> Groups { get; set; } = new List<CustomJoinItemDrawInfo>();

        public void OnGroupDrawEnd(Point groupTopLeft, Point groupTopRight, BeamItemOnGrid item)
        {
            Groups.Add(new CustomJoinItemDrawInfo(groupTopLeft, groupTopRight, item));
        }

        public Point GetLast(BeamItemOnGrid item, Point defaultPoint, double dimensionInXAxis)
        {
            return GetLast(item.Position, item.GroupAlignType, defaultPoint, dimensionInXAxis);
        }

        /// <summary>
        /// Only groups at the same position count, and groups aligned AttachToNext are skipped, so
        /// the anchor is always a group that closes its own run.
        /// </summary>
        public Point GetLast(JoinItemPossition position, JoinItemAllignType alignType, Point defaultPoint, double dimensionInXAxis)
        {
            Point r = defaultPoint;

            if (position.IsExternalInternalSide())
            {
                // The scan runs backwards so that the newest matching group wins; with no match
                // the default point is returned.
                for (int i  = Groups.Count - 1; i >= 0; i--)
                {
                    if(Groups[i].CustomItem.Position == position &&
                            Groups[i].CustomItem.AllignType != JoinItemAllignType.AttachToNext)
                    {
                        if (alignType == JoinItemAllignType.JoinWithPrevious)
                        {
                            r = Groups[i].GroupTopLeft;
                        }
                        else
                        {
                            r = Groups[i].GroupTopRight;
                        }

                        // When drawing to the right the corners swap, and the result moves left by
                        // the item width. Example: a non-joining item with a stored top-left of
                        // (10,5), width 3 and default Y 20 gives (7,20).
                        if(position.BeamDrawDirectionIsToRight())
                        {
                            if (alignType == JoinItemAllignType.JoinWithPrevious)
                            {
                                r = Groups[i].GroupTopRight;
                            }
                            else
                            {
                                r = Groups[i].GroupTopLeft;
                            }
                            r.X -= dimensionInXAxis;
                        }
                        // Only X comes from the stored group, and Y stays on the caller's row;
                        // Point is a struct, so the stored corners are not changed.
                        r.Y = defaultPoint.Y;
                        break;
                    }
                }
            }
            return r;
        }
    }

    /// <summary>
    /// Top corners of one drawn group, plus the grid item that started it, which GetLast uses for
    /// its position and align type.
    /// </summary>
    public class CustomJoinItemDrawInfo
    {
        public Point GroupTopLeft { get; set; }
        public Point GroupTopRight { get; set; }
        public BeamItemOnGrid CustomItem { get; set; }

        public CustomJoinItemDrawInfo(Point groupTopLeft, Point groupTopRight, BeamItemOnGrid customItem)
        {
            GroupTopLeft = groupTopLeft;
            GroupTopRight = groupTopRight;
            CustomItem = customItem;
        }
    }

    /// <summary>
    /// Analysis counterpart of CustomJoinDrawInfo, holding model-space corners for each group.
    /// </summary>
    public class CustomJoinAnalysisInfo
    {
        public List<CustomJoinItemAnalysisInfo> Groups { get; set; } = new List<CustomJoinItemAnalysisInfo>();

        public void OnGroupDrawEnd(XYZ groupTopLeft, XYZ groupTopRight, CustomJoinItemWithType item)
        {
            Groups.Add(new CustomJoinItemAnalysisInfo(groupTopLeft, groupTopRight, item));
        }

        public XYZ GetLast(CustomJoinItemWithType item, XYZ defaultPoint, double dimensionInXAxis)
        {
            return GetLast(item.JoinItemDefinition.Position, item.JoinItemDefinition.AllignType, defaultPoint, dimensionInXAxis);
        }

        /// <summary>
        /// Uses the same corner selection as the draw version, but applies no X shift and no Y
        /// reset, so dimensionInXAxis has no effect here and the stored XYZ itself is returned.
        /// </summary>
        public XYZ GetLast(JoinItemPossition position, JoinItemAllignType alignType, XYZ defaultPoint, double dimensionInXAxis)
        {
            XYZ r = defaultPoint;

            if (position.IsExternalInternalSide())
            {
                for (int i = Groups.Count - 1; i >= 0; i--)
                {
                    if (Groups[i].CustomItem.JoinItemDefinition.Position == position &&
                            Groups[i].CustomItem.JoinItemDefinition.AllignType != JoinItemAllignType.AttachToNext)
                    {
                        if (alignType == JoinItemAllignType.JoinWithPrevious)
                        {
                            r = Groups[i].GroupTopLeft;
                        }
                        else
                        {
                            r = Groups[i].GroupTopRight;
                        }

                        if (position.BeamDrawDirectionIsToRight())
                        {
                            if (alignType == JoinItemAllignType.JoinWithPrevious)
                            {
                                r = Groups[i].GroupTopRight;
                            }
                            else
                            {
                                r = Groups[i].GroupTopLeft;
                            }
                        }
                        break;
                    }
                }
            }
            return r;
        }
    }

    /// <summary>
    /// Model-space top corners of one group and the typed join item that defined it.
    /// </summary>
    public class CustomJoinItemAnalysisInfo
    {
        public XYZ GroupTopLeft { get; set; }
        public XYZ GroupTopRight { get; set; }
        public CustomJoinItemWithType CustomItem { get; set; }

        public CustomJoinItemAnalysisInfo(XYZ groupTopLeft, XYZ groupTopRight, CustomJoinItemWithType customItem)
        {
            GroupTopLeft = groupTopLeft;
            GroupTopRight = groupTopRight;
            CustomItem = customItem;
        }
    }
}
