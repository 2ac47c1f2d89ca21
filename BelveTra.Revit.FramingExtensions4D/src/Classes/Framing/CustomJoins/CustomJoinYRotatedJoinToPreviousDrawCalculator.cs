/*
 * Shifts the on-screen Y of items in rotated groups that join to the previous rotated group, so
 * that they line up with it on the grid. When a rotated group reaches its last item, OnNewGroupEnd
 * stores that item's calculated top-left point and the item itself as the reference for the next
 * group. A non-rotated group clears the stored point. OnYTranslationCalculated changes the
 * caller's point by reference, and only when the rotated positions match and a non-zero reference
 * point exists. How Y is combined depends on which family of rotated positions the item belongs
 * to.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Utilities;
using System;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    public class CustomJoinYRotatedJoinToPreviousDrawCalculator
    {
        private Point _previousGroupFirstItemCalculatedTopLeftPoint = new Point(0, 0);
        private Point _currentGroupFirstItemCalculatedTopLeftPoint = new Point(0, 0);
        private BeamItemOnGrid _firstItemOfPreviousGroup;
        private BeamItemOnGrid _firstItemOfCurrentGroup;

        public void OnNewGroupStart(BeamItemOnGrid groupItem)
        {
            if(groupItem.IndexInGroup == 0)
            {
                if(groupItem.Rotate90)
                {
                }
            }
        }

        /// <summary>
        /// Takes the point by ref and changes only its Y; X is left as the caller computed it.
        /// </summary>
        public void OnYTranslationCalculated(BeamItemOnGrid groupItem, ref Point calculatedTopLeftPoint)
        {
            if(PreviousGroupWasRotatedAndThisGroupShouldJoinToIt(groupItem))
            {
                // These positions place the item on the negative side of the reference.
                if ((groupItem.RotatedPosition == JoinItemRotatedPositionType.External ||
                         groupItem.RotatedPosition == JoinItemRotatedPositionType.InternalOutside ||
                         groupItem.RotatedPosition == JoinItemRotatedPositionType.OutsideNearConnectedWall) ||
                        groupItem.RotatedPosition == JoinItemRotatedPositionType.OppositeSideOfConnectedWall)
                {
                    // Example: a reference Y of 10 and a calculated Y of 4 give -6. A reference Y
                    // of -10 goes to the else branch and gives -10 - 4 = -14.
                    if (_previousGroupFirstItemCalculatedTopLeftPoint.Y > 0)
                    {
                        calculatedTopLeftPoint.Y = -Math.Abs(_previousGroupFirstItemCalculatedTopLeftPoint.Y - calculatedTopLeftPoint.Y);
                    }
                    else
                    {
                        calculatedTopLeftPoint.Y = _previousGroupFirstItemCalculatedTopLeftPoint.Y - calculatedTopLeftPoint.Y;
                    }
                }
                // These positions add the offset to the reference, so a reference Y of -10 and a
                // calculated Y of 4 give -6.
                if ((groupItem.RotatedPosition == JoinItemRotatedPositionType.Internal ||
                        groupItem.RotatedPosition == JoinItemRotatedPositionType.ExternalOutside ||
                        groupItem.RotatedPosition == JoinItemRotatedPositionType.Automatic) ||
                        groupItem.RotatedPosition == JoinItemRotatedPositionType.AutomaticDepthByJoining)
                {
                    calculatedTopLeftPoint.Y = _previousGroupFirstItemCalculatedTopLeftPoint.Y + calculatedTopLeftPoint.Y;
                }
            }
        }

        /// <summary>
        /// Joining applies to rotated items that are either aligned JoinWithPrevious or are later
        /// items of a group that follows a stored group.
        /// </summary>
        private bool PreviousGroupWasRotatedAndThisGroupShouldJoinToIt(BeamItemOnGrid groupItem)
        {
            if(groupItem.Rotate90 && 
                (groupItem.AllignType == JoinItemAllignType.JoinWithPrevious ||
                    (_firstItemOfPreviousGroup != null &&
                        groupItem.IndexInGroup > 0)))
            {
                // A zero point means no reference is stored, because a non-rotated group resets it
                // to (0,0).
                if(!_previousGroupFirstItemCalculatedTopLeftPoint.X.IsZero() ||
                    !_previousGroupFirstItemCalculatedTopLeftPoint.Y.IsZero())
                {
                    // When no previous item is stored, the null-conditional comparison is false.
                    return (groupItem.RotatedPosition == _firstItemOfPreviousGroup?.RotatedPosition);
                }
            }
            return false;
        }

        /// <summary>
        /// Call this for each item after its Y adjustment, so that the point stored at the last
        /// index already includes the join offset.
        /// </summary>
        public void OnNewGroupEnd(BeamItemOnGrid groupItem, Point calculatedTopLeftPoint)
        {
            if (groupItem.Rotate90)
            {
                if(groupItem.IndexInGroup == groupItem.TotalCountInGroup - 1)
                {
                    _currentGroupFirstItemCalculatedTopLeftPoint = calculatedTopLeftPoint;
                    _firstItemOfCurrentGroup = groupItem;
                }

                // At the last index the current values become the reference for the next group.
                if (groupItem.IndexInGroup == groupItem.TotalCountInGroup - 1)
                {
                    _previousGroupFirstItemCalculatedTopLeftPoint = _currentGroupFirstItemCalculatedTopLeftPoint;
                    _firstItemOfPreviousGroup = _firstItemOfCurrentGroup;
                }
            }
            else
            {
                // A non-rotated group clears the reference point, so the next rotated group starts
                // without joining.
                _previousGroupFirstItemCalculatedTopLeftPoint = new Point(0, 0);
                _firstItemOfCurrentGroup = null;
            }
        }
    }
}
