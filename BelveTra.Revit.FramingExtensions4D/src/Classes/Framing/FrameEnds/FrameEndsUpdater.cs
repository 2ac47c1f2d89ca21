/*
 * Creates, moves or removes frame-end beams and sets their per-beam build parameters. For a beam
 * that is not locked, the insert line is tested against the opening protection zones. On a clash,
 * an existing beam is deleted and nothing is created. Without a clash, an existing beam is moved
 * onto the line, or a missing one is created and stored in the segment's beam manager. A clash on
 * the first beam records the outermost trimmer or king of that opening on the segment. Separate
 * opening elements that the line passes through are then deleted whatever the lock state.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds
{
    public class FrameEndsUpdater
    {
        /// <summary>
        /// beam is passed by ref so the caller sees the outcome: null after a clash deletes it, a
        /// new instance after creation, or the same element moved onto insertLine.
        /// </summary>
        private static void CreateBeamOrSetCommonParameters(
            FramingHost frameHost,
            Document doc,
            EndFrameSegment segment,
            FamilySymbol fs,
            Level l,
            TotalFrame frame,
            Line insertLine,
            ref Element beam,
            int totalCounter,
            ProtectionZones protectionBounds,
            bool isYRotated,
            bool disallowJoins)
        {
            string intersectingOpeningUid;
            // The clash test orients the symbol with the frame's start-to-end direction and
            // isYRotated. It also reports which opening was hit, for the record kept on the
            // segment.
            bool isIntersecting = protectionBounds.IntersectsOpeningElements(
                    insertLine, fs,
                    frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                    out intersectingOpeningUid, isYRotated);

            // A locked beam is neither moved, deleted nor created, and the segment's opening
            // record is left as it was.
            if (!BeamCreator.IsBeamLocked(beam))
            {
                if (beam != null) //update
                {
                    if (isIntersecting)
                    {
                        DocumentUtils.DeleteElement(beam);
                        beam = null;
                    }
                    else
                    {
                        UtilsWallPlus.AssignLocationCurve(beam, insertLine, fs, segment.ProfileCurve.FramingBeamsMngr, disallowJoins);
                    }
                }
                else //create
                {
                    if (!isIntersecting)
                    {
                        beam = BeamCreator.CreateBeam(frame.GetCreateBeamData(),
                            frameHost.UniqueId, doc, fs, l,
                            insertLine, disallowJoins, false);
                        // The new beam goes into slot totalCounter of the segment's beam manager,
                        // so the slot index matches the beam's position in the frame end.
                        segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter] = new FramingBeam(beam, "");
                    }
                }

                // On a clash, the segment records which opening member caused the removal; with no
                // clash on the first member that record is cleared.
                if (isIntersecting)
                {
                    OnFrameEndCrossedOpening(frame, frameHost, segment, intersectingOpeningUid, totalCounter);
                }
                else if (totalCounter == 0)
                {
                    segment.ThisElementUidDeletedThisFrameEndBeams = "";
                }
            }

            // Runs even for locked beams and after a clash, so opening elements crossed by the
            // line are removed in every case.
            DeleteOpeningElementsIfNeeded(protectionBounds, insertLine, fs, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), isYRotated, doc);
        }
        /// <summary>
        /// Deletes every member of each separate opening box the line crosses. An exception stops
        /// the remaining deletions without reporting.
        /// </summary>
        private static void DeleteOpeningElementsIfNeeded(
            ProtectionZones protectionBounds,
            Line insertLine,
            FamilySymbol fs,
            XYZ leftToRight,
            bool isYRotated,
            Document doc)
        {
            try
            {
                List<OrientedBoundingBoxFromElements> boxesToDelete =
                        protectionBounds.GetIntersectedSeparateOpeningElements(
                        insertLine, fs, leftToRight, isYRotated);
                foreach (OrientedBoundingBoxFromElements box in boxesToDelete)
                {
                    box.members.ForEach(m => DocumentUtils.DeleteElement(doc, m.ElemenUid));
                }
            }
            catch { }
        }

        /// <summary>
        /// Only clears the beam's insert left/right parameters through BeamCreator.
        /// </summary>
        public static void SetInsertLeftRight(Element beam, CustomJoinItemWithType customJoinItem)
        {
            BeamCreator.NullifyInsertLeftRightParameters(beam);
        }

        public static void SetBuildInPlaceAnLinkToWallParameters(EndFrameSegment segment, Document doc)
        {
            try
            {
                // For a custom join, the binder maps a beam index to its custom join item, and
                // that item's build-in-place and link-to-wall settings go to the beam at that
                // index. Beams the binder does not map keep their current values.
                if (segment.EndType.IsCustomJoin())
                {
                    List<FamilyInstance> beams = segment.GetAllBeams(doc);
                    var dict = CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(beams, segment.ConnectionConfig.CustomConnection);

                    foreach (var kvp in dict)
                    {
                        BeamCreator.SetBuildInPlace(beams[kvp.Key], kvp.Value.BuildInPlaceSettings.BuildInPlace);
                        BeamCreator.SetLinkToConnectedWall(beams[kvp.Key], kvp.Value.BuildInPlaceSettings.LinkToConnectedWall);
                    }
                }
                else //Other connection
                {
                    List<FamilyInstance> beams = segment.GetAllBeams(doc);
                    for (int i = 0; i < beams.Count; i++)
                    {
                        // Only the first NumberOfElementsInLinkOrBuild beams get the flags. With
                        // the count at 2, BuildInPlace true and four beams, beams 0 and 1 are set
                        // true and beams 2 and 3 false.
                        bool buildInPlace = segment.ConnectionConfig.BuildInPlace && i < segment.ConnectionConfig.NumberOfElementsInLinkOrBuild;
                        bool linkToConnectedWall = segment.ConnectionConfig.LinkToWall && i < segment.ConnectionConfig.NumberOfElementsInLinkOrBuild;
                        BeamCreator.SetBuildInPlace(beams[i], buildInPlace);
                        BeamCreator.SetLinkToConnectedWall(beams[i], linkToConnectedWall);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Acts only for beam index 0 with a non-blank opening UID. A joined opening is asked
        /// through its joined group. The trimmers and kings come ordered from inside the opening
        /// outward, so the last one is the outermost, and its UID is stored on the segment. Any
        /// failure in the lookup leaves the stored UID unchanged.
        /// </summary>
        private static void OnFrameEndCrossedOpening(TotalFrame totalWallFrame, FramingHost frameHost, EndFrameSegment segment, string intersectingOpeningUid, int frameEndBeamIndex)
        {
            try
            {
                if (frameEndBeamIndex == 0)
                {
                    if (segment != null && !string.IsNullOrWhiteSpace(intersectingOpeningUid))
                    {
                        FrameOpening opening = totalWallFrame.SearchOpening(intersectingOpeningUid, frameHost);
                        List<FamilyInstance> trimmersAndKings = new List<FamilyInstance>();
                        if (opening.IsJoinedOpening())
                        {
                            trimmersAndKings = opening.JoinedOpening.GetTrimmerAndKingBeamsFromInsideOfOpeningToOutside(frameHost.Document, segment.Side);
                        }
                        else
                        {
                            trimmersAndKings = opening.GetTrimmerAndKingBeamsFromInsideOfOpeningToOutside(frameHost.Document, segment.Side);
                        }
                        FamilyInstance te = trimmersAndKings.LastOrDefault();
                        if (te != null)
                        {
                            segment.ThisElementUidDeletedThisFrameEndBeams = te.UniqueId;
                        }
                    }
                }
            }
            catch { }
        }
    }
}
