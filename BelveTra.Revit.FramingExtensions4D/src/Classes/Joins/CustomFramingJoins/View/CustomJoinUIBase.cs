/*
 * Draws a preview of a custom framing join onto a WPF canvas. DrawBeams turns the join's items
 * into polygons and places them one after another, using the injected preview data and two helper
 * calculators. It then gives each polygon a transform that shifts, rotates, flips and sometimes
 * halves it vertically. Placement state carries across loop iterations, so item order matters: the
 * next free spot, the anchor of the last group start that did not join the previous one, and the
 * start of the current group. Rotation and flip choices depend on the item's rotation flags, its
 * rotated position, the join identity and the global tool mode, and SetPreviewData must be called
 * before DrawBeams.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using System.Windows.Media;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using System.Windows.Controls;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View
{
    /// <summary>
    /// Subclasses can override GenerateItems to supply their own items, and everything drawn goes
    /// into the canvas passed to the constructor.
    /// </summary>
    public class CustomJoinUIBase
    {
        /// <summary>
        /// Receives every polygon and text block; nothing here removes existing children, so
        /// repeated draws pile up unless the caller clears the canvas.
        /// </summary>
        protected Canvas canvas = null;

        /// <summary>
        /// Supplies the canvas origin, per-item placement and the 90-degree offset; it stays null
        /// until SetPreviewData, and both DrawBeams and the rotation code dereference it.
        /// </summary>
        protected CustomJoinPreviewData _previewData = null;

        public CustomJoinUIBase(Canvas canvas)
        {
            this.canvas = canvas;
        }

        /// <summary>
        /// Returns the generated items with their polygons already added to the canvas, so callers
        /// can keep working with them after drawing.
        /// </summary>
        public List<BeamItemOnGrid> DrawBeams(CustomJoinVm join)
        {
            List<BeamItemOnGrid> beamItems = GenerateItems(join);

            // Passed as the second point to GetRenderTransform, which subtracts it from the
            // placement, so an item placed at (50, 20) is translated by (40, 10).
            Point canvasOffset = new Point(10, 10);
            // currentItemTopLeft tracks the right edge of the previous item, defaultItemTopLeft
            // the start of the last group that did not join the previous one, and
            // previousItemGroupTopLeft the start of the current group.
            Point currentItemTopLeft = _previewData.CanvasTopLeft;
            Point previousItemTopLeft = _previewData.CanvasTopLeft;
            Point defaultItemTopLeft = _previewData.CanvasTopLeft;
            Point previousItemGroupTopLeft = _previewData.CanvasTopLeft;

            // Both calculators keep state across the loop, so they are created once per draw and
            // fed the items in order.
            CustomJoinYRotatedJoinToPreviousDrawCalculator yCalculator = new CustomJoinYRotatedJoinToPreviousDrawCalculator();
            CustomJoinDrawInfo drawInfo = new CustomJoinDrawInfo();

            int itemIndex = 0;

            foreach(BeamItemOnGrid item in beamItems)
            {
                // Items normally start at the right edge of the previous item; only
                // JoinWithPrevious items go back to the stored group anchor and start at the same
                // point as that group.
                Point defaultItemsTopLeftPoint = currentItemTopLeft;

                yCalculator.OnNewGroupStart(item);

                if (item.AllignType == JoinItemAllignType.JoinWithPrevious)
                {
                    defaultItemsTopLeftPoint = defaultItemTopLeft;
                }
                else if (item.AllignType == JoinItemAllignType.AttachToPrevious)
                {
                    defaultItemsTopLeftPoint = currentItemTopLeft;
                }

                // The preview data may replace the starting point using the whole item list, this
                // item's index and the draw info gathered from earlier groups.
                defaultItemsTopLeftPoint = _previewData.GetItemsTopLeftPoint(
                    item,
                    defaultItemsTopLeftPoint,
                    beamItems,
                    itemIndex,
                    drawInfo);

                // May adjust the point in place; it runs after the preview data so its shift is
                // not overwritten.
                yCalculator.OnYTranslationCalculated(item, ref defaultItemsTopLeftPoint);

                item.Poly.RenderTransform = GetRenderTransform(
                    defaultItemsTopLeftPoint,
                    canvasOffset,
                    item,
                    join.Identity);

                canvas.Children.Add(item.Poly);

                // The group-end hook sees the point before the Y reset below.
                yCalculator.OnNewGroupEnd(item, defaultItemsTopLeftPoint);

                // After a group's last item the Y goes back to the canvas top, so the next group
                // starts there even when the calculator shifted this one.
                if (item.IndexInGroup == item.TotalCountInGroup - 1)
                {
                    defaultItemsTopLeftPoint = new Point(defaultItemsTopLeftPoint.X, _previewData.CanvasTopLeft.Y);
                }

                // Advances by the item's width: an item at (50, 20) with width 30 leaves the next
                // default start at (80, 20).
                currentItemTopLeft = new Point(defaultItemsTopLeftPoint.X + item.GetWidth(), defaultItemsTopLeftPoint.Y);
                previousItemTopLeft = defaultItemsTopLeftPoint;

                // The anchor for JoinWithPrevious groups moves only on a group that does not
                // itself join the previous one, so consecutive joined groups all share the first
                // anchor.
                if (item.IndexInGroup == 0)
                {
                    previousItemGroupTopLeft = defaultItemsTopLeftPoint; 

                    if (item.AllignType != JoinItemAllignType.JoinWithPrevious)
                    {
                        defaultItemTopLeft = defaultItemsTopLeftPoint;
                    }
                }

                // Reports the span from the group's first item to the right edge of its last one,
                // which GetItemsTopLeftPoint can read through drawInfo for later items.
                if (item.IndexInGroup == item.TotalCountInGroup - 1)
                {
                    drawInfo.OnGroupDrawEnd(
                        previousItemGroupTopLeft,
                        currentItemTopLeft,
                        item);
                }

                itemIndex++;
            }

            return beamItems;
        }

        /// <summary>
        /// Any exception during generation yields an empty list, so DrawBeams then draws nothing
        /// and returns an empty list.
        /// </summary>
        protected virtual List<BeamItemOnGrid> GenerateItems(CustomJoinVm join)
        {
            List<BeamItemOnGrid> beamItems = new List<BeamItemOnGrid>();

            try
            {
                BeamsGenerator generator = new BeamsGenerator();

                beamItems = generator.Generate(join.Items, false);
            }
            catch
            {

            }

            return beamItems;
        }

        /// <summary>
        /// WPF applies a TransformGroup's children in order, so the item is shifted into place,
        /// then rotated, then possibly moved and halved vertically; here currentItemTopLeft is the
        /// placement and defaultItemsTopLeftPoint receives DrawBeams' canvas offset.
        /// </summary>
        protected Transform GetRenderTransform(
            Point currentItemTopLeft,
            Point defaultItemsTopLeftPoint,
            BeamItemOnGrid item,
            CustomJoinTypeIdentity identity)
        {
            TransformGroup transformGroup = new TransformGroup();

            Transform translateTransform = new TranslateTransform(
                currentItemTopLeft.X - defaultItemsTopLeftPoint.X,
                currentItemTopLeft.Y - defaultItemsTopLeftPoint.Y);

            transformGroup.Children.Add(translateTransform);

            Transform rotateTransform = GetRotateTransfrom(currentItemTopLeft, item, identity);

            transformGroup.Children.Add(rotateTransform);

            // Applies to unrotated items whose position is None, Internal or
            // OppositeSideOfConnectedWall, or is near the connected wall without being an internal
            // outside position.
            if (!item.Rotate90 &&
                (!(item.RotatedPosition != JoinItemRotatedPositionType.None && item.RotatedPosition != JoinItemRotatedPositionType.Internal && item.RotatedPosition != JoinItemRotatedPositionType.OppositeSideOfConnectedWall)
                || (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) && !JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition))))
            {
                // These cases only halve the height about the placement point, so the item shrinks
                // toward that point's Y.
                if ((item.RotatedPosition == JoinItemRotatedPositionType.Internal && !WallJoinTypeUtils.IsInternalLJoins(identity.ConnectionType))
                    || (item.RotatedPosition == JoinItemRotatedPositionType.None && WallJoinTypeUtils.IsInternalLJoins(identity.ConnectionType))
                    || JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition))
                {
                    Transform scaleTransform = new ScaleTransform(1, 0.5, currentItemTopLeft.X, currentItemTopLeft.Y);

                    transformGroup.Children.Add(scaleTransform);
                }
                else
                {
                    // Shifting down by Height before halving moves the item: a shape spanning y
                    // 100 to 140 with Height 40 goes to 140 to 180, then to 120 to 140 about y
                    // 100.
                    Transform upperTranslateTransform = new TranslateTransform(0, item.Height);

                    transformGroup.Children.Add(upperTranslateTransform);

                    Transform scaleTransform = new ScaleTransform(1, 0.5, currentItemTopLeft.X, currentItemTopLeft.Y);

                    transformGroup.Children.Add(scaleTransform);
                }
            }

            // Outside positions are checked in this separate block, independently of the one
            // above.
            if (!item.Rotate90 && (JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition) 
                || JoinItemRotatedPositionTypeUtils.IsExternalOutsideForDrawReasons(item.RotatedPosition)))
            {
                if (JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition) && (!WallJoinTypeUtils.IsInternalLJoins(identity.ConnectionType) || item.RotatedPosition == JoinItemRotatedPositionType.OutsideNearConnectedWall)
                        || WallJoinTypeUtils.IsInternalLJoins(identity.ConnectionType) && JoinItemRotatedPositionTypeUtils.IsExternalOutsideForDrawReasons(item.RotatedPosition) && !(item.RotatedPosition == JoinItemRotatedPositionType.OppositeSideOfConnectedWall))
                {
                    // Shift up then halve: a shape spanning 100 to 140 with Height 40 moves to 60
                    // to 100, and halving about y 100 gives 80 to 100, directly above the point.
                    Transform backTranslateTransform = new TranslateTransform(0, -item.Height);

                    transformGroup.Children.Add(backTranslateTransform);

                    Transform scaleTransform = new ScaleTransform(1, 0.5, currentItemTopLeft.X, currentItemTopLeft.Y);

                    transformGroup.Children.Add(scaleTransform);
                }
                else if (JoinItemRotatedPositionTypeUtils.IsExternalOutsideForDrawReasons(item.RotatedPosition)
                    || (WallJoinTypeUtils.IsInternalLJoins(identity.ConnectionType) && JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition)))
                {
                    // Opposite-side items are only pushed down by half their height, with no
                    // scaling.
                    if (item.RotatedPosition == JoinItemRotatedPositionType.OppositeSideOfConnectedWall)
                    {
                        Transform backTranslateTransform = new TranslateTransform(0, item.Height / 2);

                        transformGroup.Children.Add(backTranslateTransform);
                    }
                    else
                    {
                        // The scale centre is also moved down by Height, so the shifted shape
                        // keeps its top: 100 to 140 becomes 140 to 180, then 140 to 160.
                        Transform backTranslateTransform = new TranslateTransform(0, item.Height);

                        transformGroup.Children.Add(backTranslateTransform);

                        Transform scaleTransform = new ScaleTransform(1, 0.5, currentItemTopLeft.X, currentItemTopLeft.Y + item.Height);

                        transformGroup.Children.Add(scaleTransform);
                    }
                }
            }

            return transformGroup;
        }

        /// <summary>
        /// The rotation object is added to the group before its angle is final, and later flips
        /// still take effect because the group holds that same instance.
        /// </summary>
        private Transform GetRotateTransfrom(Point currentItemTopLeft, BeamItemOnGrid item, CustomJoinTypeIdentity identity)
        {
            TransformGroup transformGroup = new TransformGroup();

            // Rotates about the item's centre measured from the placement point.
            RotateTransform rotateTransform = new RotateTransform
            {
                CenterX = currentItemTopLeft.X + item.Width / 2,
                CenterY = currentItemTopLeft.Y + item.Height / 2
            };

            bool isRotateTransformApplied = false;

            if (item.Rotate90)
            {
                // Rotate90 combined with Rotate180 turns -90 instead of 90.
                if (item.Rotate180)
                {
                    rotateTransform.Angle = -90;
                }
                else
                {
                    rotateTransform.Angle = 90;
                }

                transformGroup.Children.Add(rotateTransform);
                // The preview data adds a translation that is applied after the quarter turn.
                transformGroup.Children.Add(_previewData.GetRotate90TranslateTransform(item));

                // Steel near-wall items turn the opposite way.
                if (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) && GLOBAL_STATE.IsSteelTool())
                {
                    rotateTransform.Angle = -rotateTransform.Angle;
                }

                // FlipRotated90Stud reverses the angle, except for near-wall T-like joins where
                // its two negations cancel.
                if (GLOBAL_STATE.IsSteelTool() && identity.IsTrimmerOrKing() && !GLOBAL_STATE.IsSteelFloorRoof())
                {
                    FlipRotated90Stud(item, identity, rotateTransform);
                }

                if (GLOBAL_STATE.IsWoodWall())
                {
                    // Any exception while reading the connection type leaves the angle unchanged.
                    try
                    {
                        WallJoinType wall = identity.ConnectionType;

                        bool isInternalJoins = WallJoinTypeUtils.IsInternalLJoins(wall)
                            || WallJoinTypeUtils.IsInternalVJoins(wall);

                        if (isInternalJoins)
                        {
                            FlipRotateTransformsAngle(rotateTransform);
                        }
                    } catch
                    {
                            
                    }
                }
            }

            else if (item.Rotate180)
            {
                // The 180-degree turn is added here and flagged so FlipStandartStud does not add
                // it again.
                rotateTransform.Angle = 180;

                transformGroup.Children.Add(rotateTransform);

                isRotateTransformApplied = true;
            }

            // Headers and top supports are flipped outside walls, or in walls when the wood tool
            // is active.
            if ((identity.IsHeader() || identity.IsTopSupport()) && !item.Rotate90)
            {
                if (!(GLOBAL_STATE.IsWall()) || GLOBAL_STATE.IsWall() && GLOBAL_STATE.IsWoodTool())
                {
                    FlipStandartStud(rotateTransform, isRotateTransformApplied, transformGroup);
                }
            }

            // Runs for rotated and unrotated items alike, and any second negation in this method
            // cancels the first.
            if (GLOBAL_STATE.IsSteelTool() && JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) && identity.IsLikeT())
            {
                FlipRotateTransformsAngle(rotateTransform);
            }

            // At most one branch of this chain runs, but it can toggle a rotation the header block
            // already toggled, which returns it to its starting angle.
            if (!item.Rotate90)
            {
                if (GLOBAL_STATE.IsWoodFloorRoof())
                {
                    if (!identity.IsTrimmerOrKing())
                    {
                        FlipStandartStud(rotateTransform, isRotateTransformApplied, transformGroup);
                    }
                }
                else if (identity.IsTrimmerOrKing())
                {
                    FlipStandartStud(rotateTransform, isRotateTransformApplied, transformGroup);
                }
                else if ((identity.StudType == StudType.TopStud || identity.StudType == StudType.BottomPad) && (!GLOBAL_STATE.IsSteelTool() || GLOBAL_STATE.IsWall()))
                {
                    FlipStandartStud(rotateTransform, isRotateTransformApplied, transformGroup);
                }
                else if (identity.IsHorizontalDrawingRotatedAsBottomPlate() && GLOBAL_STATE.IsSteelTool() && !GLOBAL_STATE.IsWall())
                {
                    FlipStandartStud(rotateTransform, isRotateTransformApplied, transformGroup);
                }
                else if (identity.IsSill() && GLOBAL_STATE.IsSteelTool() && !GLOBAL_STATE.IsWall())
                {
                    FlipStandartStud(rotateTransform, isRotateTransformApplied, transformGroup);
                }
            }

            return transformGroup;
        }

        /// <summary>
        /// Net effect is a reversed angle unless the item is near the connected wall in a T-like
        /// join, where the two negations cancel.
        /// </summary>
        private static void FlipRotated90Stud(BeamItemOnGrid item, CustomJoinTypeIdentity identity, RotateTransform rotateTransform)
        {
            FlipRotateTransformsAngle(rotateTransform);

            if (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) && identity.IsLikeT())
            {
                FlipRotateTransformsAngle(rotateTransform);
            }
        }

        /// <summary>
        /// Negation only, so calling it twice restores the original angle.
        /// </summary>
        public static void FlipRotateTransformsAngle(RotateTransform rotateTransform)
        {
            rotateTransform.Angle = -rotateTransform.Angle;
        }

        /// <summary>
        /// Toggles 0 and 180 degrees and leaves ±90 untouched, so an unrotated item gains a half
        /// turn and a Rotate180 item ends up unrotated; the rotation joins the group only if not
        /// already there.
        /// </summary>
        private static void FlipStandartStud(RotateTransform rotateTransform, bool isRotateTransformApplied, TransformGroup t)
        {
            if (DoubleUtilities.IsDoublesEqual(rotateTransform.Angle, 0))
            {
                rotateTransform.Angle = 180;
            }
            else if (DoubleUtilities.IsDoublesEqual(rotateTransform.Angle, 180))
            {
                rotateTransform.Angle = 0;
            }

            if (!isRotateTransformApplied)
            {
                t.Children.Add(rotateTransform);
            }
        }

        /// <summary>
        /// Draws bold text with its top-left corner at the given point.
        /// </summary>
        protected void AddText(Point point, string text, Color color, int fontSize)
        {
            TextBlock textBlock = new TextBlock();

            textBlock.Text = text;
            textBlock.FontSize = fontSize;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Foreground = new SolidColorBrush(color);
            Canvas.SetLeft(textBlock, point.X);
            Canvas.SetTop(textBlock, point.Y);

            // No centre is given, so the mirror is about the text's own top-left corner and
            // upside-down text extends above the point.
            if (GLOBAL_STATE.IsFloorRoof())
            {
                textBlock.RenderTransform = new ScaleTransform(1, -1);
            }

            canvas.Children.Add(textBlock);
        }

        /// <summary>
        /// Walks up the visual tree recursively, testing ancestors but not the child itself, and
        /// returns the nearest T, or null once the root is passed.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
            {
                return null;
            }

            if (parentObject is T parent)
            {
                return parent;
            }

            return FindParent<T>(parentObject);
        }

        /// <summary>
        /// Must be called before DrawBeams, and a new value affects only later draws.
        /// </summary>
        public void SetPreviewData(CustomJoinPreviewData previewData)
        {
            _previewData = previewData;
        }
    }
}
