/*
 * Mirrors frame hosts together with their frame beams across a plane the user picks, then rebuilds
 * the copied frames and records links between original and mirrored hosts. MirrorFrames gathers
 * every beam of each WallAndFrames plus its parent host, asks MirrorPlaneProvider for a plane,
 * mirrors copies and passes the new elements to FixFrames. FixFrames finds frame hosts among the
 * copies; if structural framing was copied it remaps and marks their frames, otherwise it deletes
 * their framing. Every mirrored structural framing element is then pinned. As with any Revit model
 * change, the calls need an open transaction.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Mirror.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mirror
{
    public class MirrorFramesManager
    {
        #region Local Variables
        /// <summary>
        /// Document whose elements are mirrored and changed; set once in the constructor.
        /// </summary>
        private Document _doc;
        #endregion

        #region Construcor
        public MirrorFramesManager(Document doc)
        {
            _doc = doc;
        }
        #endregion

        #region Public functions
        public void MirrorFrames(List<WallAndFrames> hostAndFrames)
        {
            // Beams of every host come first, then each host's ParentHost is added, so the walls
            // are mirrored in the same call as their framing.
            var allElements = new List<Element>(hostAndFrames.SelectMany(x => x.GetAllFrameBeams(_doc)));
            hostAndFrames.ForEach(h => allElements.Add(h.FrameHost.ParentHost));
            // A null plane means the user picked no axis, and nothing is mirrored.
            var plane = new MirrorPlaneProvider(new UIDocument(_doc)).Provide();
            if (plane != null)
            {
                // true keeps the originals and mirrors copies; the returned ids belong to the new
                // elements.
                var mirroredIds = ElementTransformUtils.MirrorElements(_doc, allElements.Select(x => x.Id).ToList(), plane, true);
                // Ids that no longer resolve to an element are dropped before the fix-up.
                FixFrames(mirroredIds.Select(id => _doc.GetElement(id)).Where(x => x != null).ToList(), hostAndFrames);
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Builds a plane through the model origin whose normal is the host's Fv.Normal.
        /// </summary>
        private Plane GetMirrorPlane(WallAndFrames hostAndFrames)
        {
            return Plane.CreateByNormalAndOrigin(hostAndFrames.FrameHost.Fv.Normal, XYZ.Zero);
        }

        /// <summary>
        /// Works on the mirrored copies; originals is searched to link each copy back to the host
        /// it came from.
        /// </summary>
        private void FixFrames(List<Element> mirrored, List<WallAndFrames> originals)
        {
            try
            {
                List<Element> frameHosts = GLOBAL_STATE.GetFrameHostFromElements(mirrored);
                // The lookup is run again on the hosts just found, and this result is what the
                // loop casts to HostObject.
                var framebeams = GLOBAL_STATE.GetFrameHostFromElements(frameHosts);

                var enabled = framebeams.Any();
                // True when any copy is structural framing, i.e. the beams were mirrored along
                // with the hosts; this picks remapping over deleting below.
                var disablePlacing = mirrored.Any(x => x is not null && x.Category is not null && x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming);
                var removeBeams = enabled && !disablePlacing;

                if (enabled)
                {
                    if (disablePlacing)
                    {
                        foreach (var item in framebeams)
                        {
                            HostObject frameHost = (HostObject)item;
                            // Matches the mirrored beams to this host and returns its frames; the
                            // out uid names the original wall and is used to find its
                            // WallAndFrames.
                            var frames = FrameCopyMapper.FixFramesInSelectedFrameHost(new FramingHost(frameHost), mirrored, out var anotherWallUid);
                            var original = GetOriginal(frameHost, anotherWallUid, originals);
                            // Links go both ways: the original's direct frame host gets the copy's
                            // UniqueId appended, and the copy stores the original host's UniqueId.
                            new MirrorHostInfoProvider().SetValue(original.FrameHost.DirectFrameHost, new MirrorHostInfo(frameHost.UniqueId));
                            new MirroredFrameHostInfoProvider().SetValue(frameHost, new MirroredFrameHostInfo(original.FrameHost.UniqueId));
                            frames.ForEachExt(frame =>
                            {
                                // A mark is set only when a marker is found for the frame.
                                FrameMarker.GetFrameMarker(frame, new FramingHost(frameHost))?.SetFramingMark(frame);
                            });
                        }
                    }
                    else
                    {
                        // No structural framing was copied, so the framing entity of each mirrored
                        // host is deleted.
                        foreach (HostObject item in framebeams)
                        {
                            TotalFrameUtils.DeleteEntity(new FramingHost(item));
                        }
                    }
                }

                // Runs whether or not hosts were found: every mirrored structural framing element
                // ends up pinned.
                mirrored.Where(x => x.IsElementOfCategory(BuiltInCategory.OST_StructuralFraming)).ForEachExt(x => x.Pinned = true);
            }
            catch { }
        }

        /// <summary>
        /// Returns the first original whose host UniqueId equals the given uid, or null when none
        /// does; frameHost is not consulted.
        /// </summary>
        private WallAndFrames GetOriginal(HostObject frameHost, string originalWallUidFromMirrored, List<WallAndFrames> originals)
        {
            return originals.FirstOrDefault(x => x.FrameHost.UniqueId == originalWallUidFromMirrored);
        }

        /// <summary>
        /// Same steps for a single original: every mirrored host is linked to that one original
        /// instead of being matched by uid.
        /// </summary>
        private void FixFrames(List<Element> mirrored, WallAndFrames original)
        {
            try
            {
                List<Element> frameHosts = GLOBAL_STATE.GetFrameHostFromElements(mirrored);
                var framebeams = GLOBAL_STATE.GetFrameHostFromElements(frameHosts);

                var enabled = framebeams.Any();
                var disablePlacing = mirrored.Any(x => x is not null && x.Category is not null && x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming);
                var removeBeams = enabled && !disablePlacing;

                if (enabled)
                {
                    if (disablePlacing)
                    {
                        foreach (var item in framebeams)
                        {
                            HostObject frameHost = (HostObject)item;
                            var frames = FrameCopyMapper.FixFramesInSelectedFrameHost(new FramingHost(frameHost), mirrored);
                            new MirrorHostInfoProvider().SetValue(original.FrameHost.DirectFrameHost, new MirrorHostInfo(frameHost.UniqueId));
                            new MirroredFrameHostInfoProvider().SetValue(frameHost, new MirroredFrameHostInfo(original.FrameHost.UniqueId));
                            frames.ForEachExt(frame =>
                            {
                                FrameMarker.GetFrameMarker(frame, new FramingHost(frameHost))?.SetFramingMark(frame);
                            });
                        }
                    }
                    else
                    {
                        foreach (HostObject item in framebeams)
                        {
                            TotalFrameUtils.DeleteEntity(new FramingHost(item));
                        }
                    }
                }

                mirrored.Where(x => x.IsElementOfCategory(BuiltInCategory.OST_StructuralFraming)).ForEachExt(x => x.Pinned = true);
            }
            catch { }
        }
        #endregion
    }
}
