/*
 * Places the stud block of a corner ridge and cuts each stud where the ridge meets an opening
 * element. The public class only starts a private StudCustomUpdater subclass per call. That
 * Updater stores the analysed items from GetItemsToPlace, moves one end of each base insert line,
 * and checks every line with the optional deleted-ridge manager. To do that, it finds the item for
 * the family symbol being placed among the stored items.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    /// <summary>
    /// Places the block of studs at a corner (stepped) ridge that runs into an opening: as
    /// RidgeBlockUpdater, but each stud ends at the opening element found from the ridge
    /// (intersecteePoint) instead of running over the whole frame.
    /// </summary>
    public class CornerCrippleRidgeUpdaterCustom : RidgeUpdaterBase
    {
        /// <summary>
        /// The nested Updater reads this through its owner; when it or its point is null, the studs
        /// keep the base insert lines.
        /// </summary>
        private readonly PointAndElement _intersecteePoint;
        /// <summary>
        /// Optional; when it is null, every insert line may be placed.
        /// </summary>
        private readonly DeleteRidgeReconnectPlates _deletedRidgeManager;

        public CornerCrippleRidgeUpdaterCustom(WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, PointAndElement intersecteePoint,
            DeleteRidgeReconnectPlates deletedRidgeManager) : base(frameManager, openingBoxes)
        {
            _intersecteePoint = intersecteePoint;
            _deletedRidgeManager = deletedRidgeManager;
        }

        public void CreateUpdate(Ridge ridge, ProfileNode profileNode, RidgeBlock ridgeBlock, CornerRidgeHelper cornerRidgeHelper)
        {
            try
            {
                // A fresh Updater and StudsUpdaterCustom are built on each call, with the frame
                // boxes read again from the manager.
                new Updater(this, ridgeBlock, cornerRidgeHelper, new StudsUpdaterCustom(_frameManager, FrameBoxes.GetBoxes(_frameManager), ridgeBlock.Block))
                    .UpdateVertical(ridge);
            }
            catch
            {
                // ignored
            }
        }

        private class Updater : StudCustomUpdater
        {
            private readonly CornerCrippleRidgeUpdaterCustom _owner;
            private readonly CornerRidgeHelper _cornerRidgeHelper;
            /// <summary>
            /// Starts empty and is refilled by GetItemsToPlace. IsAllowedToPlace looks items up
            /// here, so before that call it finds none and passes a null item.
            /// </summary>
            private List<CustomJoinItemAnalyzed> _items = new List<CustomJoinItemAnalyzed>();

            public Updater(CornerCrippleRidgeUpdaterCustom owner, RidgeBlock ridgeBlock, CornerRidgeHelper cornerRidgeHelper, StudsUpdaterCustom updater)
                : base(updater, owner._frameManager, ridgeBlock.Block)
            {
                _owner = owner;
                _cornerRidgeHelper = cornerRidgeHelper;
            }

            protected override List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
            {
                _items = base.GetItemsToPlace(doc);
                return _items;
            }

            /// <summary>
            /// The end of the stud nearer to the opening element is moved to the element's level.
            /// </summary>
            protected override IInsertLineData GetInsertLine(VerticalFrameSegment verticalSegment, IInsertLineData line, out ProfileSegment joinsToTopSegment, out ProfileSegment joinsToBottomSegment)
            {
                var il = base.GetInsertLine(verticalSegment, line, out joinsToTopSegment, out joinsToBottomSegment);
                var stop = _owner._intersecteePoint?.Point;
                if (il?.InsertLine != null && stop != null)
                {
                    XYZ p0 = il.InsertLine.GetEndPoint(0), p1 = il.InsertLine.GetEndPoint(1);
                    var direction = (p1 - p0).Normalize();
                    // The end nearer to the stop point is moved. Example: p0 (0,0,0), p1 (0,0,10)
                    // and stop (2,0,3) put p0 3.61 away and p1 7.28 away, so the start moves.
                    // (stop - p1)·direction is -7, which gives moved (0,0,3) and a line from
                    // (0,0,3) to (0,0,10).
                    bool moveStart = p0.DistanceTo(stop) < p1.DistanceTo(stop);
                    var fixedEnd = moveStart ? p1 : p0;
                    // The stop point is projected onto the stud's own line, so its offset across
                    // the stud is ignored and the stud stays on its axis.
                    var moved = fixedEnd + direction * (stop - fixedEnd).DotProduct(direction);
                    // A moved end that lands on the fixed end would give a zero-length line, so
                    // the stud is dropped instead.
                    il.InsertLine = moved.IsAlmostEqualTo(fixedEnd) ? null : (moveStart ? LineUtils.NewLineBound(moved, p1) : LineUtils.NewLineBound(p0, moved));
                }
                return il;
            }

            protected override bool IsAllowedToPlace(ref IInsertLineData insertLine, FamilySymbol fs)
            {
                // Without a deleted-ridge manager, or when the insert curve is not a Line,
                // placement is allowed without asking.
                if (_owner._deletedRidgeManager == null || !(insertLine?.InsertLine is Line line))
                    return true;
                // Items are matched by family symbol id, so when several items share a symbol the
                // first is used; with no match a null item is passed on.
                var item = _items.FirstOrDefault(x => x?.Symbol?.Symbol?.Id == fs?.Id);
                return _owner._deletedRidgeManager.IsAllowedToPlace(line, item, _cornerRidgeHelper);
            }
        }
    }
}
