/*
 * Works out which Revit elements to hide in an assembly view so that a chosen framing or sheathing
 * layer of the main frame's host, together with the layers it needs, stays visible.
 * GetElementsToHide sends sheathing layer types to GetElementsToHideForSheathingLayers and all
 * other types to GetElementsToHideOlderVersion. Both read the host type's layer list, refresh it,
 * pair assembly layers with their parts and strip membrane layers, then branch on the view
 * direction. Top and left views build a dictionary keyed by layer type through GetElementsToHidee
 * and GetNeededLayers. Front and back views walk the layer list from the viewed side to collect
 * the layers to keep. Frame beams and sheathing parts whose layer is not kept are returned for
 * hiding, and exceptions are swallowed, so failures give empty or partial lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.VisibilityByLayer
{
    /// <summary>
    /// Holds the main frame and assembly given at construction. Each top or left query overwrites
    /// the result dictionaries, so a second query replaces the state left by the first.
    /// </summary>
    public class AssemblyViewLayerVisibility : IAssemblyViewLayerElementVisibility
    {
        #region Prop

        /// <summary>
        /// Read only by the sheathing front/back path, which adds assembly elements linked to a
        /// connected wall. A null assembly just skips that step.
        /// </summary>
        private readonly AssemblyInstance _assembly;
        /// <summary>
        /// Source of the host element, its document and the list of TotalFrame objects whose beams
        /// may be hidden.
        /// </summary>
        private WallAndFrames MainFrame { get; set; }
        /// <summary>
        /// Result of the last non-reversed top/left pass: for each layer type, the elements to hide
        /// when that type is shown. It is replaced on every such call.
        /// </summary>
        private Dictionary<FrameLayerType, List<Element>> ElementsToHide { get; set; } = new Dictionary<FrameLayerType, List<Element>>();
        /// <summary>
        /// Same as ElementsToHide but built from the reversed layer order, for top/left views seen
        /// from the opposite side.
        /// </summary>
        private Dictionary<FrameLayerType, List<Element>> ElementsToHideInversed { get; set; } = new Dictionary<FrameLayerType, List<Element>>();

        #endregion Prop

        /// <summary>
        /// No argument is checked here. A null frame shows up later as an exception inside the try
        /// blocks, which then return empty results.
        /// </summary>
        public AssemblyViewLayerVisibility(WallAndFrames mainFrame, AssemblyInstance assembly)
        {
            _assembly = assembly;
            MainFrame = mainFrame;
        }

        #region SheathingAndFraming

        /// <summary>
        /// Get Elements To Hide By LayerType And AssemblieViewType
        /// </summary>
        /// <param name="config">config, HostObjectAttrbutesAndLayerInfo, assembly</param>
        /// <returns>Elements To Hide</returns>
        private Dictionary<FrameLayerType, List<Element>> GetElementsToHidee(AssemblyViewConfigItem config, bool inversed = false)
        {
            // One entry per distinct FramingLayerType found in the host type. Each entry lists the
            // elements to hide when that type is the one displayed.
            Dictionary<FrameLayerType, List<Element>> elements = new Dictionary<FrameLayerType, List<Element>>();

            try
            {
                // Resolves the host's type and its linked layer configuration. When no link info
                // exists, the empty dictionary is returned.
                HostObjAttributes existningType = HostObjectUtilities.GetHostObjectType(MainFrame.FrameHost.ParentHost);
                HostObjectAttrbutesAndLayerInfo existning = HostObjectAttrbutesAndLayerInfo.GetLinkInfo(existningType);
                if (existning != null)
                {
                    // Refreshes the layer configuration against the current type before any layer
                    // is matched against it.
                    existning.Update(existningType);

                    List<HostObjectLayerConfigVM> sheetingLayersVM = new List<HostObjectLayerConfigVM>();
                    List<Part> allParts = new List<Part>();
                    // Only the part bindings and the full part list are used here. The sheathing
                    // layer list filled by this call is ignored on this path.
                    List<Tuple<CompoundStructureLayerInfo, List<Part>>> cslsWithParts = GetLayersInAssemblyAndTheirParts(existning, out sheetingLayersVM, out allParts);

                    // List.Reverse works in place, so the same list object handed to
                    // GetNeededLayers below is walked from the other side. For example, layers [A,
                    // B, C] are scanned as [C, B, A].
                    if (inversed)
                        existning.LayerInfo.Reverse();

                    // Layers that FindInType cannot locate in the host type are skipped and get no
                    // dictionary entry.
                    for (int i = 0; i < existning.LayerInfo.Count; i++)
                    {
                        HostObjectLayerConfigVM hostLayerVM = existning.LayerInfo[i];
                        CompoundStructureLayerInfo existInType = hostLayerVM.FindInType(
                            existningType,
                            -1
                        );

                        if (existInType != null)
                        {
                            // Only the first layer of a given type creates the entry.
                            // GetNeededLayers already considers every layer of that type through
                            // its count, so later duplicates add nothing.
                            if (!elements.ContainsKey(hostLayerVM.FramingLayerType))
                                elements.Add(
                                    hostLayerVM.FramingLayerType,
                                    GetNeededLayers(hostLayerVM.FramingLayerType, existning.LayerInfo, existningType, cslsWithParts, allParts, config));
                        }
                    }
                }
            }
            catch
            {
            }

            // Any exception above leaves the dictionary with whatever entries were added before
            // the failure.
            return elements;
        }

        /// <summary>
        /// First scans the layer list in its given order to collect the layers that stay visible
        /// for frameLayerType: its own layers, the core-boundary layers and the neighbouring layers
        /// on the side where it was found. A second pass then returns the frame beams and bound
        /// parts of every other layer.
        /// </summary>
        private List<Element> GetNeededLayers(FrameLayerType frameLayerType, List<HostObjectLayerConfigVM> list, HostObjAttributes hostType, List<Tuple<CompoundStructureLayerInfo, List<Part>>> sheetingParts, List<Part> allParts, AssemblyViewConfigItem config)
        {
            // ls holds the elements to hide. cls holds the layer infos kept visible, which later
            // decide what is excluded from ls.
            List<Element> ls = new List<Element>();
            List<CompoundStructureLayerInfo> cls = new List<CompoundStructureLayerInfo>();
            try
            {
                //THIS IS LIST, TO USE  IN RIGHT ORDER
                bool isExternal = list.Any(x => x.FramingLayerType == frameLayerType && !x.IsExteriorFromCore);
                // The two flags record whether the type has layers on the non-exterior side and on
                // the exterior side of the core. Each one controls which found-flag may be raised
                // below.
                bool isInternal = list.Any(x => x.FramingLayerType == frameLayerType && x.IsExteriorFromCore);
                // Once raised, these flags keep every later layer of another type on the matching
                // side, until the walk stops.
                bool internalFound = false;
                bool externalFound = false;
                int cntToF = 0;
                if (isExternal)
                    cntToF++;
                if (isInternal)
                    cntToF++;

                // The stop count is the number of layers carrying this type. With two layers of
                // the type, the walk can stop only after both have been seen and a core-boundary
                // layer has been passed.
                cntToF = list.Count(x => x.FramingLayerType == frameLayerType);

                // Number of layers of the requested type seen so far in the walk.
                int newfound = 0;
                List<HostObjectLayerConfigVM> layers = new List<HostObjectLayerConfigVM>();
                // Set once a core-boundary layer of another type has been kept. The walk cannot
                // stop before that.
                bool inBoundary = false;
                foreach (HostObjectLayerConfigVM hostLayerVM in list)
                {
                    // The lookup result is not null-checked, so a layer missing from the type adds
                    // a null entry to cls.
                    CompoundStructureLayerInfo existInType = hostLayerVM.FindInType(
                        hostType,
                        -1
                    );

                    // A layer of the requested type is always kept. If it lies outside the core
                    // boundary, it also opens its side so that later layers there are kept too.
                    if (hostLayerVM.FramingLayerType == frameLayerType)
                    {
                        newfound++;
                        cls.Add(existInType);
                        layers.Add(hostLayerVM);

                        if (!hostLayerVM.IsInCoreBoundary)
                        {
                            if (isExternal && !hostLayerVM.IsExteriorFromCore)
                                internalFound = true;

                            if (isInternal && hostLayerVM.IsExteriorFromCore)
                                externalFound = true;

                            // Stops once every layer of the type has been seen and the core has
                            // already been passed. Otherwise the walk continues to collect the
                            // remaining layers of the type.
                            if (newfound == cntToF && inBoundary)
                                break;
                        }
                    }
                    else if (!hostLayerVM.IsExteriorFromCore & internalFound)
                    {
                        // A non-exterior layer of another type is kept after the type was found on
                        // that side. The non-short-circuit & gives the same result as && for these
                        // booleans.
                        cls.Add(existInType);
                        layers.Add(hostLayerVM);
                    }
                    else if (hostLayerVM.IsInCoreBoundary)
                    {
                        // Core-boundary layers not caught by the previous branch are kept, and
                        // they open whichever sides the type occupies. For example, take layers
                        // [Sheeting exterior, Framing core with IsExteriorFromCore false,
                        // Sheeting2 interior] and type Sheeting: the count is 1, Sheeting is kept,
                        // Framing is kept and breaks the walk, and Sheeting2 ends up hidden.
                        inBoundary = true;
                        cls.Add(existInType);
                        layers.Add(hostLayerVM);

                        if (isInternal)
                        {
                            externalFound = true;
                        }

                        if (isExternal)
                        {
                            internalFound = true;
                        }

                        // Same stop rule as for layers of the type. A type seen fully before the
                        // core stops here, right after the core layer is kept.
                        if (newfound == cntToF && inBoundary)
                            break;
                    }
                    else if (hostLayerVM.IsExteriorFromCore & externalFound)
                    {
                        // An exterior-side layer of another type is kept once the type was found
                        // on the exterior side or the core opened that side.
                        cls.Add(existInType);
                        layers.Add(hostLayerVM);
                    }
                }

                // Second pass over all layers: every layer not matched in cls has its frame beams
                // and its bound parts added to the hide list.
                foreach (HostObjectLayerConfigVM lvm in list)
                {
                    // Matching goes through LayerComparer.IsEqual against the host document rather
                    // than through reference equality.
                    if (!cls.Any(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, lvm, x)))
                    {
                        CompoundStructureLayerInfo csl = lvm.FindInType(hostType, -1);
                        // All frames built on this layer are collected, so a layer with several
                        // frames hides the beams of each of them.
                        List<TotalFrame> frms = MainFrame.Frames.FindAll(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, x.LayerInfo, csl));

                        if (frms.Any())
                        {
                            ls.AddRange(frms.SelectMany(x => x.GetAllFrameBeams(MainFrame.FrameHost.Document)));
                        }

                        //If sheeting is interior
                        try
                        {
                            // Finds the parts bound to this layer, if it is a sheathing layer in
                            // the assembly. The inner catch lets one failed lookup skip only this
                            // layer.
                            Tuple<CompoundStructureLayerInfo, List<Part>> dt = sheetingParts.Find(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, lvm, x.Item1));
                            if (dt?.Item2 != null && dt.Item2.Count > 0)
                                ls.AddRange(dt.Item2);
                        }
                        catch
                        {
                        }
                    }
                }

                // Returns the elements of every layer that is not kept.
                return ls;
            }
            catch
            {
            }
            // Reached after an exception, returning whatever was collected before it.
            return ls;
        }

        /// <summary>
        /// Get Elements To Hide By LayerType And AssemblieViewType
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public List<Element> GetElementsToHide(AssemblyViewConfigItem config)
        {
            // Any exception in either strategy ends in the empty list below, so callers never see
            // a null.
            try
            {
                // Sheathing types keep a contiguous run of layers in front/back views. Other types
                // go through the older strategy, which keeps only the neighbour of the chosen
                // layer.
                if (config.LayerType.IsSheathing())
                {
                    return GetElementsToHideForSheathingLayers(config);
                }

                return GetElementsToHideOlderVersion(config);
            }
            catch
            {
            }

            // The fallback result, which hides nothing.
            return new List<Element>();
        }

        /// <summary>
        /// Strategy for non-sheathing layer types. In front/back views it keeps the chosen layer
        /// plus one neighbour, or a framing layer found beyond a run of sheathing, and hides the
        /// rest.
        /// </summary>
        private List<Element> GetElementsToHideOlderVersion(AssemblyViewConfigItem config)
        {
            // Stays empty unless the front/back branch below fills it. Top/left results are
            // returned directly from the dictionaries.
            List<Element> elements = new List<Element>();

            try
            {
                RevitAssemblyViewType viewType = config.AssemblieViewType;
                FrameLayerType frameLayerType = config.LayerType;
                HostObjAttributes existningType = HostObjectUtilities.GetHostObjectType(MainFrame.FrameHost.ParentHost);
                HostObjectAttrbutesAndLayerInfo existning = HostObjectAttrbutesAndLayerInfo.GetLinkInfo(existningType);
                // When no link info is found, the later steps throw, and the outer catch returns
                // an empty list.
                if (existning != null)
                    existning.Update(existningType);

                List<HostObjectLayerConfigVM> sheetingLayersVM = new List<HostObjectLayerConfigVM>();
                List<Part> allParts = new List<Part>();
                // Parts are bound to layers before membranes are stripped, so this binding still
                // sees the full layer list.
                List<Tuple<CompoundStructureLayerInfo, List<Part>>> cslsWithParts = GetLayersInAssemblyAndTheirParts(existning, out sheetingLayersVM, out allParts);
                // Membrane layers are removed in place from LayerInfo, so none of the walks below
                // consider them.
                RemoveMembraneLayersToNotInterfareWEithVisibility(existning);

                //Top View
                if (AssemblyViewTypeUtiltes.IsTopBasedViewByFrameHost(viewType)
                    || AssemblyViewTypeUtiltes.IsLeftBasedView(viewType)
                    )
                {
                    // Views from the top or from the left use the normal layer order. The opposite
                    // sides use the reversed order built with inversed set to true.
                    if (AssemblyViewTypeUtiltes.IsTopBasedViewFromTopByFrameHost(viewType)
                        || AssemblyViewTypeUtiltes.IsLeftBasedViewFromLeft(viewType)
                        )
                    {
                        // The result is cached in ElementsToHide.
                        ElementsToHide = GetElementsToHidee(config);
                        if (ElementsToHide != null)
                        {
                            // The requested type is indexed directly. If it has no entry, the
                            // exception is caught and an empty list is returned.
                            if (frameLayerType.IsSheathing())
                            {
                                List<Element> all = ElementsToHide[frameLayerType].ToList();
                                if (frameLayerType == FrameLayerType.Sheeting2 && ElementsToHide.ContainsKey(FrameLayerType.Sheeting2))
                                    all.AddRange(ElementsToHide[FrameLayerType.Sheeting2]);

                                return all;
                            }
                            else
                                return ElementsToHide[frameLayerType];
                        }
                    }
                    else
                    {
                        // Here the key is checked first. A missing type falls through to the final
                        // return of the still-empty list.
                        ElementsToHideInversed = GetElementsToHidee(config, true);
                        if (ElementsToHideInversed != null && ElementsToHideInversed.ContainsKey(frameLayerType))
                        {
                            if (frameLayerType == FrameLayerType.Sheeting2)
                            {
                                List<Element> all = ElementsToHideInversed[frameLayerType].ToList();
                                if (ElementsToHideInversed.ContainsKey(FrameLayerType.Sheeting))
                                    all.AddRange(ElementsToHideInversed[FrameLayerType.Sheeting]);

                                return all;
                            }
                            else
                                return ElementsToHideInversed[frameLayerType];
                        }
                    }
                }
                else
                {
                    //FrontSideView
                    List<CompoundStructureLayerInfo> ls = new List<CompoundStructureLayerInfo>();
                    // Front view: the layer list is scanned from index 0. The first layer matching
                    // the requested type decides the result, because every branch under a match
                    // breaks out of the loop.
                    if (AssemblyViewTypeUtiltes.IsFrontBasedViewFromFrontByFrameHost(viewType))
                    {
                        for (int i = 0; i < existning.LayerInfo.Count; i++)
                        {
                            HostObjectLayerConfigVM hostLayerVM = existning.LayerInfo[i];
                            // This lookup passes config.LayerNumber, unlike the other lookups that
                            // pass -1, so which layer is found depends on the configured layer
                            // number.
                            CompoundStructureLayerInfo existInType = hostLayerVM.FindInType(
                                existningType,
                                config.LayerNumber
                            );
                            if (existInType != null)
                            {
                                if (hostLayerVM.FramingLayerType == frameLayerType)
                                {
                                    ls.Add(existInType);
                                    // A matching core-boundary layer is kept alone, since the else
                                    // branch just breaks.
                                    if (!hostLayerVM.IsInCoreBoundary)
                                    {
                                        // Exterior-side match: the next layer inward (i + 1) is
                                        // kept. If that neighbour is sheathing, the scan goes
                                        // further inward to the first framing layer instead.
                                        if (hostLayerVM.IsExteriorFromCore)
                                        {
                                            if (i + 1 < existning.LayerInfo.Count)
                                            {
                                                HostObjectLayerConfigVM hostLayerVM2use = existning.LayerInfo[i + 1];
                                                CompoundStructureLayerInfo csl = hostLayerVM2use.FindInType(existningType, -1);
                                                if (csl != null)
                                                {
                                                    bool nextOneIsSheeting = hostLayerVM2use.FramingLayerType.IsSheathing();
                                                    if (nextOneIsSheeting)
                                                    {
                                                        //Get last layer which IsSheathing
                                                        bool coreBoundaryFound = false;
                                                        bool coreFound = false;
                                                        // Scans inward and stops at the first framing layer,
                                                        // which is kept, or at the first layer after the
                                                        // core boundary. For example, with [Sheeting2
                                                        // exterior, Sheeting exterior, Studs core framing]
                                                        // and type Sheeting2, the kept layers are Sheeting2
                                                        // and Studs, and Sheeting is hidden.
                                                        for (int j = i + 1; j < existning.LayerInfo.Count; j++)
                                                        {
                                                            HostObjectLayerConfigVM layer = existning.LayerInfo[j];
                                                            if (layer.IsInCoreBoundary)
                                                                coreBoundaryFound = true;

                                                            CompoundStructureLayerInfo hostCsl = layer.FindInType(existningType, -1);
                                                            if (hostCsl != null)
                                                            {
                                                                // coreFound becomes true only for a layer found
                                                                // after a core-boundary layer that is itself outside
                                                                // the boundary. The scan never crosses past the
                                                                // core.
                                                                coreFound = coreBoundaryFound && !layer.IsInCoreBoundary;
                                                                if (coreFound)
                                                                    break;

                                                                if (layer.FramingLayerType.IsFraming())
                                                                {
                                                                    ls.Add(hostCsl);
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                    }
                                                    else
                                                        ls.Add(csl);

                                                }
                                            }

                                            // Ends the outer loop once the first match has been
                                            // handled.
                                            break;
                                        }
                                        else
                                        {
                                            //external
                                            if (!(i - 1 < 0))
                                            {
                                                // Interior-side match: only the layer just outward
                                                // (i - 1) is kept, if it exists in the type.
                                                CompoundStructureLayerInfo csl = existning.LayerInfo[i - 1].FindInType(existningType, -1);
                                                if (csl != null)
                                                {
                                                    ls.Add(csl);
                                                }
                                            }

                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //Sheating, framing, membrane
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (AssemblyViewTypeUtiltes.IsFrontBasedViewFromBackByFrameHost(viewType))
                    {
                        //reverce          
                        for (int i = existning.LayerInfo.Count - 1; !(i < 0); i--)
                        {
                            // Back view mirrors the front view, walking from the last index toward
                            // 0 and looking up with -1.
                            HostObjectLayerConfigVM hostLayerVM = existning.LayerInfo[i];
                            CompoundStructureLayerInfo existInType = hostLayerVM.FindInType(
                                existningType,
                                -1
                            );
                            if (existInType != null)
                            {
                                if (hostLayerVM.FramingLayerType == frameLayerType)
                                {
                                    ls.Add(existInType);
                                    if (!hostLayerVM.IsInCoreBoundary)
                                    {
                                        // Non-exterior match in the back view: the outward
                                        // neighbour (i - 1) is kept. If that neighbour is
                                        // sheathing, the framing layer found by scanning further
                                        // outward is kept instead.
                                        if (!hostLayerVM.IsExteriorFromCore)
                                        {
                                            bool nextOneIsSheeting = existning.LayerInfo[i - 1].FramingLayerType.IsSheathing();
                                            if (i - 1 < existning.LayerInfo.Count)
                                            {
                                                CompoundStructureLayerInfo csl = existning.LayerInfo[i - 1].FindInType(existningType, -1);
                                                if (nextOneIsSheeting)
                                                {
                                                    //Get last layer which IsSheathing
                                                    bool coreBoundaryFound = false;
                                                    bool coreFound = false;
                                                    // Mirrors the inward scan of the front view: it
                                                    // stops at the first framing layer or at the first
                                                    // layer past the core boundary.
                                                    for (int j = i - 1; !(j < 0); j--)
                                                    {
                                                        HostObjectLayerConfigVM layer = existning.LayerInfo[j];
                                                        if (layer.IsInCoreBoundary)
                                                            coreBoundaryFound = true;

                                                        CompoundStructureLayerInfo hostCsl = layer.FindInType(existningType, -1);
                                                        if (hostCsl != null)
                                                        {
                                                            coreFound = coreBoundaryFound && !layer.IsInCoreBoundary;
                                                            if (coreFound)
                                                                break;

                                                            if (layer.FramingLayerType.IsFraming())
                                                            {
                                                                ls.Add(hostCsl);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                    ls.Add(csl);

                                            }
                                            break;
                                        }
                                        else
                                        {
                                            // Exterior-side match in the back view keeps only the
                                            // inward neighbour (i + 1), if that layer exists in
                                            // the type.
                                            if (i + 1 < existning.LayerInfo.Count)
                                            {
                                                CompoundStructureLayerInfo csl = existning.LayerInfo[i + 1].FindInType(existningType, -1);
                                                if (csl != null)
                                                {
                                                    ls.Add(csl);
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //Sheating, framing, membrane
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // With no kept layers, nothing is added, so the view hides no element on this
                    // path.
                    if (ls.Count > 0)
                    {
                        // Every frame whose layer is not in the kept list has all of its beams
                        // hidden.
                        foreach (TotalFrame frame in MainFrame.Frames)
                        {
                            if (!ls.Any(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, frame.LayerInfo, x)))
                            {
                                elements.AddRange(frame.GetAllFrameBeams(MainFrame.FrameHost.Document));
                            }
                        }

                        // Sheathing parts are hidden per sheathing layer not kept, using the
                        // bindings made before the membrane layers were removed.
                        if (cslsWithParts != null && cslsWithParts.Count > 0)
                        {
                            //Add cladding
                            foreach (HostObjectLayerConfigVM sheeting in sheetingLayersVM)
                            {
                                if (!ls.Any(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, sheeting, x)))
                                {
                                    // Finds the part group bound to this sheathing layer. Layers
                                    // without parts add nothing.
                                    Tuple<CompoundStructureLayerInfo, List<Part>> dt = cslsWithParts.Find(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, sheeting, x.Item1));
                                    if (dt != null && dt.Item2 != null && dt.Item2.Count > 0)
                                        elements.AddRange(dt.Item2);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Returns the hide list, or the elements collected before an exception.
            return elements;
        }

        /// <summary>
        /// Removes membrane layers so that they do not interfere with the visibility
        /// </summary>
        /// <param name="existningType"></param>
        private static void RemoveMembraneLayersToNotInterfareWEithVisibility(HostObjectAttrbutesAndLayerInfo existningType)
        {
            // Exceptions are swallowed, so a failure leaves the list unchanged.
            try
            {
                // RemoveAll edits the shared list in place. Entries whose layer data is null
                // compare as not Membrane and are kept.
                existningType.LayerInfo.RemoveAll(x => x?.TmpLayerInfo?.Layer?.Function == MaterialFunctionAssignment.Membrane);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Strategy for sheathing layer types. It has the same structure as the older strategy, but
        /// front/back views keep the whole run of layers from the chosen one up to the end of the
        /// core. When only sheathing is kept, elements linked to a connected wall are also hidden.
        /// </summary>
        private List<Element> GetElementsToHideForSheathingLayers(AssemblyViewConfigItem config)
        {
            // Filled only on the front/back path. The top/left branches return the dictionary
            // lists directly.
            List<Element> elements = new List<Element>();

            try
            {
                RevitAssemblyViewType viewType = config.AssemblieViewType;
                FrameLayerType frameLayerType = config.LayerType;
                HostObjAttributes existningType = HostObjectUtilities.GetHostObjectType(MainFrame.FrameHost.ParentHost);
                HostObjectAttrbutesAndLayerInfo existning = HostObjectAttrbutesAndLayerInfo.GetLinkInfo(existningType);
                // When no link info exists, the later steps throw and the outer catch returns an
                // empty list.
                if (existning != null)
                    existning.Update(existningType);

                List<HostObjectLayerConfigVM> sheetingLayersVM = new List<HostObjectLayerConfigVM>();
                List<Part> allParts = new List<Part>();
                List<Tuple<CompoundStructureLayerInfo, List<Part>>> cslsWithParts = GetLayersInAssemblyAndTheirParts(existning, out sheetingLayersVM, out allParts);
                // Membranes are removed after the part binding, as in the older strategy, so they
                // are never part of a kept run.
                RemoveMembraneLayersToNotInterfareWEithVisibility(existning);

                //Top View
                if (AssemblyViewTypeUtiltes.IsTopBasedViewByFrameHost(viewType)
                    || AssemblyViewTypeUtiltes.IsLeftBasedView(viewType)
                    )
                {
                    if (AssemblyViewTypeUtiltes.IsTopBasedViewFromTopByFrameHost(viewType)
                        || AssemblyViewTypeUtiltes.IsLeftBasedViewFromLeft(viewType)
                        )
                    {
                        // Only sheathing types reach this method, so the sheathing branch below
                        // always runs.
                        ElementsToHide = GetElementsToHidee(config);
                        if (ElementsToHide != null)
                        {
                            if (frameLayerType.IsSheathing())
                            {
                                // The list is copied so that appending another type's elements
                                // leaves the cached dictionary unchanged.
                                List<Element> all = ElementsToHide[frameLayerType].ToList();
                                // Showing Sheeting2 also hides the elements listed for Sheeting.
                                // The two lists are joined without removing duplicates.
                                if (frameLayerType == FrameLayerType.Sheeting2 && ElementsToHide.ContainsKey(FrameLayerType.Sheeting))
                                    all.AddRange(ElementsToHide[FrameLayerType.Sheeting]);

                                return all;
                            }
                            else
                                return ElementsToHide[frameLayerType];
                        }
                    }
                    else
                    {
                        // Reversed pass for the opposite top/left side, cached in
                        // ElementsToHideInversed and guarded by ContainsKey.
                        ElementsToHideInversed = GetElementsToHidee(config, true);
                        if (ElementsToHideInversed != null && ElementsToHideInversed.ContainsKey(frameLayerType))
                        {
                            // Sheeting2 again merges Sheeting's list with its own into a fresh
                            // copy.
                            if (frameLayerType == FrameLayerType.Sheeting2)
                            {
                                List<Element> all = ElementsToHideInversed[frameLayerType].ToList();
                                if (ElementsToHideInversed.ContainsKey(FrameLayerType.Sheeting))
                                    all.AddRange(ElementsToHideInversed[FrameLayerType.Sheeting]);

                                return all;
                            }
                            else
                                return ElementsToHideInversed[frameLayerType];
                        }
                    }
                }
                else
                {
                    //FrontSideView
                    List<CompoundStructureLayerInfo> ls = new List<CompoundStructureLayerInfo>();
                    // Runs parallel to ls, recording the layer type of each kept layer. It later
                    // decides whether connected-wall elements are hidden too.
                    List<FrameLayerType> frameLayerTypes = new List<FrameLayerType>();
                    if (AssemblyViewTypeUtiltes.IsFrontBasedViewFromFrontByFrameHost(viewType))
                    {
                        for (int i = 0; i < existning.LayerInfo.Count; i++)
                        {
                            HostObjectLayerConfigVM hostLayerVM = existning.LayerInfo[i];
                            CompoundStructureLayerInfo existInType = hostLayerVM.FindInType(
                                existningType,
                                config.LayerNumber
                            );
                            if (existInType != null)
                            {
                                if (hostLayerVM.FramingLayerType == frameLayerType)
                                {
                                    // The matching layer is kept and its type recorded. As in the
                                    // older strategy, only the first match is handled.
                                    ls.Add(existInType);
                                    frameLayerTypes.Add(hostLayerVM.FramingLayerType);

                                    if (!hostLayerVM.IsInCoreBoundary)
                                    {
                                        // Exterior-side match in the front view: every found layer
                                        // from i + 1 inward is kept, up to the first layer past
                                        // the core boundary. For example, with [Sheeting exterior,
                                        // Studs core, Lining interior] and type Sheeting, Sheeting
                                        // and Studs are kept and Lining is hidden.
                                        if (hostLayerVM.IsExteriorFromCore)
                                        {
                                            if (i + 1 < existning.LayerInfo.Count)
                                            {
                                                bool hasFinished = false;
                                                for (int j = i + 1; j < existning.LayerInfo.Count; j++)
                                                {
                                                    if (existning.LayerInfo[j].IsInCoreBoundary)
                                                        hasFinished = true;

                                                    CompoundStructureLayerInfo hostConfig2 = existning.LayerInfo[j].FindInType(existningType, -1);
                                                    if (hostConfig2 != null)
                                                    {
                                                        // The run ends at the first found layer that lies
                                                        // outside the boundary after the core was reached.
                                                        // The core layers themselves stay in the run.
                                                        bool coreFound = hasFinished && !existning.LayerInfo[j].IsInCoreBoundary;
                                                        if (coreFound)
                                                            break;

                                                        ls.Add(hostConfig2);
                                                        frameLayerTypes.Add(existning.LayerInfo[j].FramingLayerType);
                                                    }
                                                }
                                            }

                                            // Ends the outer walk after the first match.
                                            break;
                                        }
                                        else
                                        {
                                            //external
                                            if (!(i - 1 < 0))
                                            {
                                                // Interior-side match: the run is collected outward
                                                // toward index 0, with the same rule for ending at
                                                // the core.
                                                bool hasFinished = false;
                                                for (int j = i - 1; !(j < 0); j--)
                                                {
                                                    if (existning.LayerInfo[j].IsInCoreBoundary)
                                                        hasFinished = true;

                                                    CompoundStructureLayerInfo hostConfig2 = existning.LayerInfo[j].FindInType(existningType, -1);
                                                    if (hostConfig2 != null)
                                                    {
                                                        bool coreFound = hasFinished && !existning.LayerInfo[j].IsInCoreBoundary;
                                                        if (coreFound)
                                                            break;

                                                        ls.Add(hostConfig2);
                                                        frameLayerTypes.Add(existning.LayerInfo[j].FramingLayerType);
                                                    }
                                                }
                                            }

                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //Sheating, framing, membrane
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (AssemblyViewTypeUtiltes.IsFrontBasedViewFromBackByFrameHost(viewType))
                    {
                        //reverce          
                        for (int i = existning.LayerInfo.Count - 1; !(i < 0); i--)
                        {
                            // Back view walks from the last index, mirroring the front view's run
                            // collection.
                            HostObjectLayerConfigVM hostLayerVM = existning.LayerInfo[i];
                            CompoundStructureLayerInfo existInType = hostLayerVM.FindInType(
                                existningType,
                                -1
                            );
                            if (existInType != null)
                            {
                                if (hostLayerVM.FramingLayerType == frameLayerType)
                                {
                                    ls.Add(existInType);
                                    frameLayerTypes.Add(hostLayerVM.FramingLayerType);

                                    if (!hostLayerVM.IsInCoreBoundary)
                                    {
                                        if (!hostLayerVM.IsExteriorFromCore)
                                        {
                                            // Non-exterior match in the back view: the run is
                                            // collected from i - 1 toward index 0.
                                            if (i - 1 < existning.LayerInfo.Count)
                                            {
                                                bool hasFinished = false;
                                                for (int j = i - 1; !(j < 0); j--)
                                                {
                                                    if (existning.LayerInfo[j].IsInCoreBoundary)
                                                        hasFinished = true;

                                                    CompoundStructureLayerInfo hostConfig2 = existning.LayerInfo[j].FindInType(existningType, -1);
                                                    if (hostConfig2 != null)
                                                    {
                                                        bool coreFound = hasFinished && !existning.LayerInfo[j].IsInCoreBoundary;
                                                        if (coreFound)
                                                            break;

                                                        ls.Add(hostConfig2);
                                                        frameLayerTypes.Add(existning.LayerInfo[j].FramingLayerType);
                                                    }
                                                }
                                            }

                                            break;
                                        }
                                        else
                                        {
                                            //external
                                            if (i + 1 < existning.LayerInfo.Count)
                                            {
                                                bool hasFinished = false;
                                                for (int j = i + 1; j < existning.LayerInfo.Count; j++)
                                                {
                                                    if (existning.LayerInfo[j].IsInCoreBoundary)
                                                        hasFinished = true;

                                                    CompoundStructureLayerInfo hostConfig2 = existning.LayerInfo[j].FindInType(existningType, -1);
                                                    if (hostConfig2 != null)
                                                    {
                                                        bool coreFound = hasFinished && !existning.LayerInfo[j].IsInCoreBoundary;
                                                        if (coreFound)
                                                            break;

                                                        ls.Add(hostConfig2);
                                                        frameLayerTypes.Add(existning.LayerInfo[j].FramingLayerType);
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //Sheating, framing, membrane
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // If no layer was kept, nothing is hidden here either.
                    if (ls.Count > 0)
                    {
                        // Only when every kept layer is sheathing, the assembly elements that
                        // BeamCreator.IsLinkToConnectedWall accepts are added to the hide list. A
                        // kept framing layer leaves them visible.
                        if (frameLayerTypes.All(x => x.IsSheathing()))
                        {
                            if (_assembly != null)
                            {
                                elements.AddRange(_assembly.GetAllAssemblyElements()
                                    .Where(BeamCreator.IsLinkToConnectedWall));
                            }
                        }

                        // Beams of all frames whose layer is outside the kept run are hidden.
                        foreach (TotalFrame frame in MainFrame.Frames)
                        {
                            if (!ls.Any(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, frame.LayerInfo, x)))
                            {
                                elements.AddRange(frame.GetAllFrameBeams(MainFrame.FrameHost.Document));
                            }
                        }

                        // Parts of the sheathing layers outside the run are hidden, looked up
                        // through the part bindings.
                        if (cslsWithParts != null && cslsWithParts.Count > 0)
                        {
                            //Add cladding
                            foreach (HostObjectLayerConfigVM sheeting in sheetingLayersVM)
                            {
                                if (!ls.Any(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, sheeting, x)))
                                {
                                    // Finds this sheathing layer's part group. A layer without
                                    // parts contributes nothing.
                                    Tuple<CompoundStructureLayerInfo, List<Part>> dt = cslsWithParts.Find(x => LayerComparer.IsEqual(MainFrame.FrameHost.Document, sheeting, x.Item1));
                                    if (dt != null && dt.Item2 != null && dt.Item2.Count > 0)
                                        elements.AddRange(dt.Item2);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Returns the hide list, or the elements collected before an exception.
            return elements;
        }

        /// <summary>
        /// Get layers in assembly and their parts
        /// </summary>
        /// <param name="existningType"></param>
        /// <param name="sheetingLayersVM"></param>
        /// <param name="allParts"></param>
        /// <returns></returns>
        private List<Tuple<CompoundStructureLayerInfo, List<Part>>> GetLayersInAssemblyAndTheirParts(HostObjectAttrbutesAndLayerInfo existningType, out List<HostObjectLayerConfigVM> sheetingLayersVM, out List<Part> allParts)
        {
            // Both out lists start empty, so callers get usable lists even when a later step
            // throws.
            allParts = new List<Part>();
            List<Tuple<CompoundStructureLayerInfo, List<Part>>> final = new List<Tuple<CompoundStructureLayerInfo, List<Part>>>();
            sheetingLayersVM = new List<HostObjectLayerConfigVM>();

            try
            {
                // Gets the layers that belong to the assembly and, through the out argument, the
                // sheathing layer configurations. Without such layers the result stays empty.
                List<CompoundStructureLayerInfo> cslToAddToAssembly = FrameAssemblyUtilities.GetLayersToAddToAssembly(existningType, HostObjectUtilities.GetHostObjectType(MainFrame.FrameHost.ParentHost), out sheetingLayersVM);
                if (cslToAddToAssembly != null && cslToAddToAssembly.Count > 0)
                {
                    // Parts are read from the parent host. If it has none, no binding is
                    // attempted.
                    allParts = AssemblyPartsByConfigUtilities.GetAllParts(MainFrame.FrameHost.ParentHost);
                    if (allParts != null && allParts.Count > 0)
                    {
                        List<CompoundStructureLayerInfo> allLayers = HostObjectProfileUtilities.GetAllLayers(MainFrame.FrameHost.ParentHost);

                        //top to bottom
                        List<Tuple<CompoundStructureLayerInfo, List<Part>>> cslsWithParts =
                            HostObjectProfileUtilities.BindLayersWithParts(allLayers, allParts, MainFrame.FrameHost.Fv.BottomToTop);
                        // Keeps only the bindings of assembly layers, in the order of
                        // cslToAddToAssembly. Layers without a binding that EqualsTo matches are
                        // skipped.
                        foreach (CompoundStructureLayerInfo layerToAdd in cslToAddToAssembly)
                        {
                            // A failure while matching one layer skips only that layer, and the
                            // remaining layers are still bound.
                            try
                            {
                                Tuple<CompoundStructureLayerInfo, List<Part>> item = cslsWithParts.Find(x => x.Item1.EqualsTo(layerToAdd));
                                if (item != null)
                                    final.Add(item);
                            }
                            catch
                            {
                            }
                        }

                    }
                }
            }
            catch
            {
            }

            // Returns the pairs of layer and parts that are part of the assembly, or an empty list
            // on failure.
            return final;
        }
        #endregion SheathingAndFraming
    }
}
