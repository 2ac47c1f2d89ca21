/*
 * Builds a map from framing layer type to the frames in that layer, for one host or a list of
 * hosts. The public overloads feed each WallAndFrames to the private overload. That overload reads
 * the layer configuration of the host's type, finds each configured layer in the type and collects
 * the frames whose layer info equals it. Results accumulate in one dictionary across all hosts, so
 * frames of the same layer type from several hosts end up in one list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate
{
    // Piece of UpdateAssembly (moved unchanged, the first overload given 'this' as its callers
    // use it): which frames stand in which framing layer of a host.
    public static partial class UpdateAssembly
    {
        /// <summary>
        /// With three arguments only the private overload matches, and it replaces the null
        /// accumulator with a new dictionary.
        /// </summary>
        public static Dictionary<FrameLayerType, List<TotalFrame>> GetLayerTypeToFramesBinding(this WallAndFrames layerFrames, bool addSheetingAsFrame = true)
        {
            return GetLayerTypeToFramesBinding(null, layerFrames, addSheetingAsFrame);
        }
        /// <summary>
        /// A null or empty list yields an empty dictionary, never null.
        /// </summary>
        public static Dictionary<FrameLayerType, List<TotalFrame>> GetLayerTypeToFramesBinding(
            List<WallAndFrames> frameHostsAndFrames,
            bool addSheetingAsFrame = true)
        {
            Dictionary<FrameLayerType, List<TotalFrame>> fltFrames = new Dictionary<FrameLayerType, List<TotalFrame>>();
            if (frameHostsAndFrames != null)
            {
                foreach (WallAndFrames layerFrames in frameHostsAndFrames)
                {
                    // The same dictionary is passed through every host. The private overload
                    // returns the dictionary it was given, so this reassignment keeps the same
                    // reference.
                    fltFrames = GetLayerTypeToFramesBinding(fltFrames, layerFrames, addSheetingAsFrame);
                }
            }

            return fltFrames;
        }
        /// <summary>
        /// Adds to fltFrames the frames of each layer of the host type, grouped by FrameLayerType.
        /// A sheathing or paneling layer with no frames gets a null entry, so the layer still
        /// counts as present and its views are created. Errors leave fltFrames with what was added
        /// so far.
        /// </summary>
        private static Dictionary<FrameLayerType, List<TotalFrame>> GetLayerTypeToFramesBinding(
            Dictionary<FrameLayerType, List<TotalFrame>> fltFrames,
            WallAndFrames layerFrames,
            bool addSheetingAsFrame = true)
        {
            if (fltFrames == null)
            {
                fltFrames = new Dictionary<FrameLayerType, List<TotalFrame>>();
            }

            try
            {
                if (layerFrames != null)
                {
                    // The type comes from the frame host's ParentHost, so the layers read below
                    // are those of the parent host's type.
                    HostObjAttributes hostObjAttributes = HostObjectUtilities.GetHostObjectType(layerFrames.FrameHost.ParentHost);
                    Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo hoali =
                        Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetLinkInfo(hostObjAttributes);
                    // A type with no link info adds nothing for this host.
                    if (hoali != null)
                    {
                        hoali.Update(hostObjAttributes, null, null, null, null);
                        
                        for (int i = 0; i < hoali.LayerInfo.Count; i++)
                        {
                            HostObjectLayerConfigVM hostLayer = hoali.LayerInfo[i];

                            // A configured layer that cannot be found in the type is skipped.
                            var layerInfo = hostLayer.FindInType(hostObjAttributes);
                            if (layerInfo != null)
                            {
                                // Every frame is compared with every configured layer within the
                                // host's document, so a frame that matches two layers is added
                                // under each of them.
                                List<TotalFrame> frames = layerFrames.Frames.FindAll(x =>
                                        LayerComparer.IsEqual(layerFrames.FrameHost.Document, x.LayerInfo, layerInfo)
                                    );

                                if (frames.Any())
                                {
                                    if (!fltFrames.ContainsKey(hostLayer.FramingLayerType))
                                    {
                                        // The found list itself is stored, so later AddRange calls
                                        // for the same layer type, from other layers or hosts,
                                        // append to it.
                                        fltFrames.Add(hostLayer.FramingLayerType, frames);
                                    }
                                    else
                                    {
                                        fltFrames[hostLayer.FramingLayerType].AddRange(frames);
                                    }
                                }
                                else if (FrameLayerTypeUtils.IsSheathingOrPaneling(hostLayer.FramingLayerType))
                                {
                                    if (addSheetingAsFrame)
                                    {
                                        if (!fltFrames.ContainsKey(hostLayer.FramingLayerType))
                                        {
                                            // The null placeholder marks the layer as present, so
                                            // readers of the lists must expect null entries. For
                                            // example, two hosts that each have an empty sheathing
                                            // layer give that layer type a list of two nulls.
                                            fltFrames.Add(hostLayer.FramingLayerType, new List<TotalFrame> { null });
                                        }
                                        else
                                        {
                                            fltFrames[hostLayer.FramingLayerType].Add(null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return fltFrames;
        }
    }
}
