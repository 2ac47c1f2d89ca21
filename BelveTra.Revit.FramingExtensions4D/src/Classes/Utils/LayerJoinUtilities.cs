/*
 * Works out how the layers of two walls meeting in a T-join relate to each other, for framing.
 * Each public entry point reads the type configuration of both walls. It then walks the layers of
 * one wall in an order set by the direction of the other wall, and stops at the first core layer
 * whose framing type is Frame or WoodLog. IsGapNeeded turns matching layers into LayerGap points
 * and widths, and GetLayerFromWallByLayerOfOtherWall picks the layer of one wall that pairs with a
 * given layer of the other. IsTjoinNeededForTwithGap decides whether the given layer takes a
 * T-join. Nothing is stored between calls.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class LayerJoinUtilities
    {
        public static bool IsTJoinAllowedWithoutSplits(ConfigurationType ct)
        {
            // ConfigurationType has no Frame member; the main frame configuration is Wood
            // (see ConfigurationTypeUtils.IsMainFrame).
            return (ct == ConfigurationType.Wood || ct == ConfigurationType.WoodLog);
        }

        /// <summary>
        /// Every layer walk in this class uses this as its stop test: a layer inside the core
        /// boundary whose framing type is Frame or WoodLog ends the walk.
        /// </summary>
        public static bool IsTJoinAllowedWithoutSplits(Frame.Layers.FrameLayerType layerType)
        {
            return (layerType == Frame.Layers.FrameLayerType.Frame || layerType == Frame.Layers.FrameLayerType.WoodLog);
        }

        /// <summary>
        /// no transformation and rotation of wall layers are executed in this function,
        /// calling the function caller must do that. for perfomance reasons
        /// </summary>
        public static List<LayerGap> GetGapFromTConnectingWall(HostObject currentWall, HostObject tConnectingWall, CompoundStructureLayerInfo currentWallsLayer, WallAndInteger wai, XYZ bottomToTop)
        {
            var doc = currentWall.Document;

            // This only resolves configurations: the type config of each wall and the config of
            // currentWallsLayer within currentWall's type. They go to IsGapNeeded, and its list is
            // returned as is.
            var tConnectingWallTypeConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(tConnectingWall.GetHostObjectType());
            var currentWallTypeConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(currentWall.GetHostObjectType());
            var currentWallLayerConfig = currentWallTypeConfig.FindInConfig(doc, currentWallsLayer);

            var gaps = IsGapNeeded(
                currentWallsLayer,
                currentWallTypeConfig,
                currentWallLayerConfig,
                currentWall,
                tConnectingWall,
                tConnectingWallTypeConfig,
                wai,
                bottomToTop);

            return gaps;
        }

        /// <summary>
        /// Walks the layers of tConnectingWall and returns the first one whose FramingLayerType
        /// equals that of currentWallsLayer. If the walk passes a core Frame or WoodLog layer
        /// without a match, or nothing matches, it returns the first non-virtual layer in walk
        /// order, or the default when there is none. Any exception returns null.
        /// </summary>
        public static CompoundStructureLayerInfo GetLayerFromWallByLayerOfOtherWall(
            CompoundStructureLayerInfo currentWallsLayer,
            HostObject currentWall,
            HostObject tConnectingWall,
            int joinerWallEnd)
        {
            try
            {
                var doc = tConnectingWall.Document;

                // The config named tConnectingWallTypeConfig is read from currentWall's type and
                // currentWallTypeConfig from tConnectingWall's type. So currentWallsLayer is
                // looked up in its own wall's type, and each walked layer below is looked up in
                // tConnectingWall's type.
                var tConnectingWallTypeConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(currentWall.GetHostObjectType());
                var currentWallTypeConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(tConnectingWall.GetHostObjectType());
                var currentWallLayerConfig = tConnectingWallTypeConfig.FindInConfig(doc, currentWallsLayer);

                Curve lcc = LocationUtils.GetLocationCurveCurve(currentWall);
                XYZ normal = HostObjectUtilities.GetHostObjectNormal(tConnectingWall);

                // This is the direction along currentWall from its joined end to its far end; (end
                // + 1) % 2 gives the opposite end, so end 0 pairs with 1 and end 1 with 0.
                var vector = VectorUtils.GetVector(CurveUtils.GetEndPoint(lcc, joinerWallEnd), CurveUtils.GetEndPoint(lcc, (joinerWallEnd + 1) % 2));

                var isReversed = false;
                // A positive dot product with tConnectingWall's normal keeps the layer list in its
                // GetAllLayers order. Zero or negative reverses it, so the side the walk starts
                // from follows the side currentWall leaves from.
                if (normal.DotProduct(vector) > 0)
                {
                    isReversed = true;
                }

                var layers = HostObjectProfileUtilities.GetAllLayers(tConnectingWall);
                if (!isReversed)
                {
                    layers.Reverse();
                }

                var isGapsBreak = false;

                for (int i = 0; i < layers.Count; i++)
                {
                    var currentLayer = layers[i];
                    var currentHostObjectLayerConfig = currentWallTypeConfig.FindInConfig(doc, currentLayer);

                    // The type match is tested before the core stop, so the core Frame or WoodLog
                    // layer itself can still be returned.
                    var isEqual = currentWallLayerConfig.FramingLayerType == currentHostObjectLayerConfig.FramingLayerType;
                    if (isEqual)
                    {
                        return currentLayer;
                    }

                    isGapsBreak = currentHostObjectLayerConfig.IsInCoreBoundary && IsTJoinAllowedWithoutSplits(currentHostObjectLayerConfig.FramingLayerType);
                    if (isGapsBreak)
                    {
                        break;
                    }
                }

                // This fallback is reached after the core stop or when no layer matched; virtual
                // layers are skipped.
                return layers.FirstOrDefault(x => !x.IsVirtualLayer());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// no transformation and rotation of wall layers are executed in this function,
        /// calling the function caller must do that. for perfomance reasons
        /// </summary>
        public static List<LayerGap> IsGapNeeded(
            CompoundStructureLayerInfo currentWallsLayer,
            Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo currentWallTypeConfig,
            Frame.Layers.HostObjectLayerConfigVM currentWallLayerConfig,
            HostObject currentWall,
            HostObject tConnectingWall,
            Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo tConnectingWallTypeConfig,
            WallAndInteger wai,
            XYZ bottomToTop)
        {
            // Returns one LayerGap per tConnectingWall layer whose FramingLayerType first matches
            // a currentWall layer lying further along the walk than currentWallsLayer. If
            // currentWallsLayer is never reached, the list stays empty.
            List<LayerGap> layerGaps = new List<LayerGap>();

            var isAnythingFoundBefore = false;
            try
            {
                var doc = tConnectingWall.Document;

                // Orientation works as in GetLayerFromWallByLayerOfOtherWall with the roles
                // swapped. The direction runs along tConnectingWall from its wai._wall0End end,
                // and currentWall's layers are reversed unless that direction has a positive dot
                // product with currentWall's normal.
                Curve lcc = LocationUtils.GetLocationCurveCurve(tConnectingWall);
                XYZ normal = HostObjectUtilities.GetHostObjectNormal(currentWall);
                XYZ vector = VectorUtils.GetVector(CurveUtils.GetEndPoint(lcc, wai._wall0End), CurveUtils.GetEndPoint(lcc, (wai._wall0End + 1) % 2));

                var isReversed = false;
                if (normal.DotProduct(vector) > 0)
                {
                    isReversed = true;
                }

                var layers = HostObjectProfileUtilities.GetAllLayers(currentWall);
                if (!isReversed)
                {
                    layers.Reverse();
                }

                var isGapsBreak = false;

                // Example: walk [A, B, core Frame] with currentWallsLayer = A (i = 0). A T-wall
                // layer typed like B matches at j = 1 > 0 and gets a gap, and one typed like A
                // matches at j = 0 and gets none. One of type Frame matches the core layer at j =
                // 2 and gets a gap, because the type test runs before the core stop.
                for (int i = 0; i < layers.Count; i++)
                {
                    var currentLayer = layers[i];
                    // The layer is located with LayerComparer.IsEqual, while T-wall layers are
                    // paired below by FramingLayerType alone.
                    var isEqual = Frame.Layers.LayerComparer.IsEqual(doc, currentLayer, currentWallsLayer);
                    var currentHostObjectLayerConfig = currentWallTypeConfig.FindInConfig(doc, currentLayer);

                    // A core Frame or WoodLog layer ends the walk with no gaps. It is tested
                    // before the match, so a currentWallsLayer that is itself such a layer also
                    // gives none.
                    isGapsBreak = currentHostObjectLayerConfig.IsInCoreBoundary && IsTJoinAllowedWithoutSplits(currentHostObjectLayerConfig.FramingLayerType);
                    if (isGapsBreak)
                    {
                        break;
                    }

                    if (isEqual)
                    {
                        // Every tConnectingWall layer is tried, in GetAllLayers order with no
                        // reversal, against currentWall's walk from its start.
                        var tConnectingWallLayers = HostObjectProfileUtilities.GetAllLayers(tConnectingWall);
                        for (int k = 0; k < tConnectingWallLayers.Count; k++)
                        {
                            var currentTConnectingWallLayer = tConnectingWallLayers[k];
                            var currentTConnectigWallLayerConfig = tConnectingWallTypeConfig.FindInConfig(doc, currentTConnectingWallLayer);

                            var isGapNeeded = false;
                            for (int j = 0; j < layers.Count; j++)
                            {
                                var currentLayerComparrisonLayer = layers[j];
                                var currentLayerComparrisontHostObjectLayerConfig = currentWallTypeConfig.FindInConfig(doc, currentLayerComparrisonLayer);

                                isGapsBreak = currentHostObjectLayerConfig.IsInCoreBoundary && IsTJoinAllowedWithoutSplits(currentHostObjectLayerConfig.FramingLayerType);
                                if (isGapsBreak)
                                {
                                    break;
                                }

                                var isAnyTypeEqual = currentTConnectigWallLayerConfig.FramingLayerType == currentLayerComparrisontHostObjectLayerConfig.FramingLayerType;
                                if (isAnyTypeEqual)
                                {
                                    // Only a first match further along than currentWallsLayer
                                    // needs a gap; later matches for the same T-wall layer are not
                                    // examined.
                                    if (j > i)
                                    {
                                        isGapNeeded = true;
                                    }
                                    break;
                                }

                                // A non-matching core Frame or WoodLog layer of currentWall ends
                                // this search, so layers beyond it never produce a gap.
                                isGapsBreak = currentLayerComparrisontHostObjectLayerConfig.IsInCoreBoundary && IsTJoinAllowedWithoutSplits(currentLayerComparrisontHostObjectLayerConfig.FramingLayerType);
                                if (isGapsBreak)
                                {
                                    break;
                                }
                            }

                            if (isGapNeeded)
                            {
                                // Both center lines are projected onto one plane built from
                                // bottomToTop and the start of currentLayer's center curve, so
                                // that they can intersect. Passing 100 for each end lengthens them
                                // so they still meet when the layer lines stop short of each
                                // other.
                                Plane loc_plane = PlaneUtils.NewPlane(bottomToTop, CurveUtils.GetEndPoint(currentLayer.CenterCurve, 0));

                                Line lh = ProjectionUtils.LineProjectationOnPlane(loc_plane, currentLayer.CenterCurve as Line);//OriginCenterLine
                                Line lt = ProjectionUtils.LineProjectationOnPlane(loc_plane, currentTConnectingWallLayer.CenterCurve as Line);//LayerOfMainCurve
                                lh = LineUtils.LengthenLine(lh, 100, 100);
                                lt = LineUtils.LengthenLine(lt, 100, 100);

                                XYZ newJoinPoint = IntersectionUtils.GetCurvesIntersectionPoint(lh, lt);

                                // A null point, such as from lines that do not meet, adds no gap
                                // for this layer.
                                if (!(newJoinPoint is null))
                                {
                                    LayerGap layerGap = new LayerGap();
                                    layerGap.MidPoint = newJoinPoint;
                                    // The gap is placed at the intersection and is as wide as the
                                    // T-wall layer.
                                    layerGap.Width = currentTConnectingWallLayer.Layer.Width;
                                    layerGaps.Add(layerGap);
                                }
                            }
                        }
                        // Only the first layer equal to currentWallsLayer is processed.
                        break;
                    }
                } //for
            }
            catch { }

            // After an exception, the gaps gathered up to that point are still returned.
            return layerGaps;
        }

        /// <summary>
        /// Resolves both type configs and the config of currentWallsLayer within currentWall's
        /// type, then returns the private overload's answer.
        /// </summary>
        public static bool IsTjoinNeededForTwithGap(
            HostObject currentWall,
            HostObject tConnectingWall,
            CompoundStructureLayerInfo currentWallsLayer,
            WallAndInteger wai,
            XYZ bottomToTop)
        {
            var doc = currentWall.Document;

            var tConnectingWallTypeConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(tConnectingWall.GetHostObjectType());
            var currentWallTypeConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(currentWall.GetHostObjectType());
            var currentWallLayerConfig = currentWallTypeConfig.FindInConfig(doc, currentWallsLayer);

            var res = IsTjoinNeededForTwithGap(
                currentWallsLayer,
                currentWallTypeConfig,
                currentWallLayerConfig,
                currentWall,
                tConnectingWall,
                tConnectingWallTypeConfig,
                wai,
                bottomToTop);

            return res;
        }

        /// <summary>
        /// True when currentWallsLayer is a Frame, WoodLog or secondary frame layer and is the first
        /// layer in walk order that is not sheathing, paneling, siding or OtherMaterial. A
        /// sheathing-like layer, exceptions and a layer that is never reached give false.
        /// </summary>
        private static bool IsTjoinNeededForTwithGap(
            CompoundStructureLayerInfo currentWallsLayer,
            Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo currentWallTypeConfig,
            Frame.Layers.HostObjectLayerConfigVM currentWallLayerConfig,
            HostObject currentWall,
            HostObject tConnectingWall,
            Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo tConnectingWallTypeConfig,
            WallAndInteger wai,
            XYZ bottomToTop)
        {

            // This value never changes. Every true comes from the return inside the loop, so an
            // exception or a walk that ends without a decision gives false.
            var isTnnerTypeWallMachingGapType = false;
            try
            {
                var doc = tConnectingWall.Document;

                Curve lcc = LocationUtils.GetLocationCurveCurve(tConnectingWall);
                XYZ normal = HostObjectUtilities.GetHostObjectNormal(currentWall);
                XYZ vector = VectorUtils.GetVector(CurveUtils.GetEndPoint(lcc, wai._wall0End), CurveUtils.GetEndPoint(lcc, (wai._wall0End + 1) % 2));

                var isReversed = false;
                if (normal.DotProduct(vector) > 0)
                {
                    isReversed = true;
                }

                // Layers are ordered exactly as in IsGapNeeded, so both methods walk currentWall's
                // layers in the same order.
                var layers = HostObjectProfileUtilities.GetAllLayers(currentWall);
                if (!isReversed)
                {
                    layers.Reverse();
                }

                var isGapsBreak = false;

                // Example: in walk [S, F] with S sheathing-like and F Frame, currentWallsLayer = F
                // steps over S and returns true, while currentWallsLayer = S returns false at
                // once. In walk [F, X] with currentWallsLayer = X, F breaks the loop before X is
                // reached, so the result is false.
                for (int i = 0; i < layers.Count; i++)
                {
                    var currentLayer = layers[i];
                    var isMatchesCurrentLayer = Frame.Layers.LayerComparer.IsEqual(doc, currentLayer, currentWallsLayer);
                    var currentHostObjectLayerConfig = currentWallTypeConfig.FindInConfig(doc, currentLayer);
                    // True when the layer is NOT sheathing, paneling, siding or OtherMaterial.
                    var isNotTypeOfSheathingOrPaneling = !currentHostObjectLayerConfig.FramingLayerType.IsSheathingOrPaneling() &&
                                                      !currentHostObjectLayerConfig.FramingLayerType.IsSiding() &&
                                                      currentHostObjectLayerConfig.FramingLayerType != Frame.Layers.FrameLayerType.OtherMaterial;

                    isGapsBreak = currentHostObjectLayerConfig.IsInCoreBoundary && IsTJoinAllowedWithoutSplits(currentHostObjectLayerConfig.FramingLayerType);
                    // && binds tighter than ||. So the loop breaks on a non-matching layer that is
                    // a core Frame or WoodLog layer or is not sheathing-like, and other
                    // non-matching sheathing-like layers are stepped over.
                    if (isGapsBreak && !isMatchesCurrentLayer || isNotTypeOfSheathingOrPaneling && !isMatchesCurrentLayer)
                    {
                        break;
                    }

                    // A matching sheathing-like layer never takes this join.
                    if (isMatchesCurrentLayer && !isNotTypeOfSheathingOrPaneling)
                    {
                        return false;
                    }

                    // Reached only for a matching layer that is not sheathing-like; of these, only
                    // Frame, WoodLog and secondary frame layers go on to return true.
                    if (isMatchesCurrentLayer &&
                        !IsTJoinAllowedWithoutSplits(currentHostObjectLayerConfig.FramingLayerType) &&
                        !currentHostObjectLayerConfig.FramingLayerType.IsSecomdaryFrame()
                        )
                    {
                        return false;
                    }

                    if (isMatchesCurrentLayer & isNotTypeOfSheathingOrPaneling)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return isTnnerTypeWallMachingGapType;
        }
    }
}
