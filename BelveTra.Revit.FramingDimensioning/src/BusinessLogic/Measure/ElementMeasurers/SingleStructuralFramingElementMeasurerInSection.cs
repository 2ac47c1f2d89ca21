/*
 * Places Revit dimensions on one structural framing instance seen in a view whose direction
 * matches one of the beam's side planes. Measure parses the beam with its cuts, gathers its
 * references and the view's bounding planes and lines, and builds total and per-side measurements.
 * These go through a MeasurementManager for de-duplication and then become dimensions. Cut faces
 * and openings are measured separately by the general face measurer, and their dimensions are
 * appended to the result. The references lookup and the two total offset multipliers are per-beam
 * state kept in fields, so an instance measures one beam per call and each step inside Measure
 * relies on that state being set first.
 */
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.DimensionsUtils;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.GeometryAnalyzer.Providers;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Enums;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.ReferencesProviders;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.MeasurementsBoundigs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.MeasurementBoundings;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers
{
    /// <summary>
    /// Measures a single framing element in a section view and creates its dimensions through the
    /// injected dimensioner, using the offsets and switches of one ElementMeasureRule.
    /// </summary>
    public class SingleStructuralFramingElementMeasurerInSection : IElementMeasurer<Element>
    {
        /// <summary>
        /// Document access shared by the beam parser, the reference and bounding providers and the
        /// references lookup.
        /// </summary>
        private DocumentContainer _docH;
        private View _view;
        /// <summary>
        /// The scale is cached once, so later changes to the view's scale are not seen by
        /// GetOffsetCoeficient. Measure itself reads _view.Scale again when it builds the sorter.
        /// </summary>
        private double _viewScale;
        private ElementMeasureRule _measureRule;
        private IBeamParserForCuts _beamParser;
        private DimensionTypesRepository _dimensionTypeProvider;
        private IDimensioner _dimensionsCreator;
        /// <summary>
        /// Measures arbitrary faces in the view. It is used for cut faces and opening faces, not
        /// for the total or side dimensions.
        /// </summary>
        private IMeasurer _generalFacesMeasurer;
        private BelveTra.Common.ValueProviders.Interfaces.IValueProvider<IParsedBeamWithCuts, ParsedBeamWithCutsAndReferences> _parsedBeamWithCutsAndReferencesProvider;
        private BelveTra.Common.ValueProviders.Interfaces.IValueProvider<IMeasurementBoundingLinesArgs, MeasurementBoundingInfo> _measurementBoundingInfoByParsedBeamAndViewProvider;
        /// <summary>
        /// Assigned in Measure for each beam that reaches the dimensioning stage. It answers
        /// farthest-reference and non-interfering-reference queries over that beam's references.
        /// </summary>
        private PointAndReferenceEdgeFaceInfoSearcher _referencesLookup;
        /// <summary>
        /// These multipliers are reset for each beam and incremented once when its total shares a
        /// plane with one of its side dimensions.
        /// </summary>
        private int _totalHorizontalBaseOffsetMultiplier = 0;
        private int _totalVerticalBaseOffsetMultiplier = 0;

        /// <summary>
        /// Only stores the collaborators and builds the parser and providers. No beam is parsed
        /// here, and the view's scale is read once at this point.
        /// </summary>
        public SingleStructuralFramingElementMeasurerInSection(DocumentContainer docH, View view, ElementMeasureRule rule, IDimensioner dimensionsCreator, DimensionTypesRepository dimensionTypeProvider)
        {
            _docH = docH;
            _view = view;
            _viewScale = view.Scale;
            _measureRule = rule;
            _dimensionsCreator = dimensionsCreator;
            _generalFacesMeasurer = new Measurer(view);
            _dimensionTypeProvider = dimensionTypeProvider;

            // The parser is obtained from a provider bound to the same document container, and it
            // is kept for every later call to Measure.
            _beamParser = new BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.BeamParsers.BeamParserForCutsHundegerProvider(_docH).Provide();
            _parsedBeamWithCutsAndReferencesProvider = new ParsedBeamWithCutsAndReferencesProvider(_docH);
            _measurementBoundingInfoByParsedBeamAndViewProvider = new MeasurementBoundingInfoByParsedBeamAndViewProvider(_docH);
        }

        /// <summary>
        /// Returns an empty list when the element is null, is not a FamilyInstance, does not face
        /// the view, has no references or no bounding info. Any exception is swallowed, and the
        /// dimensions collected up to that point are returned.
        /// </summary>
        public IEnumerable<Dimension> Measure(Element beam)
        {
            List<Dimension> result = new List<Dimension>();
            try
            {
                // Only family instances are parsed. Any other element type skips all work and
                // yields an empty list.
                if (beam != null && beam is FamilyInstance)
                {
                    // The identity transform parses the beam in its own document coordinates, with
                    // no link offset.
                    IParsedBeamWithCuts parsedBeam = _beamParser.Parse(beam, Transform.Identity);
                    // The beam is measured only when one of its side planes has a normal parallel
                    // to the view direction in either sign, meaning that side faces the viewer.
                    // Any other orientation gives no dimensions.
                    if (parsedBeam != null && parsedBeam.ParsedBeam.BP.SidePlanes.Any(sp => sp.Normal.IsVectorsEqualAnySideByPointCompare(_view.ViewDirection)))
                    {
                        var parsedBeamWithCutsAndReferences = _parsedBeamWithCutsAndReferencesProvider.Provide(parsedBeam);
                        // The null-conditional chain treats a null provider result, null
                        // references or an empty reference list alike, and skips the beam in each
                        // case.
                        if (parsedBeamWithCutsAndReferences?.AllReferences?.Any() == true)
                        {
                            // The bounding info supplies the view plane plus the left, right,
                            // bottom and top planes and lines around the beam. Every later
                            // measurement is placed against one of these pairs.
                            var measurementBounds = _measurementBoundingInfoByParsedBeamAndViewProvider.Provide(
                                new ParsedBeamMeasurementBoundingLinesArgs
                                {
                                    V = _view,
                                    B = parsedBeam.ParsedBeam
                                });

                            if (measurementBounds != null)
                            {
                                // The lookup and the total offset multipliers are rebuilt for each
                                // beam. MeasureTotalDimension and MeasureSideDimensions depend on
                                // the lookup, so it must be assigned before they are called.
                                _referencesLookup = new PointAndReferenceEdgeFaceInfoSearcher(_docH, parsedBeamWithCutsAndReferences.AllReferences);
                                _totalHorizontalBaseOffsetMultiplier = 0;
                                _totalVerticalBaseOffsetMultiplier = 0;
                                // The sorter receives the rule's base offset and the view scale so
                                // the manager can order and space the measurements it collects.
                                MeasurementSorter measurementSorter = new MeasurementSorter(_measureRule.BaseOffset, 1, _view.Scale);
                                MeasurementManager measurementManager = new MeasurementManager(_view.RightDirection, _view.UpDirection, measurementSorter, _view);

                                // total measurements
                                if (_measureRule.MeasureHorizontalTotal)
                                {
                                    // A null result means the farthest-reference search on the
                                    // chosen side did not return exactly two references, and then
                                    // no total is added.
                                    Measurement totalHorizontalMeasurement = MeasureTotalDimension(measurementBounds, MeasurementCategory.TotalHorizontal);
                                    if (totalHorizontalMeasurement != null)
                                        measurementManager.Add(totalHorizontalMeasurement);
                                }

                                if (_measureRule.MeasureVerticalTotal)
                                {
                                    Measurement totalVerticalMeasurement = MeasureTotalDimension(measurementBounds, MeasurementCategory.TotalVertical);
                                    if (totalVerticalMeasurement != null)
                                        measurementManager.Add(totalVerticalMeasurement);
                                }

                                // view side dimensions
                                List<PointAndReferenceEdgeFaceInfo> referencesOnViewPlane = _referencesLookup.FindEdgesOnPlane(measurementBounds.Planes.ViewPlane);
                                // With no references on the view plane, no side, cut or opening
                                // dimensions are made. The result then stays empty even when
                                // totals were found, because CreateDimensions runs only inside
                                // this branch.
                                if (!referencesOnViewPlane.IsNullOrEmptyIList())
                                {
                                    // reference points on connected edges must be removed because they interfere measurement by views
                                    referencesOnViewPlane = RemoveConnectionReferencePointsFromConnectedEdgesOnOneLine(referencesOnViewPlane);

                                    // The unused references are computed from every cut that has
                                    // data, before opening cuts are removed below, so references
                                    // lying on an opening's faces or edges are excluded here too.
                                    List<PointAndReferenceEdgeFaceInfo> not_used_references_by_cuts = FindAllReferencesWhichAreNotInsideAnyCut(referencesOnViewPlane, parsedBeamWithCutsAndReferences.Cuts.FindAll(x => x.CutData != null));
                                    // Opening cuts are captured first and then removed from the
                                    // shared Cuts list. After that, MeasureSideDimensions and
                                    // MeasureCutsSeparateFaces see only non-opening cuts, and the
                                    // removal also changes the provider's object.
                                    List<ICut> openingCuts = parsedBeamWithCutsAndReferences.Cuts.FindAll(c => c.IsOpeningCut());
                                    parsedBeamWithCutsAndReferences.Cuts.RemoveAll(c => c.IsOpeningCut());

                                    // Each of the four sides receives the same references and the
                                    // same unused list, so one reference may be added to several
                                    // side measurements. The manager's unique set settles any
                                    // duplicates.
                                    MeasurementBoundingInfoPair sideResult = new MeasurementBoundingInfoPair { P = measurementBounds.Planes.Left, L = measurementBounds.Lines.Left };
                                    List<Measurement> leftMeasurementResult = MeasureSideDimensions(measurementBounds, sideResult, parsedBeamWithCutsAndReferences, referencesOnViewPlane, not_used_references_by_cuts);
                                    if (!leftMeasurementResult.IsNullOrEmptyIList())
                                        measurementManager.AddRange(leftMeasurementResult);

                                    MeasurementBoundingInfoPair rightResult = new MeasurementBoundingInfoPair { P = measurementBounds.Planes.Right, L = measurementBounds.Lines.Right };
                                    List<Measurement> rightMeasurementResult = MeasureSideDimensions(measurementBounds, rightResult, parsedBeamWithCutsAndReferences, referencesOnViewPlane, not_used_references_by_cuts);
                                    if (!rightMeasurementResult.IsNullOrEmptyIList())
                                        measurementManager.AddRange(rightMeasurementResult);

                                    MeasurementBoundingInfoPair bottomResult = new MeasurementBoundingInfoPair { P = measurementBounds.Planes.Bottom, L = measurementBounds.Lines.Bottom };
                                    List<Measurement> bottomMeasurementResult = MeasureSideDimensions(measurementBounds, bottomResult, parsedBeamWithCutsAndReferences, referencesOnViewPlane, not_used_references_by_cuts);
                                    if (!bottomMeasurementResult.IsNullOrEmptyIList())
                                        measurementManager.AddRange(bottomMeasurementResult);

                                    MeasurementBoundingInfoPair topResult = new MeasurementBoundingInfoPair { P = measurementBounds.Planes.Top, L = measurementBounds.Lines.Top };
                                    List<Measurement> topMeasurementResult = MeasureSideDimensions(measurementBounds, topResult, parsedBeamWithCutsAndReferences, referencesOnViewPlane, not_used_references_by_cuts);
                                    if (!topMeasurementResult.IsNullOrEmptyIList())
                                        measurementManager.AddRange(topMeasurementResult);

                                    // The totals and all four side measurements are read back from
                                    // the manager here. Only this filtered set is turned into
                                    // dimensions.
                                    List<Measurement> uniqueMeasurements = measurementManager.UniqueMeasurements.ToList();

                                    // note offsets for total dimension
                                    if (_measureRule.MeasureHorizontalTotal)
                                    {
                                        // For example, when the horizontal total lies on the
                                        // bottom plane and the bottom side measurement uses that
                                        // same plane, the multiplier becomes 1.
                                        // GetOffsetCoeficient then places the total one extra
                                        // BaseOffset step beyond the side dimension.
                                        var total = uniqueMeasurements.Find(x => x.MeasurementCategoryType == MeasurementCategory.TotalHorizontal);
                                        if (total != null)
                                            if (uniqueMeasurements.Any(x => x.MeasurementCategoryType != MeasurementCategory.TotalHorizontal &&
                                                    x.Mbi.P.ArePlanesEqual(total.Mbi.P)))
                                                _totalHorizontalBaseOffsetMultiplier += 1;
                                    }

                                    // Same check for the vertical total against the left or right
                                    // side measurements. It must run before CreateDimensions,
                                    // which reads the multiplier.
                                    if (_measureRule.MeasureVerticalTotal)
                                    {
                                        var total = uniqueMeasurements.Find(x => x.MeasurementCategoryType == MeasurementCategory.TotalVertical);
                                        if (total != null)
                                            if (uniqueMeasurements.Any(x => x.MeasurementCategoryType != MeasurementCategory.TotalVertical &&
                                                    x.Mbi.P.ArePlanesEqual(total.Mbi.P)))
                                                _totalVerticalBaseOffsetMultiplier += 1;
                                    }

                                    // The result is replaced here, not appended to. Cut and
                                    // opening dimensions are added afterwards, so the main
                                    // dimensions stay in the result even if the cut stage produces
                                    // nothing.
                                    result = CreateDimensions(uniqueMeasurements);

                                    // cuts
                                    var cuts = new List<Measurement>();
                                    cuts.AddRange(MeasureCutsSeparateFaces(measurementBounds, parsedBeamWithCutsAndReferences, referencesOnViewPlane, not_used_references_by_cuts));
                                    // Openings are measured only when the rule enables them and at
                                    // least one opening cut was captured before the removal above.
                                    if (_measureRule.OpeningSettings.IncludeOpenings && !openingCuts.IsNullOrEmptyIList())
                                        cuts.AddRange(MeasureOpeningDimensions(measurementBounds, parsedBeamWithCutsAndReferences, openingCuts));
                                    // A second CreateDimensions call, so the rule's dimension type
                                    // is fetched again and offsets are applied per measurement
                                    // category.
                                    var cutDimensions = CreateDimensions(cuts);
                                    if (!cutDimensions.IsNullOrEmptyIList())
                                        result.AddRange(cutDimensions);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Collects the points where connected parallel curves meet, using only references that
        /// carry an edge. It then drops every reference whose point coincides with one of them,
        /// including references without an edge. The list is changed in place and the same instance
        /// is returned. On an exception, the list is returned as it stands at that moment.
        /// </summary>
        private List<PointAndReferenceEdgeFaceInfo> RemoveConnectionReferencePointsFromConnectedEdgesOnOneLine(List<PointAndReferenceEdgeFaceInfo> referencesOnViewPlane)
        {
            try
            {
                var connectionPoints = CurveArrayUtils.CollectAllConnectionPointsFromConnectedParallelCurves(referencesOnViewPlane.Where(x => x.E != null).Select(x => x.E.AsCurve()).ToList());
                referencesOnViewPlane.RemoveAll(x => connectionPoints.Any(p => p.IsTwoPointsEqualByDoubleComparison(x.PointReference.Point)));
            }
            catch (Exception)
            {

            }
            return referencesOnViewPlane;
        }

        /// <summary>
        /// Keeps a reference only when its face GUID matches no face of any cut and its edge
        /// matches no cut edge in either direction. For example, a reference on an end face
        /// untouched by any cut survives, while one on a notch face is dropped. An exception ends
        /// the scan, and only the references added so far are returned.
        /// </summary>
        private List<PointAndReferenceEdgeFaceInfo> FindAllReferencesWhichAreNotInsideAnyCut(List<PointAndReferenceEdgeFaceInfo> referencesOnViewPlane, List<ICut> cuts)
        {
            List<PointAndReferenceEdgeFaceInfo> result = new List<PointAndReferenceEdgeFaceInfo>();
            try
            {
                foreach (PointAndReferenceEdgeFaceInfo r in referencesOnViewPlane)
                {
                    if (!cuts.Any(x => x.CutData.AllFaces.Any(fi => fi.GUID == r.FI.GUID)) &&
                        !cuts.Any(x => x.CutData.AllFacesEdges.Any(e => e.AsCurve().IsCurvesEqualAnyDirection(r.E.AsCurve()))))
                        result.Add(r);
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Picks the plane and line for the total from the rule, then measures between the two
        /// farthest references along that line.
        /// </summary>
        private Measurement MeasureTotalDimension(MeasurementBoundingInfo mbi, MeasurementCategory measurementCategory)
        {
            MeasurementBoundingInfoPair measurementboundingInfo = GetTotalMeasurementBoundInfoByRule(_measureRule, mbi, measurementCategory);
            return MeasureTotalDimension(measurementboundingInfo, measurementCategory);
        }

        /// <summary>
        /// A measurement is produced only when the lookup returns exactly two references, the
        /// outermost pair along the line. It is tagged with the given category and carries its line
        /// and bounding pair so the total-offset check in Measure can compare planes.
        /// </summary>
        private Measurement MeasureTotalDimension(MeasurementBoundingInfoPair measurementboundingInfo, MeasurementCategory measurementCategory)
        {
            Measurement result = null;
            if (measurementboundingInfo != null)
            {
                List<PointAndReference> totalReferences = _referencesLookup.FindFarestReferences(measurementboundingInfo.L.Direction, measurementboundingInfo.P.Normal);
                if (!totalReferences.IsNullOrEmptyIList() && totalReferences.Count == 2)
                {
                    result = new Measurement(measurementboundingInfo.L.Direction, measurementboundingInfo.P.Normal);
                    result.MeasurementCategoryType = measurementCategory;
                    totalReferences.ForEach(r => result.Add(r.Point, r.ReferenceAPI));
                    result.MeasureLine = measurementboundingInfo.L;
                    result.Mbi = measurementboundingInfo;
                }
            }
            return result;
        }

        /// <summary>
        /// Horizontal totals go on the bottom or top side and vertical totals on the left or right
        /// side, as the rule selects. Only these two categories set a plane and line. Any other
        /// category returns a pair whose plane and line are both null.
        /// </summary>
        private MeasurementBoundingInfoPair GetTotalMeasurementBoundInfoByRule(ElementMeasureRule rule, MeasurementBoundingInfo mbi, MeasurementCategory measurementCategory)
        {
            Plane plane = null;
            Line line = null;
            switch (measurementCategory)
            {
                case MeasurementCategory.TotalHorizontal:
                    {
                        plane = rule.HorizontalTotalDimensionSide == VerticalDirection.Bottom ? mbi.Planes.Bottom : mbi.Planes.Top;
                        line = rule.HorizontalTotalDimensionSide == VerticalDirection.Bottom ? mbi.Lines.Bottom : mbi.Lines.Top;
                        break;
                    }
                case MeasurementCategory.TotalVertical:
                    {
                        plane = rule.VerticalTotalDimensionSide == HorizontalDirection.Left ? mbi.Planes.Left : mbi.Planes.Right;
                        line = rule.VerticalTotalDimensionSide == HorizontalDirection.Left ? mbi.Lines.Left : mbi.Lines.Right;
                        break;
                    }
            }
            return new MeasurementBoundingInfoPair { P = plane, L = line };
        }

        /// <summary>
        /// Starts from the two farthest references along the side line and tags the measurement as
        /// Sloped. It then adds the references of non-opening cuts and the unused references that
        /// the lookup finds non-interfering with the other view-plane references. The result holds
        /// at most one measurement. It is empty when the farthest search does not give exactly two
        /// references or when anything throws.
        /// </summary>
        private List<Measurement> MeasureSideDimensions(MeasurementBoundingInfo mbi, MeasurementBoundingInfoPair sideMbi, ParsedBeamWithCutsAndReferences parsedBeam, List<PointAndReferenceEdgeFaceInfo> referencesOnViewPlane, List<PointAndReferenceEdgeFaceInfo> notUsedReferencesByCuts)
        {
            List<Measurement> result = new List<Measurement>();
            try
            {
                List<PointAndReference> sideReferences = _referencesLookup.FindFarestReferences(sideMbi.L.Direction, sideMbi.P.Normal);
                if (!sideReferences.IsNullOrEmptyIList() && sideReferences.Count == 2)
                {
                    Measurement measurement = new Measurement(sideMbi.L.Direction, sideMbi.P.Normal);
                    measurement.MeasurementCategoryType = MeasurementCategory.Sloped;
                    sideReferences.ForEach(r => measurement.Add(r.Point, r.ReferenceAPI));
                    measurement.MeasureLine = sideMbi.L;
                    measurement.Mbi = sideMbi;

                    // cut references if any
                    if (_measureRule.CutsSettings.IncludeCuts)
                    {
                        // Cut references are added only when the rule includes cuts. The unused
                        // references below are added regardless of that switch.
                        foreach (ICut cut in parsedBeam.Cuts)
                        {
                            if (cut.Position != CutPosition.Undefined)
                            {
                                // Cuts with an undefined position are skipped before this check.
                                // Only cuts with data contribute, because their faces are needed
                                // to match references.
                                if (IsValidCutForSide(parsedBeam, cut, mbi, sideMbi))
                                {
                                    if (cut.CutData != null)
                                    {
                                        // Matching is by face GUID, and references without face
                                        // info are skipped so they cannot match.
                                        var cutReferences = referencesOnViewPlane.FindAll(x => cut.CutData.AllFaces.Any(fi => x.FI != null && fi.GUID == x.FI.GUID));
                                        if (cutReferences.Any())
                                        {
                                            // All references of one cut are passed together, so
                                            // the lookup decides which of them can join this
                                            // side's measurement without clashing with other
                                            // points on the view plane.
                                            var nonInterferingReferences = _referencesLookup.FindNonIterferingReferences(sideMbi.L.Direction, sideMbi.P.Normal, cutReferences, referencesOnViewPlane);
                                            if (!nonInterferingReferences.IsNullOrEmptyIList())
                                                nonInterferingReferences.ForEach(r => measurement.Add(r.Point, r.ReferenceAPI));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if(!notUsedReferencesByCuts.IsNullOrEmptyIList())
                    {
                        // Each unused reference is tested on its own against all view-plane
                        // references, one lookup per reference.
                        foreach (var notUsedReference in notUsedReferencesByCuts)
                        {
                            var nonInterferingReferences = _referencesLookup.FindNonIterferingReferences(sideMbi.L.Direction, sideMbi.P.Normal, new List<PointAndReferenceEdgeFaceInfo>() { notUsedReference }, referencesOnViewPlane);
                            if (!nonInterferingReferences.IsNullOrEmptyIList())
                                nonInterferingReferences.ForEach(r => measurement.Add(r.Point, r.ReferenceAPI));
                        }
                    }

                    result.Add(measurement);
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Returns false for opening cuts and true for every other cut. An exception while checking
        /// also gives false. The beam, bounding info and side arguments do not affect the outcome.
        /// </summary>
        private bool IsValidCutForSide(ParsedBeamWithCutsAndReferences parsedBeam, ICut cut, MeasurementBoundingInfo mbi, MeasurementBoundingInfoPair sideMbi)
        {
            try
            {
                if (cut.IsOpeningCut())
                    return false;
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Produces CutMeasurement entries for cut faces seen on the view plane, using the general
        /// face measurer. Each cut is measured on its own, and no measurement is made when the rule
        /// excludes cuts. An exception ends the loop, and the measurements collected so far are
        /// returned.
        /// </summary>
        private IEnumerable<Measurement> MeasureCutsSeparateFaces(MeasurementBoundingInfo mbi, ParsedBeamWithCutsAndReferences parsedBeam, List<PointAndReferenceEdgeFaceInfo> referencesOnViewPlane, List<PointAndReferenceEdgeFaceInfo> notUsedReferencesByCuts)
        {
            var result = new List<Measurement>();

            try
            {
                if (_measureRule.CutsSettings.IncludeCuts)
                {
                    foreach (ICut cut in parsedBeam.Cuts)
                    {
                        // Cutting-plane cuts have no face dimensions of their own here, cuts
                        // with an undefined position have no bounding plane to compare against,
                        // and cuts without cut data (a drill by detail) have no faces.
                        if (cut.Position != CutPosition.Undefined && cut.Type != CutType.CuttingPlane && cut.CutData != null)
                        {
                            // Cuts whose position gives no bounding plane on the parsed beam are
                            // skipped.
                            var cutBoundingPlane = parsedBeam.BP.GetBoundingPlaneByPosition(cut.Position);
                            if (cutBoundingPlane != null)
                            {
                                // As in MeasureSideDimensions, references are matched to the cut's
                                // faces by GUID, skipping references that lack face info.
                                var cutReferences = referencesOnViewPlane.FindAll(x => cut.CutData.AllFaces.Any(fi => x.FI != null && fi.GUID == x.FI.GUID));
                                var cutReferencesNotOnCutBoundingPlane = new List<PointAndReferenceEdgeFaceInfo>();
                                foreach (var cutRef in cutReferences)
                                {
                                    // The face normal is projected onto the view plane. A zero
                                    // projection means the face is parallel to the view plane. A
                                    // projection equal to the cut's bounding-plane normal means
                                    // the face lies along that bounding side. Both kinds are left
                                    // out, and only the cut's inner, sloped or stepped faces are
                                    // measured.
                                    var direction = VectorUtils.GetVectorOnPlane(cutRef.FI.N, mbi.Planes.ViewPlane);
                                    if (direction != null && !direction.IsTwoPointsEqualByDoubleComparison(XYZ.Zero, 0.0001) && !direction.IsTwoPointsEqualByDoubleComparison(cutBoundingPlane.Normal))
                                        cutReferencesNotOnCutBoundingPlane.Add(cutRef);
                                }
                                if (!cutReferencesNotOnCutBoundingPlane.IsNullOrEmptyIList())
                                {
                                    // Face infos are converted into faces with their transforms,
                                    // the input the general measurer expects.
                                    List<FaceAndTransfom> facesAndTransfoms = FaceInfo.ConvertToFaceAndTransfoms(cutReferencesNotOnCutBoundingPlane.Select(x => x.FI).ToList());
                                    if (!facesAndTransfoms.IsNullOrEmptyIList())
                                    {
                                        var measurements = MeasureFacesByGeneralMeasurer(facesAndTransfoms);
                                        if (!measurements.IsNullOrEmptyIList())
                                        {
                                            measurements.ForEach(x => x.MeasurementCategoryType = MeasurementCategory.CutMeasurement);
                                            result.AddRange(measurements);
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Measures the faces of each opening whose bounding plane normal is parallel, in either
        /// sign, to the view plane normal, which keeps only openings on a side facing the viewer.
        /// The results are tagged Opening. An exception stops the loop, and the measurements
        /// gathered so far are returned.
        /// </summary>
        private List<Measurement> MeasureOpeningDimensions(MeasurementBoundingInfo mbi, ParsedBeamWithCutsAndReferences parsedBeam, List<ICut> openingCuts)
        {
            var result = new List<Measurement>();
            try
            {
                foreach (var cut in openingCuts)
                {
                    var cutBoundingPlane = parsedBeam.BP.GetBoundingPlaneByPosition(cut.Position);
                    if (cutBoundingPlane != null)
                    {
                        if (cutBoundingPlane.Normal.AreEqualInAnyDirection(mbi.Planes.ViewPlane.Normal))
                        {
                            // Cut data may be null here, because opening cuts are not filtered by
                            // CutData in Measure, so the face list passed on can be null.
                            List<FaceAndTransfom> facesAndTransfoms = FaceInfo.ConvertToFaceAndTransfoms(cut.CutData?.AllFaces);
                            if (!facesAndTransfoms.IsNullOrEmptyIList())
                            {
                                var measurements = MeasureFacesByGeneralMeasurer(facesAndTransfoms);
                                if (!measurements.IsNullOrEmptyIList())
                                {
                                    measurements.ForEach(x => x.MeasurementCategoryType = MeasurementCategory.Opening);
                                    result.AddRange(measurements);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Runs the general measurer over the faces and removes duplicate measurements with an
        /// equality comparer. If any face is cylindrical, the comparer that only checks arcs
        /// replaces the default one for the whole set.
        /// </summary>
        private List<Measurement> MeasureFacesByGeneralMeasurer(List<FaceAndTransfom> facesAndTransfoms)
        {
            List<Measurement> result = new List<Measurement>();
            try
            {
                var facesMeasurement = _generalFacesMeasurer.MeasureFaces(facesAndTransfoms);
                if (facesMeasurement.Measurements.Any())
                {
                    HashSet<Measurement> uniqueMeasurements = new HashSet<Measurement>(new MeasurementEqualityComparer());
                    if (facesAndTransfoms.Any(f => f.Face is CylindricalFace))
                        uniqueMeasurements = new HashSet<Measurement>(new MeasurementOnlyArcsEqualityComparer());

                    // Duplicates are dropped as they are added, so the first of equal measurements
                    // is the one kept.
                    facesMeasurement.Measurements.ForEachExt(m => uniqueMeasurements.Add(m));
                    result.AddRange(uniqueMeasurements.ToList());
                }

            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Sets the rule's dimension type on the shared dimensioner, reads its snap distance, moves
        /// each measurement in place by its category offset, and then creates dimensions. A failure
        /// on one measurement skips only that measurement. A failure in the setup returns an empty
        /// list.
        /// </summary>
        private List<Dimension> CreateDimensions(List<Measurement> allMeasurements)
        {
            List<Dimension> result = new List<Dimension>();
            try
            {
                _dimensionsCreator.DimensionType = _dimensionTypeProvider.GetDimensionType(_measureRule.DimensionType.Id);
                // The snap distance starts at 0. If it stays 0, every offset vector is zero and
                // the measurements are not moved.
                var snapDist = 0.0;
                Maybe<DimensionType>.Some(_dimensionsCreator.DimensionType).Do(d => { snapDist = d.GetSnapDistance(); });
                foreach (Measurement m in allMeasurements)
                {
                    try
                    {
                        var offset = GetOffsetCoeficient(m, snapDist);
                        // The move changes the measurement object itself, so a measurement passed
                        // through here twice would be shifted twice.
                        m.Move(offset);

                        foreach (Dimension d in _dimensionsCreator.CreateDimension(_view, m))
                        {
                            if (d != null)
                                result.Add(d);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Offset = measurement.Direction × snap distance × category coefficient × view scale. For
        /// example, a TotalHorizontal with BaseOffset 2 and a multiplier of 1 gives a coefficient
        /// of 3. With a snap distance of 0.01 and a scale of 50, that is 0.01 × 3 × 50 = 1.5 along
        /// Direction.
        /// </summary>
        private XYZ GetOffsetCoeficient(Measurement measurement, double snapDist)
        {
            double coeff = 1;
            switch (measurement.MeasurementCategoryType)
            {
                case MeasurementCategory.TotalHorizontal:
                    coeff = _measureRule.BaseOffset + _totalHorizontalBaseOffsetMultiplier;
                    break;
                case MeasurementCategory.TotalVertical:
                    coeff = _measureRule.BaseOffset + _totalVerticalBaseOffsetMultiplier;
                    break;
                // The opening coefficient is negated, so opening dimensions move against
                // Direction, opposite to the other categories.
                case MeasurementCategory.Opening:
                    coeff = -_measureRule.OpeningSettings.BaseOffset;
                    break;
                case MeasurementCategory.CutMeasurement:
                    coeff = _measureRule.CutsSettings.BaseOffset;
                    break;
                // Sloped side measurements and Standard or unknown categories all use the plain
                // BaseOffset, so only the totals receive the extra multiplier steps.
                case MeasurementCategory.Sloped:
                    coeff = _measureRule.BaseOffset;
                    break;
                case MeasurementCategory.Standard:
                default:
                    coeff = _measureRule.BaseOffset;
                    break;
            }
            return measurement.Direction * snapDist * coeff * _viewScale;
        }
    }
}
