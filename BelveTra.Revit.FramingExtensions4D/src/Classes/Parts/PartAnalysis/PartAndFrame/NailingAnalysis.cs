/*
 * Finds nailing lines for the parts of one compound-structure layer of a framing host, and can
 * draw them. InitData works out which frame the parts are nailed to, the layer's parts, that
 * frame's beams, the outward normal and an offset distance. Export passes these to a
 * NailingAnalysisEngine, which is built from the stored configuration and a beam filter bound to
 * that frame, and then tags each result with the frame. DrawNailingLines runs Export without
 * sheeting layers and draws the sorted curves of each result. Exceptions inside Export or drawing
 * are caught, so they give an empty list or stop the drawing.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    public class NailingAnalysis
    {
        /// <summary>
        /// Rebuilt on every Export call because its beam filter is bound to that call's closest
        /// frame; between calls it keeps the last engine built.
        /// </summary>
        NailingAnalysisEngine _analysisEngine;

        /// <summary>
        /// Passed unchanged to every engine that Export builds.
        /// </summary>
        readonly CurrentCncNailingConfiguration _currentConfig;

        #region Constructor

        public NailingAnalysis(CurrentCncNailingConfiguration currentConfig)
        {
            _currentConfig = currentConfig;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Passes null sheeting layers, so the frame is chosen by SheatingPartManagerBase; an
        /// exception stops drawing but leaves curves already drawn in the document.
        /// </summary>
        public void DrawNailingLines(FramingHost frameHost, CompoundStructureLayerInfo partLayer)
        {
            try
            {
                var nailingInfoList = Export(frameHost, partLayer, null);

                foreach (var nailingInfo in nailingInfoList)
                {
                    var nailingsCurvesSorted = CncNailingCalculator.GetNailingCurvesSorted(nailingInfo, frameHost);

                    foreach (var nailingCurve in nailingsCurvesSorted)
                    {
                        DrawUtils.DrawCurve(frameHost.Document, nailingCurve.C);
                    }

                    // Regenerating after each part's curves lets them appear one part at a time; a
                    // final refresh follows the loop.
                    frameHost.Document.RegenerateWithRefreshActiveView();
                }

                frameHost.Document.RefreshActiveView();
            }
            #region Catch

            catch (Exception e)
            {
            }

            #endregion
        }

        /// <summary>
        /// Works in a fixed order: InitData, then the filter and engine for the found frame, then
        /// part removal, then the engine's export.
        /// </summary>
        public List<PartNailingInfo> Export(FramingHost frameHost,
                                            CompoundStructureLayerInfo partLayer,
                                            List<HostObjectLayerConfigVM> sheetingLayersVm,
                                            List<ElementId> filteredOutLayerPartsIds = null)
        {
            var nailingInfoByFilteredParts = new List<PartNailingInfo>();

            try
            {
                var outwardNormal = InitData(frameHost, partLayer, sheetingLayersVm,
                                             out var closestFrameToSplitBy, out var layerParts,
                                             out var allBeams, out var distanceFromPartOuterFaceToFramingLayerOuterFace);

                var filter = new NailingFilterForFraming(closestFrameToSplitBy, frameHost.Document);
                _analysisEngine = new NailingAnalysisEngine(_currentConfig,
                                                            filter.FilterBeamsUnderPart);

                // Drops parts whose Id appears in filteredOutLayerPartsIds before analysis; a null
                // or empty list keeps every part.
                if (!CollectionUtils.IsNullOrEmptyIList(filteredOutLayerPartsIds))
                {
                    layerParts.RemoveAll(part => filteredOutLayerPartsIds.Any(id => part.Id == id));
                }

                var nailingInfoList = _analysisEngine.Export(frameHost, layerParts, allBeams,
                                                             distanceFromPartOuterFaceToFramingLayerOuterFace,
                                                             outwardNormal);

                if (!CollectionUtils.IsNullOrEmptyIList(nailingInfoList))
                {
                    // Each result records the frame it was nailed to, so callers can tell which
                    // frame the nails go into.
                    nailingInfoList.ForEach(x => x.PartNailedToFrame = closestFrameToSplitBy);
                }

                return nailingInfoList;
            }
            catch (Exception e)
            {
            }

            // Reached only after an exception, so the returned list is always empty here.
            return nailingInfoByFilteredParts;
        }

        #endregion

        #region Init Data

        /// <summary>
        /// The closest frame must be found first, because its beams, main layer and width are all
        /// read from it afterwards.
        /// </summary>
        public static XYZ InitData(FramingHost frameHost,
                                   CompoundStructureLayerInfo partLayer,
                                   List<HostObjectLayerConfigVM> sheetingLayersVm,
                                   out TotalFrame closestFrameToSplitBy,
                                   out List<Part> layerParts,
                                   out List<FamilyInstance> allBeams,
                                   out double distanceFromPartOuterFaceToFramingLayerOuterFace)
        {
            XYZ outwardNormal = frameHost.Fv.Normal;

            // The normal follows Fv.Normal for layers exterior from the core and is reversed for
            // the others, so it always points away from the core on the part's side.
            if (!partLayer.IsExteriorFromCore)
            {
                outwardNormal = outwardNormal.Negate();
            }

            var allLayers = HostObjectProfileUtilities.GetAllLayers(frameHost.ParentHost);

            var totalFramesFromElement = TotalFrameUtils.GetTotalFramesFromElement(frameHost);

            var closestFrame =
                FindClosestFarmeToLayer(frameHost.Document, allLayers, totalFramesFromElement, partLayer, sheetingLayersVm);

            var allParts = ElementUtils.PartUtilities.PartUtilities.GetAllParts(frameHost.ParentHost);

            layerParts = AssemblyPartsByConfigUtilities.GetLayerParts(frameHost,
                new List<CompoundStructureLayerInfo> { partLayer }, allParts, frameHost.Fv.BottomToTop);

            allBeams = closestFrame.GetAllFrameBeams(frameHost.Document, true, false);

            // Replaces the frame's main layer with the entry from the freshly read layer list that
            // has the same LayerId, so the CenterCurve used for the distance below comes from that
            // list; this changes the frame object itself.
            closestFrame.LayerInfo.MainLayer =
                allLayers.Find(x => x.Layer.LayerId == closestFrame.LayerInfo.MainLayer.Layer.LayerId);

            if (partLayer.CenterCurve == null)
            {
                // Only the local reference is replaced; the caller's partLayer keeps its null
                // CenterCurve.
                partLayer = allLayers.Find(x => x.Layer.LayerId == partLayer.Layer.LayerId);
            }

            var distance = closestFrame.LayerInfo.MainLayer.CenterCurve.GetDistanceBetweenParallelLines(partLayer.CenterCurve);

            // The distance between the two centre lines minus both half widths is the gap between
            // the facing surfaces, and the part's full width is then added; e.g. centre distance
            // 0.5, frame width 0.3, part width 0.1 gives 0.5 − 0.15 − 0.05 + 0.1 = 0.4, and 0.401
            // after the epsilon.
            distanceFromPartOuterFaceToFramingLayerOuterFace = distance
                                                               - closestFrame.LayerInfo.MainLayer.Layer.Width / 2
                                                               - partLayer.Layer.Width / 2
                                                               + partLayer.Layer.Width;

            // add epsilon to ensure stability if parts located in the plane
            distanceFromPartOuterFaceToFramingLayerOuterFace += 0.001;

            closestFrameToSplitBy = closestFrame;

            return outwardNormal;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Referring to CompoundStructure - stored and sorted from the outside to the inner side.
        /// </summary>
        public static TotalFrame FindClosestFarmeToLayer(Document doc,
                                                         List<CompoundStructureLayerInfo> allLayers,
                                                         List<TotalFrame> framesInHost,
                                                         CompoundStructureLayerInfo partLayer,
                                                         List<HostObjectLayerConfigVM> sheetingLayersVm)
        {
            TotalFrame closestFrameToLayer;

            // With no sheeting layers, the choice is left to SheatingPartManagerBase.
            if (CollectionUtils.IsNullOrEmptyIList(sheetingLayersVm))
            {
                closestFrameToLayer = SheatingPartManagerBase.FindClosestFarmeToLayer(doc,
                                                                                      allLayers, framesInHost,
                                                                                      partLayer, false);
            }
            else
            {
                TotalFrame pretenderTotalFrame = null;

                try
                {
                    // With a single frame that frame is taken directly; with none, the result
                    // stays null.
                    if (framesInHost.Count > 1)
                    {
                        bool isMainLayerFound = false;
                        int mainLayerCompoundStrucureIndex = 0;

                        // Scans from the outermost layer up to the part's own layer. The flag
                        // turns true once any layer up to and including it lies in the core
                        // boundary. If the part layer is never matched, the index stays 0.
                        for (int i = 0; i < allLayers.Count; i++)
                        {
                            var layer = allLayers[i];

                            if (!isMainLayerFound)
                            {
                                isMainLayerFound = layer.IsInCoreBoundary;
                            }

                            if (LayerComparer.IsEqual(doc, layer, partLayer))
                            {
                                mainLayerCompoundStrucureIndex = i;
                                break;
                            }
                        }

                        // If the core was reached, the search runs outward toward lower indices,
                        // otherwise inward; e.g. for layers [sheet, sheet, core, part] the part is
                        // at index 3, and indices 2, 1 and 0 are tried in that order.
                        if (isMainLayerFound)
                        {
                            for (int i = (mainLayerCompoundStrucureIndex - 1); i >= 0; i--)
                            {
                                var pretenderLayer = allLayers[i];

                                // Sheeting layers are skipped, so the nearest non-sheeting layer
                                // that some frame has as its main layer decides the result.
                                if (!sheetingLayersVm.Any(x => LayerComparer.IsEqual(doc, x, pretenderLayer)))
                                {
                                    pretenderTotalFrame = framesInHost.Find(x =>
                                                                                LayerComparer.IsEqual(doc,
                                                                                                      x.LayerInfo.MainLayer,
                                                                                                      pretenderLayer));

                                    if (pretenderTotalFrame != null)
                                    {
                                        return pretenderTotalFrame;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = (mainLayerCompoundStrucureIndex + 1); i < allLayers.Count; i++)
                            {
                                var pretenderLayer = allLayers[i];

                                if (!sheetingLayersVm.Any(x => LayerComparer.IsEqual(doc, x, pretenderLayer)))
                                {
                                    pretenderTotalFrame = framesInHost.Find(x =>
                                                                                LayerComparer.IsEqual(doc,
                                                                                                      x.LayerInfo.MainLayer,
                                                                                                      pretenderLayer));

                                    if (pretenderTotalFrame != null)
                                    {
                                        return pretenderTotalFrame;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (framesInHost.Any())
                        {
                            pretenderTotalFrame = framesInHost[0];
                        }
                    }
                }
                #region Catch

                catch
                {
                }

                #endregion

                // Null when no candidate layer has a matching frame, when there are no frames, or
                // when an exception was caught.
                closestFrameToLayer = pretenderTotalFrame;
            }

            return closestFrameToLayer;
        }

        #endregion
    }
}
