/*
 * Creates and updates the framing for a wall frame's T joins, and resolves clashes between T joins
 * that cross each other. The public CreateUpdateTJoin frames each join in list order through the
 * private overload. That overload attaches the layer gap and, for Cross connections, temporarily
 * swaps one join type. It then either hands the join to a custom framer or stores the top plate
 * split setting on the gap. When two or more joins were framed, the document is regenerated, and
 * beams of later joins that intersect beams of earlier joins are deleted. GetPuschVectors and
 * AddBeamMaybe are helpers for orienting and placing a single T join beam.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T
{
    public static partial class TJoinUpdater
    {
        /// <summary>
        /// Each tuple pairs a join with the layer gap segment treated as that join. The whole pass
        /// runs inside one try, so an exception stops the remaining joins and the clash removal
        /// without being reported.
        /// </summary>
        public static void CreateUpdateTJoin(
         FramingHost frameHost,
         Document doc,
         TotalFrame totalWallFrame,
         List<Tuple<TJoinInfo, SegmentSplitInfo>> tJoinInfosCrossingEachOther,
         Level l,
         List<OrientedXYZBox> openingBoxes,
         HostObjectProfileInLayer currentWallProfile)
        {
            try
            {
                foreach (Tuple<TJoinInfo, SegmentSplitInfo> tuple in tJoinInfosCrossingEachOther)
                {
                    SegmentSplitInfo layerGapAsTJoin = tuple.Item2;
                   
                    TJoinInfo tJoinInfo = tuple.Item1;

                    CreateUpdateTJoin(
                        frameHost,
                        doc,
                        totalWallFrame,
                        tJoinInfo,
                        l,
                        openingBoxes,
                        currentWallProfile,
                        layerGapAsTJoin);
                }

                // A single join has nothing to clash with, so regeneration and the intersection
                // tests are skipped.
                if (tJoinInfosCrossingEachOther.Count > 1)
                {
                    // Regeneration comes first so that beams just created or moved have current
                    // geometry before the intersection filters test them.
                    BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateWithRefreshActiveView(doc);

                    List<List<ElementIntersectsElementFilter>> allTJoinIntersectFilters = new List<List<ElementIntersectsElementFilter>>();

                    foreach (Tuple<TJoinInfo, SegmentSplitInfo> tuple in tJoinInfosCrossingEachOther)
                    {
                        List<ElementIntersectsElementFilter> thisFilters = new List<ElementIntersectsElementFilter>();
                        // Builds one filter per beam of the join's center segment; list k of
                        // allTJoinIntersectFilters belongs to the k-th tuple.
                        foreach (FamilyInstance beam in tuple.Item1.CenterSegment.GetAllBeams(doc))
                        {
                            thisFilters.Add(new ElementIntersectsElementFilter(beam));
                        }
                        allTJoinIntersectFilters.Add(thisFilters);
                    }

                    // Each list except the last is tested against the later lists, from the end
                    // backwards.
                    for (int i = 0; i < allTJoinIntersectFilters.Count - 1; i++)
                    {
                        for (int j = allTJoinIntersectFilters.Count - 1; j > i; j--)
                        {
                            // Earlier joins keep their beams. With three joins the pairs run
                            // (0,2), (0,1), (1,2), and a beam of join 2 removed in the first pair
                            // is no longer in its list for the last pair.
                            DeleteElementsIfIntersects(doc, allTJoinIntersectFilters[i], allTJoinIntersectFilters[j]);
                        }
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Deletes each element of second that is intersected by the element behind any filter in
        /// first, and removes that element's filter from second. Because the caller passes its
        /// stored lists, the removal also hides the deleted beam from later pairs. An exception
        /// ends the pass silently.
        /// </summary>
        private static void DeleteElementsIfIntersects(Document doc, List<ElementIntersectsElementFilter> first, List<ElementIntersectsElementFilter> second)
        {
            try
            {
                for (int i = 0; i < first.Count; i++)
                {
                    // Walking backwards keeps RemoveAt from shifting entries not yet visited.
                    // Removing the entry also stops later filters of first from fetching the
                    // deleted element.
                    for (int j = second.Count - 1; j >= 0; j--)
                    {
                        Element elm = doc.GetElement(second[j].GetElement());
                        bool intersects = first[i].PassesFilter(elm);
                        if (intersects)
                        {
                            DocumentUtils.DeleteElement(elm);
                            second.RemoveAt(j);
                        }
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Frames one T join. It does nothing unless the join has a center segment and the frame
        /// host's parent is a Wall.
        /// </summary>
        private static void CreateUpdateTJoin(
            FramingHost frameHost,
            Document doc,
            TotalFrame totalWallFrame,
            TJoinInfo tJoinInfo,
            Level l,
            List<OrientedXYZBox> openingBoxes,
            HostObjectProfileInLayer currentWallProfile,
            SegmentSplitInfo layerGapAsTJoin)
        {
            if (tJoinInfo?.CenterSegment != null && frameHost.ParentHost is Wall wall)
            {
                // The join keeps a reference to its layer gap segment, which is the same object
                // that may receive the serialized setting below.
                tJoinInfo.LayerGap = layerGapAsTJoin;

                // For Cross connections a T2YE1XSA join is framed as T2YE2XSA; the swap is undone
                // at the end of this method.
                if (tJoinInfo.TConnectionType.Equals(FramingJoins.JoinTypes.TJoinConnectionType.Cross) && tJoinInfo.JoinType.Equals(FramingJoins.JoinTypes.TJoinType.T2YE1XSA))
                {
                    tJoinInfo.JoinType = FramingJoins.JoinTypes.TJoinType.T2YE2XSA;
                }

                if (tJoinInfo.CenterSegment.ProfileCurve != null)
                {
                    bool handledByCustomFramer = false;
                    // Custom joins go to CustomTJoinFramer. If it returns false, the join falls
                    // back to the same path as a non-custom join.
                    if (FramingJoins.JoinTypes.TJoinTypeUtils.IsCustomJoin(tJoinInfo.JoinType))
                    {
                        CustomTJoinFramer customTJoinFramer = new CustomTJoinFramer();
                        handledByCustomFramer = customTJoinFramer.CreateUpdate(
                            frameHost,
                            doc,
                            totalWallFrame,
                            tJoinInfo,
                            l,
                            openingBoxes,
                            currentWallProfile,
                            layerGapAsTJoin);
                    }

                    if (!handledByCustomFramer)
                    {
                        try
                        {
                            // Serializes the first top plate split entry of the join's connection
                            // config onto the layer gap under SettingsFromTJoinInstance. An
                            // exception while reading that path or writing the setting skips this
                            // step silently.
                            layerGapAsTJoin.SetSerializedSetting(SettingsConstants.SettingsFromTJoinInstance, tJoinInfo.ConnectionConfig.PlatesSplitInfo.TopPlate.PlateSplitData.FirstOrDefault());
                        }
                        catch
                        {

                        }
                    }
                }

                // Undoes the swap above. A Cross join that arrived as T2YE2XSA also leaves as
                // T2YE1XSA, whether or not the custom framer handled the join.
                if (tJoinInfo.TConnectionType.Equals(FramingJoins.JoinTypes.TJoinConnectionType.Cross) && tJoinInfo.JoinType.Equals(FramingJoins.JoinTypes.TJoinType.T2YE2XSA))
                {
                    tJoinInfo.JoinType = FramingJoins.JoinTypes.TJoinType.T2YE1XSA;
                }
            }
        }

        /// <summary>
        /// Computes two push directions for a T join beam at startLengthened: pushYVec along the
        /// wall and pushcVecX across it, pointing toward the connector core line.
        /// </summary>
        internal static void GetPuschVectors(
            FramingHost frameHost,
            TotalFrame totalWallFrame,
            XYZ startLengthened,
            Curve connectorCoreLc,
            out XYZ pushYVec,
            out XYZ pushcVecX)
        {
            pushYVec = totalWallFrame.CommonWallFrameInfo.FrameV.LeftToRight;
            // Example: if startLengthened is 1 from the core line's start and 3 from its end, the
            // end is farther, so pushcVecX is taken toward the end. A tie keeps the start.
            pushcVecX = VectorUtils.Get2DVector(startLengthened, CurveUtils.GetEndPoint(connectorCoreLc, 0));
            if (startLengthened.DistanceTo(CurveUtils.GetEndPoint(connectorCoreLc, 1)) >
                startLengthened.DistanceTo(CurveUtils.GetEndPoint(connectorCoreLc, 0)))
            {
                pushcVecX = VectorUtils.Get2DVector(startLengthened, CurveUtils.GetEndPoint(connectorCoreLc, 1));
            }

            // On a curved wall both directions follow the arc at startLengthened, and the normal
            // is flipped to the side of the vector found above.
            if ((LocationUtils.GetLocationCurveCurve(frameHost.ParentHost) as Arc) is Arc arc)
            {
                pushYVec = arc.GetArcTangetVectorAtPoint(startLengthened);

                XYZ oldXVector = pushcVecX;

                pushcVecX = arc.GetArcNormalAtPoint(startLengthened);

                if (!VectorUtils.IsVectorPointingToSide(oldXVector, pushcVecX, 0))
                {
                    pushcVecX = pushcVecX.Negate();
                }
            }
            else
            {
                // On a straight wall pushcVecX becomes the host normal or its negation, whichever
                // has a positive dot product with the vector found above. A dot product of exactly
                // zero gives the negated normal.
                XYZ baz = frameHost.Fv.Normal;
                if (baz.DotProduct(pushcVecX) > 0)
                {
                    pushcVecX = baz;
                }
                else
                {
                    pushcVecX = baz.Negate();
                }
            }
        }

        /// <summary>
        /// Places, moves or deletes the beam held at index totalCounter of the segment's
        /// profile-curve beam list, using a line from start to end. Because start and end are ref
        /// parameters, any change FindTopBottomJoins makes to them also reaches the caller.
        /// </summary>
        internal static void AddBeamMaybe(
            FramingHost frameHost,
            List<OrientedXYZBox> openingBoxes,
            Wall wall,
            Document doc,
            TotalFrame frame,
            FamilySymbol fs,
            Level l,
            VerticalFrameSegment segment,
            int totalCounter,
            ref XYZ start,
            ref XYZ end,
            TJoinInfo tJoinInfo,
            double currentLayerWidth,
            double connectingLayerWidth,
            JoinConfigurationData item,
            XYZ startForFindJoin = null,
            XYZ endForFindJoin = null,
            XYZ rotateDirection = null,
            XYZ vectorFromThisToJoiner = null,
            CustomJoinItemAnalyzed customJoinItem = null,
            XYZ rotateYDirection = null)
        {
            FindTopBottomJoins(frame, segment, ref start, ref end, startForFindJoin, endForFindJoin);
            Curve nbl = LineUtils.NewLineBound(start, end);

            Element beam = null;
            try
            {
                // If there is no beam at that slot, including an index past the end of the list,
                // beam stays null so a new beam can be created.
                beam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter].GetBeam(doc);
            }
            catch
            {

            }
            // delbeam is true when the new line, checked with the family symbol's solid bounds,
            // runs into an opening box.
            bool delbeam = OrientedXyzBoxUtils.IsIntersectingBoxesBySolidBound(nbl as Line, openingBoxes, fs, customJoinItem, frame.CommonWallFrameInfo.FrameV.LeftToRight);
            // Locked beams are left exactly as they are: none of the create, delete, move or
            // parameter steps below run for them.
            if (!BeamCreator.IsBeamLocked(beam))
            {

                bool cutWithSolid = frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;

                // Four cases. No beam and no clash creates one; no beam with a clash does nothing;
                // an existing beam with a clash is deleted; an existing beam without a clash is
                // moved to the new line and its common parameters are reset.
                if (beam == null)
                {
                    if (!delbeam)
                    {
                        beam = BeamCreator.CreateBeam(frame.GetCreateBeamData(), frameHost.DirectFrameHost.UniqueId, doc, fs, l, nbl, cutWithSolid);
                        // An index past the last slot appends the beam, so it is stored at index
                        // Count. Example: with 3 beams and a totalCounter of 5, the new beam lands
                        // at index 3.
                        if (totalCounter > segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count - 1)
                        {
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Add(new FramingBeam(beam, ""));
                        }
                        else
                        {
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter] = new FramingBeam(beam, "");
                        }
                    }
                }
                else
                {
                    if (delbeam)
                    {
                        DocumentUtils.DeleteElement(beam);
                        beam = null;
                    }
                    else
                    {
                        UtilsWallPlus.AssignLocationCurve(beam, nbl, fs, segment.ProfileCurve.FramingBeamsMngr, cutWithSolid);
                        BeamCreator.SetCenterAndOtherCommonParameters(beam, frame.GetCreateBeamData(), false);
                    }
                }

                if (beam != null)
                {
                    // Rotation is reset to zero so that RotateTJoin starts from no rotation.
                    // RotateTJoin's result feeds SetRoofSlope only on the non-Rotate90 path.
                    BeamCreator.Set0DegreeRotationForBeam(beam, frame.GetCreateBeamData());
                    
                    bool isMultiplyRotated = BeamRotator.RotateTJoin(frame, beam as FamilyInstance, segment, customJoinItem, rotateDirection, rotateYDirection, vectorFromThisToJoiner, wall);

                    // A null custom item or a missing Rotate90 value counts as false.
                    if (!(customJoinItem?.Item?.JoinItemDefinition?.Rotate90 ?? false))
                    {
                        BeamCreator.SetRoofSlope(beam, segment, frame, customJoinItem?.Item?.JoinItemDefinition?.ExtendEnds, true, true, null, null, isMultiplyRotated, false, true);
                    }
                    else
                    {
                        // Rotate90 items get the stud angle correction, a roof slope set without
                        // the multiply-rotated flag, and the top angle parameters.
                        BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport.AdditionalVerticalSupportStudGroupUpdater.FixOldAdditionalStudFamilyStartEndAngleSituationNonAdditionsStud(
                            frame, beam);
                        BeamCreator.SetRoofSlope(beam, segment, frame, customJoinItem?.Item?.JoinItemDefinition?.ExtendEnds, true, true, null, null, false, false, true);
                        VerticalFrameSegmentUtils.SetTopAngleParameters(beam, segment, frame, true);
                    }
                }

                // The row, 180-degree rotation and left/right insertion parameters are set from
                // the custom join item for every unlocked beam, after the branches above.
                Classes.Framing.Update.Openings.OpeningElementUpdaters.CustomJoinUpdaterUtils.SetRowParameter(beam, customJoinItem);
                BeamCreator.SetRotatedParametersSpecialCase180(beam, customJoinItem);
                FrameEndsUpdater.SetInsertLeftRight(beam, customJoinItem.Item);
            }
        }

    }
}
