/*
 * Computes CNC nailing lines for the sheathing layers of framed host objects, and either draws
 * them in the model or returns them as sorted NailingCurve lists. PromptToDrawNailingLines and
 * Export both split a host's sheathing layers into exterior and interior groups ordered from the
 * core outward. Each layer is paired with its 1-based number through
 * CurrentCncNailingConfiguration, so per-layer offsets and line positions can be read. Export runs
 * a NailingAnalysis for the matching layer, applies optional element and part filters, may
 * lengthen stud nailing lines through opening headers, and then directs and orders each part's
 * curves. Every stage catches exceptions and returns whatever result it holds at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Utilities.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame;
    using BelveTra.CompoundStructureExtensions.Classes;
    using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
    using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
    using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.PartConfiguration;
    using Autodesk.Revit.UI.Selection;
    using BelveTra.CompoundStructureExtensions.Utilities;
    using BelveTra.Geometry;
    using BelveTra.Geometry.Comparers;
    using BelveTra.Geometry.Extensions;
    using BelveTra.ElementUtils;
    using Autodesk.Revit.UI.Events;
    using Autodesk.Revit.Exceptions;
    using BelveTra.Utilities;
    using BelveTra.Revit.Extentions.Utilities;

    /// <summary>
    /// helper class to calculate cnc nailing lines
    /// </summary>
    public static class CncNailingCalculator
    {
        #region Nailing Lines creation            

        /// <summary>
        /// recognize assemblies under selected annot curve, take host frame if need, then take exterior sheathing, dimension it at once
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static Autodesk.Revit.UI.Result PromptToDrawNailingLines(UIDocument uiDoc)
        {
            // Any exception from selection, layer lookup or drawing ends the loop over all
            // remaining hosts, and the method returns Succeeded either way.
            try
            {
                // Hosts and their frames come from the current selection, whether studs or the
                // host itself were picked.
                List<WallAndFrames> framedHosts =
                    FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc);

                foreach (WallAndFrames item in framedHosts)
                {

                    List<HostObjectLayerConfigVM> sheetingLayers =
                        FrameAssemblyUtilities.GetSheathingLayers(item.FrameHost);
                    // Hosts without sheathing layers are skipped, so no core layer lookup happens
                    // for them.
                    if (sheetingLayers.Any())
                    {
                        // All compound structure layers of the parent host; FindInType below
                        // matches each sheathing layer against this list to get the layer passed
                        // to DrawNailingLines.
                        List<CompoundStructureLayerInfo> coreLayers =
                            HostObjectProfileUtilities.GetAllLayers(item.FrameHost.ParentHost);

                        // sheathing layers, user could use exterior sheathing and interior at the same time - one assembly
                        SplitSheathingLayersFromCore(sheetingLayers, out List<HostObjectLayerConfigVM> exteriorLayers, out List<HostObjectLayerConfigVM> interiorLayers);
                        // The repository is fetched once per host and shared by the exterior and
                        // interior loops.
                        PartOrSheathingConfigurationVmRepository<SheathingConfigurationVM> sheathingConfigurationsRepository =
                            PartOrSheathingConfigurationVmRepository<SheathingConfigurationVM>.GetRepository();
                        // make nailing lines
                        for (int i = 0; i < exteriorLayers.Count; i++)
                        {
                            // Exterior layers are ordered from the core outward, so i + 1 is 1 for
                            // the layer next to the core; with two exterior sheathing layers, the
                            // inner one gets number 1 and the outer one number 2.
                            HostObjectLayerConfigVM sheathingLayer = exteriorLayers[i];
                            var cncNailingConfig1 =
                                GetCncNailingConfig(GetNailingConfig(sheathingConfigurationsRepository, sheathingLayer), i + 1);
                            // A new NailingAnalysis is created for each layer and bound to that
                            // layer's configuration and number.
                            NailingAnalysis nailingAnalysis = new NailingAnalysis(cncNailingConfig1);
                            // FindInType resolves the sheathing layer against the host's layer
                            // list in the document before the lines are drawn on the frame host.
                            nailingAnalysis.DrawNailingLines(item.FrameHost, sheathingLayer.FindInType(coreLayers, uiDoc.Document));
                        }
                        for (int i = 0; i < interiorLayers.Count; i++)
                        {
                            // Interior layers are numbered separately, again from 1, so an
                            // interior and an exterior layer can both be layer 1 within the same
                            // nailing configuration.
                            HostObjectLayerConfigVM sheathingLayer = interiorLayers[i];
                            var cncNailingConfig1 =
                                GetCncNailingConfig(
                                    GetNailingConfig(sheathingConfigurationsRepository, sheathingLayer), i + 1);
                            NailingAnalysis nailingAnalysis = new NailingAnalysis(cncNailingConfig1);
                            nailingAnalysis.DrawNailingLines(item.FrameHost, sheathingLayer.FindInType(coreLayers, uiDoc.Document));
                        }
                    }
                }
                
            }
            catch
            {
                // do nothing
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Returns the CNC nailing settings stored in the sheathing configuration for the layer, or
        /// a fresh InitNew configuration when none is found or the lookup throws. If a found
        /// configuration holds null CncNailingSettings, null is returned, which
        /// CurrentCncNailingConfiguration reads as offsets of 0 and position None.
        /// </summary>
        public static CncNailingConfiguration GetNailingConfig(PartOrSheathingConfigurationVmRepository<SheathingConfigurationVM> sheathingSettingsConfigurationRepository, HostObjectLayerConfigVM sheathingLayer)
        {
            CncNailingConfiguration nailingConfig = CncNailingConfiguration.InitNew();
            try
            {
                SheathingConfigurationVM
                    sheathingSettings = sheathingSettingsConfigurationRepository.GetConfiguration(sheathingLayer);
                if (sheathingSettings != null)
                {
                    nailingConfig = sheathingSettings.CncNailingSettings;
                }
            }
            catch
            {
                // do nothing
            }

            return nailingConfig;
        }
        #endregion

        #region Public methods to get prepared nailing lines info
        /// <summary>
        /// Collect prepared nailing lines info for assembly layer
        /// </summary>
        /// <param name="layerToCalculate">core layer</param>
        /// <param name="frameHost"></param>
        /// <param name="sheetingLayersVm"></param>
        /// <param name="cncNailingConfig"></param>
        /// <returns></returns>      
        public static List<NailingCurve> Export(CompoundStructureLayerInfo layerToCalculate, FramingHost frameHost, List<HostObjectLayerConfigVM> sheetingLayersVm, out CurrentCncNailingConfiguration currentLayerConfig, CncNailingConfiguration cncNailingConfig = null, IFilter<Element> nailingElementsFiltering = null, IFilter<Element> partsElementsFiltering = null, List<ElementId> filteredOutLayerPartsIds = null)
        {
            // The result list is created before the try, so every early exit, including a caught
            // exception, returns a list rather than null.
            List<NailingCurve> nailingCurves = new List<NailingCurve>();
            // currentLayerConfig stays null unless one of the sheathing layers matches
            // layerToCalculate inside GetLayerPartsNailingInfos.
            currentLayerConfig = null;
            try
            {
                // A null frame host or a null layer yields an empty result without any analysis.
                if (frameHost != null && layerToCalculate != null)
                {
                    if (sheetingLayersVm.Any())
                    {
                        var layerPartsNailingInfos =
                            GetLayerPartsNailingInfos(sheetingLayersVm, layerToCalculate, frameHost, out currentLayerConfig, cncNailingConfig, filteredOutLayerPartsIds);

                        // An EmptyFilter counts as no filter. Otherwise each nailing source whose
                        // element the filter accepts is removed from every part, so the part keeps
                        // its other nailing lines.
                        if (nailingElementsFiltering != null &&
                            !(nailingElementsFiltering is Common.Filtering.Implementations.Filters.EmptyFilter<Element>))
                        {
                            foreach (var partInfo in layerPartsNailingInfos)
                            {
                                partInfo.PartNailingSources?.RemoveAll(x =>
                                    nailingElementsFiltering.Belongs(x.Element));
                            }
                        }

                        if (partsElementsFiltering != null &&
                            !(partsElementsFiltering is Common.Filtering.Implementations.Filters.EmptyFilter<Element>))
                        {
                            // The parts filter works one level up: a part whose Part element the
                            // filter accepts loses its whole nailing info.
                            layerPartsNailingInfos.RemoveAll(x => partsElementsFiltering.Belongs(x.PartInfo.Part));
                        }


                        // Header extension is tried only when every remaining part has a frame it
                        // is nailed to, because ExtendStudNailingLineToGoByHeader reads the
                        // openings of the first part's frame.
                        if (layerPartsNailingInfos != null &&
                            layerPartsNailingInfos.All(x => x.PartNailedToFrame != null))
                        {
                            double offset =
                                currentLayerConfig.GetOffset(NailingLineOffsetType.TopHeaderNailedWithStuds);

                            // The TopHeaderNailedWithStuds value is compared with 1 and acts as a
                            // switch here; any other value leaves the stud lines as the analysis
                            // produced them.
                            if (offset.IsDoubleEqual(1))
                            {
                                layerPartsNailingInfos = ExtendStudNailingLineToGoByHeader(layerPartsNailingInfos, frameHost);
                            }
                        }

                        // GetNailingCurvesSorted directs and orders the curves of each part, and
                        // the parts are appended in list order, so the ordering holds within a
                        // part but not across parts.
                        foreach (var partNailingInfo in layerPartsNailingInfos)
                        {
                            nailingCurves.AddRange(GetNailingCurvesSorted(partNailingInfo, frameHost));
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
            return nailingCurves;
        }

        /// <summary>
        /// Lengthens stud nailing lines through the opening headers they meet, then removes those
        /// headers' own nailing sources from the part, so each such header is nailed by the stud
        /// line running past it. The list is changed in place and the same instance is returned; an
        /// exception keeps the changes made so far.
        /// </summary>
        private static List<PartNailingInfo> ExtendStudNailingLineToGoByHeader(List<PartNailingInfo> layerPartsNailingInfo, FramingHost frameHost)
        {
            try
            {
                // Headers are taken only from the openings of the first part's frame, and all
                // parts of the layer are checked against that set.
                var headers = CollectHeaders(layerPartsNailingInfo.First().PartNailedToFrame, frameHost);
                
                    if (!CollectionUtils.IsNullOrEmptyIList(headers))
                    {
                        // Keeps only headers that appear as a nailing source in every part. For
                        // example, with parts A and B, where header H1 is a source of both and H2
                        // only of A, only H1 remains.
                        headers.RemoveAll(header => layerPartsNailingInfo.Any(x =>
                            x.PartNailingSources.All(source => source.Element.UniqueId != header.UniqueId)));

                        if (!CollectionUtils.IsNullOrEmptyIList(headers))
                        {
                            foreach (PartNailingInfo eachPartNailInfo in layerPartsNailingInfo)
                            {
                                // Only parts nailed to at least one kept header and also to some
                                // other element are processed, since a part whose only source is
                                // the header has no stud line to extend.
                                if (eachPartNailInfo.PartNailingSources.Any(x =>
                                    headers.Any(header => header.UniqueId == x.Element.UniqueId))
                                    && eachPartNailInfo.PartNailingSources.Count > 1)
                                {
                                    // Sources are split by UniqueId into header sources and all
                                    // the rest, which are handled as studs.
                                    var headerSources = eachPartNailInfo.PartNailingSources.FindAll(x => headers.Any(header => header.UniqueId == x.Element.UniqueId));
                                    var studsSources = eachPartNailInfo.PartNailingSources.FindAll(x => headers.All(header => header.UniqueId != x.Element.UniqueId));

                                    // UniqueIds of headers that a stud line was extended through;
                                    // they are removed from the part only after all stud sources
                                    // are handled, so the header sources stay fixed while
                                    // iterating.
                                    List<string> headerForRemove = new List<string>();
                                    foreach (var studNailInfo in studsSources)
                                    {

                                        for (int j = 0; j < studNailInfo.NailingCurves.Count; j++)
                                        {
                                            Curve studNailingCurve = studNailInfo.NailingCurves[j];
                                            // The clone is lengthened by 10 at both ends so it
                                            // reaches past the stud into a header beside it, while
                                            // the stored curve stays unchanged until a header is
                                            // confirmed.
                                            Curve prolongedStudCurve = studNailingCurve.Clone();
                                            // lenghten stud curve for parts beyond the studs, it may be sheathing or stud part (need ignore)
                                            prolongedStudCurve = prolongedStudCurve.LenthenCurve(10, 10);

                                            // Only headers not parallel to the stud within a 0.01
                                            // tolerance are tested, since a parallel header lies
                                            // along the stud line rather than across it.
                                            foreach (var headerNailInfo in headerSources)
                                            {
                                                // we need to check, is header beyond the studgir
                                                // but it do not work if stud nailing curve is extened by start point to the left

                                                // but we can extend header part - and check is it clip our curve beyond the header side
                                                if (!CurveUtils.AreParallel(studNailInfo.ElementCurve,
                                                    headerNailInfo.ElementCurve, 0.01))
                                                {
                                                    // The inflated stud and header solids are joined so
                                                    // the prolonged curve can be tested against both at
                                                    // once.
                                                    var bothSolids = SolidUtilities.JoinSolids(new List<Solid>() { studNailInfo.InfatedBeamSolid, headerNailInfo.InfatedBeamSolid });

                                                    var clipByJoinedSolid = SolidUtilities.ClipBySolid(bothSolids,
                                                        prolongedStudCurve);
                                                    // The extension proceeds only when clipping by the
                                                    // joined solid gives exactly one piece, which holds
                                                    // when the line passes through stud and header
                                                    // without a gap between them.
                                                    if (clipByJoinedSolid.Count == 1)
                                                    {
                                                        var clipByHeaderSolid =
                                                            SolidUtilities.ClipBySolid(
                                                                headerNailInfo.InfatedBeamSolid,
                                                                prolongedStudCurve);
                                                        // Clipping by the header solid alone gives the
                                                        // stretch of the line inside the header, and its
                                                        // length is how far the stud line is extended.
                                                        if (clipByHeaderSolid.Count == 1)
                                                        {
                                                            var length =
                                                                clipByHeaderSolid[0]
                                                                    .ApproximateLength;
                                                            // ClosestEndPoint picks which end of the original
                                                            // stud line lies nearer the header piece: 0 for the
                                                            // start, 1 for the end, and -1 leaves the curve
                                                            // untouched.
                                                            int closestIndex =
                                                                studNailingCurve.ClosestEndPoint(clipByHeaderSolid[0]);
                                                            if (closestIndex != -1)
                                                            {
                                                                // Only the end nearest the header is lengthened. For
                                                                // example, a stud line of length 8 with a header
                                                                // piece of length 0.5 near its end (index 1) gets
                                                                // LenthenCurve(0, 0.5) and becomes 8.5 long.
                                                                studNailInfo.NailingCurves[j] =
                                                                    studNailInfo.NailingCurves[j].LenthenCurve(
                                                                        closestIndex == 0 ? length : 0,
                                                                        closestIndex == 1 ? length : 0);

                                                                // A header can be added once per stud curve that
                                                                // reached it; the repeats do not affect RemoveAll
                                                                // below.
                                                                headerForRemove.Add(
                                                                    headerNailInfo.Element.UniqueId);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (!CollectionUtils.IsNullOrEmptyIList(headerForRemove))
                                    {
                                        // The part's sources for these headers are removed so the
                                        // header is not nailed again by its own lines.
                                        eachPartNailInfo.PartNailingSources.RemoveAll(x => headerForRemove.Any(headerUid => headerUid == x.Element.UniqueId));
                                    }
                                }
                            }
                        }
                    }
                
            }
            catch (Exception e)
            {
                // do nothing
            }

            return layerPartsNailingInfo;
        }

        /// <summary>
        /// Collect headers that are nailed to framing
        /// </summary>
        /// <param name="partNailedToFrame"></param>
        /// <param name="frameHost"></param>
        /// <returns></returns>
        private static List<FamilyInstance> CollectHeaders(TotalFrame partNailedToFrame, FramingHost frameHost)
        {
            // For each opening of the frame, the header and header-frame beams and the top support
            // header beams are gathered and concatenated without removing duplicates. A null or
            // empty opening list gives an empty list, and an exception returns the beams gathered
            // up to that point.
            List<FamilyInstance> headers = new List<FamilyInstance>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(partNailedToFrame.FrameOpenings))
                {
                    foreach (var frameOpening in partNailedToFrame.FrameOpenings)
                    {
                        List<FamilyInstance> rtfAndHeaderBeams = frameOpening.GetHeaderAndHeaderFrameBeams(frameHost.Document, true);
                        List<FamilyInstance> topStudGirs = frameOpening.GetTopSupportHeaderBeams(frameHost.Document, true);
                        headers.AddRange(rtfAndHeaderBeams);
                        headers.AddRange(topStudGirs);
                    }
                }
            }
            catch (Exception e)
            {
                // do nothing
            }

            return headers;
        }

        /// <summary>
        /// sort nailing curves direction by left to right and bottom to top
        /// </summary>
        /// <param name="partAndnailingCurves"></param>
        /// <param name="frameHost"></param>
        /// <returns></returns>
        public static List<NailingCurve> GetNailingCurvesSorted(PartNailingInfo partAndnailingCurves,
            FramingHost frameHost)
        {
            // Each curve of each nailing source is classified by its direction against the frame
            // view vectors, turned to run bottom to top or left to right, and then ordered by its
            // start point.
            List<NailingCurve> nailingCurvesSorted = new List<NailingCurve>();
            try
            {
                List<NailingCurve> vertNailingCurves = new List<NailingCurve>();
                List<NailingCurve> horNailingCurves = new List<NailingCurve>();
                // means it could be one diagonal diretion nail line
                List<NailingCurve> diagonalLnailingCurves = new List<NailingCurve>();
                // The comparer is built from the frame's LeftToRight and BottomToTop vectors and
                // orders the curves by their start points.
                XYZ_ByMultipleDirectionComparer xyz_ByMultipleDirectionComparer =
                    new XYZ_ByMultipleDirectionComparer(frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                foreach (PartNailingSource partNailingSource in partAndnailingCurves.PartNailingSources)
                {
                    for (int i = 0; i < partNailingSource.NailingCurves.Count; i++)
                    {
                        var vectorOfCurve = VectorUtils.GetVectorOfCurve(partNailingSource.NailingCurves[i]);
                        // A direction with zero dot product against LeftToRight runs along
                        // BottomToTop, and one with zero dot product against BottomToTop runs
                        // along LeftToRight; a direction with neither is diagonal. For example,
                        // (0.6, 0.8) against axes (1, 0) and (0, 1) gives 0.6 and 0.8, so it is
                        // diagonal.
                        bool isVertical = vectorOfCurve.DotProduct(frameHost.Fv.LeftToRight).IsDoublesEqual(0);
                        bool isHorizontal = vectorOfCurve.DotProduct(frameHost.Fv.BottomToTop).IsDoublesEqual(0);
                        bool isDiagonal = !isVertical && !isHorizontal;
                        // for vertical - stud - can be only left/right - so, make it direction by bottom to top
                        if (isVertical)
                        {
                            // Redirecting before the curve is stored makes its start the bottom or
                            // left end, which is the point the sort compares. Diagonal and
                            // LeftToRight curves are turned to run left to right.
                            partNailingSource.NailingCurves[i] =
                                CurveUtils.MakeCurveGoDirection(partNailingSource.NailingCurves[i],
                                    frameHost.Fv.BottomToTop);
                        }
                        else
                        {
                            // for horizontal curves - left/right
                            partNailingSource.NailingCurves[i] =
                                CurveUtils.MakeCurveGoDirection(partNailingSource.NailingCurves[i],
                                    frameHost.Fv.LeftToRight);
                        }

                        // The offset type depends on the source's edge and not on the curve, so
                        // every curve of one source gets the same type.
                        NailingLineOffsetType offsetTypeByEdge =
                            DefineNailingSpacingByEgde(partNailingSource);
                        // Curves along BottomToTop go into horNailingCurves and curves along
                        // LeftToRight into vertNailingCurves, and vertNailingCurves comes first in
                        // the result.
                        if (isVertical)
                        {
                            horNailingCurves.Add(
                             new NailingCurve(partNailingSource.NailingCurves[i], offsetTypeByEdge));
                        }
                        if (isHorizontal)
                        {
                            vertNailingCurves.Add(
                                new NailingCurve(partNailingSource.NailingCurves[i], offsetTypeByEdge));
                        }

                        if (isDiagonal)
                        {
                            diagonalLnailingCurves.Add(
                                new NailingCurve(partNailingSource.NailingCurves[i], offsetTypeByEdge));
                        }
                    }
                }

                // Diagonal curves join vertNailingCurves and are ordered together with it.
                vertNailingCurves.AddRange(diagonalLnailingCurves);
                // OrderBy is stable, so curves with equal start points keep their source order.
                vertNailingCurves = vertNailingCurves.OrderBy(x => CurveUtils.GetEndPoint(x.C, 0), xyz_ByMultipleDirectionComparer).ToList();
                horNailingCurves = horNailingCurves.OrderBy(x => CurveUtils.GetEndPoint(x.C, 0), xyz_ByMultipleDirectionComparer).ToList();

                // The output holds vertNailingCurves, including the diagonal ones, followed by
                // horNailingCurves; an exception while classifying returns an empty list, because
                // the output is filled only here.
                nailingCurvesSorted = new List<NailingCurve>();
                nailingCurvesSorted.AddRange(vertNailingCurves);
                nailingCurvesSorted.AddRange(horNailingCurves);
            }
            catch
            {
                // do nothing
            }

            return nailingCurvesSorted;
        }

        /// <summary>
        /// if part is sheating, thay there is nothing else than exterior or interior:
        /// for part edge side it is side
        /// for part edge in inner loop - hole
        /// for others - there is possition exterior or interior
        /// </summary>
        /// <param name="nailingSource"></param>
        /// <returns></returns>
        private static NailingLineOffsetType DefineNailingSpacingByEgde(PartNailingSource nailingSource)
        {
            // Side edges and inner loop edges of the part profile get NailingSpacingExterior;
            // every other edge position, and a source without edge info, keeps
            // NailingSpacingInterior.
            NailingLineOffsetType type = NailingLineOffsetType.NailingSpacingInterior;
            try
            {
                if (nailingSource.EdgeInfo != null)
                {
                    switch (nailingSource.EdgeInfo.EdgePositionByProfile)
                    {
                        case PartEdgePosition.SideEdge:
                            type = NailingLineOffsetType.NailingSpacingExterior;
                            break;

                        case PartEdgePosition.InnerLoopEdge:
                            type = NailingLineOffsetType.NailingSpacingExterior;
                            break;
                    }
                }
            }
            catch
            {
                // do nothing
            }

            return type;
        }

        /// <summary>
        /// enumerate framing, haded by each layer, get needed part and nailing lines, return
        /// return nailing curves only for pratical nailing lines - ideal lines may be copied from it by ref point move later
        /// </summary>
        /// <param name="sheetingLayersVm"></param>
        /// <param name="layerToCalculate"></param>
        /// <param name="frameHost"></param>
        /// <param name="cncNailingConfig"></param>
        /// <param name="filteredOutLayerPartsIds"></param>
        /// <returns></returns>
        private static List<PartNailingInfo> GetLayerPartsNailingInfos(List<HostObjectLayerConfigVM> sheetingLayersVm,
            CompoundStructureLayerInfo layerToCalculate, FramingHost frameHost, out CurrentCncNailingConfiguration currentLayerConfig, CncNailingConfiguration cncNailingConfig = null, List<ElementId> filteredOutLayerPartsIds = null)
        {
            // currentLayerConfig stays null and the result stays empty when no exterior or
            // interior layer matches layerToCalculate.
            currentLayerConfig = null;
            List<PartNailingInfo> partsAndNailCurvesRes = new List<PartNailingInfo>();
            try
            {
                // sheating could be defined both by inner and outer boundary at the same time
                // in this method we need to collect for some layer of all sheating layers
                // list, 0 index is layer number 1, it defines setting of nailing lines for every sheating layer

                // we are going from core to outside
                SplitSheathingLayersFromCore(sheetingLayersVm, out List<HostObjectLayerConfigVM> exteriorLayers, out List<HostObjectLayerConfigVM> interiorLayers);

                // Without an explicit configuration, the default configuration from the settings
                // repository supplies the layer offsets.
                if (cncNailingConfig == null)
                {
                    // revit side use cnc settings from default configuration
                    var defaultConfiguration =
                        CncNailingSettingsConfigurationRepository
                            .GetDefaultConfigStatic();
                    cncNailingConfig = defaultConfiguration.CncNailingSettings;
                }

                // Both loops scan every layer without stopping at a match; if a layer matched in
                // both lists, the interior pass runs later, and its result and configuration are
                // the ones returned.
                for (int i = 0; i < exteriorLayers.Count; i++)
                {
                    if (LayerComparer.IsEqual(frameHost.Document, exteriorLayers[i], layerToCalculate))
                    {
                        // The layer number passed is the layer's position from the core, 1 for the
                        // layer next to it.
                        currentLayerConfig = GetCncNailingConfig(cncNailingConfig, i + 1);
                        partsAndNailCurvesRes = new NailingAnalysis(currentLayerConfig).Export(frameHost,
                            layerToCalculate, sheetingLayersVm, filteredOutLayerPartsIds);
                    }
                }

                for (int i = 0; i < interiorLayers.Count; i++)
                {
                    if (LayerComparer.IsEqual(frameHost.Document, interiorLayers[i], layerToCalculate))
                    {
                        currentLayerConfig = GetCncNailingConfig(cncNailingConfig, i + 1);
                        partsAndNailCurvesRes = new NailingAnalysis(currentLayerConfig).Export(frameHost,
                            layerToCalculate, sheetingLayersVm, filteredOutLayerPartsIds);
                    }
                }
            }
            catch
            {
                // do nothing
            }
            return partsAndNailCurvesRes;
        }

        /// <summary>
        /// Splits the sheathing layers into the ones exterior from core (or in the core boundary)
        /// and the interior ones, both ordered from the core outward, as the nailing settings number
        /// the layers.
        /// </summary>
        private static void SplitSheathingLayersFromCore(List<HostObjectLayerConfigVM> sheetingLayers,
            out List<HostObjectLayerConfigVM> exteriorLayers, out List<HostObjectLayerConfigVM> interiorLayers)
        {
            // Layers in the core boundary are grouped with the exterior ones. FindAll returns a
            // new list, so the Reverse below does not reorder the caller's list. Interior layers
            // keep their input order.
            exteriorLayers = sheetingLayers.FindAll(x => x.IsExteriorFromCore || x.IsInCoreBoundary);
            // they are listed from outside to inside (exterior to interior), so revert them to start at the core
            exteriorLayers.Reverse();
            // then interior ones (from core to inside..)
            interiorLayers = sheetingLayers.FindAll(x => !x.IsExteriorFromCore && !x.IsInCoreBoundary);
        }

        /// <summary>
        /// Helper method - create CncNailingConfignuration wrapper that suit for calculations from app config and layer (by outside to inside from core)
        /// </summary>
        /// <param name="cncConfig"></param>
        /// <param name="layerIndexFromCoreToOutside"></param>
        /// <returns></returns>
        public static CurrentCncNailingConfiguration GetCncNailingConfig(CncNailingConfiguration cncConfig, int layerIndexFromCoreToOutside)
        {
            // Layer numbers are 1-based, because the callers pass the list index plus one.
            return new CurrentCncNailingConfiguration(cncConfig, layerIndexFromCoreToOutside);
        }
        
        #endregion
    }

    /// <summary>
    /// Pairs a CNC nailing configuration with a sheathing layer number, so callers can read offsets
    /// and line positions without passing the layer each time.
    /// </summary>
    public class CurrentCncNailingConfiguration
    {
        /// <summary>
        /// Starts at 1, but the only constructor always overwrites it from its argument.
        /// </summary>
        private int _sheathingLayerNumber = 1;
        private CncNailingConfiguration _nailingConfiguration;

        public int SheathingLayerNumber => _sheathingLayerNumber;

        public CncNailingConfiguration NailingConfiguration => _nailingConfiguration;

        public CurrentCncNailingConfiguration(CncNailingConfiguration nailingConfiguration, int sheathingLayerNumber)
        {
            _nailingConfiguration = nailingConfiguration;
            _sheathingLayerNumber = sheathingLayerNumber;
        }

        /// <summary>
        /// Reads the offset for the given type at this layer number; a null configuration gives 0.
        /// </summary>
        public double GetOffset(NailingLineOffsetType offsetType)
        {
            if (_nailingConfiguration != null)
            {
                return _nailingConfiguration.GetOffset(offsetType, _sheathingLayerNumber);
            }

            return 0;
        }

        /// <summary>
        /// Does the same lookup for the nailing line position; a null configuration gives
        /// NailingLinePosition.None.
        /// </summary>
        public NailingLinePosition GetNailingLinePosition(NailingLineOffsetType offsetType)
        {
            if (_nailingConfiguration != null)
            {
                return _nailingConfiguration.GetNailingLinePosition(offsetType, _sheathingLayerNumber);
            }

            return NailingLinePosition.None;
        }
    }
}
