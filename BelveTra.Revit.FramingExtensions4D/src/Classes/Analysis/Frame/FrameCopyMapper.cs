/*
 * Repoints frame data copied onto a framing host so its references name the host's own elements
 * instead of the ones it was copied from. Each frame read from the host is matched against nearby
 * elements whose persisted stud or opening info still carries the old unique ids. Matches are
 * rewritten to the new elements' UniqueId, both in the frame and in the info stored on those
 * elements. Profile curves are moved by a transform found by comparing the original host's profile
 * with the new one. The rewritten frame is then persisted back onto the host's main layer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.ElementUtils.ReflectionUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    public class FrameCopyMapper
    {
        public FrameCopyMapper()
        {
        }

        /// <summary>
        /// Collects candidate elements from a box around the host's model bounding box, enlarged
        /// with Expand3(5), then runs the remap. A null host does nothing, and any exception is
        /// discarded.
        /// </summary>
        static void FixFramesInSelectedFrameHost(FramingHost frameHost)
        {
            try
            {
                if(frameHost != null)
                {
                    var bb = frameHost.DirectFrameHost.GetBoundingBox(null);
                    bb.Expand3(5);
                    var beamsNear = frameHost.Document.GetElementsByBoundingBoxXYZ(bb);
                    FixFramesInSelectedFrameHost(frameHost, beamsNear);
                }    
            }
            catch
            {
            }
        }

        /// <summary>
        /// Overload for callers that don't need the host UID the frames held before the fix.
        /// </summary>
        public static List<TotalFrame> FixFramesInSelectedFrameHost(FramingHost frameHost, List<Element> beamsNear)
        {
            string frameHostUidInFramePriorToFix;
            return FixFramesInSelectedFrameHost(frameHost, beamsNear, out frameHostUidInFramePriorToFix);
        }

        /// <summary>
        /// Returns the frames read from the host, already changed in place. The out value ends as
        /// the WallUID of the last frame visited. It is an empty string when there are no frames,
        /// and null when that frame or its info is null.
        /// </summary>
        public static List<TotalFrame> FixFramesInSelectedFrameHost(FramingHost frameHost , List<Element> beamsNear , out string frameHostUidInFramePriorToFix)
        {
            frameHostUidInFramePriorToFix = string.Empty;
            var frames = frameHost.GetTotalFramesFromElement();
            var beamsAndStudInfo = beamsNear.Select(x => new BeamAndStudInfo()
            {
                Beam = x,
                PersistedStudInfo = StudInfo.GetStudInfoFromElement(x),
                PersisteOpeningInfo = FrameOpeningidentityInfo.GetStudInfoFromElement(x)
            }).ToList();
            Transform transformFormOriginalToNewHost = null;
            
            foreach(var frame in frames)
            {
                // Read here because the core overload rewrites WallUID to this host's UniqueId.
                frameHostUidInFramePriorToFix = frame?.CommonWallFrameInfo?.WallUID;
                // The transform comes from the first frame whose original host can be found and
                // compared. A null result lets the next frame try again. Once set, the transform
                // is reused for all remaining frames.
                if(transformFormOriginalToNewHost == null)
                {
                    transformFormOriginalToNewHost = GetTransformFormOriginalToNewHost(frameHost, frame);    
                }

                // attempt to fix all associated elements.
                FixFramesInSelectedFrameHost(frameHost, frame, beamsAndStudInfo, transformFormOriginalToNewHost);
            }

            return frames;
        }

        /// <summary>
        /// Finds the host the frame was first stored on through its WallUID and asks
        /// ProfileComparer for the transform from that profile to the new host's. Returns null when
        /// the original host is missing or anything throws, and RemapProfileCurves then leaves
        /// curves untouched.
        /// </summary>
        static Transform GetTransformFormOriginalToNewHost(FramingHost newHost, TotalFrame frame)
        {
            Transform transformFormOriginalToNewHost = null;
            try
            {
                var originalHost = frame.CommonWallFrameInfo.GetFrameHost(newHost.Document);
                if (originalHost != null)
                {
                    transformFormOriginalToNewHost = ProfileComparer.GetFromToTransform(
                        new ProfileComparerData(originalHost),
                        new ProfileComparerData(newHost)
                        );
                }
            }
            catch
            {
            }

            return transformFormOriginalToNewHost;
        }

        /// <summary>
        /// Variant for a known source/destination profile pair. It first stamps opening identity
        /// onto destination openings that match source openings and adds those openings to the
        /// candidates. It then runs the core remap and finally runs the stud-to-opening remap once
        /// more over the same list.
        /// </summary>
        public static void FixFramesInSelectedFrameHost(FramingHost frameHost, TotalFrame frame, List<Element> beamsNear, Transform transformFromOriginalWall,
            ProfileComparerData sourceData, ProfileComparerData destinationData)
        {
            var opeingsTest2 = RemapOpeningElements(sourceData, destinationData);
            var allElements = new List<Element>();
            allElements.AddRange(beamsNear);
            allElements.AddRange(opeingsTest2);
            var beamsAndStudInfo = allElements.Select(x => new BeamAndStudInfo()
            {
                Beam = x,
                PersistedStudInfo = StudInfo.GetStudInfoFromElement(x),
                PersisteOpeningInfo = FrameOpeningidentityInfo.GetStudInfoFromElement(x)
            }).ToList();

            FixFramesInSelectedFrameHost(frameHost, frame, beamsAndStudInfo, transformFromOriginalWall);
            RemapOpeningElements(beamsAndStudInfo);
        }

        /// <summary>
        /// Order matters here. The segment and opening matches compare against old ids still held
        /// in the persisted info, and the later remap calls overwrite those ids with new UniqueIds,
        /// so running those calls first would leave nothing to match. Any exception ends the remap
        /// and skips persisting.
        /// </summary>
        static void FixFramesInSelectedFrameHost(FramingHost frameHost, TotalFrame frame, List<BeamAndStudInfo> beamsAndStudInfo, Transform transformFromOriginalWall)
        {
            try
            {
                frame.CommonWallFrameInfo.WallUID = frameHost.UniqueId;
                // fix beams.
                foreach (var seg in frame.FindPropertiesOfType<LineBeamAndSegmentUID>())
                {
                    // Example: a copied beam whose StudInfo still holds StudUid "S1" matches a
                    // segment with SegmentBeamUID "S1", and that segment then takes the copy's
                    // UniqueId. When several elements match, the last one in the list wins.
                    var existmatch = beamsAndStudInfo.FindAll(x => x.PersistedStudInfo != null && !string.IsNullOrWhiteSpace(x.PersistedStudInfo.StudUid) &&
                                x.PersistedStudInfo.StudUid == seg.SegmentBeamUID
                                );

                    foreach (var match in existmatch)
                    {
                        seg.SegmentBeamUID = match.Beam.UniqueId;
                    }
                }

                // fix openings.
                foreach (var seg in frame.FindPropertiesOfType<FrameOpeningInfo>())
                {
                    // Same matching as for beams, keyed on the opening info's OpeningUID.
                    var existmatch = beamsAndStudInfo.FindAll(x => x.PersisteOpeningInfo != null && !string.IsNullOrWhiteSpace(x.PersisteOpeningInfo.OpeningUID) &&
                                x.PersisteOpeningInfo.OpeningUID == seg.OpeningUID
                                );

                    foreach (var match in existmatch)
                    {
                        seg.OpeningUID = match.Beam.UniqueId;
                    }
                }
                //fix object refrences.
                RemapOpeningElements(beamsAndStudInfo);

                RemapFramingBeams(frame, frameHost, beamsAndStudInfo);

                RemapProfileCurves(frameHost.Document, frame, transformFromOriginalWall);

                try
                {
                    foreach (var f in frame.FrameOpenings)
                    {

                        // Refreshes each opening's stored location from the opening element
                        // resolved in this document. An exception stops only this loop, and the
                        // remap continues.
                        var lp =f.OpeningInfo.GetOpening(frameHost.Document).GetLocationPointPoint();
                        if (lp != null)
                        {
                            f.OpeningInfo.LocationPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(lp);
                        }
                    }
                }
                catch
                {
                }

                RemapAdditionalDetailsOnVerticalFace(frame, frameHost, beamsAndStudInfo);

                // Writes the rewritten frame back onto the host. It comes last so that every
                // earlier in-memory change is stored.
                frame.PersistOn(frameHost, frame.LayerInfo.MainLayer);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces each vertical-face detail id with the UniqueId of the first element whose
        /// persisted StudUid equals it. Ids with no match stay as they were.
        /// </summary>
        static void RemapAdditionalDetailsOnVerticalFace(TotalFrame frame, FramingHost frameHost, List<BeamAndStudInfo> beamsAndStudInfo)
        {
            try
            {
                if (frame.AdditionalElementsManager?.DetailsOnVericalFace?.Any() == true)
                {
                    for (var fi = 0; fi < frame.AdditionalElementsManager.DetailsOnVericalFace.Count; fi++)
                    {
                        var originalCopy = frame.AdditionalElementsManager.DetailsOnVericalFace[fi];

                        var detailMatch = beamsAndStudInfo.Find(x => x.PersistedStudInfo?.StudUid == originalCopy);

                        if (detailMatch != null)
                        {
                            frame.AdditionalElementsManager.DetailsOnVericalFace[fi] = detailMatch.Beam.UniqueId;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each element carrying an opening UID, every element whose stud info points at that
        /// UID is repointed to the opening element's own UniqueId and re-persisted. The opening's
        /// own info is then updated to the same id. Running this again on the same list matches
        /// studs that already hold the new id and persists the same value again.
        /// </summary>
        static void RemapOpeningElements(List<BeamAndStudInfo> beamsAndStudInfo)
        {
            var ops = beamsAndStudInfo.FindAll(z => z.PersisteOpeningInfo != null && !string.IsNullOrWhiteSpace(z.PersisteOpeningInfo.OpeningUID));

            foreach (var op in ops)
            {
                var existmatch = beamsAndStudInfo.FindAll(x => x.PersistedStudInfo != null &&
                                x.PersistedStudInfo.OpeningUID == op.PersisteOpeningInfo.OpeningUID
                                );

                existmatch.ForEach(x =>
                {
                    x.PersistedStudInfo.OpeningUID = op.Beam.UniqueId;
                    x.PersistedStudInfo.PersistOn(x.Beam);
                });

                op.PersisteOpeningInfo.OpeningUID = op.Beam.UniqueId;
                op.PersisteOpeningInfo.PersistOn(op.Beam);
            }
        }

        /// <summary>
        /// For each destination opening that exists, finds a source opening judged equal once both
        /// are brought to zero by their TransformToZero. The source element's opening identity is
        /// then stamped onto the destination element. Returns only the destination openings
        /// stamped; an exception ends the scan and returns what was gathered so far.
        /// </summary>
        static List<Element> RemapOpeningElements(ProfileComparerData sourceData, ProfileComparerData destinationData)
        {
            var res = new List<Element>();
            try
            {
                foreach (var destOpeningData in destinationData.OpeningsData)
                {
                    var destOp = CollectorUtils.GetElement(destinationData.Host.Document, destOpeningData.OpeningId);
                    if(destOp != null)
                    {
                        var equalData = sourceData.OpeningsData.Find(x => x.IsEqual(destOpeningData, sourceData.TransformToZero, destinationData.TransformToZero));
                        if (equalData != null)
                        {
                            var sourceOp = CollectorUtils.GetElement(destinationData.Host.Document, equalData.OpeningId);
                            if (sourceOp != null)
                            {
                                FrameOpeningidentityInfo.GetStudInfoFromElement(sourceOp).PersistOn(destOp);
                                res.Add(destOp);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// Moves every profile curve of the frame by the host-to-host transform. CopyFrameFixedThis
        /// marks a curve already moved, so running the fix again does not shift it twice. With a
        /// null transform nothing changes.
        /// </summary>
        static void RemapProfileCurves(Document doc, TotalFrame frame, Transform transformFromOriginalWall)
        {
            try
            {
                if (transformFromOriginalWall != null)
                {
                    foreach (var fb in frame.FindPropertiesOfType<ProfileCurve>())
                    {
                        var orcurve = fb.GetCurve();
                        if(orcurve != null && !fb.CopyFrameFixedThis)
                        {
                            var truncurve = orcurve.CreateTransformed(transformFromOriginalWall);
                            fb.SetCurve(truncurve);
                            fb.CopyFrameFixedThis = true;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles each framing beam whose UID equals a nearby element's persisted StudUid. The
        /// beam UID and the StudUid are both set to that element's UniqueId, and the stud's
        /// FrameUID is set to this host. The stud info is then persisted back onto the element.
        /// Nothing is caught here, so a throw reaches the caller's catch.
        /// </summary>
        static void RemapFramingBeams(TotalFrame frame, FramingHost frameHost, List<BeamAndStudInfo> beamsAndStudInfo)
        {
            foreach (var fb in frame.FindPropertiesOfType<FramingBeam>())
            {
                var existmatch = beamsAndStudInfo.FindAll(x => x.PersistedStudInfo != null && !string.IsNullOrWhiteSpace(x.PersistedStudInfo.StudUid) &&
                            x.PersistedStudInfo.StudUid == fb.UID
                            );

                foreach (var match in existmatch)
                {
                    match.PersistedStudInfo.StudUid = match.Beam.UniqueId;
                    match.PersistedStudInfo.FrameUID = frameHost.UniqueId;
                    fb.UID = match.Beam.UniqueId;
                    match.PersistedStudInfo.PersistOn(match.Beam);
                }
            }
        }

        /// <summary>
        /// Uses the current selection or prompts for framed hosts, then fixes each one. The loop
        /// sits inside one try, so a failure on one host stops the rest.
        /// </summary>
        public void PromptToSelectAndFix(UIDocument uiDoc)
        {
            try
            {
                var fil = new FramedHostObjectSelectionFilter(false);
                var selectedElements = uiDoc.GetSelectedElementsOrPrompt(fil, FramingLocalizationUtils.GetString("messageSelectFrameHostToFixCopy", ""));

                foreach (var selectedElement in selectedElements)
                {
                    FixFramesInSelectedFrameHost(new FramingHost(selectedElement));
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Pairs a candidate element with the stud and opening info read from it at collection
        /// time. The remap methods change these objects in memory and persist them explicitly.
        /// </summary>
        class BeamAndStudInfo
        {
            public Element Beam;
            public StudInfo PersistedStudInfo;
            public FrameOpeningidentityInfo PersisteOpeningInfo;
        }

        internal static void CopyFrameExtendedDataIfNull(FramingHost copiedFrameHost, FramingHost mainFrameHost)
        {
            TotalFrameUtils.CopyFrameExtendedDataIfNull(copiedFrameHost, mainFrameHost);
        }
    }
}
