/*
 * Owns the target canvas and the join's preview geometry, and lays out generated beam shapes on
 * that canvas. DrawBeams walks the items in order, keeping cursors for the previous item's right
 * edge, the current group's start and the anchor for joined groups. The preview geometry and a
 * Y-rotation helper turn these cursors into a final top-left point for each item.
 * GetRenderTransform turns that point into a per-shape transform, with GetRotateTransfrom choosing
 * angles from item flags, join identity and global tool state. A derived class must set
 * _previewData before DrawBeams runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View
{
    /// <summary>
    /// Базовый класс для отрисовывания брусков на просмотрщике.
    /// </summary>
    public class CustomJoinReinforcementUIBase
    {
        /// <summary>
        /// Receives every shape and label; shared with derived classes.
        /// </summary>
        protected Canvas canvas;
        /// <summary>
        /// Geometry for the current join, assigned by the derived class; item positions and
        /// quarter-turn offsets come from it.
        /// </summary>
        protected CustomJoinPreviewData _previewData;

        public CustomJoinReinforcementUIBase(Canvas canvas)
        {
            this.canvas = canvas;
        }

        /// <summary>
        /// Adds one shape per generated item. The two environments differ only in which shape is
        /// drawn (Poly or Round) and where a non-first item's search starts.
        /// </summary>
        protected void DrawBeams(CustomJoinVm join)
        {
            var generator = new BeemsGeneratorReinforcement();

            List<BeamItemOnGrid> items = new List<BeamItemOnGrid>();
            // Any exception from generation leaves the list empty, so only walls and labels are
            // drawn.
            try
            {
                items = generator.Generate(join);
            }
            catch
            { }

            // Reference origin subtracted from each target point, so an item placed at (110, 60)
            // is translated by (100, 50).
            Point defaultPoint = new Point(10, 10);

            // All four cursors start at the canvas top-left: the next free spot, the anchor of the
            // last group not joined to its predecessor, the last item's position, and the current
            // group's start.
            var defaultItemsTopLeftPoint = _previewData.CanvasTopLeft;
            var groupTopLeftPoint = _previewData.CanvasTopLeft;
            var startCoordinatesTopLeftPoint = _previewData.CanvasTopLeft;
            var groupStartTopLeftPoint = _previewData.CanvasTopLeft;

            if (!join.IsWallReinforcementEnviroment)
            {
                var round = new CustomJoinYRotatedJoinToPreviousDrawCalculator();
                var joinDrawInfo = new CustomJoinDrawInfo();
                int counter = 0;
                foreach (var item in items)
                {
                    var positionToTest = defaultItemsTopLeftPoint;
                    // Called for every item before positioning, so the helper can adjust Y below.
                    round.OnNewGroupStart(item);
                    // Joined items restart from the group anchor; attached items continue from the
                    // previous item's right edge.
                    if (item.AllignType == JoinItemAllignType.JoinWithPrevious)
                    {
                        positionToTest = groupTopLeftPoint;
                    }
                    else if (item.AllignType == JoinItemAllignType.AttachToPrevious)
                    {
                        positionToTest = defaultItemsTopLeftPoint;
                    }
                    //итем должен занять определенную точку соотвественно правилам jp
                    positionToTest = _previewData.GetItemsTopLeftPoint(item, positionToTest, items, counter, joinDrawInfo);
                    round.OnYTranslationCalculated(item, ref positionToTest);

                    item.Poly.RenderTransform = GetRenderTransform(positionToTest, defaultPoint, item, join);
                    canvas.Children.Add(item.Poly);
                    round.OnNewGroupEnd(item, positionToTest);
                    // After a group's last item the cursor returns to the top row, e.g. (300, 80)
                    // becomes (300, top Y), so the next group starts level with the first.
                    if (item.IndexInGroup == item.TotalCountInGroup - 1)
                    {
                        positionToTest = new Point(positionToTest.X, _previewData.CanvasTopLeft.Y);
                    }

                    defaultItemsTopLeftPoint = new Point(positionToTest.X + item.GetWidth(), positionToTest.Y);
                    startCoordinatesTopLeftPoint = positionToTest;
                    if (item.IndexInGroup == 0)
                    {
                        groupStartTopLeftPoint = positionToTest;
                        // Joined groups keep the older anchor, so a chain of joined groups all
                        // restart from the same point.
                        if (item.AllignType != JoinItemAllignType.JoinWithPrevious)
                        {
                            groupTopLeftPoint = positionToTest;
                        }
                    }

                    if (item.IndexInGroup == item.TotalCountInGroup - 1)
                    {
                        // Receives the group's start and the right edge after its last item, whose
                        // Y is already the canvas top.
                        joinDrawInfo.OnGroupDrawEnd(groupStartTopLeftPoint, defaultItemsTopLeftPoint, item);
                    }
                    counter++;
                }
            }
            else
            {
                var round = new CustomJoinYRotatedJoinToPreviousDrawCalculator();
                var joinDrawInfo = new CustomJoinDrawInfo();
                int counter = 0;
                foreach (var item in items)
                {
                    // Here a non-first group member starts from the previous item's own top-left
                    // rather than its right edge, unless its alignment overrides that below.
                    var positionToTest = item.IndexInGroup == 0 ? defaultItemsTopLeftPoint : startCoordinatesTopLeftPoint;
                    round.OnNewGroupStart(item);
                    if (item.AllignType == JoinItemAllignType.JoinWithPrevious)
                    {
                        positionToTest = groupTopLeftPoint;
                    }
                    else if (item.AllignType == JoinItemAllignType.AttachToPrevious)
                    {
                        positionToTest = defaultItemsTopLeftPoint;
                    }

                    //итем должен занять определенную точку соотвественно правилам jp
                    positionToTest = _previewData.GetItemsTopLeftPoint(item, positionToTest, items, counter, joinDrawInfo);
                    round.OnYTranslationCalculated(item, ref positionToTest);

                    item.Round.RenderTransform = GetRenderTransform(positionToTest, defaultPoint, item, join);
                    canvas.Children.Add(item.Round);
                    round.OnNewGroupEnd(item, positionToTest);
                    if (item.IndexInGroup == item.TotalCountInGroup - 1)
                    {
                        positionToTest = new Point(positionToTest.X, _previewData.CanvasTopLeft.Y);
                    }

                    defaultItemsTopLeftPoint = new Point(positionToTest.X + item.GetWidth(), positionToTest.Y);
                    startCoordinatesTopLeftPoint = positionToTest;
                    if (item.IndexInGroup == 0)
                    {
                        groupStartTopLeftPoint = positionToTest;
                        if (item.AllignType != JoinItemAllignType.JoinWithPrevious)
                        {
                            groupTopLeftPoint = positionToTest;
                        }
                    }

                    if (item.IndexInGroup == item.TotalCountInGroup - 1)
                    {
                        joinDrawInfo.OnGroupDrawEnd(groupStartTopLeftPoint, defaultItemsTopLeftPoint, item);
                    }

                    counter++;
                }

                
            }
        }

        /// <summary>
        /// TransformGroup applies its children in order, so the shape is first moved, then rotated
        /// about the centre computed from the target top-left, then adjusted vertically.
        /// </summary>
        protected Transform GetRenderTransform(Point currentItemTopLeft, Point defaultItemsTopLeftPoint,
            BeamItemOnGrid item, CustomJoinVm join)
        {
            TransformGroup handleTransform = new TransformGroup();

            var translateTransform =
                new TranslateTransform(currentItemTopLeft.X - defaultItemsTopLeftPoint.X, currentItemTopLeft.Y - defaultItemsTopLeftPoint.Y);
            handleTransform.Children.Add(translateTransform);

            var rotateTransform = GetRotateTransfrom(currentItemTopLeft, item, join.Identity);
            handleTransform.Children.Add(rotateTransform);

            //handle y
            if (join.IsWallReinforcementEnviroment)
            {
                if (!item.Rotate90)
                {
                    // Applies to unrotated items in TopLeft, Center, Internal or
                    // OppositeSideOfConnectedWall positions, or near the connected wall but not
                    // internal-outside; the Round is placed vertically within the item height.
                    if (!(item.RotatedPosition != JoinItemRotatedPositionType.TopLeft &&
                        item.RotatedPosition != JoinItemRotatedPositionType.Center &&
                        item.RotatedPosition != JoinItemRotatedPositionType.Internal &&
                        item.RotatedPosition != JoinItemRotatedPositionType.OppositeSideOfConnectedWall) ||
                        (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) &&
                        !JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition))
                        )
                    {
                        if (item.RotatedPosition == JoinItemRotatedPositionType.Internal || JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition))
                        {
                        }
                        else if (item.RotatedPosition == JoinItemRotatedPositionType.Center)
                        {
                            // Centres the Round: with height 40, Round height 10 and top margin 4,
                            // the shift is 20 - 5 - 2 = 13.
                            handleTransform.Children.Add(new TranslateTransform(0, item.Height / 2d - item.Round.Height / 2d - item.Round.Margin.Top / 2d));
                        }
                        else
                        {
                            // Moves the Round to the bottom: 40 - 10 - 4 = 26 with the same
                            // numbers.
                            handleTransform.Children.Add(new TranslateTransform(0, item.Height - item.Round.Height - item.Round.Margin.Top));
                        }
                        handleTransform.Children.Add(new ScaleTransform(1, 1, currentItemTopLeft.X, currentItemTopLeft.Y));
                    }
                }
            }
            else
            {
                if (!item.Rotate90)
                {
                    // Same position test without Center; matching items are squashed to half
                    // height about their top-left.
                    if (!(item.RotatedPosition != JoinItemRotatedPositionType.TopLeft &&
                              item.RotatedPosition != JoinItemRotatedPositionType.Internal &&
                              item.RotatedPosition != JoinItemRotatedPositionType.OppositeSideOfConnectedWall) ||
                             (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) &&
                              !JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition))
                        )
                    {
                        if (item.RotatedPosition == JoinItemRotatedPositionType.Internal || JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition))
                        {
                            // Keeps the upper half: an item spanning y = 100..140 ends up spanning
                            // 100..120.
                            ScaleTransform halfScale = new ScaleTransform(1, 0.5, currentItemTopLeft.X, currentItemTopLeft.Y);
                            handleTransform.Children.Add(halfScale);
                        }
                        else
                        {
                            // Moving down before halving keeps the lower half: y maps to 100 + (y
                            // + 40 - 100) / 2, so 100..140 becomes 120..140.
                            TranslateTransform translateToBottom = new TranslateTransform(0, item.Height);
                            handleTransform.Children.Add(translateToBottom);
                            ScaleTransform halfScale = new ScaleTransform(1, 0.5, currentItemTopLeft.X, currentItemTopLeft.Y);
                            handleTransform.Children.Add(halfScale);
                        }
                    }
                }
            }
            return handleTransform;
        }
        

        /// <summary>
        /// Later steps change the same RotateTransform object, so angle changes still take effect
        /// after it has been added to the group.
        /// </summary>
        private Transform GetRotateTransfrom(Point currentItemTopLeft,
            BeamItemOnGrid item, CustomJoinTypeIdentity identity)
        {
            TransformGroup rotationTransformGroup = new TransformGroup();
            RotateTransform rotateTransform = new RotateTransform
            {
                CenterX = currentItemTopLeft.X + item.Width / 2d,
                CenterY = currentItemTopLeft.Y + item.Height / 2d
            };
            // True once rotateTransform is in the group, which stops FlipStandartStud from adding
            // it again. The quarter-turn branch leaves it false, but no FlipStandartStud call is
            // reached for Rotate90 items.
            bool isRotatedAngleModified = false;
            // Quarter turn: 90, or -90 when Rotate180 is also set, followed by a translation from
            // the preview geometry.
            if (item.Rotate90)
            {
                if (item.Rotate180)
                {
                    rotateTransform.Angle = -90;
                }
                else
                {
                    rotateTransform.Angle = 90;
                }
                rotationTransformGroup.Children.Add(rotateTransform);
                rotationTransformGroup.Children.Add(_previewData.GetRotate90TranslateTransform(item));
                if (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) && GLOBAL_STATE.IsSteelTool())
                {
                    rotateTransform.Angle = -rotateTransform.Angle;
                }

                // Steel trimmer or king items outside steel floors and roofs are negated, except
                // near-wall T-like items, whose two negations cancel.
                if (GLOBAL_STATE.IsSteelTool() && identity.IsTrimmerOrKing() && !GLOBAL_STATE.IsSteelFloorRoof())
                {
                    FlipRotated90Stud(item, identity, rotateTransform);
                }

                //правило инвертировать угол для внутр L и V соед.работает только для дерева
                if (GLOBAL_STATE.IsWoodWall())
                {
                    // Internal L and V joins in wood walls reverse the angle; any exception while
                    // reading the join type leaves the angle unchanged.
                    try
                    {
                        WallJoinType joinType = identity.ConnectionType;
                        bool isInternal = joinType.IsInternalLJoins() || joinType.IsInternalVJoins();

                        if (isInternal)
                        {
                            FlipRotateTransformsAngle(rotateTransform);
                        }
                    }
                    catch
                    {
                    }
                }
                

            }
            else if (item.Rotate180)
            {
                // Half turn only; it is added here, and the flag stops FlipStandartStud from
                // adding it again.
                rotateTransform.Angle = 180;
                rotationTransformGroup.Children.Add(rotateTransform);
                isRotatedAngleModified = true;
            }

            // Unrotated headers and top supports are flipped outside walls or in wood walls.
            if ((identity.IsHeader() || identity.IsTopSupport()) && !item.Rotate90)
            {
                if (!GLOBAL_STATE.IsWall() || (GLOBAL_STATE.IsWall() && GLOBAL_STATE.IsWoodTool()))
                {
                    FlipStandartStud(rotateTransform, isRotatedAngleModified, rotationTransformGroup);
                }
            }

            if (GLOBAL_STATE.IsSteelTool()
                && JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition)
                && identity.IsLikeT())
            {
                FlipRotateTransformsAngle(rotateTransform);
            }

            // Wood floors and roofs flip everything except trimmer/king items; other setups flip
            // trimmer/king items and steel sills outside walls. FlipStandartStud toggles, so an
            // item reaching it twice ends at its starting angle.
            if (!item.Rotate90)
            {
                if (GLOBAL_STATE.IsWoodFloorRoof())
                {
                    if (!identity.IsTrimmerOrKing())
                    {
                        FlipStandartStud(rotateTransform, isRotatedAngleModified, rotationTransformGroup);
                    }
                }
                else
                {
                    if (identity.IsTrimmerOrKing())
                    {
                        FlipStandartStud(rotateTransform, isRotatedAngleModified, rotationTransformGroup);
                    }
                    else if (identity.IsSill() && GLOBAL_STATE.IsSteelTool() && !GLOBAL_STATE.IsWall())
                    {
                        FlipStandartStud(rotateTransform, isRotatedAngleModified, rotationTransformGroup);
                    }
                }
                
            }

            return rotationTransformGroup;
        }

        /// <summary>
        /// For near-wall T-like items the second negation restores the angle, so 90 stays 90.
        /// </summary>
        private static void FlipRotated90Stud(BeamItemOnGrid item, CustomJoinTypeIdentity identity, RotateTransform rotateTransform)
        {
            FlipRotateTransformsAngle(rotateTransform);

            if (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition) && identity.IsLikeT())
            {
                FlipRotateTransformsAngle(rotateTransform);
            }
        }

        public static void FlipRotateTransformsAngle(RotateTransform rotateTransform)
        {
            rotateTransform.Angle = -rotateTransform.Angle;
        }

        /// <summary>
        /// Toggles between 0 and 180 with a tolerant comparison, leaves other angles such as 90
        /// unchanged, and adds the transform unless it is already in the group.
        /// </summary>
        private static void FlipStandartStud(RotateTransform rotateTransform, bool isRotateTransformApplied,
            TransformGroup t)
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
        /// Adds an unrotated bold label with its top-left at the given canvas point.
        /// </summary>
        protected void AddText(Point point, string text, System.Windows.Media.Color color, int fontSize)
        {
            TextBlock txt = new TextBlock();
            txt.Text = text;
            txt.FontSize = (double)fontSize;
            txt.FontWeight = FontWeights.Bold;
            txt.Foreground = new SolidColorBrush(color);
            Canvas.SetLeft(txt, point.X);
            Canvas.SetTop(txt, point.Y);
            canvas.Children.Add(txt);
        }
    }
}
