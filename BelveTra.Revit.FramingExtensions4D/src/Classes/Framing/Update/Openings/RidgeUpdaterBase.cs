/*
 * Brings a list of existing ridge profile nodes in line with a newly computed list and rebuilds
 * the ridge studs for each node that is kept. UpdateProfileNodes compares the two counts and
 * routes to an equal, add or delete path. Every path ends by replacing each position with the
 * needed node cloned onto the current node and passing it to UpdateProfileNode. The opening boxes
 * and the shared DeleteRidgeReconnectPlates given to the constructor are handed to each
 * RidgeStudUpdater it creates. Exceptions in every step are caught and dropped, so a failure
 * returns silently.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings {
    using BelveTra.Revit.Extentions.Calculate.Intersections;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Autodesk.Revit.DB;
    using GeometryAnalyzer.ValueObjects;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using Element = Autodesk.Revit.DB.Element;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;

    public class RidgeUpdaterBase<T> where T : ProfileNode {
        /// <summary>
        /// This is the class's own list: the constructor adds the caller's items, so later changes
        /// to the caller's list are not seen here.
        /// </summary>
        protected List<OrientedXYZBox> OpeningBoxes = new List<OrientedXYZBox>();

        protected FramingHost FrameHost;
        protected WallFramingManager FrameManager;
        protected BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.TotalFrame Frame;
        private readonly DeleteRidgeReconnectPlates _deletedRidgeManager;

        public RidgeUpdaterBase(
            WallFramingManager wallFramingMngr,
            List<OrientedXYZBox> openingBoxes,
            DeleteRidgeReconnectPlates deletedRidgeManager) {
            this._deletedRidgeManager = deletedRidgeManager;
            FrameHost = wallFramingMngr.FrameHost;
            FrameManager = wallFramingMngr;
            this.Frame = wallFramingMngr.Frame;
            OpeningBoxes.AddRange(openingBoxes);
        }
        /// <summary>
        /// current is changed in place and ends with needed.Count entries. A null needed does
        /// nothing. An empty needed deletes every current node from the document and empties
        /// current.
        /// </summary>
        public void UpdateProfileNodes(List<T> current, List<T> needed) {
            try {
                if (needed != null && needed.Count > 0) {
                    if (needed.Count == current.Count) {
                        UpdateEqualCountProfileNodes(current, needed);
                    }
                    else if (needed.Count > current.Count) {
                        UpdateUnEqualCountAddProfileNodes(current, needed);
                    }
                    else if (needed.Count < current.Count) {
                        UpdateUnEqualCountDeleteProfileNodes(current, needed);

                    }
                }
                else if (needed != null) {
                    UpdateUnEqualCountDeleteProfileNodes(current, needed);
                }
            } catch { }
        }
        /// <summary>
        /// Used when current is longer than needed. The first needed.Count slots are overwritten,
        /// then the surplus tail is deleted from the document and cut off. Example: with 5 current
        /// and 2 needed, slots 0 and 1 are updated, slots 2 to 4 are deleted, and then
        /// RemoveRange(2, 3) runs.
        /// </summary>
        private void UpdateUnEqualCountDeleteProfileNodes(List<T> toUpdateSegmentGroup, List<T> updateFromSegmentGroup) {
            try {
                UpdateEqualCountOrMoreProfileNodes(toUpdateSegmentGroup, updateFromSegmentGroup);
                if (toUpdateSegmentGroup != null && updateFromSegmentGroup != null && toUpdateSegmentGroup.Count > 0) {

                    for (int index = updateFromSegmentGroup.Count; index < toUpdateSegmentGroup.Count; index++) {
                        FrameDeleter.Delete(toUpdateSegmentGroup[index], FrameHost.Document);
                    }
                    // Removal comes after deletion so that the indexes used in the loop above
                    // still point at the surplus nodes.
                    toUpdateSegmentGroup.RemoveRange(updateFromSegmentGroup.Count, toUpdateSegmentGroup.Count - updateFromSegmentGroup.Count);
                }
            } catch { }
        }

        /// <summary>
        /// Loops over the needed count, so it is valid whenever current is at least as long as
        /// needed.
        /// </summary>
        private void UpdateEqualCountOrMoreProfileNodes(List<T> toUpdateSegmentGroup, List<T> updateFromSegmentGroup) {
            try {
                for (int i = 0; i < updateFromSegmentGroup.Count; i++) {
                    // The needed node is cloned with the current node passed in, so this position
                    // keeps the current node's UID.
                    toUpdateSegmentGroup[i] = updateFromSegmentGroup[i].CloneWithUID(toUpdateSegmentGroup[i]);
                    UpdateProfileNode(toUpdateSegmentGroup[i]);
                }
            } catch { }
        }

        private void UpdateEqualCountProfileNodes(List<T> toUpdateSegmentGroup, List<T> updateFromSegmentGroup) {
            try {
                if (toUpdateSegmentGroup != null && updateFromSegmentGroup != null && toUpdateSegmentGroup.Count == updateFromSegmentGroup.Count) {
                    UpdateEqualCountOrLessProfileNodes(toUpdateSegmentGroup, updateFromSegmentGroup);
                }
            } catch { }
        }

        /// <summary>
        /// Loops over current's count; its only caller has already checked that both lists are the
        /// same length.
        /// </summary>
        private void UpdateEqualCountOrLessProfileNodes(List<T> toUpdateSegmentGroup, List<T> updateFromSegmentGroup) {
            try {
                for (int i = 0; i < toUpdateSegmentGroup.Count; i++) {
                    toUpdateSegmentGroup[i] = updateFromSegmentGroup[i].CloneWithUID(toUpdateSegmentGroup[i]);
                    UpdateProfileNode(toUpdateSegmentGroup[i]);
                }
            } catch { }
        }

        /// <summary>
        /// Appends the extra needed nodes themselves, not clones, and then runs the equal-count
        /// update over the now equal lists. Example: with 2 current and 5 needed, needed[2..4] are
        /// appended and all 5 are updated; the appended ones are cloned from themselves.
        /// </summary>
        private void UpdateUnEqualCountAddProfileNodes(List<T> toUpdateSegmentGroup, List<T> updateFromSegmentGroup) {
            try {
                if (toUpdateSegmentGroup != null && updateFromSegmentGroup != null) {
                    for (int i = toUpdateSegmentGroup.Count; i < updateFromSegmentGroup.Count; i++) {
                        toUpdateSegmentGroup.Add(updateFromSegmentGroup[i]);
                    }
                }
                UpdateEqualCountProfileNodes(toUpdateSegmentGroup, updateFromSegmentGroup);
            } catch { }
        }
        /// <summary>
        /// Does nothing unless FramingUpdater.UPDATE_RIDGE_BEAMS is set. A BottomProfileNode gets
        /// bottom ridge studs. Any other node goes to the top path through an as cast, so a node
        /// that is not a TopProfileNode arrives there as null. A fresh RidgeStudUpdater is built
        /// for each node.
        /// </summary>
        private void UpdateProfileNode(T node) {
            try {
                if (FramingUpdater.UPDATE_RIDGE_BEAMS) {
                    if (node is BottomProfileNode) {
                        new RidgeStudUpdater(FrameManager, OpeningBoxes, _deletedRidgeManager).CreateUpdateBottomRidgeStuds(
                                node.Ridge, node as BottomProfileNode
                        );
                    }
                    else {
                        new RidgeStudUpdater(FrameManager, OpeningBoxes, _deletedRidgeManager).CreateUpdateTopRidgeStuds(
                            node.Ridge, node as TopProfileNode
                        );
                    }
                }
            } catch { }
        }
    }
}
