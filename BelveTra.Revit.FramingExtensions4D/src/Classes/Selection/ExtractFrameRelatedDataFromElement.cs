/*
 * Resolves framing data (frame hosts, whole frames, openings and wall-with-frames bundles) from
 * assemblies or from single stud elements, for use by selection code. Most lookups start from the
 * stud information stored on an element, which yields the framing host through `GetFrameHost`. The
 * frame lookups then read the host's `TotalFrame` list and pick the frame that contains the stud.
 * The public methods catch every exception and return null, an empty list or a partial result
 * instead, so callers must check what comes back. `TakeAllFramesPartWorkaround` regroups
 * wall-and-frames entries so that each wall also carries the frames stored on its parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using AssemblyUtils = BelveTra.ElementUtils.AssemblyUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    /// <summary>
    /// Stateless helpers: each method takes everything it needs as arguments and builds its result
    /// fresh.
    /// </summary>
    public static class ExtractFrameRelatedDataFromElement
    {
        /// <summary>
        /// Merges the hosts of every assembly into one list with one entry per direct host element
        /// id. If a later assembly throws, the hosts already collected are still returned.
        /// </summary>
        public static List<FramingHost> GetFrameHostsFromAssemblies(List<AssemblyInstance> assemblies, Document doc,
            FrameAssemblyType frameAssemblyType)
        {
            var frameHosts = new List<FramingHost>();
            try
            {
                if (assemblies != null && assemblies.Count > 0)
                    foreach (var assembly in assemblies)
                    {
                        var foundHosts = GetFrameHostFromAssemblie(assembly, frameAssemblyType);
                        // A host is skipped when an entry with the same `DirectFrameHost.Id` is
                        // already present, so two assemblies sharing one wall give one host.
                        foreach (var frameHost in foundHosts)
                            if (frameHost != null && !frameHosts.Any(x => x != null && x.DirectFrameHost.Id == frameHost.DirectFrameHost.Id))
                                frameHosts.Add(frameHost);
                    }
            }
            catch
            {
            }

            return frameHosts;
        }

        /// <summary>
        /// Returns an empty list, never null, when the assembly is null, nothing matches or an
        /// exception is thrown.
        /// </summary>
        public static List<FramingHost> GetFrameHostFromAssemblie(this AssemblyInstance ass, FrameAssemblyType frameAssemblyType)
        {
            try
            {
                if (ass != null)
                {
                    // For frame assemblies, the members linked to a connected wall are dropped.
                    // Studs are reduced to one per `FrameUID` before their hosts are resolved, so
                    // five studs of one frame cost a single host lookup. Hosts without frame info
                    // are removed.
                    if (frameAssemblyType == FrameAssemblyType.Frame)
                        return AssemblyUtils.GetMembers(ass).Where(x => !BeamCreator.IsLinkToConnectedWall(x))
                                                            .Select(StudInfo.GetStudInfoFromElement)
                                                            .Where(x => x != null)
                                                            .DistinctByExt(x => x.FrameUID)
                                                            .Select(x => x.GetFrameHost(ass.Document))
                                                            .Where(x => x != null)
                                                            .Where(TotalFrameUtils.HasFrameInfo)
                                                            .ToList();

                    // For any other assembly type, the assembly's main part is the only host
                    // returned.
                    var part = AssemblyPartsByConfigUtilities.GetMainPartFromAssemblie(ass);
                    if (part != null)
                        return new List<FramingHost> {new FramingHost(part)};
                }
            }
            catch
            {
            }

            return new List<FramingHost>();
        }

        /// <summary>
        /// Returns null when the stud is null, carries no stud info, has no resolvable host, or an
        /// exception occurs.
        /// </summary>
        public static FramingHost GetFramedHostObjectFromStud(Element stud)
        {
            FramingHost framehost = null;
            try
            {
                if (stud != null)
                {
                    var stud_Info = StudInfo.GetStudInfoFromElement(stud);
                    var finds = stud_Info?.GetFrameHost(stud.Document);
                    if (finds != null)
                        framehost = finds;
                }
            }
            catch
            {
            }

            return framehost;
        }

        /// <summary>
        /// The frame is found through the stud's host. `belongsToFramePredicate` is only used when
        /// the host holds several frames.
        /// </summary>
        public static TotalFrame GetFrameFromStud(this Element stud, Func<TotalFrame, Element, bool> belongsToFramePredicate = null)
        {
            try
            {
                if (stud != null)
                {
                    var stud_Info = StudInfo.GetStudInfoFromElement(stud);
                    if (stud_Info != null)
                    {
                        var framehost = stud_Info.GetFrameHost(stud.Document);
                        if (framehost != null)
                        {
                            var totalFrames = TotalFrameUtils.GetTotalFramesFromElement(framehost);
                            if (totalFrames != null)
                            {
                                // A single frame is returned without testing the predicate, even
                                // if the stud is not one of its segments.
                                if (totalFrames.Count == 1)
                                    return totalFrames[0];

                                // By default a frame matches when any of its segments has the
                                // stud's `UniqueId` as its beam UID. For example, with three
                                // frames the first one holding such a segment wins. An empty list
                                // yields null.
                                if (belongsToFramePredicate == null)
                                    belongsToFramePredicate = (frame, element) => frame.FindAnySegmentByBeamUid(element.UniqueId, out _) != null;

                                return totalFrames.FirstOrDefault(x => belongsToFramePredicate(x, stud));
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns a bundle with just the stud's own frame, or null if either the host or the frame
        /// cannot be found.
        /// </summary>
        public static WallAndFrames GetFrameAndHostFromStud(Element stud, Func<TotalFrame, Element, bool> belongsToFramePredicate = null,
            bool getAllFramesOfStudHost = false)
        {
            WallAndFrames framehost = null;
            try
            {
                var host = GetFramedHostObjectFromStud(stud);
                var frame = GetFrameFromStud(stud, belongsToFramePredicate);
                if (host != null && frame != null)
                {
                    framehost = new WallAndFrames(host);
                    framehost.AddFrame(frame);
                }

                // When the flag is set, the single-frame bundle built above is discarded and the
                // host with all its frames is returned instead.
                if (getAllFramesOfStudHost)
                    return GetAllFramesAndHostFromStud(stud, belongsToFramePredicate);
            }
            catch
            {
            }

            return framehost;
        }

        /// <summary>
        /// `belongsToFramePredicate` is not used here; every frame comes from `WallAndFrames.Get`
        /// for the stud's host.
        /// </summary>
        public static WallAndFrames GetAllFramesAndHostFromStud(Element stud, Func<TotalFrame, Element, bool> belongsToFramePredicate = null)
        {
            try
            {
                var host = GetFramedHostObjectFromStud(stud);
                if (host != null) return WallAndFrames.Get(host);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null stud or document, a stud without stud info, or any exception.
        /// </summary>
        public static Element GetFramedOpeningFromStud(Document doc, Element stud)
        {
            Element opening = null;
            try
            {
                if (stud != null && doc != null)
                {
                    var stud_Info = StudInfo.GetStudInfoFromElement(stud);
                    if (stud_Info != null)
                        opening = stud_Info.GetOpening(doc);
                }
            }
            catch
            {
            }

            return opening;
        }

        /// <summary>
        /// The result keeps only entries hosted by a wall (`HostObject`) or by a part. An entry
        /// with any other host is dropped. If an exception occurs, the input list is returned, but
        /// the first pass may already have changed the `Frames` of its entries.
        /// </summary>
        public static List<WallAndFrames> TakeAllFramesPartWorkaround(List<WallAndFrames> frameHosts)
        {
            try
            {
                var updatedHosts = new List<WallAndFrames>();
                foreach (var frameHost in frameHosts)
                    if (frameHost.FrameHost.DirectFrameHost is HostObject host)
                    {
                        // An entry with no frames is first filled with the wall's own frames.
                        // Frames from each of the wall's parts are then appended.
                        if (!frameHost.Frames.Any())
                            frameHost.Frames = TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(frameHost.FrameHost.DirectFrameHost));

                        foreach (var part in host.GetAllParts())
                            frameHost.Frames.AddRange(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(part)));

                        updatedHosts.Add(frameHost);
                    }

                // A part entry is replaced by an entry for its parent wall. It is skipped when
                // that wall is already in the result, so several parts of one wall produce only
                // one entry.
                foreach (var frameHost in frameHosts)
                    if (frameHost.FrameHost.DirectFrameHost is Part part)
                    {
                        var parent = part.GetPartParent();
                        // Must run after the wall pass, since the lookup relies on walls already
                        // added to `updatedHosts`.
                        var found = updatedHosts.Find(x => x.FrameHost.DirectFrameHost.Id == parent.Id);
                        if (found == null)
                        {
                            var frames = TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(parent));
                            foreach (var parentPart in frameHost.FrameHost.ParentHost.GetAllParts())
                                frames.AddRange(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(parentPart)));

                            var wf = new WallAndFrames(new FramingHost(parent)) {Frames = frames};
                            updatedHosts.Add(wf);
                        }
                    }

                frameHosts = updatedHosts;
            }
            catch
            {
            }

            return frameHosts;
        }

        /// <summary>
        /// Does the same as `GetFrameAndHostFromStud` with the default predicate, but lets
        /// exceptions propagate.
        /// </summary>
        public static WallAndFrames GetSingleWallAndFrameFromStud(FamilyInstance selectedStud)
        {
            WallAndFrames framehost = null;
            var host = GetFramedHostObjectFromStud(selectedStud);
            var frame = GetFrameFromStud(selectedStud);
            if (host != null && frame != null)
            {
                framehost = new WallAndFrames(host);
                framehost.AddFrame(frame);
            }

            return framehost;
        }
    }
}
