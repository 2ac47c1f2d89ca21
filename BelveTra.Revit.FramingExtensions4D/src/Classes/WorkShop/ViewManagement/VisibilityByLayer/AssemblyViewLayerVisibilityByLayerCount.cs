/*
 * Works out which elements of a framed host's assembly view to hide so that only a set number of
 * layers stays visible. GetElementsToHideOlderVersion finds the configured starting layer in the
 * host type's layer list. AddForward or AddBackward then walks neighbouring entries to collect
 * further layers, in a direction set by the view type, the starting layer's place relative to the
 * core and the sign of the configured count. The result holds frame beams and sheeting parts of
 * uncollected layers and, in some cases, elements linked to connected walls. Failures are caught
 * and end with an empty or partly filled list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.VisibilityByLayer
{
    public class AssemblyViewLayerVisibilityByLayerCount : IAssemblyViewLayerElementVisibility
    {
        private readonly AssemblyInstance _assembly;
        private WallAndFrames MainFrame { get; set; }
        private bool _minusLayerCountEnabled = true;

        public AssemblyViewLayerVisibilityByLayerCount(WallAndFrames mainFrame, AssemblyInstance assembly)
        {
            _assembly = assembly;
            MainFrame = mainFrame;
        }
        /// <summary>
        /// Any exception becomes an empty list, so callers always get a list back.
        /// </summary>
        public List<Element> GetElementsToHide(AssemblyViewConfigItem config)
        {
            try
            {
                return GetElementsToHideOlderVersion(config);
            }
            catch { }
            return new List<Element>();
        }
        private List<Element> GetElementsToHideOlderVersion(AssemblyViewConfigItem config)
        {
            List<Element> toHide = new List<Element>();

            try
            {
                RevitAssemblyViewType viewType = config.AssemblieViewType;
                FrameLayerType layerType = config.LayerType;
                // Layer data comes from the type of the frame host's parent host, and Update
                // refreshes the linked info against it. A null link info leaves the result empty.
                HostObjAttributes hostType = HostObjectUtilities.GetHostObjectType(MainFrame.FrameHost.ParentHost);
                HostObjectAttrbutesAndLayerInfo existningType = HostObjectAttrbutesAndLayerInfo.GetLinkInfo(hostType);
                existningType?.Update(hostType, null, null, null, null);
                List<HostObjectLayerConfigVM> sheetingLayersVM = new List<HostObjectLayerConfigVM>();
                List<Part> allParts = new List<Part>();
                // Runs before membrane entries are removed from existningType.LayerInfo, so
                // anything it reads from existningType still includes them; the index walks below
                // do not.
                List<Tuple<CompoundStructureLayerInfo, List<Part>>> layersInAssemblyAndParts = GetLayersInAssemblyAndTheirParts(existningType, out sheetingLayersVM, out allParts);
                RemoveMembraneLayersToNotInterfareWEithVisibility(existningType);
                // Both ternary branches yield true, so canSurpassCore is true in every case and
                // the core checks here and in AddForward and AddBackward never stop a walk.
                bool canSurpassCore = (viewType.IsTopBasedViewByFrameHost() || viewType.IsLeftBasedView() || _minusLayerCountEnabled) ? true : true;
                bool startFromCore = viewType.IsTopBasedViewByFrameHost() || viewType.IsLeftBasedView();
                // moreLayersToAdd counts layers beyond the starting one. A count of 3 or -3 gives
                // 2, and 1 gives 0; 0 gives -1, which is clamped to 0. A negative count also flips
                // the walk direction.
                bool visibilityRecuded = config.NumberOfVisibleLayers < 0;
                int moreLayersToAdd = (Math.Abs(config.NumberOfVisibleLayers) - 1);
                if (moreLayersToAdd < 0) { moreLayersToAdd = 0; }
                List<FrameLayerType> visibleFrameLayerTypes = new List<FrameLayerType>();
                List<CompoundStructureLayerInfo> visibleLayers = new List<CompoundStructureLayerInfo>();
                // Front-from-front, top-based and left-based views scan from index 0 upward. Only
                // the first entry that resolves for LayerNumber and has the configured
                // FramingLayerType becomes the starting layer, and then the loop breaks.
                if (viewType.IsFrontBasedViewFromFrontByFrameHost() | startFromCore)
                {
                    for (int i = 0; i < existningType.LayerInfo.Count; i++)
                    {
                        HostObjectLayerConfigVM existingType = existningType.LayerInfo[i];
                        CompoundStructureLayerInfo findLayer = existingType.FindInType(hostType, config.LayerNumber);
                        if (findLayer != null)
                        {
                            if (existingType.FramingLayerType == layerType)
                            {
                                visibleLayers.Add(findLayer);
                                if (existingType.IsInCoreBoundary == false || canSurpassCore)
                                {
                                    if (moreLayersToAdd > 0)
                                    {
                                        // A starting layer in the core or exterior to it grows
                                        // toward higher indices and any other grows toward lower
                                        // ones; a negative count reverses this.
                                        bool inFront = existingType.IsExteriorFromCore || existingType.IsInCoreBoundary;
                                        if (visibilityRecuded)
                                        {
                                            inFront = !inFront;
                                        }
                                        if (inFront)
                                        {
                                            AddForward(i, existningType, hostType, moreLayersToAdd, canSurpassCore, ref visibleLayers, ref visibleFrameLayerTypes);
                                        }
                                        else
                                        {
                                            AddBackward(i, existningType, hostType, moreLayersToAdd, canSurpassCore, ref visibleLayers, ref visibleFrameLayerTypes);
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                else if (viewType.IsFrontBasedViewFromBackByFrameHost())
                {
                    // Front-from-back views scan from the last index down and mirror the rule: a
                    // layer in the core or interior to it grows toward lower indices unless the
                    // count is negative. Any other view type finds no starting layer, so nothing
                    // is hidden.
                    for (int i = existningType.LayerInfo.Count - 1; i >= 0; i--)
                    {
                        HostObjectLayerConfigVM existingType = existningType.LayerInfo[i];
                        CompoundStructureLayerInfo findLayer = existingType.FindInType(hostType, config.LayerNumber);
                        if (findLayer != null)
                        {
                            if (existingType.FramingLayerType == layerType)
                            {
                                visibleLayers.Add(findLayer);
                                if (existingType.IsInCoreBoundary == false || canSurpassCore)
                                {
                                    if (moreLayersToAdd > 0)
                                    {
                                        bool isInBack = existingType.IsExteriorFromCore == false || existingType.IsInCoreBoundary;
                                        if (visibilityRecuded)
                                        {
                                            isInBack = !isInBack;
                                        }
                                        if (isInBack)
                                        {
                                            AddBackward(i, existningType, hostType, moreLayersToAdd, canSurpassCore, ref visibleLayers, ref visibleFrameLayerTypes);
                                        }
                                        else
                                        {
                                            AddForward(i, existningType, hostType, moreLayersToAdd, canSurpassCore, ref visibleLayers, ref visibleFrameLayerTypes);
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                if (visibleLayers.Count > 0)
                {
                    // visibleFrameLayerTypes holds only the types added by the walks, not the
                    // starting layer's type. All is true on an empty list, so when no extra layers
                    // were added, the elements linked to connected walls are hidden too.
                    if (visibleFrameLayerTypes.All(x => x.IsSheathing()))
                    {
                        if (_assembly != null)
                        {
                            toHide.AddRange(_assembly.GetAllAssemblyElements().Where(Classes.Utils.BeamCreator.IsLinkToConnectedWall));
                        }
                    }
                    // Every beam of a frame whose layer matches none of the visible layers is
                    // hidden, with matching done by LayerComparer in the frame host's document.
                    foreach (TotalFrame frame in MainFrame.Frames)
                    {
                        if (!visibleLayers.Any(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, frame.LayerInfo, x)))
                        {
                            toHide.AddRange(frame.GetAllFrameBeams(MainFrame.FrameHost.Document));
                        }
                    }
                    if (layersInAssemblyAndParts != null && layersInAssemblyAndParts.Count > 0)
                    {

                        // Sheeting is hidden as parts: for each sheeting layer not visible, the
                        // parts bound to it by GetLayersInAssemblyAndTheirParts are added. Layers
                        // with no parts are skipped.
                        foreach (HostObjectLayerConfigVM sheeting in sheetingLayersVM)
                        {
                            if (!visibleLayers.Any(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, sheeting, x)))
                            {
                                Tuple<CompoundStructureLayerInfo, List<Part>> tuple = layersInAssemblyAndParts.Find(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, sheeting, x.Item1));
                                if (tuple != null && tuple.Item2 != null && tuple.Item2.Count > 0)
                                {
                                    toHide.AddRange(tuple.Item2);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return toHide;
        }
        /// <summary>
        /// Walks entries above i, adding each one that resolves in the host type with LayerNumber
        /// -1. It stops after moreLayersToAdd additions or at the end of the list. Unresolved
        /// entries are skipped without using up the count. The count is a value copy, so the
        /// caller's value is unchanged. Example: i = 1 with 2 more layers checks index 2, 3 and
        /// onward until two have resolved.
        /// </summary>
        private void AddForward(int i, HostObjectAttrbutesAndLayerInfo existningType, HostObjAttributes hostType, int moreLayersToAdd, bool canSurpassCore, ref List<CompoundStructureLayerInfo> visibleLayers, ref List<FrameLayerType> visibleFrameLayerTypes)
        {
            bool doesLayerSkipsCore = false;
            for (int j = i + 1; j < existningType.LayerInfo.Count; j++)
            {
                if (existningType.LayerInfo[j].IsInCoreBoundary)
                {
                    doesLayerSkipsCore = true;
                }
                CompoundStructureLayerInfo findLayer = existningType.LayerInfo[j].FindInType(hostType, -1);
                if (findLayer != null)
                {
                    if (doesLayerSkipsCore && existningType.LayerInfo[j].IsInCoreBoundary == false && !canSurpassCore)
                    {
                        break;
                    }
                    visibleLayers.Add(findLayer);
                    visibleFrameLayerTypes.Add(existningType.LayerInfo[j].FramingLayerType);
                    moreLayersToAdd--;
                    if (moreLayersToAdd == 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddForward, walking entries below i toward index 0 with the same counting and
        /// core rule.
        /// </summary>
        private void AddBackward(int i, HostObjectAttrbutesAndLayerInfo existningType, HostObjAttributes hostType, int moreLayersToAdd, bool canSurpassCore, ref List<CompoundStructureLayerInfo> visibleLayers, ref List<FrameLayerType> visibleFrameLayerTypes)
        {
            bool doesLayerSkipsCore = false;
            for (int j = i - 1; j >= 0; j--)
            {
                if (existningType.LayerInfo[j].IsInCoreBoundary)
                {
                    doesLayerSkipsCore = true;
                }
                CompoundStructureLayerInfo findLayer = existningType.LayerInfo[j].FindInType(hostType, -1);
                if (findLayer != null)
                {
                    if (doesLayerSkipsCore && existningType.LayerInfo[j].IsInCoreBoundary == false && !canSurpassCore)
                    {
                        break;
                    }
                    visibleLayers.Add(findLayer);
                    visibleFrameLayerTypes.Add(existningType.LayerInfo[j].FramingLayerType);
                    moreLayersToAdd--;
                    if (moreLayersToAdd == 0)
                    {
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Drops membrane entries so they neither count toward the visible layer number nor take
        /// part in the walks. An entry with a missing layer or function compares unequal to
        /// Membrane and stays. Errors are ignored.
        /// </summary>
        private static void RemoveMembraneLayersToNotInterfareWEithVisibility(HostObjectAttrbutesAndLayerInfo existningType)
        {
            try
            {
                existningType.LayerInfo.RemoveAll(x => (x?.TmpLayerInfo?.Layer?.Function) == MaterialFunctionAssignment.Membrane);
            }
            catch { }
        }
        /// <summary>
        /// Pairs each layer that GetLayersToAddToAssembly returns with its parts, after binding all
        /// host layers to all host parts in the frame's BottomToTop order. Returns an empty list
        /// when there are no such layers or parts, when nothing matches via EqualsTo, or on error.
        /// A failing lookup for one layer only skips that layer.
        /// </summary>
        private List<Tuple<CompoundStructureLayerInfo, List<Part>>> GetLayersInAssemblyAndTheirParts(HostObjectAttrbutesAndLayerInfo existningType, out List<HostObjectLayerConfigVM> sheetingLayersVM, out List<Part> allParts)
        {
            allParts = new List<Part>();
            List<Tuple<CompoundStructureLayerInfo, List<Part>>> tupleToREturnFrom = new List<Tuple<CompoundStructureLayerInfo, List<Part>>>();
            sheetingLayersVM = new List<HostObjectLayerConfigVM>();
            try
            {
                List<CompoundStructureLayerInfo> layersToAdd = FrameAssemblyUtilities.GetLayersToAddToAssembly(existningType, HostObjectUtilities.GetHostObjectType(MainFrame.FrameHost.ParentHost), out sheetingLayersVM);
                if (layersToAdd != null && layersToAdd.Count > 0)
                {
                    allParts = AssemblyPartsByConfigUtilities.GetAllParts(MainFrame.FrameHost.ParentHost);
                    if (allParts != null && allParts.Count > 0)
                    {
                        List<CompoundStructureLayerInfo> allLayers = HostObjectProfileUtilities.GetAllLayers(MainFrame.FrameHost.ParentHost);
                        List<Tuple<CompoundStructureLayerInfo, List<Part>>> layersAndParts = HostObjectProfileUtilities.BindLayersWithParts(allLayers, allParts, MainFrame.FrameHost.Fv.BottomToTop);
                        foreach (CompoundStructureLayerInfo layerToAdd in layersToAdd)
                        {
                            try
                            {
                                Tuple<CompoundStructureLayerInfo, List<Part>> t = layersAndParts.Find(x => x.Item1.EqualsTo(layerToAdd));
                                if (t != null)
                                {
                                    tupleToREturnFrom.Add(t);

                                }
                            }
                            catch { }
                        }

                    }

                }
            }
            catch { }
            return tupleToREturnFrom;
        }
    }
}
