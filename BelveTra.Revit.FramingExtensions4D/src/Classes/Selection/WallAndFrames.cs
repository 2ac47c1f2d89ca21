/*
 * Pairs one framing host with the frames built on it, keeping one frame per layer and moving wood
 * configurations to the front. Static factories build an instance from a host, a framing manager
 * or a single frame. AddFrame and the Frames setter both rerun SortFrames. Query methods gather
 * frame beams, find a frame by layer or element uid, and work out which beams lie outside the
 * layers tied to each framing layer type. The extensions at the end detect arc-shaped hosts and
 * warn the user.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class WallAndFrames
    {
        public FramingHost FrameHost;
        /// <summary>
        /// Assigning a list runs SortFrames, which reorders the assigned list itself.
        /// </summary>
        public List<TotalFrame> Frames
        {
            get => _frames;
            set
            {
                _frames = value;
                SortFrames();
            }
        }

        [XmlIgnore] public bool IsAllFramesFromHost = false;

        /// <summary>
        /// Backing store for Frames; writing it directly skips the wood-first sort.
        /// </summary>
        public List<TotalFrame> _frames = new List<TotalFrame>();

        public WallAndFrames(HostObject frameHost)
        {
            FrameHost = new FramingHost(frameHost);
        }

        public WallAndFrames(FramingHost frameHost)
        {
            FrameHost = frameHost;
        }

        public void AddFrame(TotalFrame frame)
        {
            try
            {
                // A frame whose layer equals an existing frame's layer is ignored, so only the
                // first frame per layer is kept. A null list or a comparer exception is swallowed
                // and nothing is added.
                if (!Frames.Any(x => BelveTra.Revit.FramingExtensions4D.Frame.Layers.LayerComparer.IsEqual(x.LayerInfo, frame.LayerInfo)))
                {
                    Frames.Add(frame);
                    SortFrames();
                }
            }
            catch
            {
                // ignored
            }
        }

        public static WallAndFrames Get(FramingHost frameHost)
        {
            WallAndFrames frameAndWall = new WallAndFrames(frameHost);
            // Each frame read from the host goes through AddFrame, so duplicates by layer are
            // dropped and wood frames end up first.
            frameHost.GetTotalFramesFromElement().ForEach(x => frameAndWall.AddFrame(x));

            return frameAndWall;
        }

        public static WallAndFrames Get(HostObject frameHost)
        {
            WallAndFrames frameAndWall = new WallAndFrames(frameHost);
            frameHost.GetTotalFramesFromElement().ForEach(x => frameAndWall.AddFrame(x));

            return frameAndWall;
        }

        public static WallAndFrames Get(WallFramingManager frameManager)
        {
            // Null when the manager is null; otherwise the manager's host with its single frame.
            WallAndFrames wallAndFrame = null;
            if (frameManager != null)
            {
                wallAndFrame = new WallAndFrames(frameManager.FrameHost);
                wallAndFrame.AddFrame(frameManager.Frame);
            }

            return wallAndFrame;
        }

        public static WallAndFrames Get(FramingHost host, TotalFrame frame)
        {
            WallAndFrames wallAndFrame = null;
            if (host != null && frame != null)
            {
                wallAndFrame = new WallAndFrames(host);
                wallAndFrame.AddFrame(frame);
            }

            return wallAndFrame;
        }

        public List<FamilyInstance> GetAllFrameBeams(Document doc)
        {
            var returnList = new List<FamilyInstance>();
            // Beams are appended frame by frame and null frames are skipped. An exception partway
            // through returns the beams gathered so far.
            try
            {
                foreach (var frame in Frames)
                {
                    if (frame != null)
                    {
                        returnList.AddRange(frame.GetAllFrameBeams(doc));
                    }
                }
            }
            catch
            {
                // ignored
            }

            return returnList;
        }

        public TotalFrame GetLayerFrame(Document doc, CompoundStructureLayerInfo csl)
        {
            try
            {
                if (Frames != null && Frames.Count > 0)
                {
                    // Layers are compared using the caller's document. Returns the first match, or
                    // null when there are no frames, no match or an error.
                    return Frames.FirstOrDefault(x => LayerComparer.IsEqual(doc, x.LayerInfo, csl));
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// For each framing layer type found in the host's type, maps that type to the beams of
        /// frames lying on layers outside its needed set, as worked out by GetNeededLayers.
        /// </summary>
        public Dictionary<FrameLayerType, List<Element>> GetElementsToHide()
        {
            Dictionary<FrameLayerType, List<Element>> dictionNeededElements = new Dictionary<FrameLayerType, List<Element>>();

            try
            {
                HostObjAttributes hostType = FrameHost.ParentHost.GetHostObjectType();
                var hostObjectIInfo = HostObjectAttrbutesAndLayerInfo.GetLinkInfo(hostType);
                if (hostObjectIInfo != null)
                {
                    // The stored layer config is refreshed against the current host type before
                    // its layer list is read.
                    hostObjectIInfo.Update(hostType);

                    for (int i = 0; i < hostObjectIInfo.LayerInfo.Count; i++)
                    {
                        var layer = hostObjectIInfo.LayerInfo[i];
                        var neededCsl = layer.FindInType(hostType);
                        // Layers that cannot be found in the type are skipped. Only the first
                        // layer of each framing type creates an entry.
                        if (neededCsl != null)
                        {
                            if (!dictionNeededElements.ContainsKey(layer.FramingLayerType))
                            {
                                dictionNeededElements.Add(layer.FramingLayerType, GetNeededLayers(layer.FramingLayerType, hostObjectIInfo.LayerInfo, hostType));
                            }
                        }
                    }
                }

            }
            catch
            {
                // ignored
            }

            return dictionNeededElements;
        }

        /// <summary>
        /// Walks the configured layers in order to collect the ones that stay with the given
        /// framing type, then returns the beams of every frame on any other layer. Layers of the
        /// type are always taken, and the walk stops at the second one, so later layers are never
        /// added. Other layers join when they are interior after an interior layer of the type, lie
        /// in the core boundary, or are exterior after the outside flag is set.
        /// </summary>
        private List<Element> GetNeededLayers(FrameLayerType frameLayerType, List<HostObjectLayerConfigVM> list, HostObjAttributes hostType)
        {
            List<Element> neededFrameBeams = new List<Element>();

            List<CompoundStructureLayerInfo> neededLayers = new List<CompoundStructureLayerInfo>();

            try
            {
                // These record whether the type has layers with IsExteriorFromCore false or true,
                // respectively, and they gate the two added flags below.
                var notInsideExist = list.Any(x => x.FramingLayerType == frameLayerType && !x.IsExteriorFromCore);
                var insideExist = list.Any(x => x.FramingLayerType == frameLayerType && x.IsExteriorFromCore);

                bool insideLayerAdded = false;
                bool outsideLayerAdded = false;

                int numOfAddedLayers = 0;

                foreach (var x in list)
                {
                    var neededCsl = x.FindInType(hostType);
                    if (x.FramingLayerType == frameLayerType)
                    {
                        numOfAddedLayers++;
                        neededLayers.Add(neededCsl);

                        if (notInsideExist && !x.IsExteriorFromCore)
                        {
                            insideLayerAdded = true;
                        }

                        if (insideExist && x.IsExteriorFromCore)
                        {
                            outsideLayerAdded = true;
                        }

                        if (numOfAddedLayers == 2)
                            break;
                    }
                    else
                    {
                        // Example: exterior finish, core, interior layer of the type, interior
                        // finish. Only notInsideExist is true. The finish is skipped because
                        // nothing is flagged yet, the core joins through IsInCoreBoundary, the
                        // type layer sets insideLayerAdded, and the interior finish joins here.
                        // Only the exterior finish's frame beams are returned.
                        if (!x.IsExteriorFromCore & insideLayerAdded)
                        {
                            neededLayers.Add(neededCsl);
                        }
                        else if (x.IsInCoreBoundary)
                        {
                            neededLayers.Add(neededCsl);

                            // Passing the core marks the outside as reached when the type has
                            // exterior layers, so exterior layers after the core join.
                            if (insideExist)
                            {
                                outsideLayerAdded = true;
                            }
                        }
                        else if (x.IsExteriorFromCore & outsideLayerAdded)
                        {
                            neededLayers.Add(neededCsl);
                        }
                    }
                }

                foreach (var layer in list)
                {
                    // Each layer outside the needed set is matched to a frame through the host's
                    // document, and a matching frame contributes all its beams.
                    if (!neededLayers.Any(x => LayerComparer.IsEqual(FrameHost.Document, layer, x)))
                    {
                        var compoundStructureLayerInfo = layer.FindInType(hostType);
                        var frame = Frames.Find(x =>
                            LayerComparer.IsEqual(FrameHost.Document, x.LayerInfo, compoundStructureLayerInfo));
                        if (frame != null)
                        {
                            neededFrameBeams.AddRange(frame.GetAllFrameBeams(FrameHost.Document));
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return neededFrameBeams;
        }

        public void SortFrames()
        {
            try
            {
                if (Frames != null && Frames.Count > 1)
                {
                    var woodFrames = new List<TotalFrame>();

                    // The scan runs from the end down to index 1, so index 0 is never moved. Wood
                    // frames are removed and reinserted at the front in reverse of their earlier
                    // order. Example: [A, W1, B, W2] becomes [W2, W1, A, B].
                    for (int i = Frames.Count - 1; i >= 1; i--)
                    {
                        if (Frames[i].GetConfigurationType() == Config.ConfigurationType.Wood)
                        {
                            woodFrames.Add(Frames[i]);
                            Frames.RemoveAt(i);
                        }
                    }

                    if (woodFrames.Any())
                    {
                        _frames.InsertRange(0, woodFrames);
                    }
                }
            }
            catch
            {
                // ignored
            }

        }

        public static WallAndFrames GetMainFrame(FramingHost hostObject)
        {
            try
            {
                if (hostObject != null)
                {
                    // Returns null when the host is null, has no main frame, or the lookup throws.
                    var frame = hostObject.GetMainFrame();
                    if (frame != null)
                    {
                        var returnClass = new WallAndFrames(hostObject);
                        // The single frame is added straight to the list, skipping AddFrame's
                        // layer check and the sort.
                        returnClass.Frames.Add(frame);

                        return returnClass;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        public static WallAndFrames GetFrame(FramingHost hostObject, Config.ConfigurationType configurationType)
        {
            try
            {
                if (hostObject != null)
                {
                    // Same shape as GetMainFrame, but takes the host's frame of the given
                    // configuration type.
                    var frame = hostObject.GetFrame(configurationType);
                    if (frame != null)
                    {
                        var returnClass = new WallAndFrames(hostObject);
                        returnClass.Frames.Add(frame);

                        return returnClass;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        public static WallAndFrames GetWoodLogFrame(FramingHost hostObject)
        {
            try
            {
                if (hostObject != null)
                {
                    var frame = hostObject.GetWoodLogFrame();
                    if (frame != null)
                    {
                        var returnClass = new WallAndFrames(hostObject);
                        returnClass.Frames.Add(frame);

                        return returnClass;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        public bool ContainsElement(string uid)
        {
            // Reads the backing list directly and skips null frames; a null or empty list gives
            // false.
            if(_frames != null && _frames.Count > 0)
                return _frames.Any(f => f != null && f.ContainsElement(uid));

            return false;
        }

        public TotalFrame GetFrameOfElement(string uid)
        {
            // Returns the first non-null frame that contains the uid, or null when none does or
            // the list is null.
            return _frames?.FirstOrDefault(f => f != null && f.ContainsElement(uid));
        }
    }

    public static class WallAndFramesExtensions
    {
        public static bool IsArc(this WallAndFrames frame, bool errorAlreadyShown = false)
        {
            if ((frame?.FrameHost?.ParentHost).GetLocationCurveCurve() is Arc)
            {
                // Callers that have already warned pass errorAlreadyShown to suppress a second
                // message box; the result is true for an arc either way.
                if (!errorAlreadyShown)
                {
                    Extentions.Utilities.MessageBoxUtilities.ShowMessage1(
                        Ac.Mui.Localization.GetString("messageThisFunctionNotAvailableForArcWalls"),
                        System.Windows.Forms.MessageBoxIcon.Exclamation, true, false);
                }

                return true;
            }

            return false;
        }

        public static bool IsArc(this FramingHost frameHost)
        {
            // This overload always shows the localized warning when the host's location curve is
            // an arc.
            if ((frameHost?.ParentHost).GetLocationCurveCurve() is Arc)
            {
                Extentions.Utilities.MessageBoxUtilities.ShowMessage1(
                    Ac.Mui.Localization.GetString("messageThisFunctionNotAvailableForArcWalls"),
                    System.Windows.Forms.MessageBoxIcon.Exclamation, true, false);
                return true;
            }

            return false;
        }
    }
}
