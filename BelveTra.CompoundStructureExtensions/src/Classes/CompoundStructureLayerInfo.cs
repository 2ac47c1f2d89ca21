/*
 * Describes one layer of a wall's compound structure: the Revit layer, the curve along its middle,
 * and the layer's flags and distances. For curtain walls, which have no real layers, it builds
 * eight placeholder layers tagged with sentinel material ids. Their widths and offset curves come
 * from two optional static callbacks, so those callbacks must be assigned before
 * GetDummyCurtainWallCompoundStructureLayerInfo is called if real widths are wanted. The IsDummy
 * and IsVirtual checks let callers recognise these placeholder layers by material id.
 * GetExteriorCurve and GetInteriorCurve derive the layer's two faces from CenterCurve and
 * Layer.Width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.CompoundStructureExtensions.Classes
{
    public class CompoundStructureLayerInfo
    {
        /// <summary>
        /// Returns the width of one placeholder curtain-wall layer for a wall. While null, the
        /// placeholder layers keep zero width and every curve stays on the wall's location line.
        /// </summary>
        static public Func<HostObject, CompoundStructureLayerInfo, double> GetLayerWidthForCurtainWallCallback = null;
        /// <summary>
        /// When it returns true for the wall type, the curtain-wall layout centres the core layer
        /// on the location line instead of the exterior grid layer.
        /// </summary>
        static public Func<HostObjAttributes, bool> GetCurtainWallCenterLineGoesThroughCoreLayerCallback = null;
        /// <summary>
        /// Eight sentinel material ids, one for each placeholder curtain-wall layer.
        /// GetDummyCurtainWallCompoundStructureLayerInfo picks them by index, so reordering this
        /// list changes which layer gets which id.
        /// </summary>
        static public List<int> DummyLayerMaterialIds = new List<int> { -99887755, -99887766, -99887777, -99887788,
                                                                        -99887799, -99887700, -99887711, -99887722};
        /// <summary>
        /// Index 0 marks an additional external virtual layer and index 1 an additional internal
        /// one, as read by the two IsAdditional methods.
        /// </summary>
        static public List<int> DummyExternalLayersMaterialIds = new List<int> { -18181818, -19191919 };

        [System.Xml.Serialization.XmlIgnore]
        public int LayerIndexByLayer
        {
            // Falls back to the Revit layer id only while LayerIndex is still the unset value -1.
            // An explicit index, such as the 0 to 7 given to curtain-wall placeholders, takes
            // priority.
            get
            {
                // An exception while reading Layer.LayerId is swallowed, and the getter then
                // returns LayerIndex, which is -1.
                try
                {
                    if (LayerIndex == -1 && Layer != null) 
                        return this.Layer.LayerId;
                }
                catch { }

                return LayerIndex;
            }
        }

        public string FrameLayerType = "";

        
        
        /// <summary>
        /// Get-only, so it is fixed by the constructor's optional last argument.
        /// </summary>
        public bool IsStructuralMaterialIndexInCoreBoundary { get; }

        [System.Xml.Serialization.XmlIgnore]
        public int LayerIndex = -1;
        public CompoundStructureLayer Layer { get; set; }
        public Curve CenterCurve { get; set; }

        public bool IsInCoreBoundary { get; set; } = false;
        
        public bool IsExteriorFromCore { get; set; } = false;
        
        public double WallThickness { get; set; }
        public double DistanceFromExternalToCenter { get; set; }
        public double DistanceFromInternalToCenter { get; set; }

        /// <summary>
        /// The interior distance is derived as the wall width minus the exterior distance. For
        /// example, a wallWidth of 0.3 and a distanceFromExternal of 0.1 give 0.2.
        /// isPreCoreBoundary is stored as IsExteriorFromCore.
        /// </summary>
        public CompoundStructureLayerInfo(CompoundStructureLayer layer, Curve centerCurve, double wallWidth,
                                                double distanceFromExternal, bool isInCoreBoundary, bool isPreCoreBoundary, bool isStructuralMaterialIndexInCoreBoundary = false)
        {
            Layer = layer;
            CenterCurve = centerCurve;
            WallThickness = wallWidth;
            DistanceFromExternalToCenter = distanceFromExternal;
            DistanceFromInternalToCenter = wallWidth - distanceFromExternal;
            IsInCoreBoundary = isInCoreBoundary;
            IsExteriorFromCore = isPreCoreBoundary;
            IsStructuralMaterialIndexInCoreBoundary = isStructuralMaterialIndexInCoreBoundary;
        }

        /// <summary>
        /// Returns an empty string when there is no layer, when the material id is invalid, when
        /// the element found is not a Material, or when the lookup throws.
        /// </summary>
        public string GetMaterialName(Document doc)
        {
            try
            {
                if (Layer != null && Layer.MaterialId != ElementId.InvalidElementId)
                {
                    var material = ElementUtils.CollectorUtils.GetElement(doc, Layer.MaterialId) as Material;
                    if (material != null)
                        return material.Name;
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// wt must not be null, because its Width is read even when w is null. Without a wall, the
        /// eight layers are still returned with null curves.
        /// </summary>
        static public List<CompoundStructureLayerInfo> GetDummyCurtainWallCompoundStructureLayerInfo(WallType wt, Wall w)
        {
            List<CompoundStructureLayerInfo> listOfLayers = new List<CompoundStructureLayerInfo>();

            Curve wallCenterLine = null;

            Curve curveExt2GridAndMullion = null;
            Curve curveExt2AdditionalMullion = null;
            Curve curveExt2Mullion = null;
            Curve curveExt2Grid = null;
            Curve curveExt2Panel = null;
            Curve curveCoreBoundaryInt = null;
            Curve curveInt2Panel = null;
            Curve curveInt2GridAndMullion = null;
            XYZ wallExtNormal = null;

            if (w != null)
            {
                // Every curve starts on the location line. This is the result when no width
                // callback is set.
                wallCenterLine = LocationUtils.GetLocationCurveCurve(w);
                wallExtNormal = ElementUtils.HostObjectUtilities.GetHostObjectNormal(w);

                curveExt2GridAndMullion = wallCenterLine;
                curveExt2AdditionalMullion = wallCenterLine;
                curveExt2Mullion = wallCenterLine;
                curveExt2Grid = wallCenterLine;
                curveExt2Panel = wallCenterLine;
                curveCoreBoundaryInt = wallCenterLine;
                curveInt2Panel = wallCenterLine;
                curveInt2GridAndMullion = wallCenterLine;
            }

            double wallThickness = wt.Width;

            // The first set of placeholder layers is built with zero width. Its only use is to be
            // passed to the width callback, which receives each layer's function and sentinel
            // material id.
            wallThickness = 0;

            CompoundStructureLayerInfo extAdditionalMullionLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Finish2, new ElementId(DummyLayerMaterialIds[4])),
                                                curveExt2AdditionalMullion, 0, 0,
                                                false, true);

            CompoundStructureLayerInfo extMullionLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Finish1, new ElementId(DummyLayerMaterialIds[3])),
                                                curveExt2Mullion, 0, 0,
                                                false, true);

            CompoundStructureLayerInfo extGridAndMullionLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Membrane, new ElementId(DummyLayerMaterialIds[6])),
                                                curveExt2GridAndMullion, 0, 0,
                                                false, true);

            CompoundStructureLayerInfo extGridLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Substrate, new ElementId(DummyLayerMaterialIds[0])),
                                                curveExt2Grid, 0, 0,
                                                false, true);

            CompoundStructureLayerInfo panelLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Insulation, new ElementId(DummyLayerMaterialIds[5])),
                                                curveExt2Panel, 0, 0,
                                                false, true);

            // This is the only placeholder flagged as in the core boundary, and the only one with
            // the structural flag set. All the others pass isPreCoreBoundary as true.
            CompoundStructureLayerInfo internalCoreBoundaryLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Structure, new ElementId(DummyLayerMaterialIds[1])),
                                                curveCoreBoundaryInt, 0, 0,
                                                true, false, true);

            CompoundStructureLayerInfo intMullionLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Finish1, new ElementId(DummyLayerMaterialIds[7])),
                                               curveInt2Panel, 0, 0,
                                               false, true);

            CompoundStructureLayerInfo intAdditionalMullionLayer =
                new CompoundStructureLayerInfo(new CompoundStructureLayer(wallThickness, MaterialFunctionAssignment.Finish2, new ElementId(DummyLayerMaterialIds[2])),
                                               curveInt2GridAndMullion, 0, 0,
                                               false, true);

            // Both the wall and the callback are needed. Otherwise the zero-width placeholders
            // built above are the ones returned.
            if (w != null && GetLayerWidthForCurtainWallCallback != null)
            {
                double widthExtMullion = GetLayerWidthForCurtainWallCallback(w, extMullionLayer);
                double widthExtAdditionalMullion = GetLayerWidthForCurtainWallCallback(w, extAdditionalMullionLayer);
                double widthExtGridAndMullion = GetLayerWidthForCurtainWallCallback(w, extGridAndMullionLayer);
                double widthExtGrid = GetLayerWidthForCurtainWallCallback(w, extGridLayer);

                double widthPanel = GetLayerWidthForCurtainWallCallback(w, panelLayer);
                double widthCoreBoundaryInt = GetLayerWidthForCurtainWallCallback(w, internalCoreBoundaryLayer);

                double widthIntMullion = GetLayerWidthForCurtainWallCallback(w, intMullionLayer);
                double widthIntAdditionalMullion = GetLayerWidthForCurtainWallCallback(w, intAdditionalMullionLayer);

                // In the default layout the exterior grid layer is centred on the location line,
                // so half its width is where the stacking starts on each side.
                double intWallThickness = widthExtGrid;

                // Exterior layers are stacked outward along wallExtNormal, each curve sitting at
                // the middle of its layer. For example, with grid 0.2, grid-and-mullion 0.1,
                // mullion 0.3 and additional mullion 0.05, this offset is 0.1 + 0.1 + 0.3 + 0.025
                // = 0.525.
                curveExt2AdditionalMullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthExtGridAndMullion + widthExtMullion + widthExtAdditionalMullion / 2)));
                curveExt2Mullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthExtGridAndMullion + widthExtMullion / 2)));
                curveExt2GridAndMullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthExtGridAndMullion / 2)));
                curveExt2Grid = wallCenterLine;
                // Panel, core and interior layers are stacked the other way, along the negated
                // normal. For example, with grid 0.2 and panel 0.4 the panel curve sits at 0.1 +
                // 0.2 = 0.3 on the interior side.
                curveExt2Panel = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal.Negate() * (intWallThickness / 2 + widthPanel / 2)));
                curveCoreBoundaryInt = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal.Negate() * (intWallThickness / 2 + widthPanel + widthCoreBoundaryInt / 2)));
                curveInt2Panel = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal.Negate() * (intWallThickness / 2 + widthPanel + widthCoreBoundaryInt + widthIntMullion / 2)));
                curveInt2GridAndMullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal.Negate() * (intWallThickness / 2 + widthPanel + widthCoreBoundaryInt + widthIntMullion + widthIntAdditionalMullion / 2)));

                // Here the core layer is centred instead. The panel and the exterior grid layers
                // move to the exterior side, stacked outward from half the core width, and the
                // interior mullion layers stack inward from it.
                if (GetCurtainWallCenterLineGoesThroughCoreLayerCallback != null && GetCurtainWallCenterLineGoesThroughCoreLayerCallback(wt))
                {
                    intWallThickness = widthCoreBoundaryInt;

                    // For example, with core 0.2, panel 0.4, grid 0.2, grid-and-mullion 0.1,
                    // mullion 0.3 and additional mullion 0.05, the offset is 0.1 + 0.4 + 0.2 + 0.1
                    // + 0.3 + 0.025 = 1.125.
                    curveExt2AdditionalMullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthPanel + widthExtGrid + widthExtGridAndMullion + widthExtMullion + widthExtAdditionalMullion / 2)));
                    curveExt2Mullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthPanel + widthExtGrid + widthExtGridAndMullion + widthExtMullion / 2)));
                    curveExt2GridAndMullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthPanel + widthExtGrid + widthExtGridAndMullion / 2)));
                    curveExt2Grid = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthPanel + widthExtGrid / 2)));
                    curveExt2Panel = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal * (intWallThickness / 2 + widthPanel / 2)));
                    curveCoreBoundaryInt = wallCenterLine;
                    curveInt2Panel = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal.Negate() * (intWallThickness / 2 + widthIntMullion / 2)));
                    curveInt2GridAndMullion = wallCenterLine.CreateTransformed(Transform.CreateTranslation(wallExtNormal.Negate() * (intWallThickness / 2 + widthIntMullion + widthIntAdditionalMullion / 2)));
                }

                // The placeholders are rebuilt with the widths from the callback and the shifted
                // curves. The distances stay 0, so DistanceFromInternalToCenter is also 0.
                extAdditionalMullionLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthExtAdditionalMullion, MaterialFunctionAssignment.Finish2, new ElementId(DummyLayerMaterialIds[4])),
                                                    curveExt2AdditionalMullion, 0, 0,
                                                    false, true);

                extMullionLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthExtMullion, MaterialFunctionAssignment.Finish1, new ElementId(DummyLayerMaterialIds[3])),
                                                    curveExt2Mullion, 0, 0,
                                                    false, true);

                extGridAndMullionLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthExtGridAndMullion, MaterialFunctionAssignment.Membrane, new ElementId(DummyLayerMaterialIds[6])),
                                                    curveExt2GridAndMullion, 0, 0,
                                                    false, true);

                extGridLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthExtGrid, MaterialFunctionAssignment.Substrate, new ElementId(DummyLayerMaterialIds[0])),
                                                    curveExt2Grid, 0, 0,
                                                    false, true);

                panelLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthPanel, MaterialFunctionAssignment.Insulation, new ElementId(DummyLayerMaterialIds[5])),
                                                    curveExt2Panel, 0, 0,
                                                    false, true);

                internalCoreBoundaryLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthCoreBoundaryInt, MaterialFunctionAssignment.Structure, new ElementId(DummyLayerMaterialIds[1])),
                                                    curveCoreBoundaryInt, 0, 0,
                                                    true, false, true);

                intMullionLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthIntMullion, MaterialFunctionAssignment.Finish1, new ElementId(DummyLayerMaterialIds[7])),
                                                   curveInt2Panel, 0, 0,
                                                   false, true);

                intAdditionalMullionLayer =
                    new CompoundStructureLayerInfo(new CompoundStructureLayer(widthIntAdditionalMullion, MaterialFunctionAssignment.Finish2, new ElementId(DummyLayerMaterialIds[2])),
                                                   curveInt2GridAndMullion, 0, 0,
                                                   false, true);
            }

            // Indices 0 to 7 run from the outermost exterior layer to the innermost interior
            // layer, in the same order as the list. Because they are not -1, LayerIndexByLayer
            // returns them instead of Layer.LayerId.
            extAdditionalMullionLayer.LayerIndex = 0;
            extMullionLayer.LayerIndex = 1;
            extGridAndMullionLayer.LayerIndex = 2;
            extGridLayer.LayerIndex = 3;
            panelLayer.LayerIndex = 4;
            internalCoreBoundaryLayer.LayerIndex = 5;
            intMullionLayer.LayerIndex = 6;
            intAdditionalMullionLayer.LayerIndex = 7;

            listOfLayers.Add(extAdditionalMullionLayer);
            listOfLayers.Add(extMullionLayer);
            listOfLayers.Add(extGridAndMullionLayer);
            listOfLayers.Add(extGridLayer);
            listOfLayers.Add(panelLayer);
            listOfLayers.Add(internalCoreBoundaryLayer);
            listOfLayers.Add(intMullionLayer);
            listOfLayers.Add(intAdditionalMullionLayer);

            return listOfLayers;
        }

        /// <summary>
        /// A null id gives false. Otherwise the id's integer value is matched against the eight
        /// curtain-wall sentinels.
        /// </summary>
        static public bool IsDummyCurtainWallLayerMaterialId(ElementId id)
        {
            return id != null && DummyLayerMaterialIds.Contains(id.IntegerValue);
        }

        /// <summary>
        /// A null id gives false. Otherwise the id's integer value is matched against the two
        /// external virtual-layer sentinels.
        /// </summary>
        static public bool IsDummyExternalLayersMaterialId(ElementId id)
        {
            return id != null && DummyExternalLayersMaterialIds.Contains(id.IntegerValue);
        }

        /// <summary>
        /// Returns null if the centre curve, the orientation or the layer is missing. A Line is
        /// moved by half the layer width along wallOrientation; for example, a width of 0.2 moves
        /// it by 0.1.
        /// </summary>
        public Curve GetExteriorCurve(XYZ wallOrientation)
        {
            if (CenterCurve != null && wallOrientation != null && Layer != null)
            {
                if (CenterCurve is Line)
                {
                    Transform t = Transform.CreateTranslation(wallOrientation * Layer.Width / 2);
                    return CenterCurve.CreateTransformed(t);
                }
                else
                {
                    // Other curves are offset by half the width, using as reference vector the
                    // cross product of the orientation and the curve's vector.
                    XYZ normal = VectorUtils.GetVectorOfCurve(CenterCurve);
                    XYZ extNormal = VectorUtils.GetCrossProduct(wallOrientation, normal).Normalize();
                    return CenterCurve.CreateOffset(Layer.Width / 2, extNormal);
                }
            }

            return null;
        }

        /// <summary>
        /// Mirrors GetExteriorCurve with the orientation negated, so the face lies half a width on
        /// the opposite side of the centre curve.
        /// </summary>
        public Curve GetInteriorCurve(XYZ wallOrientation)
        {
            if (CenterCurve != null && wallOrientation != null && Layer != null)
            {
                if (CenterCurve is Line)
                {
                    Transform t = Transform.CreateTranslation(wallOrientation.Negate() * Layer.Width / 2);
                    return CenterCurve.CreateTransformed(t);
                }
                else
                {
                    XYZ normal = VectorUtils.GetVectorOfCurve(CenterCurve);
                    XYZ extNormal = VectorUtils.GetCrossProduct(wallOrientation.Negate(), normal).Normalize();
                    return CenterCurve.CreateOffset(Layer.Width / 2, extNormal);
                }
            }

            return null;
        }

        /// <summary>
        /// True for either of the two external virtual-layer sentinels, but not for the eight
        /// curtain-wall placeholders.
        /// </summary>
        public bool IsVirtualLayer()
        {
            return Layer != null && IsDummyExternalLayersMaterialId(Layer.MaterialId);
        }

        public bool IsAdditionalInternalVirtualLayer()
        {
            // Matches only index 1 of DummyExternalLayersMaterialIds.
            return Layer != null && DummyExternalLayersMaterialIds[1] == this.Layer.MaterialId.IntegerValue;
        }

        public bool IsAdditionalExternalVirtualLayer()
        {
            // Matches only index 0 of DummyExternalLayersMaterialIds.
            return Layer != null && DummyExternalLayersMaterialIds[0] == this.Layer.MaterialId.IntegerValue;
        }

        /// <summary>
        /// Two infos count as equal when layer id, layer function and both virtual-layer flags
        /// match. Width, curves and distances are not compared. If either side or either Layer is
        /// null, the result is false.
        /// </summary>
        public bool EqualsTo(CompoundStructureLayerInfo other)
        {
            if (other != null && Layer != null && other.Layer != null)
            {
                return Layer.LayerId == other.Layer.LayerId &&
                       Layer.Function == other.Layer.Function &&
                       IsAdditionalExternalVirtualLayer() == other.IsAdditionalExternalVirtualLayer() &&
                       IsAdditionalInternalVirtualLayer() == other.IsAdditionalInternalVirtualLayer();
            }
            return false;
        }
    }
}
