/*
 * Builds the fixed canvas geometry for a framing-join preview and places beam members on it. The
 * constructor stores the join identity and connection type, then SetPoints picks the canvas origin
 * and offsets, calls SetWallPoints to lay out the wall face lines, places the labels and derives
 * an anchor point for each member position. GetItemsTopLeftPoint later reads those anchors to
 * return each member's top-left, using ItemTopLeftPointCenterPositioning for centered groups.
 * GetRotate90TranslateTransform supplies the render offset for members drawn rotated. With the
 * defaults, walls are 200 wide and members 50 by 200.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using System.Windows.Media;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View
{
    /// <summary>
    /// Derived classes can override SetPoints and SetWallPoints. SetPoints runs from the base
    /// constructor, so an override runs before the derived constructor body and can rely only on
    /// field initializers.
    /// </summary>
    public class CustomJoinPreviewData
    {
        /// <summary>
        /// Top-left corner of the joint region between the two faces of the joining wall; every
        /// member anchor is offset from it. For example, a T join with the defaults gives (100 +
        /// 200, 50) = (300, 50).
        /// </summary>
        public Point CanvasTopLeft;

        /// <summary>
        /// End points of the two face lines of the wall drawn vertically. Side 2 lies one wall
        /// width to the right of side 1, unless the vertical wall is collapsed or drawn stud-like.
        /// </summary>
        public Point VerticalWallSide1Start;
        public Point VerticalWallSide2Start;
        public Point VerticalWallSide1End;
        public Point VerticalWallSide2End;

        /// <summary>
        /// Face lines of the wall drawn horizontally, with side 2 one wall width below side 1.
        /// HorizontalWallSide2StartVirtual equals the side 2 start, except for T-butt joins, where
        /// it equals the side 1 start.
        /// </summary>
        public Point HorizontalWallSide1Start;
        public Point HorizontalWallSide2Start;
        public Point HorizontalWallSide2StartVirtual;
        public Point HorizontalWallSide1End;
        public Point HorizontalWallSide2End;

        /// <summary>
        /// Second horizontal wall segment, set only for split F joins; for every other join type
        /// these points stay at the origin.
        /// </summary>
        public Point HorizontalWallSecondSide1Start = new Point(0,0);
        public Point HorizontalWallSecondSide2Start = new Point(0, 0);
        public Point HorizontalWallSecondSide1End = new Point(0, 0);
        public Point HorizontalWallSecondSide2End = new Point(0, 0);


        /// <summary>
        /// Anchor top-lefts for the external and internal side positions. SetPoints fills them and
        /// GetItemsTopLeftPoint reads them.
        /// </summary>
        protected Point _externalSide1TopLeft;
        protected Point _externalSide2TopLeft;
        protected Point _internalSide1TopLeft;
        protected Point _internalSide2TopLeft;

        /// <summary>
        /// Anchor top-lefts for the centered positions; each is the top-left of a member centered
        /// on a wall face or on the middle of the joint.
        /// </summary>
        protected Point _side1CenterTopLeft;
        protected Point _side2CenterTopLeft;
        protected Point _centerTopLeft;



        public double WallWidth
        {
            get
            {
                return _wallWidth;
            }
        }

        /// <summary>
        /// Distance between the two faces of the joining wall. SetPoints sets it to 0 for stud-like
        /// previews, so the side 2 anchors are measured from the canvas left edge.
        /// </summary>
        protected double _joiningWallWidth = 200;

        /// <summary>
        /// Canvas origin offsets. SetPoints may change both before SetWallPoints reads them.
        /// </summary>
        protected double _heightOffset = 50;
        /// <summary>
        /// _height is the drawn length of a member and _width its thickness. Rotated placements
        /// step horizontally by _height and vertically by _width.
        /// </summary>
        protected readonly double _height = 200;
        protected readonly double _wallWidth = 200;
        protected readonly double _width = 50;
        protected double _widthOffset = 100;

        /// <summary>
        /// Connection type copied from the identity; every WallJoinTypeUtils check in this class
        /// tests this value.
        /// </summary>
        protected readonly WallJoinType _jointType;
        protected CustomJoinTypeIdentity _identity;


        /// <summary>
        /// Label positions start off-canvas at (-100, -100) and stay there unless a join-type case
        /// in SetPoints moves them.
        /// </summary>
        public Point TextPoint = new Point(-100, -100);
        public Point TextPointSide1 = new Point(-100, -100);
        public Point TextPointSide2 = new Point(-100, -100);


        /// <summary>
        /// _identity and _jointType must be set before SetPoints runs, because SetPoints queries
        /// both; a null identity fails when ConnectionType is read.
        /// </summary>
        public CustomJoinPreviewData(CustomJoinTypeIdentity jointType)
        {
            _identity = jointType;
            _jointType = jointType.ConnectionType;
            SetPoints();
        }



        /// <summary>
        /// Later checks override earlier ones: the stud-like check runs after the ridge-like one,
        /// so a join that is both ends with offset 700 and a joining wall width of 0.
        /// </summary>
        protected virtual void SetPoints()
        {
            if (_identity.IsRidgeLikeWithTwoPredefinedPositions())
            {
                _widthOffset = 400;
            }
            
            if(_identity.DrawLikeStud())
            {
                _joiningWallWidth = 0;
                _widthOffset = 700;
            }

            // Default origin. It is kept for totally free ends and for join types that none of the
            // branches below match.
            CanvasTopLeft = new Point(_widthOffset, _heightOffset);

            // T-butt is tested first, so it takes precedence over the F and T branches. It also
            // lowers _heightOffset to 40, which SetWallPoints then uses for every wall line. For F
            // and T joins the origin moves right by the joining wall width, e.g. 100 + 200 = 300.
            if (WallJoinTypeUtils.IsTButt(_jointType))
            {
                _heightOffset = 40;
                CanvasTopLeft = new Point(_widthOffset + _joiningWallWidth, _heightOffset);
            }
            else
                if (WallJoinTypeUtils.IsTotalyFreeEnd(_jointType))
            {

            }
            else
                    if (WallJoinTypeUtils.IsFJoin(_jointType))
            {
                CanvasTopLeft = new Point(_widthOffset + _joiningWallWidth, _heightOffset);
            }
            else
                        if (WallJoinTypeUtils.IsTJoin(_jointType))
            {
                CanvasTopLeft = new Point(_widthOffset + _joiningWallWidth, _heightOffset);
            }

            // Runs after the origin and offsets are final and before the labels, because the
            // labels are placed relative to the wall points it produces.
            SetWallPoints();

            // Free L, FV and custom header/sill labels sit 20 to the right of and 90 above the
            // horizontal wall's side 1 start.
            if(WallJoinTypeUtils.IsFreeLJoin(_jointType)
                || WallJoinTypeUtils.IsFVJoin(_jointType) || _identity.IsCustomHeadersSills())
            {
                TextPoint = new Point(HorizontalWallSide1Start.X + 20, HorizontalWallSide1Start.Y - 90);
            }

            // L and LV labels go 100 to the right of and 100 above the vertical wall's side 2 end.
            // This block runs after the one above, so it wins when both match.
            if(WallJoinTypeUtils.IsLJoin(_jointType)
                || WallJoinTypeUtils.IsLVJoin(_jointType))
            {
                TextPoint = new Point(VerticalWallSide2End.X + 100, VerticalWallSide2End.Y - 100);
            }

            // Side labels sit 55 above the ends of the two vertical face lines; side 1 is nudged
            // 18 to the left so its text stays clear of the line.
            if(WallJoinTypeUtils.IsLJoin(_jointType)
                || WallJoinTypeUtils.IsLVJoin(_jointType)
                || WallJoinTypeUtils.IsTJoin(_jointType))
            {
                TextPointSide2 = new Point(VerticalWallSide2End.X + 0, VerticalWallSide2End.Y - 55);
                TextPointSide1 = new Point(VerticalWallSide1End.X - 18, VerticalWallSide1End.Y - 55);
            }

            // Ridge-like side labels are both measured from the vertical side 1 end, with side 1
            // placed 210 to its left and side 2 placed 18 to its right. These replace the L/T
            // positions.
            if (_identity.IsRidgeLikeWithTwoPredefinedPositions())
            {
                TextPointSide1 = new Point(VerticalWallSide1End.X - 210, VerticalWallSide1End.Y - 55);
                TextPointSide2 = new Point(VerticalWallSide1End.X + 18, VerticalWallSide1End.Y - 55);
            }


            // Example with origin (300, 50), joining width 200 and member width 50: external side
            // 1 is at (250, 50), external side 2 at (500, 50), internal side 1 at (300, 50) and
            // internal side 2 at (450, 50). External members therefore sit outside the joint and
            // internal ones just inside it.
            _externalSide1TopLeft = new Point(CanvasTopLeft.X - _width, CanvasTopLeft.Y);
            _externalSide2TopLeft = new Point(CanvasTopLeft.X + _joiningWallWidth, CanvasTopLeft.Y);
            _internalSide1TopLeft = CanvasTopLeft;
            _internalSide2TopLeft = new Point(CanvasTopLeft.X + _joiningWallWidth - _width, CanvasTopLeft.Y);

            // Center anchors are shifted left by half a member, so a member placed at the anchor
            // straddles the face. With the example origin, side 1 is at 275 and side 2 at 475;
            // Free L joins swap the two.
            if (!WallJoinTypeUtils.IsFreeLJoin(_jointType))
            {
                _side1CenterTopLeft = new Point(CanvasTopLeft.X - _width / 2.0, CanvasTopLeft.Y);
                _side2CenterTopLeft = new Point(CanvasTopLeft.X + _joiningWallWidth - _width / 2.0, CanvasTopLeft.Y);
            }
            else
            {
                _side1CenterTopLeft = new Point(CanvasTopLeft.X + _joiningWallWidth - _width / 2.0, CanvasTopLeft.Y);
                _side2CenterTopLeft = new Point(CanvasTopLeft.X - _width / 2.0, CanvasTopLeft.Y);
            }

            // Middle of the joint minus half a member: 300 + 100 - 25 = 375 in the example.
            _centerTopLeft = new Point(CanvasTopLeft.X + _joiningWallWidth/2.0 - _width/2.0, CanvasTopLeft.Y);


            // Stud-like previews put external side 2 and the center on the canvas left edge,
            // without depending on _joiningWallWidth.
            if (_identity.DrawLikeStud())
            {
                _externalSide1TopLeft = new Point(CanvasTopLeft.X - _width, CanvasTopLeft.Y);
                _externalSide2TopLeft = new Point(CanvasTopLeft.X, CanvasTopLeft.Y);
                _centerTopLeft = new Point(CanvasTopLeft.X - _width / 2.0, CanvasTopLeft.Y);
            }
        }

        /// <summary>
        /// Reads _widthOffset and _heightOffset as SetPoints left them, so it must run after those
        /// are adjusted. The lines reach far past the canvas (x up to 5000, y from -1000) so that
        /// they read as continuing walls.
        /// </summary>
        protected virtual void SetWallPoints()
        {
            var wallWidth = _wallWidth;

            // The horizontal wall starts at the origin. T joins extend it back to x = 0 so it runs
            // through the joint, and F joins shift both ends right by one wall width.
            HorizontalWallSide1Start = new Point(_widthOffset, _heightOffset);
            HorizontalWallSide1End = new Point(5000, _heightOffset);

            if(WallJoinTypeUtils.IsTJoin(_jointType))
            {
                HorizontalWallSide1Start = new Point(0, _heightOffset);
            }
            else
                if (WallJoinTypeUtils.IsTotalyFreeEnd(_jointType))
            {
            }
            else
                        if (WallJoinTypeUtils.IsFJoin(_jointType))
            {
                HorizontalWallSide1Start = new Point(HorizontalWallSide1Start.X + wallWidth, HorizontalWallSide1Start.Y);
                HorizontalWallSide1End = new Point(HorizontalWallSide1End.X + wallWidth, HorizontalWallSide1End.Y);
            }

            // Side 2 is one wall width below side 1; with the defaults that gives y = 50 and y =
            // 250.
            HorizontalWallSide2Start = new Point(HorizontalWallSide1Start.X, HorizontalWallSide1Start.Y + _wallWidth);
            HorizontalWallSide2End = new Point(HorizontalWallSide1End.X, HorizontalWallSide1End.Y + _wallWidth);
            HorizontalWallSide2StartVirtual = HorizontalWallSide2Start;

            if (WallJoinTypeUtils.IsTButt(_jointType))
            {
                HorizontalWallSide2StartVirtual = HorizontalWallSide1Start;
            }

            // Only plain F joins move the side 2 start back to _widthOffset, so the lower face
            // runs under the vertical wall. Free ends, T-butt and split F joins keep it aligned
            // with side 1. For an F join, side 1 starts at x = 300 and side 2 at x = 100.
            if (WallJoinTypeUtils.IsTotalyFreeEnd(_jointType))
            {

            }
            else
                if (WallJoinTypeUtils.IsTButt(_jointType)
                || WallJoinTypeUtils.IsFSplittedJoin(_jointType))
            {
                
            }
            else
                    if(WallJoinTypeUtils.IsFJoin(_jointType))
            {
                HorizontalWallSide2Start = new Point(_widthOffset, HorizontalWallSide2Start.Y);
            }

            // Vertical side 1 runs from y = -1000 down to the horizontal wall's top face at x =
            // _widthOffset. T-butt extends it 5000 further so it passes the horizontal wall. F
            // joins end it at the lower face (50 + 200 = 250). T joins shift it one wall width
            // right, to x = 300, which matches the canvas origin.
            VerticalWallSide1Start = new Point(_widthOffset, -1000);
            VerticalWallSide1End = new Point(_widthOffset, _heightOffset);

            if (WallJoinTypeUtils.IsTButt(_jointType))
            {
                VerticalWallSide1End = new Point(VerticalWallSide1End.X, VerticalWallSide1End.Y + 5000);
            }
            else
                if (WallJoinTypeUtils.IsFJoin(_jointType))
            {
                VerticalWallSide1End = new Point(VerticalWallSide1End.X, VerticalWallSide1End.Y + wallWidth);
            }
            else
                        if(WallJoinTypeUtils.IsTJoin(_jointType))
            {
                VerticalWallSide1Start = new Point(VerticalWallSide1Start.X + wallWidth, VerticalWallSide1Start.Y);
                VerticalWallSide1End = new Point(VerticalWallSide1End.X + wallWidth, VerticalWallSide1End.Y);
            }

            // Side 2 is computed after the cases above, so it follows whichever side 1 they
            // produced.
            VerticalWallSide2Start = new Point(VerticalWallSide1Start.X + wallWidth, VerticalWallSide1Start.Y);
            VerticalWallSide2End = new Point(VerticalWallSide1End.X + wallWidth, VerticalWallSide1End.Y);

            // Free ends and split F joins draw no vertical wall; all four points become (0, 0), a
            // zero-length line.
            if (WallJoinTypeUtils.IsTotalyFreeEnd(_jointType)
                || WallJoinTypeUtils.IsFSplittedJoin(_jointType))
            {
                VerticalWallSide1Start = new Point(0, 0);
                VerticalWallSide1End = new Point(0, 0);
                VerticalWallSide2Start = new Point(0, 0);
                VerticalWallSide2End = new Point(0, 0);
            }

            // The second segment runs from x = 0 to 40 short of the first segment's start, leaving
            // a 40-unit gap. It reads the horizontal start points, so it must come after they are
            // final.
            if(WallJoinTypeUtils.IsFSplittedJoin(_jointType))
            {
                HorizontalWallSecondSide1Start = new Point(0, HorizontalWallSide1Start.Y);
                HorizontalWallSecondSide2Start = new Point(0, HorizontalWallSide2Start.Y);
                HorizontalWallSecondSide1End = new Point(HorizontalWallSide1Start.X - 40, HorizontalWallSide1Start.Y);
                HorizontalWallSecondSide2End = new Point(HorizontalWallSide2Start.X - 40, HorizontalWallSide2Start.Y);
            }

            // Stud-like previews redraw only vertical side 1, as a long line from y = -1000 to
            // 9000; side 2 keeps the value set above.
            if (_identity.DrawLikeStud())
            {
                VerticalWallSide1Start = new Point(_widthOffset, -1000);
                VerticalWallSide1End = new Point(VerticalWallSide1Start.X, VerticalWallSide1Start.Y + 10000);
            }
        }





        /// <summary>
        /// Returns the canvas top-left for one member. A first switch places it by position from
        /// the anchors, and a second switch replaces that result for rotated members. AttachToNext
        /// can then override both, and finally item.Spacing is added unless the placement was
        /// aligned from a group end. previousItemTopRight is the fallback, so positions without a
        /// case, such as Standart, continue from the previous item.
        /// </summary>
        public Point GetItemsTopLeftPoint(BeamItemOnGrid item, Point previousItemTopRight, List<BeamItemOnGrid> allItems, int currentIndex, CustomJoinDrawInfo previouslyDrawnInfo)
        {
            // Set for placements measured from an anchor or from a group end; those skip the
            // trailing Spacing step.
            var allignedFromEnd = false;
            var topLeftPoint = previousItemTopRight;

            switch (item.Position)
            {
                // External side 1 groups grow leftward and end at the point GetLast returns. With
                // 3 items and width 50, index 0 lands 100 left of that point minus GroupSpacing,
                // and index 2 lands at the point minus GroupSpacing.
                case JoinItemPossition.ExternalSide1:
                    allignedFromEnd = true;
                    var lastSide1ExternalPosition = previouslyDrawnInfo.GetLast(item, _externalSide1TopLeft, _width);
                    topLeftPoint = new Point(lastSide1ExternalPosition.X - (item.TotalCountInGroup - (item.IndexInGroup + 1)) * (_width) - item.GroupSpacing, lastSide1ExternalPosition.Y);
                    break;
                // External side 2 groups grow rightward from the returned point. This case is not
                // aligned from the end, so item.Spacing is added later.
                case JoinItemPossition.ExternalSide2:
                    var lastSide2ExternalPosition = previouslyDrawnInfo.GetLast(item, _externalSide2TopLeft, _width);
                    topLeftPoint = new Point(lastSide2ExternalPosition.X + item.IndexInGroup * (_width)+ item.GroupSpacing, lastSide2ExternalPosition.Y);
                    break;
                // Grows rightward from the internal side 1 anchor, but still skips the trailing
                // Spacing.
                case JoinItemPossition.InternalSide1:
                    allignedFromEnd = true;
                    var lastSide1InternalPosition = previouslyDrawnInfo.GetLast(item, _internalSide1TopLeft, _width);
                    topLeftPoint = new Point(lastSide1InternalPosition.X + item.IndexInGroup * (_width) + item.GroupSpacing, lastSide1InternalPosition.Y);
                    break;
                // Mirror of external side 1: the group grows leftward so that its last item ends
                // on the internal side 2 anchor.
                case JoinItemPossition.InternalSide2:
                    allignedFromEnd = true;
                    var lastSide2InternalPosition = previouslyDrawnInfo.GetLast(item, _internalSide2TopLeft, _width);
                    topLeftPoint = new Point(lastSide2InternalPosition.X - (item.TotalCountInGroup - (item.IndexInGroup + 1)) * (_width) - item.GroupSpacing, lastSide2InternalPosition.Y);

                    break;
                // Centered positions ignore GroupSpacing and the previous item and spread the
                // group around the anchor.
                case JoinItemPossition.CenterSide1:
                    topLeftPoint = ItemTopLeftPointCenterPositioning(item, _side1CenterTopLeft, _width);
                   break;
                case JoinItemPossition.CenterSide2:
                    topLeftPoint = ItemTopLeftPointCenterPositioning(item, _side2CenterTopLeft, _width);
                    break;
                case JoinItemPossition.Center:
                    topLeftPoint = ItemTopLeftPointCenterPositioning(item, _centerTopLeft, _width);
                    break;
                // Center of the layer on the far side of side 1, one joining wall width left of
                // the canvas. With the example origin this is 300 - 200 - 25 = 75, and items step
                // right by 50.
                case JoinItemPossition.ConnectedLayerOppositeSideCenter:
                    {
                        var oppositeCenterPosition = new Point(CanvasTopLeft.X - _joiningWallWidth - _width / 2.0, CanvasTopLeft.Y);
                        topLeftPoint = new Point(oppositeCenterPosition.X + (item.IndexInGroup) * (_width) + item.GroupSpacing, oppositeCenterPosition.Y);
                    }
                    break;
                default:
                    break;
            }

            // Rotated members lie with their long side horizontal, so anchors use _height and
            // groups stack downward by _width. Positions without a case here keep the result of
            // the first switch.
            if (item.Rotate90)
            {
                switch (item.Position)
                {
                    // Index 0 stays on the previous item's top-right. Index 1 moves left by
                    // _height and down by 50. Index 2 and above move left by _height and down by
                    // (index - 1) * 50, so index 3 moves down 100.
                    case JoinItemPossition.Standart:
                        if(item.IndexInGroup ==0)
                        {
                            topLeftPoint = new Point(topLeftPoint.X, topLeftPoint.Y + item.IndexInGroup * (_width));
                        }
                        else
                        {
                            if(item.IndexInGroup > 1)
                            {
                                topLeftPoint = new Point(topLeftPoint.X - _height, topLeftPoint.Y + (item.IndexInGroup - 1) * (_width));
                            }
                            else
                            {
                                topLeftPoint = new Point(topLeftPoint.X - _height, topLeftPoint.Y + item.IndexInGroup * (_width));
                            }
                        }
                        break;
                    // Stacks downward from the returned point in index order, with GroupSpacing to
                    // the right.
                    case JoinItemPossition.InternalSide1:
                        allignedFromEnd = true;
                        var lastInternalSide1Height = previouslyDrawnInfo.GetLast(item, _internalSide1TopLeft, _height);

                        topLeftPoint = new Point(lastInternalSide1Height.X + item.GroupSpacing, lastInternalSide1Height.Y + (item.IndexInGroup) * (_width));
                        break;
                    // The anchor is the joint's right face minus one member length, 300 + 200 -
                    // 200 = 300 in the example. Stacking runs in reverse, so the last index is on
                    // top.
                    case JoinItemPossition.InternalSide2:
                        var startInternal2 = new Point(CanvasTopLeft.X + _joiningWallWidth - _height, CanvasTopLeft.Y);
                        allignedFromEnd = true;
                        var lastInternalSide2Height = previouslyDrawnInfo.GetLast(item, startInternal2, _height);

                        topLeftPoint = new Point(lastInternalSide2Height.X - item.GroupSpacing, lastInternalSide2Height.Y + (item.TotalCountInGroup - (item.IndexInGroup + 1)) * (_width));
                        break;
                    // Uses the Y from the first switch, which for this position came from the
                    // unrotated GetLast call. Stacking is reversed, as for internal side 2.
                    case JoinItemPossition.ExternalSide1:
                        var startExternal1 = new Point(CanvasTopLeft.X - _height, topLeftPoint.Y);
                        allignedFromEnd = true;
                        var lastExternalSide1Height = previouslyDrawnInfo.GetLast(item, startExternal1, _height);
                        topLeftPoint = new Point(lastExternalSide1Height.X - item.GroupSpacing, lastExternalSide1Height.Y + (item.TotalCountInGroup - (item.IndexInGroup + 1)) * (_width));

                        break;
                    // Starts from the external side 2 anchor and stacks in index order, with
                    // GroupSpacing to the right.
                    case JoinItemPossition.ExternalSide2:
                        allignedFromEnd = true;
                        var lastExternalSide2Height = previouslyDrawnInfo.GetLast(item, _externalSide2TopLeft, _height);
                        topLeftPoint = new Point(lastExternalSide2Height.X + item.GroupSpacing, lastExternalSide2Height.Y + (item.IndexInGroup) * (_width));
                        break;
                    // Centered rotated members straddle the face by half a member length and
                    // ignore GroupSpacing and GetLast.
                    case JoinItemPossition.CenterSide1:
                        topLeftPoint = new Point(CanvasTopLeft.X - _height / 2.0, CanvasTopLeft.Y);

                        topLeftPoint = new Point(topLeftPoint.X, topLeftPoint.Y + item.IndexInGroup * _width);
                        break;
                    case JoinItemPossition.CenterSide2:
                        topLeftPoint = new Point(CanvasTopLeft.X + _joiningWallWidth - _height / 2.0, CanvasTopLeft.Y);

                        topLeftPoint = new Point(topLeftPoint.X, topLeftPoint.Y + item.IndexInGroup * _width);
                        break;
                    case JoinItemPossition.Center:
                        var center = new Point(CanvasTopLeft.X + _joiningWallWidth / 2.0 - _height / 2.0, CanvasTopLeft.Y);
                        topLeftPoint = new Point(center.X, center.Y + item.IndexInGroup * _width);
                        break;
                    // Steps down by _height rather than _width for each index.
                    case JoinItemPossition.ConnectedLayerOppositeSideCenter:
                        {
                            var searchPoint = new Point(CanvasTopLeft.X - _joiningWallWidth - _height / 2.0, CanvasTopLeft.Y);
                            topLeftPoint = new Point(searchPoint.X + item.GroupSpacing, searchPoint.Y + (item.IndexInGroup) * (_height));
                        }
                        break;
                }
            }

            // Places this item's whole group so that it ends GroupSpacing before the leftmost
            // member of the next group in allItems. The next group is the first later item whose
            // GroupUid differs; if there is none, or its uid is blank, the item keeps its
            // position.
            if (item.AllignType == JoinItemAllignType.AttachToNext)
            {
                if(allItems.Count > currentIndex + 1)
                {
                    string nextGroupUid = "";

                    for (int i = currentIndex + 1; i < allItems.Count; i++)
                    { 
                        if(allItems[i].GroupUid != allItems[currentIndex].GroupUid)
                        {
                            nextGroupUid = allItems[i].GroupUid;
                            break;
                        }
                    }

                    if(!string.IsNullOrWhiteSpace(nextGroupUid))
                    {
                        // Every item of that group is placed by a recursive call with the same
                        // previous point. A next group that itself attaches to a later group is
                        // resolved through the same path.
                        var itemsWithNextGroupUid = allItems.FindAll(x => x.GroupUid == nextGroupUid);

                        var itemsTopLeftPointsInGroup = new List<Point>();

                        foreach (var itemWithNextGroupUid in itemsWithNextGroupUid)
                        {
                            itemsTopLeftPointsInGroup.Add(GetItemsTopLeftPoint(itemWithNextGroupUid, previousItemTopRight, allItems, allItems.IndexOf(itemWithNextGroupUid), previouslyDrawnInfo));
                        }

                        // The group is not empty because item i matched, so FirstOrDefault returns
                        // a computed point.
                        var nextGroupTopLeftPoint = itemsTopLeftPointsInGroup.OrderBy(x => x.X).FirstOrDefault();

                        var topLeftWithSpacing = new Point(nextGroupTopLeftPoint.X - item.GroupSpacing, nextGroupTopLeftPoint.Y);
                        // Item k of n ends (n - k) widths before the gap. With the next left edge
                        // at 500, GroupSpacing 10, width 50 and 3 items, the items land at 340,
                        // 390 and 440.
                        topLeftPoint = new Point(topLeftWithSpacing.X - (item.TotalCountInGroup - item.IndexInGroup) * item.GetWidth(), topLeftWithSpacing.Y);
                        allignedFromEnd = true;
                    }
                }
            }

            // Only forward placements add the item's own Spacing to X.
            if (!allignedFromEnd)
            {
                topLeftPoint = new Point(topLeftPoint.X + item.Spacing, topLeftPoint.Y);
            }

            return topLeftPoint;
        }

        /// <summary>
        /// Spreads a group alternately left and right of the anchor. For odd counts, index 0 sits
        /// on the anchor, odd indices go left and even ones go right: with width 50, indices 1, 2,
        /// 3 and 4 land at -50, +50, -100 and +100. For even counts the first pair straddles the
        /// anchor: indices 0, 1, 2 and 3 land at -25, +25, -75 and +75, so the group stays centered
        /// on the anchor's member.
        /// </summary>
        private Point ItemTopLeftPointCenterPositioning(BeamItemOnGrid item, Point topLeftPoint, double width)
        {
            Point centerSide1TopLeft;
            if (item.TotalCountInGroup % 2 == 1)
            {
                if (item.IndexInGroup == 0)
                {
                    centerSide1TopLeft = topLeftPoint;
                }
                else if (item.IndexInGroup % 2 == 1)
                {
                    var calculatedIndex = (item.IndexInGroup + 1) / 2;
                    centerSide1TopLeft = new Point(topLeftPoint.X - width / 2.0 - width / 2.0 - (calculatedIndex - 1) * width, topLeftPoint.Y);
                }
                else
                {
                    var calculatedIndex = ((item.IndexInGroup + 1) - 1) / 2;
                    centerSide1TopLeft = new Point(topLeftPoint.X + width / 2.0 + width / 2.0 + (calculatedIndex - 1) * width, topLeftPoint.Y);
                }
            }
            else
            {
                if (item.IndexInGroup % 2 == 0)
                {
                    var calculatedIndex = ((item.IndexInGroup + 1) + 1) / 2;
                    centerSide1TopLeft = new Point(topLeftPoint.X - width / 2.0 - (calculatedIndex - 1) * width, topLeftPoint.Y);
                }
                else
                {
                    var calculatedIndex = (item.IndexInGroup + 1) / 2;
                    centerSide1TopLeft = new Point(topLeftPoint.X + width / 2.0 + (calculatedIndex - 1) * width, topLeftPoint.Y);
                }
            }

            return centerSide1TopLeft;
        }


        /// <summary>
        /// Returns the render offset for a member drawn rotated by 90 degrees, building a new
        /// transform on each call. X is always (Height - Width) / 2, which is 75 for a 200 by 50
        /// member. Only Y depends on RotatedPosition, the join's side symbol and the group size.
        /// </summary>
        public TranslateTransform GetRotate90TranslateTransform(BeamItemOnGrid item)
        {
            var transform = new TranslateTransform()
            {
                X = item.Height / 2.0 - item.Width / 2.0,
                Y = item.Height / 2.0 - item.Width / 2.0
            };

            // The condition reads as (near the connected wall and not internal-outside) or
            // Internal; these cases get Y = -75 for a 200 by 50 member. ExternalOutside gets +125,
            // internal-outside gets -125, and every other position keeps +75.
            if (JoinItemRotatedPositionTypeUtils.IsPositionNearConnectedWall(item.RotatedPosition)
                && !JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition)
                || item.RotatedPosition == JoinItemRotatedPositionType.Internal)
            {
                transform = new TranslateTransform()
                {
                    X = item.Height / 2.0 - item.Width / 2.0,
                    Y = -(item.Height / 2.0 - item.Width / 2.0)
                };
            }
            else if (item.RotatedPosition == JoinItemRotatedPositionType.ExternalOutside)
            {
                transform = new TranslateTransform()
                {
                    X = item.Height / 2.0 - item.Width / 2.0,
                    Y = item.Height / 2.0 + item.Width / 2.0
                };
            }
            else if (JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition))
            {
                transform = new TranslateTransform()
                {
                    X = item.Height / 2.0 - item.Width / 2.0,
                    Y = -(item.Height / 2.0 + item.Width / 2.0)
                };
            }

            // Joins whose internal/external symbol is E use mirrored signs: Internal +75,
            // internal-outside +125, External -75 and ExternalOutside -125. ExternalOutside then
            // moves up by (count - 1) widths, giving -225 for 3 members.
            if (WallJoinTypeUtils.GetInternalExternalSymbol(_jointType) == "E")
            {
                if (item.RotatedPosition == JoinItemRotatedPositionType.Internal)
                {
                    transform = new TranslateTransform()
                    {
                        X = item.Height / 2.0 - item.Width / 2.0,
                        Y = item.Height / 2.0 - item.Width / 2.0
                    };
                }
                else if (JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition))
                {
                    transform = new TranslateTransform()
                    {
                        X = item.Height / 2.0 - item.Width / 2.0,
                        Y = item.Height / 2.0 + item.Width / 2.0
                    };
                }
                else if (item.RotatedPosition == JoinItemRotatedPositionType.External)
                {
                    transform = new TranslateTransform()
                    {
                        X = item.Height / 2.0 - item.Width / 2.0,
                        Y = -(item.Height / 2.0 - item.Width / 2.0)
                    };
                }
                else if (item.RotatedPosition == JoinItemRotatedPositionType.ExternalOutside)
                {
                    transform = new TranslateTransform()
                    {
                        X = item.Height / 2.0 - item.Width / 2.0,
                        Y = -(item.Height / 2.0 + item.Width / 2.0)
                    };
                }


                if (item.RotatedPosition == JoinItemRotatedPositionType.ExternalOutside)
                {
                    transform.Y = transform.Y - (item.TotalCountInGroup - 1) * item.Width;
                }



            }
            else
            {
                // For other symbols, group size shifts Y by (count - 1) widths. Custom headers and
                // sills move only internal-outside members up; all other joins move
                // ExternalOutside down and internal-outside up.
                if(_identity.IsCustomHeadersSills())
                {
                    if (JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition))
                    {
                        transform.Y = transform.Y - (item.TotalCountInGroup - 1) * item.Width;
                    }
                }
                else
                {
                    if (item.RotatedPosition == JoinItemRotatedPositionType.ExternalOutside)
                    {
                        transform.Y = transform.Y + (item.TotalCountInGroup - 1) * item.Width;
                    }

                    if (JoinItemRotatedPositionTypeUtils.IsInternalOutsideForDrawReasons(item.RotatedPosition))
                    {
                        transform.Y = transform.Y - (item.TotalCountInGroup - 1) * item.Width;
                    }
                }
                
            }

            // The center positions run last and replace any Y set above: Center gets 0,
            // CenterExternal +25, and CenterInternal -25 minus (count - 1) widths, for a 50-wide
            // member.
            if (item.RotatedPosition == JoinItemRotatedPositionType.Center)
            {
                transform = new TranslateTransform()
                {
                    X = item.Height / 2.0 - item.Width / 2.0,
                    Y = 0
                };
            }

            if (item.RotatedPosition == JoinItemRotatedPositionType.CenterExternal)
            {
                transform = new TranslateTransform()
                {
                    X = item.Height / 2.0 - item.Width / 2.0,
                    Y = item.Width / 2.0
                };
            }

            if (item.RotatedPosition == JoinItemRotatedPositionType.CenterInternal)
            {
                transform = new TranslateTransform()
                {
                    X = item.Height / 2.0 - item.Width / 2.0,
                    Y = -item.Width / 2.0 - (item.TotalCountInGroup - 1) * item.Width
                };
            }

            // External scales its current Y by group size: Y - (count - 1) * Y * 2 / 3. With Y =
            // -75 and 3 members this gives -75 + 100 = 25; a single member is left unchanged.
            if (item.RotatedPosition == JoinItemRotatedPositionType.External)
            {
                transform.Y = transform.Y - (item.TotalCountInGroup - 1) * transform.Y / 3 * 2;
            }


            return transform;
        }
    }
}
