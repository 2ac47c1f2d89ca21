/*
 * Decides whether a ridge framing item may be placed along a line. When the last higher-side ridge
 * item would run into a separate opening element, it refuses the placement and queues a plate
 * reconnection instead. IsAllowedToPlace and CornerCrippleRidgeMissesOpeningBottom both query the
 * protection zones, shift the line toward the lower side by the symbol's offset, pick an
 * intersected box, and queue a record through ReconnectPlates. Nothing in the document changes
 * until Reconnect runs the queued records.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge {
    using BelveTra.Revit.Extentions.Calculate.Intersections;
    using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
    using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using GeometryAnalyzer.ValueObjects;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using BelveTra.Geometry;
    using BelveTra.Utilities;

    public class DeleteRidgeReconnectPlates    {
        public static bool Enable = true;
        private readonly FrameVectorBase _fv;
        private readonly ProtectionZones _protectionBounds;
        protected readonly List<OrientedXYZBox> _openingBoxes;
        private readonly Document _doc;
        /// <summary>
        /// Filled by ReconnectPlates and never cleared here, so calling Reconnect again replays
        /// every record.
        /// </summary>
        private readonly List<DeleteRidgeReconnectPlatesData> _cornersToReconnect = new List<DeleteRidgeReconnectPlatesData>();
        public DeleteRidgeReconnectPlates(Document doc, FrameVectorBase fv, List<OrientedXYZBox> openingBoxes, ProtectionZones protectionBounds) {
            _doc = doc;
            _fv = fv;
            _openingBoxes = openingBoxes;
            _protectionBounds = protectionBounds;
        }

        /// <summary>
        /// Starts as true only when the line misses every opening box by solid bound. Blocked
        /// lines, and all cripple-ridge lines, are checked further. If that check queues a
        /// reconnection the result is false; otherwise the initial answer is returned, including
        /// after any exception.
        /// </summary>
        public bool IsAllowedToPlace(Line insertLine, CustomJoinItemAnalyzed item, CornerRidgeHelper connectedPlatesInfo, bool isCrippleRidge = false) {
            var isAllowedToPlace = !OrientedXyzBoxUtils.IsIntersectingBoxesBySolidBound(insertLine, _openingBoxes, item?.Symbol?.Symbol, item, _fv.LeftToRight);
            try {
                if (!isAllowedToPlace || isCrippleRidge) {
                    var count = item.Item.JoinItemDefinition.Count;
                    // True for the last item of its group, for example Count 3 with IndexInGroup 3
                    // and Index 2.
                    var isLastRidgeItem = item.Index < count && item.IndexInGroup == count;
                    if (item.Item.JoinItemDefinition.Position.IsRidgeHigherSide() && isLastRidgeItem) {
                        var intersectedElements = _protectionBounds.GetIntersectedSeparateOpeningElementsRidge(insertLine, item?.Symbol?.Symbol, _fv, item.Item.JoinItemDefinition.Rotate90);
                        if (intersectedElements.Any()) {
                            var reconnectHigher = true;
                            var offset = ProtectionZones.GetOffset(item?.Symbol?.Symbol, item.Item.JoinItemDefinition.Rotate90);
                            // The line is shifted toward the lower side by the symbol's offset.
                            // End point 1 of the shifted line is the reference for measuring
                            // distances to the intersected boxes.
                            var cornerProfileLine = insertLine.MoveLine(connectedPlatesInfo.VectorToLowerSide * offset);
                            var cornerProfilePoint = cornerProfileLine.GetEndPoint(1);
                            #region GET DELETING RIDGE BOX

                            var boxDeletingRidge = intersectedElements.FirstOrDefault();
                            if (intersectedElements.Count > 1) {
                                // With several boxes, the nearest box is chosen among those whose
                                // first member's curve start lies a positive signed distance along
                                // the reversed lower-side vector. If no distance is positive, the
                                // choice is null and ReconnectPlates queues nothing.
                                boxDeletingRidge = intersectedElements
                                    .Select(box => new { box, dist = cornerProfilePoint.GetDistanceInVerctorWithSign(_doc.GetElement(box.members.FirstOrDefault()?.ElemenUid).GetLocationCurvesStartPoint(), connectedPlatesInfo.VectorToLowerSide.Negate()) })
                                    .Where(a => a.dist.IsMoreThenZero())
                                    .OrderBy(a => a.dist)
                                    .Select(a => a.box).FirstOrDefault();
                            } else {
                                // With a single box, a strictly negative distance, meaning the
                                // member lies toward the lower side, clears reconnectHigher. A
                                // zero or positive distance keeps it true.
                                var distanceInVector = cornerProfilePoint.GetDistanceInVerctorWithSign(_doc.GetElement(boxDeletingRidge.members.FirstOrDefault()?.ElemenUid).GetLocationCurvesStartPoint(), connectedPlatesInfo.VectorToLowerSide.Negate());

                                if (distanceInVector.IsLessAndNotEqual(0)) {
                                    reconnectHigher = false;
                                }
                            }
                            #endregion
                            ReconnectPlates(connectedPlatesInfo, boxDeletingRidge, reconnectHigher, cornerProfileLine);
                            return false;
                        }
                    }
                }
            } catch { }
            return isAllowedToPlace;
        }

        /// <summary>
        /// Runs the same search as IsAllowedToPlace for a corner cripple ridge, with these
        /// differences: the item is the first definition entry with a positive count on the higher
        /// side, and its symbol comes from a CustomJoinAnalyzer at currentLayerWidth. There is also
        /// no single-box sign check, and reconnectHigher is always true. Nothing is queued when no
        /// elements intersect or when no such entry exists, since that case throws and is caught.
        /// </summary>
        public void CornerCrippleRidgeMissesOpeningBottom(Line insertLine, CornerRidgeHelper connectedPlatesInfo, CustomConnectionBase ridgeBlock, double currentLayerWidth) {
            try {
                var joinItemWithType = ridgeBlock.Definition.Items.FirstOrDefault(x => x.JoinItemDefinition.Count > 0 && x.JoinItemDefinition.Position.IsRidgeHigherSide());
                CustomJoinAnalyzer joinMngr = new CustomJoinAnalyzer(ridgeBlock, currentLayerWidth, _doc);
                var cornerAnalyzed = joinMngr.GetItemSymbol(joinItemWithType);
                var intersectedElements = _protectionBounds.GetIntersectedSeparateOpeningElementsRidge(insertLine, cornerAnalyzed?.Symbol, _fv, joinItemWithType.JoinItemDefinition.Rotate90);
                if (intersectedElements.Any()) {
                    var offset = ProtectionZones.GetOffset(cornerAnalyzed?.Symbol, joinItemWithType.JoinItemDefinition.Rotate90);
                    var cornerPlatePoint = insertLine.MoveLine(connectedPlatesInfo.VectorToLowerSide * offset);
                    // cornerPlatePoint holds the shifted line and cornerProfileLine holds its end
                    // point; the line is what gets queued.
                    var cornerProfileLine = cornerPlatePoint.GetEndPoint(1);

                    #region GET DELETING RIDGE BOX
                    var boxDeletingRidge = intersectedElements.FirstOrDefault();
                    if (intersectedElements.Count > 1) {
                        boxDeletingRidge = intersectedElements
                            .Select(box => new { box, dist = cornerProfileLine.GetDistanceInVerctorWithSign(_doc.GetElement(box.members.FirstOrDefault()?.ElemenUid).GetLocationCurvesStartPoint(), connectedPlatesInfo.VectorToLowerSide.Negate()) })
                            .Where(a => a.dist.IsMoreThenZero())
                            .OrderBy(a => a.dist)
                            .Select(a => a.box).FirstOrDefault();
                    } 
                    #endregion
                    ReconnectPlates(connectedPlatesInfo, boxDeletingRidge, true, cornerPlatePoint);
                }
            } catch { }
        }


        /// <summary>
        /// Records the corner, the first member of the chosen box as a FamilyInstance, the side
        /// flag and the shifted line. A null box throws and is swallowed, so nothing is queued.
        /// </summary>
        private void ReconnectPlates(CornerRidgeHelper corner, OrientedBoundingBoxFromElements boxDeletingRidge, bool reconnectHigher, Line cornerProfileLine) {
            try {
                _cornersToReconnect.Add(new DeleteRidgeReconnectPlatesData(corner, _doc.GetElement(boxDeletingRidge.members.FirstOrDefault()?.ElemenUid) as FamilyInstance, reconnectHigher, cornerProfileLine));
            } catch { }
        }
        /// <summary>
        /// Runs each queued record against doc in order. An exception ends the loop, and the
        /// remaining records are skipped.
        /// </summary>
        public void Reconnect(Document doc) {
            try {
                foreach (var item in _cornersToReconnect) {
                    item.Reconnect(doc);
                }
            } catch { }
        }
    }
}
