/*
 * Gathers oriented 3D boxes around a wall frame's openings, wall ends, T-joins, ridges and opening
 * elements, all produced by OrientedXyzBoxUtils from a WallFramingManager's frame, document, host
 * and profile. GetBoxes fills one instance with every set and merges the regions to keep clear
 * into ProtectionBoxes, while the other static helpers each return a single box set, such as
 * nogging-aware opening boxes or openings that delete frame ends. Wall-end and T-join boxes are
 * built only when the frame host's parent host is a Revit Wall; otherwise those sets stay empty.
 * GetRealOpeningBoxesAndSetProtectionBounds is the only helper that also writes into the manager,
 * through its ProtectionBounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Services;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    public class FrameBoxes
    {
        #region Properties
        /// <summary>
        /// Boxes each built around a group of Revit elements: the result of
        /// GetOpeningBoxesFromElements plus any middle-stud box appended later by
        /// AddMiddleStudBoxes.
        /// </summary>
        public List<OrientedBoundingBoxFromElements> OpeningBoxesFromElements { get; set; } = new List<OrientedBoundingBoxFromElements>();
        public List<OrientedXYZBox> TJoinBoxes { get; set; } = new List<OrientedXYZBox>();
        /// <summary>
        /// Subset of TJoinBoxes whose IsGap is true; it holds the same box instances, not copies.
        /// </summary>
        public List<OrientedXYZBox> TJoinBoxesFromGaps { get; set; } = new List<OrientedXYZBox>();
        public List<OrientedXYZBox> WallEndBoxes { get; set; } = new List<OrientedXYZBox>();
        /// <summary>
        /// Filled by GetBoxes in a fixed order: opening boxes, T-join gap boxes, wall-end boxes,
        /// then ridge boxes.
        /// </summary>
        public List<OrientedXYZBox> ProtectionBoxes { get; set; } = new List<OrientedXYZBox>();
        public List<OrientedXYZBox> OpeningBoxes { get; set; } = new List<OrientedXYZBox>();
        #endregion

        #region Public Static Methods
        public static FrameBoxes GetBoxes(WallFramingManager frameManager)
        {
            FrameBoxes result = new FrameBoxes();
            // If any call throws, the exception is caught and ignored, and the instance comes back
            // with only the lists assigned before the failure; the rest keep their empty defaults.
            try
            {
                result.OpeningBoxes = OrientedXyzBoxUtils.GetOpeningBoxes(
                    frameManager.Frame, frameManager.FrameHost.Document, false, true, false, true, null);

                // Must come after the OpeningBoxes assignment, so that ProtectionBoxes starts with
                // the opening boxes.
                result.ProtectionBoxes.AddRange(result.OpeningBoxes);

                // Ridge boxes come from the top profile nodes, the frame's start-to-end direction
                // and the host face normal; they are built for any host but appended last, after
                // the wall-only boxes.
                var ridgeBoxes = OrientedXyzBoxUtils.GetRidgeBoxes(
                    frameManager.FrameHost.Document,
                    frameManager.Frame.TopProfileNodes,
                    frameManager.Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                    frameManager.FrameHost.Fv.Normal,
                    frameManager.FrameHost);

                // For a parent host that is not a Wall, WallEndBoxes, TJoinBoxes and
                // TJoinBoxesFromGaps keep their empty defaults.
                if (frameManager.FrameHost.ParentHost is Wall parentWall)
                {
                    result.WallEndBoxes = OrientedXyzBoxUtils.GetWallEndBoxes(
                        frameManager.FrameHost.Document,
                        parentWall,
                        frameManager.Frame.SideSegments,
                        frameManager.Frame,
                        frameManager.FrameHostProfile);

                    result.TJoinBoxes = OrientedXyzBoxUtils.GetTJoinBoxes(
                        frameManager.FrameHost.Document,
                        parentWall,
                        frameManager.Frame.TJoinsManger,
                        frameManager.Frame,
                        frameManager.CurrentLayerWidth);

                    // Only gap T-joins go into ProtectionBoxes; the non-gap ones stay in
                    // TJoinBoxes, which GetBoxesForRidgeCreation returns in full.
                    result.TJoinBoxesFromGaps = result.TJoinBoxes.FindAll(x => x.IsGap);

                    result.ProtectionBoxes.AddRange(result.TJoinBoxesFromGaps);
                    result.ProtectionBoxes.AddRange(result.WallEndBoxes);
                }

                result.ProtectionBoxes.AddRange(ridgeBoxes);
                // Assigned last, so an exception in any earlier step leaves this list empty.
                result.OpeningBoxesFromElements = GetOpeningBoxesFromElements(frameManager);
            }
            catch (Exception e)
            {

            }
            return result;

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds one box enclosing every beam of the middle stud segment, aligned to the frame's
        /// normal, left-to-right and bottom-to-top axes; nothing is added when the manager, frame,
        /// middle stud manager or segment is null, or when the segment has no beams.
        /// </summary>
        public void AddMiddleStudBoxes(WallFramingManager frameManager)
        {
            if (frameManager?.Frame?.MiddleStudManager?.Segment != null)
            {
                var elements = frameManager.Frame.MiddleStudManager.Segment.GetAllBeams(frameManager.FrameHost.Document);
                if (elements.Any())
                {
                    var frameV = frameManager.Frame.CommonWallFrameInfo.FrameV;
                    OrientedBoundingBoxFromElements element = new OrientedBoundingBoxFromElements(
                        frameV.Normal, frameV.LeftToRight, frameV.BottomToTop);
                    element.Add(elements, true);
                    // The property has a public setter and may have been set to null, so the list
                    // is recreated before appending.
                    if (OpeningBoxesFromElements == null)
                        OpeningBoxesFromElements = new List<OrientedBoundingBoxFromElements>();

                    OpeningBoxesFromElements.Add(element);
                }
            }
        }
        /// <summary>
        /// Returns a new list, so adding to it leaves this instance unchanged; order is openings,
        /// wall ends, then every T-join box, gap or not. Ridge boxes are not included.
        /// </summary>
        public List<OrientedXYZBox> GetBoxesForRidgeCreation()
        {
            List<OrientedXYZBox> allBoxestForRidgeCreation = new List<OrientedXYZBox>(OpeningBoxes);
            allBoxestForRidgeCreation.AddRange(WallEndBoxes);
            allBoxestForRidgeCreation.AddRange(TJoinBoxes);
            return allBoxestForRidgeCreation;
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Builds a reduced instance holding only the caller's T-join gap boxes and the
        /// element-based opening boxes; every other list stays empty, and an exception leaves
        /// OpeningBoxesFromElements empty.
        /// </summary>
        public static FrameBoxes GetBoxesForStudCreationBoxes(WallFramingManager frameManager, List<OrientedXYZBox> tJoinBoxesFromGaps)
        {
            FrameBoxes result = new FrameBoxes();
            try
            {
                result.TJoinBoxesFromGaps = tJoinBoxesFromGaps;
                result.OpeningBoxesFromElements = GetOpeningBoxesFromElements(frameManager);
            }
            catch (Exception e)
            {

            }
            return result;
        }

        /// <summary>
        /// Has no try block, so exceptions reach the caller; GetBoxes and
        /// GetBoxesForStudCreationBoxes catch them.
        /// </summary>
        public static List<OrientedBoundingBoxFromElements> GetOpeningBoxesFromElements(WallFramingManager frameManager)
        {
            return OrientedXyzBoxUtils.GetBoxesFromElements(
                frameManager.Frame, frameManager.FrameHost.Document, frameManager.FrameHostProfile.GetCurrentLayerWidth(), false, false);
        }
        #endregion

        /// <summary>
        /// Overload that discards the T-join boxes.
        /// </summary>
        public static List<OrientedXYZBox> GetOpeningBoxesNoHeightWidth(WallFramingManager frameManager)
        {
            return GetOpeningBoxesNoHeightWidth(frameManager, out _);
        }

        public static List<OrientedXYZBox> GetOpeningBoxesNoHeightWidth(WallFramingManager frameManager, out List<OrientedXYZBox> tJoinBoxes)
        {
            bool getNoNodeUpDownGaps = true;
            List<OrientedXYZBox> openingsBoxes
                = OrientedXyzBoxUtils.GetOpeningBoxes(
                frameManager.Frame, frameManager.FrameHost.Document,
                false, false, getNoNodeUpDownGaps, true, null);

            // The out parameter receives every T-join box, but only those with IsGap are appended
            // to the returned openings.
            tJoinBoxes = GetTJoinBoxes(frameManager);
            openingsBoxes.AddRange(tJoinBoxes.FindAll(x => x.IsGap));
            return openingsBoxes;
        }

        /// <summary>
        /// Returns an empty list unless the frame host's parent host is a Wall.
        /// </summary>
        public static List<OrientedXYZBox> GetTJoinBoxes(WallFramingManager frameManager)
        {
            List<OrientedXYZBox> tJoinBoxes = new List<OrientedXYZBox>();
            if (frameManager.FrameHost.ParentHost is Wall parentWall)
            {
                tJoinBoxes = OrientedXyzBoxUtils.GetTJoinBoxes(
                frameManager.FrameHost.Document,
                parentWall,
                frameManager.Frame.TJoinsManger,
                frameManager.Frame,
                frameManager.CurrentLayerWidth);
            }
            return tJoinBoxes;
        }

        public static List<OrientedXYZBox> GetRealOpeningBoxes(WallFramingManager frameManager)
        {
            List<OrientedXYZBox> realOpeningBoxes = OrientedXyzBoxUtils.GetOpeningBoxes(
                       frameManager.Frame, frameManager.FrameHost.Document,
                       false, true, true, false, null);
            return realOpeningBoxes;
        }
        /// <summary>
        /// Same flags as GetRealOpeningBoxes but filtered: an opening is kept when its resolve type
        /// is DeleteFrameEnd, and a null opening passes the filter.
        /// </summary>
        public static List<OrientedXYZBox> GetRealOpeningBoxesForFrameEndsDeletion(
            WallFramingManager frameManager)
        {
            Predicate<FrameOpening> predicate = fOpening =>
            {
                if (fOpening != null)
                {
                    return fOpening.InstanceSettings.FrameEndIntersectionResolveType == OpeningFrameEndIntersectsResolveType.DeleteFrameEnd;
                }
                return true;
            };
            List<OrientedXYZBox> realOpeningBoxes = OrientedXyzBoxUtils.GetOpeningBoxes(
                       frameManager.Frame, frameManager.FrameHost.Document,
                       false, true, true, false, predicate);
            return realOpeningBoxes;
        }


        /// <summary>
        /// Both short overloads compute the T-join boxes up front, even though the three-argument
        /// overload uses them only when noggings are inserted.
        /// </summary>
        public static List<OrientedXYZBox> GetOpeningBoxesRealHeight(WallFramingManager frameManager)
        {
            bool reupdateSide;
            return GetOpeningBoxesRealHeight(frameManager, GetTJoinBoxes(frameManager), out reupdateSide);
        }

        public static List<OrientedXYZBox> GetOpeningBoxesRealHeight(WallFramingManager frameManager, out bool reupdateSide)
        {
            return GetOpeningBoxesRealHeight(frameManager, GetTJoinBoxes(frameManager), out reupdateSide);
        }

        public static List<OrientedXYZBox> GetOpeningBoxesRealHeight(WallFramingManager frameManager, List<OrientedXYZBox> tJoinBoxes, out bool reupdateSide)
        {
            List<OrientedXYZBox> openingsBoxes = new List<OrientedXYZBox>();
            reupdateSide = false;

            // Boxes are produced only when at least one nogging manager has InsertNoggings set;
            // otherwise the list is empty and reupdateSide stays false.
            if (frameManager.Frame.GetNoggingManagers(true, true, true, false).Any(nm => nm != null && nm.Settings.Settings.InsertNoggings))
            {
                reupdateSide = true;
                openingsBoxes
                    = OrientedXyzBoxUtils.GetOpeningBoxes(
                    frameManager.Frame, frameManager.FrameHost.Document,
                    true, false, true, true);

                // Gap T-join boxes are appended after the openings, as in
                // GetOpeningBoxesNoHeightWidth.
                openingsBoxes.AddRange(tJoinBoxes.FindAll(x => x.IsGap));
            }
            return openingsBoxes;
        }
        /// <summary>
        /// Returns the real opening boxes and, as a side effect, fills the manager's
        /// ProtectionBounds with frame-end deletion boxes, per-element opening boxes, ridge element
        /// boxes and vertical block boxes.
        /// </summary>
        public static List<OrientedXYZBox> GetRealOpeningBoxesAndSetProtectionBounds(
            WallFramingManager frameManager)
        {
            List<OrientedXYZBox> realOpeningBoxes = GetRealOpeningBoxes(frameManager);
            frameManager.ProtectionBounds.SetOpeningElementBoxes(
                GetRealOpeningBoxesForFrameEndsDeletion(frameManager),
                GetSeparateOpeningElementsProtectionBoxes(frameManager),
                GetSeparateOpeningElementsProtectionBoxesForRidge(frameManager));

            frameManager.ProtectionBounds.SetVerticalBlockBoxes(
                frameManager.Frame, 
                frameManager.FrameHost.Document);
            return realOpeningBoxes;
        }
        /// <summary>
        /// Separate king and trimmer boxes, only for openings whose resolve type is
        /// DeleteOpeningElements; an exception ends the loop and the boxes gathered so far are
        /// returned.
        /// </summary>
        static List<OrientedBoundingBoxFromElements> GetSeparateOpeningElementsProtectionBoxes(
            WallFramingManager frameManager)
        {
            List<OrientedBoundingBoxFromElements> result = 
                new List<OrientedBoundingBoxFromElements>();
            try
            {
                foreach (FrameOpening frameOpening in frameManager.Frame.FrameOpenings)
                {
                    if (frameOpening.InstanceSettings.FrameEndIntersectionResolveType == OpeningFrameEndIntersectsResolveType.DeleteOpeningElements)
                    {
                        result.AddRange(OrientedXyzBoxUtils.GetOpeningKingAndTrimmerSeparateBoxes(
                            frameOpening,
                            frameManager.FrameHost.Document,
                            frameManager.Frame.CommonWallFrameInfo.FrameV.Normal,
                            frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight,
                            frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop));
                    }
                }
            }
            catch (Exception e)
            { }

            return result;
        }
        /// <summary>
        /// Unlike the method above, covers every opening regardless of resolve type and adds top
        /// and bottom trimmer boxes to the king and trimmer boxes.
        /// </summary>
        static List<OrientedBoundingBoxFromElements> GetSeparateOpeningElementsProtectionBoxesForRidge(
            WallFramingManager frameManager)
        {
            List<OrientedBoundingBoxFromElements> result =
                new List<OrientedBoundingBoxFromElements>();
            try
            {
                foreach(FrameOpening frameOpening in frameManager.Frame.FrameOpenings)
                {
                    result.AddRange(OrientedXyzBoxUtils.GetOpeningKingAndTrimmerSeparateBoxes(
                        frameOpening,
                        frameManager.FrameHost.Document,
                        frameManager.Frame.CommonWallFrameInfo.FrameV.Normal,
                        frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight,
                        frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop));

                    result.AddRange(OrientedXyzBoxUtils.GetOpeningTopBottomTrimmersSeparateBoxes(
                        frameOpening,
                        frameManager.FrameHost.Document,
                        frameManager.Frame.CommonWallFrameInfo.FrameV.Normal,
                        frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight,
                        frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop));
                }
            }
            catch (Exception e)
            { }

            return result;
        }


        /// <summary>
        /// Copies the given boxes into a new list before adding wall-end boxes, so the caller's
        /// list is not modified; wall ends are added only for a Wall parent host.
        /// </summary>
        public static List<OrientedXYZBox> GetOpeningBoxes(
            WallFramingManager frameManager, List<OrientedXYZBox> realOpeningBoxes)
        {
            List<OrientedXYZBox> openingBoxes = new List<OrientedXYZBox>();
            openingBoxes.AddRange(realOpeningBoxes);

            if (frameManager.FrameHost.ParentHost is Wall parentWall)
            {
                List<OrientedXYZBox> wallEndBoxes = OrientedXyzBoxUtils.GetWallEndBoxes(
                    frameManager.FrameHost.Document,
                    parentWall,
                    frameManager.Frame.SideSegments,
                    frameManager.Frame,
                    frameManager.FrameHostProfile);
                openingBoxes.AddRange(wallEndBoxes);
            }
            return openingBoxes;
        }
    }
}
