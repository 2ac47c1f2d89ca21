/*
 * Builds an ordered list of CompoundStructureLayerInfo entries for walls, floors, ceilings, roofs
 * and host types from their compound structure, and gives each layer a center curve offset from
 * the host's reference geometry. It also picks the single core structure layer from those lists.
 * The HostObject and Element entry points dispatch on the runtime type to the concrete overloads,
 * and the core-layer methods filter their output by IsInCoreBoundary. When the shared static flag
 * IsFramingTool is set, wall and wall-type lists also get two virtual Finish2 layers, one placed
 * first and one last, and the layer indices are renumbered to match. BindLayersWithParts then
 * pairs each layer with the Part elements that lie in it, either by edge intersection with a
 * cylinder for arc walls or by centroid distance for straight hosts. Most methods wrap their work
 * in an empty catch, so a failure shows up as an empty list, a partial list, null or false rather
 * than as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.CompoundStructureExtensions.Utilities;

namespace BelveTra.CompoundStructureExtensions.Utilities
{
    /// <summary>
    /// The three public static fields below are the only state here, and every caller of these
    /// methods shares them.
    /// </summary>
    public static class HostObjectProfileUtilities
    {
        /// <summary>
        /// Read only by IsAdditionalVirtualExternalLayerNeeded, combined with the host type being
        /// an exterior wall type.
        /// </summary>
        public static bool AddVirtualExternalLayerToExternalWalls = false;
        /// <summary>
        /// Read by both the external and internal checks for interior wall types, so setting it
        /// alone makes both checks return true for such types.
        /// </summary>
        public static bool AddBothVirtualLayersForInternalWalls = false;
        /// <summary>
        /// AddAdditionalLayer checks only this flag, not the two flags above, when it decides
        /// whether to add the virtual layers.
        /// </summary>
        public static bool IsFramingTool;

        /// <summary>
        /// Get Core Layer
        /// </summary>
        /// <param name="host">Host Element</param>
        /// <param name="takeFirstIfMany">Take first structure Layer if more than 1 found.</param>
        /// <param name="takeAnyIfNoneFound">Take any Layer if no structure Layer found.</param>
        /// <returns></returns>
        public static CompoundStructureLayerInfo GetCoreLayer(this HostObject host,
            bool takeFirstIfMany = false, bool takeAnyIfNoneFound = false)
        {
            // Any exception thrown while collecting or filtering falls through to the final return
            // null.
            try
            {
                // GetCoreLayers handles only Wall and CeilingAndFloor, so a roof always yields an
                // empty list here and the method returns null.
                var coreLayers = GetCoreLayers(host);
                if (coreLayers != null && coreLayers.Count > 0)
                {
                    // If structure layer found, return this layer.
                    var structLayers = coreLayers.FindAll(
                        x => x.Layer.Function == MaterialFunctionAssignment.Structure);
                    // Exactly one Structure-function layer inside the core boundary is returned
                    // whatever the two flags are.
                    if (structLayers.Count == 1)
                    {
                        return structLayers[0];
                    }
                    else if (structLayers.Count > 0)
                    {
                        // With several structure layers, the one whose LayerId matched the
                        // compound structure's StructuralMaterialIndex is preferred.
                        var indexLayer = structLayers.FirstOrDefault(l => l.IsStructuralMaterialIndexInCoreBoundary);
                        // If no layer carries that flag and takeFirstIfMany is false, indexLayer
                        // is null and null is returned. For example, with two unflagged structure
                        // layers the defaults give null, while takeFirstIfMany gives the first of
                        // them.
                        if (indexLayer != null || !takeFirstIfMany) return indexLayer;
                        return structLayers[0];
                    }
                    else if (takeAnyIfNoneFound)
                    {
                        // When the core has no structure layer, this returns the first of all
                        // layers. For a wall built while IsFramingTool is set, that is the virtual
                        // layer inserted at position 0.
                        return GetAllLayers(host).FirstOrDefault();
                    }
                }
            }
            catch { }
            // Also reached when the core list is empty, or when it has no structure layer and
            // takeAnyIfNoneFound is false.
            return null;
        }

        /// <summary>
        /// Get Core Layers
        /// </summary>
        /// <param name="host">Host Element</param>
        /// <returns>List of Core Layers</returns>
        public static List<CompoundStructureLayerInfo> GetCoreLayers(HostObject host)
        {
            // Returned unchanged for any host that is neither a Wall nor a CeilingAndFloor, and
            // after an exception.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                // Wall.
                if (host is Wall)
                {
                    // The as-cast gives the argument the static type Wall, which selects the Wall
                    // overload instead of calling this method again.
                    return GetCoreLayers(host as Wall);
                }
                // CeilingAndFloor.
                else if (host is CeilingAndFloor)
                {
                    return GetCoreLayers(host as CeilingAndFloor);
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get Core Layers of the Wall
        /// </summary>
        /// <param name="wall">Wall</param>
        /// <returns>List of Core Layers</returns>
        public static List<CompoundStructureLayerInfo> GetCoreLayers(Wall wall)
        {
            // Stays empty when the wall has no layers or the inner call throws.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                // For a curtain wall this is the dummy layer list. While IsFramingTool is set it
                // also includes the two virtual layers, and they are kept if their
                // IsInCoreBoundary is true.
                var allLayers = GetAllLayers(wall);
                if (allLayers != null && allLayers.Count > 0)
                {
                    foreach (var layer in allLayers)
                    {
                        // The order of GetAllLayers is kept, so the core layers come back in
                        // compound-structure order.
                        if (layer.IsInCoreBoundary) layers.Add(layer);
                    }
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get Core Layers of the Floor
        /// </summary>
        /// <param name="floor">Floor</param>
        /// <returns>List of Core Layers</returns>
        public static List<CompoundStructureLayerInfo> GetCoreLayers( CeilingAndFloor floor)
        {
            // Stays empty when the floor or ceiling type has no compound structure or the inner
            // call throws.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                var allLayers = GetAllLayers(floor);
                if (allLayers != null && allLayers.Count > 0)
                {
                    foreach (var layer in allLayers)
                    {
                        // The same filter as the wall overload, applied to the floor or ceiling
                        // list, which never has virtual layers.
                        if (layer.IsInCoreBoundary) layers.Add(layer);
                    }
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get All Layers
        /// </summary>
        /// <param name="host">Element</param>
        /// <returns>List of all Layers</returns>
        public static List<CompoundStructureLayerInfo> GetAllLayersOfElement(Element host)
        {
            // Elements that are not HostObjects get this empty list.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                // HostObject.
                if (host is HostObject)
                {
                    // The cast selects the HostObject extension overload, which then dispatches
                    // again on the concrete host type.
                    return GetAllLayers(host as HostObject);
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get All Layers
        /// </summary>
        /// <param name="host">HostObject</param>
        /// <returns>List of all Layers</returns>
        public static List<CompoundStructureLayerInfo> GetAllLayers(this HostObject host)
        {
            // Hosts other than Wall, CeilingAndFloor and RoofBase, such as any other HostObject
            // subclass, get an empty list.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                // Wall.
                if (host is Wall)
                {
                    // Each as-cast picks the matching concrete overload at compile time.
                    return GetAllLayers(host as Wall);
                }
                // CeilingAndFloor.
                else if (host is CeilingAndFloor)
                {
                    return GetAllLayers(host as CeilingAndFloor);
                }
                // RoofBase.
                else if (host is RoofBase)
                {
                    return GetAllLayers(host as RoofBase);
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get All Layers of the Wall
        /// </summary>
        /// <param name="wall">Wall</param>
        /// <returns>List of all Layers</returns>
        public static List<CompoundStructureLayerInfo> GetAllLayers(Wall wall)
        {
            // If an exception is thrown partway through the loop, the catch returns the layers
            // added so far.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                // Check for Curtain Wall.
                if (HostObjectUtilities.IsCurtainWall(wall))
                {
                    // Curtain walls skip the compound structure and the virtual-layer step
                    // entirely and get the dummy list built from the wall type and instance.
                    return CompoundStructureLayerInfo.GetDummyCurtainWallCompoundStructureLayerInfo(
                        wall.WallType, wall);
                }

                // A wall type without a compound structure leaves the list empty.
                var cs = wall.WallType.GetCompoundStructure();
                if (cs != null)
                {
                    // Side-marking state: isCoreBoundary stays true up to and through the first
                    // run of core layers. After a non-core layer follows a core layer, it is false
                    // for that layer and every later one, because nothing resets it. Example:
                    // Finish, Core, Core, Finish gives true, true, true, false.
                    var coreBoundaryFound = false;
                    var isCoreBoundary = true;
                    var sCSLayers = cs.GetLayers();
                    // Running sum of the widths of the layers already placed, not counting layers
                    // that are vertically compound to their predecessor. It is passed to each
                    // layer info and drives the offset below.
                    var widthShift = 0.0;
                    var previousRegions = new List<int>();

                    if (sCSLayers != null)
                    {
                        // Compared with each layer's LayerId to set the last constructor flag,
                        // which GetCoreLayer later reads as
                        // IsStructuralMaterialIndexInCoreBoundary.
                        var structLayerIndex = cs.StructuralMaterialIndex;
                        var idx = 0;
                        // The up direction is the reference vector for arc offsets, and it is
                        // passed on to AddAdditionalLayer.
                        var bottomToTop = wall.GetHostObjectBottomToTopVector();
                        var curve = wall.GetLocationCurveCurve();
                        // The returned dictionary holds only true entries, so a missing key means
                        // the layer is not vertically compound.
                        var layerIdIsVerticalyCompoundToPreviousDict =
                            LayerIdIsVerticalyCompoundToPrevious(cs, sCSLayers);

                        foreach (var csl in sCSLayers)
                        {
                            var isCoreLayer = false;
                            if (cs.IsCoreLayer(csl.LayerId))
                            {
                                isCoreLayer = true;
                                coreBoundaryFound = true;
                            }
                            else if (coreBoundaryFound)
                            {
                                isCoreBoundary = false;
                            }
                            else
                            {
                                isCoreBoundary = true;
                            }
                            var regions = cs.GetRegionsAssociatedToLayer(csl.LayerId).ToList();
                            // The ContainsKey test is required because absent layers have no
                            // entry, and the indexer would throw for them.
                            var isVecticalyCompoundToPrevious =
                                layerIdIsVerticalyCompoundToPreviousDict.ContainsKey(csl.LayerId) &&
                                layerIdIsVerticalyCompoundToPreviousDict[csl.LayerId];
                            var width = csl.Width;
                            // The offset is measured along Orientation from the location curve,
                            // which this formula takes to be the wall's center. Example: wall 0.5
                            // with layers 0.1, 0.3 and 0.1 gives shifts of 0.2, 0.0 and -0.2.
                            var shift = -0.5 * width - widthShift + (wall.Width / 2);
                            // A vertically compound layer is pulled back by its own width, so its
                            // inner face lines up with the previous layer's inner face and it
                            // shares that band. Example: widthShift 0.4, width 0.1 and wall 0.5
                            // give -0.1 instead of -0.2.
                            if (isVecticalyCompoundToPrevious) shift = -0.5 * width - (widthShift - width) + (wall.Width / 2);
                            // A positive shift moves toward the wall's Orientation vector, and a
                            // negative shift moves away from it.
                            var perpendicularVec = wall.Orientation * shift;
                            Curve offsetCurve;
                            // A straight wall is handled by translating both endpoints by the same
                            // perpendicular vector.
                            if (curve is Line)
                            {
                                offsetCurve = LineUtils.NewLineBound(
                                    CurveUtils.GetEndPoint(curve, 0) + perpendicularVec,
                                    CurveUtils.GetEndPoint(curve, 1) + perpendicularVec);
                            }
                            else
                            {
                                // Any location curve that is neither a Line nor an Arc makes this
                                // cast null and throws on the first layer, and the catch then
                                // returns an empty list.
                                var vecToCurveEnd = (curve as Arc).GetArcTangetVectorAtPoint(curve.GetMiddlePointOfCurve());
                                var crossVec = vecToCurveEnd.CrossProduct(bottomToTop);

                                // The shift is negated when the tangent-by-up cross product is not
                                // on the host-normal side according to IsVectorPointingToSide.
                                // This keeps the sign convention of the straight case for
                                // CreateOffset.
                                if (!crossVec.IsVectorPointingToSide(wall.GetHostObjectNormal(), 0.0))
                                {
                                    shift = -shift;
                                }
                                offsetCurve = curve.CreateOffset(shift, bottomToTop);
                            }

                            // The constructor receives the offset center curve, the whole wall
                            // width, the distance of this layer from the first face, the core
                            // flag, the side flag and the structural-material flag.
                            layers.Add(new CompoundStructureLayerInfo(csl, offsetCurve, wall.Width, widthShift,
                                isCoreLayer, isCoreBoundary, structLayerIndex == csl.LayerId));
                            // Indices start at 0 in compound-structure order. AddAdditionalLayer
                            // shifts them by one if it inserts a layer in front.
                            layers.Last().LayerIndex = idx++;
                            // A compound layer does not advance widthShift, so the next layer is
                            // placed as if the compound layer had no thickness of its own.
                            if (!isVecticalyCompoundToPrevious) widthShift += width;
                            previousRegions = regions;
                        }
                        // Add additional layers.
                        AddAdditionalLayer(ref layers, wall.WallType, wall, curve, bottomToTop);
                    }
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Add Virtual only Layers (Framing Joint technique)
        /// </summary>
        /// <param name="allLayers">All Layers List</param>
        /// <param name="hostType">HostObjAttributes</param>
        /// <param name="wall">Wall</param>
        /// <param name="wallLc">Wall Location Curve</param>
        /// <param name="bottomToTop">Bottom To Top Vector</param>
        private static void AddAdditionalLayer(ref List<CompoundStructureLayerInfo> allLayers,
            HostObjAttributes hostType, Wall wall, Curve wallLc, XYZ bottomToTop)
        {
            // Additional virtual only layers.
            if (IsFramingTool && hostType is WallType)
            {
                // Virtual Core External Layer.
                var thickness = (hostType as WallType).Width;
                // For a type-only call these type widths stay the thickness of both virtual
                // layers, and their curves stay null.
                var widthCur = thickness;
                var widthPrev = thickness;
                // The first virtual layer uses DummyExternalLayersMaterialIds[0] and the last one
                // uses entry [1], so the two can be told apart by material.
                var layer = new CompoundStructureLayer
                    (thickness, MaterialFunctionAssignment.Finish2,
                    new ElementId(CompoundStructureLayerInfo.DummyExternalLayersMaterialIds[0]));
                var layerPrev = new CompoundStructureLayer
                    (thickness, MaterialFunctionAssignment.Finish2,
                    new ElementId(CompoundStructureLayerInfo.DummyExternalLayersMaterialIds[1]));
                Curve curve = null;
                Curve prevCurve = null;

                // Check for instance.
                if (wall != null)
                {
                    // With a wall instance, the instance width replaces the type width as the
                    // starting thickness for both virtual layers.
                    thickness = wall.Width;
                    widthCur = wall.Width;

                    // External Wall Case.
                    if (CompoundStructureLayerInfo.GetLayerWidthForCurtainWallCallback != null)
                    {
                        thickness = CompoundStructureLayerInfo.GetLayerWidthForCurtainWallCallback(wall,
                            new CompoundStructureLayerInfo(layer, null, thickness, 0.0, false, true, false));
                        widthCur = CompoundStructureLayerInfo.GetLayerWidthForCurtainWallCallback(wall,
                            new CompoundStructureLayerInfo(layerPrev, null, widthCur, 0.0, false, false, false));
                    }
                    // Both layers are rebuilt so that their Width matches the final thicknesses
                    // used for the offsets below.
                    layer = new CompoundStructureLayer(thickness, MaterialFunctionAssignment.Finish2,
                        new ElementId(CompoundStructureLayerInfo.DummyExternalLayersMaterialIds[0]));
                    layerPrev = new CompoundStructureLayer(widthCur,
                        MaterialFunctionAssignment.Finish2,
                        new ElementId(CompoundStructureLayerInfo.DummyExternalLayersMaterialIds[1]));
                    if (wallLc is Line)
                    {
                        // Each virtual layer's center sits half the wall plus half its own
                        // thickness from the location curve, so it touches the wall face. Example:
                        // wall 0.5 and thickness 0.2 put it 0.35 out, spanning 0.25 to 0.45.
                        var dir = wall.Orientation * ((wall.Width / 2) + (thickness / 2));
                        // The last virtual layer is mirrored to the opposite side of the wall by
                        // using the negated Orientation.
                        var dirPrev = wall.Orientation.Negate() * ((wall.Width / 2) + (widthCur / 2));
                        curve = LineUtils.NewLineBound(
                                    CurveUtils.GetEndPoint(wallLc, 0) + dir,
                                    CurveUtils.GetEndPoint(wallLc, 1) + dir);
                        prevCurve = LineUtils.NewLineBound(
                                    CurveUtils.GetEndPoint(wallLc, 0) + dirPrev,
                                    CurveUtils.GetEndPoint(wallLc, 1) + dirPrev);
                    }
                    else
                    {
                        // These are the same offset distances as in the straight case, before any
                        // sign is chosen for the arc.
                        var widthCurve = (wall.Width / 2) + (thickness / 2);
                        var widthCurvePrev = (wall.Width / 2) + (widthCur / 2);
                        var vecToCurveEnd = (wallLc as Arc).GetArcTangetVectorAtPoint(wallLc.GetMiddlePointOfCurve());
                        var crossVec = vecToCurveEnd.CrossProduct(bottomToTop);

                        // Exactly one of the two distances is negated, chosen by the same side
                        // test used for the real layers, so the two offset arcs always land on
                        // opposite sides.
                        if (!crossVec.IsVectorPointingToSide(wall.GetHostObjectNormal(), 0.0))
                        {
                            widthCurve = -widthCurve;
                        }
                        else
                        {
                            widthCurvePrev = -widthCurvePrev;
                        }
                        curve = wallLc.CreateOffset(widthCurve, bottomToTop);
                        prevCurve = wallLc.CreateOffset(widthCurvePrev, bottomToTop);
                    }
                }

                // The first virtual layer is created with widthShift 0, no core flag and
                // isCoreBoundary true.
                var additionalLayer = new CompoundStructureLayerInfo(layer, curve,
                    thickness, 0.0, false, true, false);
                // First layer.
                additionalLayer.LayerIndex = 0;

                // The last virtual layer is created with isCoreBoundary false.
                var additionalLayerPrev = new CompoundStructureLayerInfo(layerPrev, prevCurve,
                    widthCur, 0.0, false, false, false);
                // Last layer.
                additionalLayerPrev.LayerIndex = allLayers.Count;
                // The last layer is appended before the renumbering so that its index is raised
                // with the others.
                allLayers.Add(additionalLayerPrev);

                // Increase all layers.
                allLayers.ForEach(x => x.LayerIndex = x.LayerIndex + 1);

                // Inserted after the renumbering so it keeps index 0, and list positions then
                // match LayerIndex again.
                allLayers.Insert(0, additionalLayer);
            }
        }

        /// <summary>
        /// Check if virtual only layers needed.
        /// </summary>
        /// <param name="hostType">Element host wall type</param>
        /// <returns></returns>
        public static bool IsAdditionalVirtualLayersNeeded(HostObjAttributes hostType)
        {
            // The internal check is the second clause of the external check, so this result always
            // equals IsAdditionalVirtualExternalLayerNeeded.
            return IsAdditionalVirtualExternalLayerNeeded(hostType) || IsAdditionalVirtualInternalLayerNeeded(hostType);
        }

        /// <summary>
        /// Check if virtual only external layer needed.
        /// </summary>
        /// <param name="hostType">Element host wall type</param>
        /// <returns></returns>
        public static bool IsAdditionalVirtualExternalLayerNeeded(HostObjAttributes hostType)
        {
            // An interior wall type is true whenever AddBothVirtualLayersForInternalWalls is set,
            // whatever AddVirtualExternalLayerToExternalWalls says.
            return (hostType.IsExteriorWallType() && AddVirtualExternalLayerToExternalWalls) ||
                (hostType.IsInteriorWallType() && AddBothVirtualLayersForInternalWalls);
        }

        /// <summary>
        /// Check if virtual only internal layer needed.
        /// </summary>
        /// <param name="hostType">Element host wall type</param>
        /// <returns></returns>
        public static bool IsAdditionalVirtualInternalLayerNeeded(HostObjAttributes hostType)
        {
            // Exterior types are never true here, whatever the flags are.
            return (hostType.IsInteriorWallType() && AddBothVirtualLayersForInternalWalls);
        }

        /// <summary>
        /// Detect all layers, that is connected with vertically compound to their previous.
        /// </summary>
        /// <param name="cs">CompoundStructure</param>
        /// <param name="csLayers">List of CompoundStructureLayer</param>
        /// <returns>Dictionary, where key is LayerId, value - is result</returns>
        private static Dictionary<int, bool> LayerIdIsVerticalyCompoundToPrevious(CompoundStructure cs,
            IList<CompoundStructureLayer> csLayers)
        {
            // Holds only true entries. On an exception, the entries found so far are returned.
            var result = new Dictionary<int, bool>(); // LayerId : bool
            try
            {
                var verticalCompoundsRegions = new List<List<int>>();
                // Only segments with Vertical orientation are kept, because they are the
                // boundaries that split a layer's band into regions side by side.
                var segmentIds = cs.GetSegmentIds().ToList();

                // Remove non vertical segments.
                segmentIds.RemoveAll(x => cs.GetSegmentOrientation(x) != RectangularGridSegmentOrientation.Vertical);

                // Get vertical regions.
                foreach (var segmentId in segmentIds)
                {
                    // A vertical segment that borders more than one region marks each of those
                    // regions as part of a vertical compound.
                    var adjacentRegions = cs.GetAdjacentRegions(segmentId).ToList();
                    if (adjacentRegions.Count > 1) verticalCompoundsRegions.Add(adjacentRegions);
                }
                // Remove duplicates.
                verticalCompoundsRegions = verticalCompoundsRegions.Distinct().ToList();


                // Records for every layer whether any of its regions is in a vertical compound. It
                // serves only as the lookup for the previous layer.
                var layerIdisVerticalyCompoundToPrevious = new Dictionary<int, bool>(); // LayerId : bool
                CompoundStructureLayer previousLayer = null;
                foreach (var csLayer in csLayers)
                {
                    var layerRegions = cs.GetRegionsAssociatedToLayer(csLayer.LayerId).ToList();
                    foreach (var verticalRegionId in layerRegions)
                    {
                        // The first region of the layer found in any compound list is enough to
                        // mark the layer.
                        var result1 = verticalCompoundsRegions.Any(x => x.Contains(verticalRegionId));
                        if (result1)
                        {
                            layerIdisVerticalyCompoundToPrevious.Add(csLayer.LayerId, true);
                            // A layer goes into the result only when it and the layer directly
                            // before it are both marked. Example: in A, B, C with only B and C
                            // marked, only C is returned.
                            if (previousLayer != null && layerIdisVerticalyCompoundToPrevious[previousLayer.LayerId])
                            {
                                result.Add(csLayer.LayerId, true);
                            }
                            // The break stops after the first matching region, so the layer's key
                            // is added only once.
                            break;
                        }
                    }
                    // Layers with no compound region get false, so the lookup above always finds
                    // an entry for the previous layer.
                    if (!layerIdisVerticalyCompoundToPrevious.ContainsKey(csLayer.LayerId))
                    {
                        layerIdisVerticalyCompoundToPrevious.Add(csLayer.LayerId, false);
                    }
                    previousLayer = csLayer;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Validate Core Layers of the Wall.
        /// </summary>
        /// <param name="wall">Wall</param>
        /// <param name="message">Message, or empty if Core Layers are valid</param>
        /// <returns>True if Core Layers are valid</returns>
        public static bool ValidateCoreLayers(Wall wall, out string message)
        {
            // The message stays empty only on the true path, or when an exception is caught before
            // any message is set.
            message = "";

            try
            {
                // Uses the same core filtering as GetCoreLayers for walls. Virtual framing layers
                // use the Finish2 function, so they never count as structure layers.
                var coreLayers = GetCoreLayers(wall);
                if (coreLayers != null && coreLayers.Count > 0)
                {
                    // Structure layer.
                    var structLayers = coreLayers.FindAll(
                        x => x.Layer.Function == MaterialFunctionAssignment.Structure);
                    if (structLayers != null && structLayers.Count > 0)
                    {
                        // This is the same test that makes GetCoreLayer return its layer directly,
                        // so a true result means GetCoreLayer returns a non-null layer for the
                        // same wall.
                        if (structLayers.Count == 1)
                            return true;
                        else
                            message = "Found more than 1  structure layer in core boundary of wall.";
                    }
                    else
                    {
                        message = "No structure layer found in core boundary of wall.";
                    }
                }
                else
                {
                    message = "Wall has no core layers.";
                }
            }
            catch { }
            // Reached for every failed check and for any exception.
            return false;
        }

        /// <summary>
        /// Bind layers with parts.
        /// </summary>
        /// <param name="allLayers">All wall Layers.</param>
        /// <param name="parts">Wall parts.</param>
        /// <param name="frameHostBottomToTopDirection">Framing host bottom to top direction.</param>
        /// <returns></returns>
        public static List<Tuple<CompoundStructureLayerInfo, List<Part>>> BindLayersWithParts(this List<CompoundStructureLayerInfo> allLayers,
            List<Part> parts, XYZ frameHostBottomToTopDirection)
        {
            // Gets one tuple per layer in the order of allLayers. A null allLayers, or an
            // exception, yields the tuples built so far.
            var result = new List<Tuple<CompoundStructureLayerInfo, List<Part>>>();
            try
            {
                // Check for circular curve.
                var isCurveLayer = allLayers != null &&
                    allLayers.Any(x => x?.CenterCurve is Arc);
                if (isCurveLayer)
                {
                    // Go through all layers.
                    foreach (var layer in allLayers)
                    {
                        // The tuple is added even when no part matches, so positions stay aligned
                        // with allLayers.
                        var res = new Tuple<CompoundStructureLayerInfo, List<Part>>(
                            layer, new List<Part>());

                        // Get cylindircal face.
                        var face = (layer.CenterCurve as Arc).GetCylindricalFaceOnArc();
                        // If no cylindrical face can be built, the layer keeps an empty part list.
                        if (face != null)
                        {
                            // Go throught all parts.
                            foreach (var part in parts)
                            {
                                // Get part edges.
                                var edges = EdgeExtensionUtils.GetEdgesAsCurves(part, false);
                                // Check if edge intersects cylindrical face.
                                foreach (var line in edges)
                                {
                                    var intersects = line.GetIntersections(face);
                                    if (intersects != null && intersects.Any())
                                    {
                                        // One intersecting edge is enough. The break stops the
                                        // same part from being added twice for this layer, but a
                                        // part can still be bound to several layers.
                                        res.Item2.Add(part);
                                        break;
                                    }
                                }
                            }
                        }
                        result.Add(res);
                    }
                }
                else
                {
                    // Add parts with volume = 0 to separate list.
                    var zeroVolumePart = new List<Part>();

                    // Process parts.
                    var partsWithCentroid = new List<Tuple<Part, XYZ>>();
                    foreach (var part in parts)
                    {
                        var solids = part.GetSolids(true).Where(x => x.Volume > 0.0).ToList();
                        if (solids.Count > 0)
                        {
                            try
                            {
                                // Only the first positive-volume solid's centroid represents the
                                // part.
                                partsWithCentroid.Add(new Tuple<Part, XYZ>(
                                    part, solids[0].ComputeCentroid()));
                            }
                            catch
                            {
                                zeroVolumePart.Add(part);
                            }
                        }
                    }

                    // Check parts for layers.
                    foreach (var layer in allLayers)
                    {
                        // Create horizontal projection plane.
                        var plane = PlaneUtils.NewPlane(
                            frameHostBottomToTopDirection, CurveUtils.GetEndPoint(layer.CenterCurve, 0));

                        var res = new Tuple<CompoundStructureLayerInfo, List<Part>>(
                            layer, new List<Part>());

                        // Go throught all parts.
                        foreach (var part in partsWithCentroid)
                        {
                            var pointCentroidOnPlane = plane.PointProjectionOnPlane(part.Item2);
                            if (pointCentroidOnPlane != null)
                            {
                                // The unbounded line lets parts that lie past the curve's
                                // endpoints still match by their perpendicular distance.
                                var unboundLayerCurve =
                                    LineUtils.MakeLineUnbound(layer.CenterCurve as Line);
                                // A part belongs to the layer when its projected centroid lies
                                // strictly within half the layer width of the layer line. Example:
                                // layer width 0.2 binds a part 0.08 away but not one 0.12 away.
                                if (unboundLayerCurve.GetPointProjected(pointCentroidOnPlane).DistanceTo(
                                    pointCentroidOnPlane) < (layer.Layer.Width / 2))
                                {
                                    // Add part.
                                    res.Item2.Add(part.Item1);
                                }
                            }
                        }

                        // Process part with zero volume.
                        if (zeroVolumePart.Any() && !res.Item2.Any())
                        {
                            var layerVector = layer.CenterCurve.GetVectorOfCurve();
                            // The layer direction crossed with up gives the normal of the vertical
                            // plane that holds the layer curve.
                            var layerNormal = layerVector.CrossProduct(frameHostBottomToTopDirection);
                            var planeOfCurve = layer.CenterCurve.GetCurvePlane(layerNormal);
                            if (planeOfCurve != null)
                            {
                                foreach (var part in parts)
                                {
                                    // Get part edges.
                                    var edges = EdgeExtensionUtils.GetEdgesAsCurves(part, false);
                                    // Check if edge intersects layer curve plane.
                                    foreach (var line in edges)
                                    {
                                        // Any edge crossing that vertical plane binds the whole
                                        // part to the layer.
                                        var intersects = line.CurvePlaneIntersection(planeOfCurve, false);
                                        if (intersects != null)
                                        {
                                            res.Item2.Add(part);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Every layer gets exactly one tuple, in input order, including layers
                        // with no matching parts.
                        result.Add(res);
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Get All Layers of the Floor
        /// </summary>
        /// <param name="floor">Floor</param>
        /// <returns>List of all Layers</returns>
        public static List<CompoundStructureLayerInfo> GetAllLayers( CeilingAndFloor floor)
        {
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                // Layers come from the floor or ceiling type, so instance-specific thickness
                // changes do not enter here.
                var hostType = floor.GetHostObjectType();
                var cs = hostType.GetCompoundStructure();
                // A missing compound structure leaves the list empty.
                if (cs != null)
                {
                    var coreBoundaryFound = false;
                    var isCoreBoundary = true;
                    var sCSLayers = cs.GetLayers();
                    var widthShift = 0.0;

                    if (sCSLayers != null)
                    {
                        var structLayerIndex = cs.StructuralMaterialIndex;
                        var floorOrigin = floor.GetHostObjectOrigin();
                        var vecOfOffet = floor.GetHostObjectNormal();
                        // Total thickness from the type's layers takes the place that the wall
                        // width has in the wall overload.
                        var totalThickness = hostType.GetThicknessFromLayers();
                        var endToStart = floor.GetHostObjectStartToEndDirectionFraming();
                        // The origin is moved half the thickness against the normal, to the middle
                        // of the slab.
                        floorOrigin += vecOfOffet.Negate() * (totalThickness / 2);
                        // The reference line is 20 internal units long, centered on the shifted
                        // origin, and does not depend on the size of the host.
                        Curve curve = LineUtils.NewLineBound(
                            floorOrigin + endToStart * -10.0,
                            floorOrigin + endToStart * 10.0);

                        var idx = 0;
                        foreach (var csl in sCSLayers)
                        {
                            var isCoreLayer = false;
                            if (cs.IsCoreLayer(csl.LayerId))
                            {
                                isCoreLayer = true;
                                coreBoundaryFound = true;
                            }
                            else if (coreBoundaryFound)
                            {
                                isCoreBoundary = false;
                            }
                            else
                            {
                                isCoreBoundary = true;
                            }
                            var width = csl.Width;
                            // Example: thickness 0.4 and layers 0.1 then 0.3 give shifts of 0.15
                            // and -0.05 from the mid-slab line. The first layer therefore sits
                            // just below the origin along the normal.
                            var shift = -0.5 * width - widthShift + (totalThickness / 2);
                            var perpendicularVec = vecOfOffet * shift;
                            var curveNew = LineUtils.NewLineBound(
                                    CurveUtils.GetEndPoint(curve, 0) + perpendicularVec,
                                    CurveUtils.GetEndPoint(curve, 1) + perpendicularVec);

                            // Each info receives the total thickness and its own start distance
                            // widthShift.
                            layers.Add(new CompoundStructureLayerInfo(csl, curveNew, totalThickness,
                                widthShift, isCoreLayer, isCoreBoundary, structLayerIndex == csl.LayerId));
                            layers.Last().LayerIndex = idx++;
                            // Unlike the wall overload, vertical compounds are not considered
                            // here, so every layer advances widthShift by its full width.
                            widthShift += width;
                        }
                    }
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get All Layers of the Roofbase
        /// </summary>
        /// <param name="roofBase">Roofbase</param>
        /// <returns>List of all Layers</returns>
        public static List<CompoundStructureLayerInfo> GetAllLayers(RoofBase roofBase)
        {
            // The same construction as for floors, using the roof type and roof origin.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                var hostType = roofBase.GetHostObjectType();
                var cs = hostType.GetCompoundStructure();
                if (cs != null)
                {
                    var coreBoundaryFound = false;
                    var isCoreBoundary = true;
                    var sCSLayers = cs.GetLayers();
                    var widthShift = 0.0;

                    if (sCSLayers != null)
                    {
                        var structLayerIndex = cs.StructuralMaterialIndex;
                        var roofOrigin = roofBase.GetHostObjectOrigin();
                        var vecOfOffet = roofBase.GetHostObjectNormal();
                        var totalThickness = hostType.GetThicknessFromLayers();
                        var endToStart = roofBase.GetHostObjectStartToEndDirectionFraming();
                        roofOrigin += vecOfOffet.Negate() * (totalThickness / 2);
                        Curve curve = LineUtils.NewLineBound(
                            roofOrigin + endToStart * -10.0,
                            roofOrigin + endToStart * 10.0);

                        // No LayerIndex is assigned in this loop, so entries keep the value set by
                        // the CompoundStructureLayerInfo constructor.
                        foreach (var csl in sCSLayers)
                        {
                            var isCoreLayer = false;
                            if (cs.IsCoreLayer(csl.LayerId))
                            {
                                isCoreLayer = true;
                                coreBoundaryFound = true;
                            }
                            else if (coreBoundaryFound)
                            {
                                isCoreBoundary = false;
                            }
                            else
                            {
                                isCoreBoundary = true;
                            }
                            var width = csl.Width;
                            // Uses the same offset formula as floors, measured along the roof
                            // normal from the mid-thickness line.
                            var shift = -0.5 * width - widthShift + (totalThickness / 2);
                            var perpendicularVec = vecOfOffet * shift;
                            var curveNew = LineUtils.NewLineBound(
                                    CurveUtils.GetEndPoint(curve, 0) + perpendicularVec,
                                    CurveUtils.GetEndPoint(curve, 1) + perpendicularVec);

                            layers.Add(new CompoundStructureLayerInfo(csl, curveNew, totalThickness,
                                widthShift, isCoreLayer, isCoreBoundary, structLayerIndex == csl.LayerId));
                            widthShift += width;
                        }
                    }
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get All Layers
        /// </summary>
        /// <param name="hostType">HostObjAttributes</param>
        /// <returns>List of all Layers</returns>
        public static List<CompoundStructureLayerInfo> GetAllLayers(HostObjAttributes hostType)
        {
            // Type-level layers carry no geometry, so this list can be built without any host
            // instance.
            var layers = new List<CompoundStructureLayerInfo>();
            try
            {
                if (hostType.IsCurtainWall())
                {
                    // Curtain wall types get the dummy list with no wall instance.
                    return CompoundStructureLayerInfo.GetDummyCurtainWallCompoundStructureLayerInfo(
                        hostType as WallType, null);
                }

                var cs = hostType.GetCompoundStructure();
                if (cs != null)
                {
                    var coreBoundaryFound = false;
                    var isCoreBoundary = true;
                    // Declared outside the loop but reset on every iteration, so each layer's core
                    // flag depends only on that layer.
                    var isCoreLayer = false;
                    var sCSLayers = cs.GetLayers();
                    if (sCSLayers != null)
                    {
                        var structLayerIndex = cs.StructuralMaterialIndex;

                        var idx = 0;
                        var widthShift = 0.0;
                        foreach (var csl in sCSLayers)
                        {
                            isCoreLayer = false;
                            if (cs.IsCoreLayer(csl.LayerId))
                            {
                                isCoreLayer = true;
                                coreBoundaryFound = true;
                            }
                            else if (coreBoundaryFound)
                            {
                                isCoreBoundary = false;
                            }
                            else
                            {
                                isCoreBoundary = true;
                            }
                            
                            // A null curve and zero total width mark the entry as type data only.
                            // widthShift still gives each layer's offset from the first face.
                            layers.Add(new CompoundStructureLayerInfo(csl, null, 0.0, widthShift, isCoreLayer,
                                isCoreBoundary, structLayerIndex == csl.LayerId));
                            layers.Last().LayerIndex = idx++;
                            // No vertical-compound adjustment is made at type level, so widthShift
                            // grows by every layer's width.
                            widthShift += csl.Width;
                        }
                        // Add additional layers.
                        AddAdditionalLayer(ref layers, hostType, null, null, null);
                    }
                }
            }
            catch { }
            return layers;
        }

        /// <summary>
        /// Get Core Layer Curve of the Host Element
        /// </summary>
        /// <param name="host">HostObject Element</param>
        /// <returns>Curve</returns>
        public static Curve GetCoreLayerCurve(this HostObject host)
        {
            double width = 0.0;
            // The width output is discarded. The curve is the same one the three-output overload
            // returns.
            return GetCoreLayerCurve(host, out width);
        }

        /// <summary>
        /// Get Core Layer Curve of the Host Element
        /// </summary>
        /// <param name="host">HostObject Element</param>
        /// <param name="width">Core Layer Width</param>
        /// <returns>Curve</returns>
        public static Curve GetCoreLayerCurve(this HostObject host, out double width)
        {
            width = 0.0;
            var isCoreStructure = false;
            // The structure flag is discarded, and the width still comes back through the out
            // parameter.
            return GetCoreLayerCurve(host, out width, out isCoreStructure);
        }

        /// <summary>
        /// Get Core Layer Curve of the Host Element
        /// </summary>
        /// <param name="host">HostObject Element</param>
        /// <param name="width">Core Layer Width</param>
        /// <param name="isCoreStructure">Is easured Core Structure?</param>
        /// <returns>Curve</returns>
        public static Curve GetCoreLayerCurve(this HostObject host, out double width, out bool isCoreStructure)
        {
            // These defaults are what callers see whenever null is returned.
            isCoreStructure = false;
            width = 0.0;

            try
            {
                // Called with both flags false, so several structure layers that lack the
                // structural-material flag, or a core with no structure layer, give null.
                var coreLayer = GetCoreLayer(host);
                if (coreLayer != null)
                {
                    // The width comes from the compound layer itself, not from the host's total
                    // thickness.
                    width = coreLayer.Layer.Width;
                    isCoreStructure = true;
                    // For a wall this is the layer's offset location curve. For a floor or ceiling
                    // it is the 20-unit reference line at the layer's depth.
                    return coreLayer.CenterCurve;
                }
            }
            catch { }
            return null;
        }
    }
}
