/*
 * Places one sleeper family instance on a selected host face and stores its settings on it. Insert
 * pulls the host, config and symbol from providers. It then casts a test line from FaceI.C along
 * the face's BottomToTop vector and keeps the face edges that line crosses. After edges parallel
 * to the line are removed, exactly one must remain; it becomes the placement curve, turned to its
 * positive direction. After placing and regenerating, Insert sets rotation, cross-section and
 * slope parameters, applies provider parameters, justification and marks, and saves the insertion
 * info through the persistence schema.
 */
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.SplitExtentions.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.DTO;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance;
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers
{
    public class SleeperInserter
    {
        private DocumentContainer _docH;
        private IProvider<HostSplitM> _hostProvider;
        private IProvider<RafterInsertionConfig> _configProvider;
        private IValueProvider<RafterInsertionConfig, ElementType> _symbolProvider;
        private IValueProvider<InsertedSleeperData, List<ValueAndParamInfo>> _parametersProvider;
        private IValueProvider<InsertedSleeperData, SleeperInsertionInfo> _sleeperInsertionInfoProvider;
        private IProvider<GeneralElementSchema<SleeperInsertionInfo>> _sleeperPersistanceSchemaProvider;

        public SleeperInserter(DocumentContainer docH,
                            IProvider<HostSplitM> hostProvider,
                            IProvider<RafterInsertionConfig> configProvider,
                            IValueProvider<RafterInsertionConfig, ElementType> symbolProvider,
                            IValueProvider<InsertedSleeperData, List<ValueAndParamInfo>> parametersProvider,
                            IValueProvider<InsertedSleeperData, SleeperInsertionInfo> sleeperInsertionInfoProvider,
                            IProvider<GeneralElementSchema<SleeperInsertionInfo>> sleeperPersistanceSchemaProvider)
        {
            _docH = docH;
            _hostProvider = hostProvider;
            _configProvider = configProvider;
            _symbolProvider = symbolProvider;
            _parametersProvider = parametersProvider;
            _sleeperInsertionInfoProvider = sleeperInsertionInfoProvider;
            _sleeperPersistanceSchemaProvider = sleeperPersistanceSchemaProvider;
        }

        /// <summary>
        /// Returns a list holding at most one sleeper. A missing host, config or symbol, any
        /// crossing count other than one, or a caught exception leaves the list empty.
        /// </summary>
        public List<Element> Insert()
        {
            var ret = new List<Element>();
            try
            {
                var host = _hostProvider.Provide();
                if (host != null)
                {
                    var cfg = _configProvider.Provide();
                    if (cfg != null)
                    {
                        var symbol = _symbolProvider.Provide(cfg);
                        if (symbol != null)
                        {
                            // The line runs 10000 units from FaceI.C along BottomToTop, so only
                            // edges within that reach in that direction can register a crossing.
                            Line testLine = LineUtils.NewLine(host.HostModel.SelectedFace.FaceI.C, host.HostModel.SelectedFace.FaceI.C + host.HostModel.SelectedFace.FaceVectors.BottomToTop * 10000, true);
                            var intersect = host.HostModel.SelectedFace.FaceI.EdgesAllAsCurves.FindAll(e => !CollectionUtils.IsNullOrEmptyIList(IntersectionUtils.GetIntersectPointsReal(e, testLine)));
                            if (!CollectionUtils.IsNullOrEmptyIList(intersect))
                            {
                                // Edges whose direction matches the test line in either sense,
                                // within 0.0001, are dropped, so edges running along the line do
                                // not count as crossings.
                                intersect.RemoveAll(x => VectorUtils.IsVectorsEqualAnySideByPointCompare(x.GetVectorOfCurve(), testLine.Direction, 0.0001));
                                // Zero or several remaining crossings leave nothing inserted.
                                if (intersect.Count == 1)
                                {
                                    var curveForAnalize = intersect[0];
                                    // The same positive-direction vector is passed later to
                                    // SetSleeperSpecificParameters as posDir, where it drives both
                                    // slope angles.
                                    var sleeperTopSurfaceProjectionDir = curveForAnalize.GetVectorOfCurveByToPositiveDirection();
                                    curveForAnalize = curveForAnalize.MakeCurveGoDirection(sleeperTopSurfaceProjectionDir);
                                    var sleeperInstance = InsertSleeper(host.HostModel.SelectedFace, symbol as FamilySymbol, curveForAnalize);
                                    if (sleeperInstance != null)
                                    {
                                        // Regenerating here lets the parameter steps below read
                                        // the placed instance's updated state, such as
                                        // FacingOrientation.
                                        _docH.RegenerateDocument();
                                        var insertionData = new InsertedSleeperData()
                                        {
                                            SleeperIndex = cfg.Index,
                                            HostModel = host,
                                            LC = curveForAnalize,
                                            Sleeper = sleeperInstance
                                        };
                                        SetSleeperSpecificParameters(insertionData, sleeperTopSurfaceProjectionDir);
                                        var parameters = _parametersProvider.Provide(insertionData);
                                        if (!CollectionUtils.IsNullOrEmptyIList(parameters))
                                        {
                                            // Each entry's own parameter provider writes its value
                                            // onto the new instance.
                                            parameters.ForEach(x => x.P.ParameterProvider.SetValue(sleeperInstance, x.Value));
                                        }
                                        FramingRoofHipValleyGirderSleeperJustificationSetter.SetCenterParameters(sleeperInstance);
                                        // Marks are applied with the RidgeBeam kind, the same kind
                                        // SleeperInserterProvider uses to pick the symbol.
                                        cfg?.MarkConfig?.Marks?.Apply(sleeperInstance, RoofBeamType.RidgeBeam);
                                        // The saved info carries the RoofGuid that
                                        // AllInsertedSleepersBySelectionProvider later matches on
                                        // to find sleepers of the same roof.
                                        _sleeperPersistanceSchemaProvider.Provide().SaveInfo(sleeperInstance, _sleeperInsertionInfoProvider.Provide(insertionData));
                                        ret.Add(sleeperInstance);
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
            return ret;
        }

        /// <summary>
        /// Steps run in order, and any exception silently skips the remaining ones; parameters
        /// already set stay set.
        /// </summary>
        private void SetSleeperSpecificParameters(InsertedSleeperData insertionData, XYZ posDir)
        {
            try
            {
                insertionData.Sleeper.SetParameterValue(BuiltInParameter.START_JOIN_ROTATION_PARAM, 0);
                insertionData.Sleeper.SetParameterValue(BuiltInParameter.END_JOIN_ROTATION_PARAM, 0);

                // SetCrossSection regenerates the document after setting the rotation, so the
                // FacingOrientation read below reflects the new cross-section.
                SetCrossSection(insertionData);
                insertionData.Sleeper.SetParameterValue("#Slope_T_Angle", BeamCreator.GetAnglePerpendicularyWithGround(insertionData.HostModel.HostModel.SelectedFace.FaceVectors, posDir));
                var topFace = insertionData.HostModel.HostModel.GetFirstTopFaceConnectedToFace(insertionData.HostModel.HostModel.SelectedFace);

                if (topFace != null)
                {
                    // Both planes pass through the origin, so only their orientations matter. The
                    // intersection gives the direction in which a plane normal to posDir meets the
                    // top face's plane, and a null result skips the second slope.
                    var secPlnDir = IntersectionUtils.PlanePlaneIntersection(Plane.CreateByNormalAndOrigin(posDir, XYZ.Zero),
                                                                             Plane.CreateByNormalAndOrigin(topFace.FaceVectors.Normal, XYZ.Zero))?.Direction;
                    if (secPlnDir != null)
                    {
                        // topSurfDir lies in the plane normal to posDir, perpendicular to the
                        // instance's facing.
                        var topSurfDir = posDir.CrossProduct(insertionData.Sleeper.FacingOrientation).Normalize();
                        // Takes the complement of the signed minimum angle on that plane. For
                        // example, an angle of π/2 gives 0, and π/6 or −π/6 gives π/3.
                        var angSlope = Math.Abs(Math.PI / 2 - Math.Abs(AngleUtils.GetMinSlopeWithSignOnPlane(secPlnDir, topSurfDir, posDir)));
                        insertionData.Sleeper.SetParameterValue("#Slope_Angle_T", angSlope);
                    }
                }
            }
            catch { }
        }

        private void SetCrossSection(InsertedSleeperData insertionData)
        {
            try
            {
                // A null result leaves the cross-section untouched and skips the regeneration.
                var factoParam = Providers.SleeperParametersProvider.GetCrossRotationParameter(insertionData);
                if (factoParam != null)
                {
                    factoParam?.P?.ParameterProvider?.SetValue(insertionData.Sleeper, factoParam.Value);
                    insertionData.Sleeper.Document.RegenerateDocument();
                }
            }
            catch { }
        }

        /// <summary>
        /// Curve-based families are placed on the face reference FaceI.R, with lc cast to Line,
        /// which is null when lc is not a Line. Every other placement type goes through
        /// BeamUtils.Insert with the curve as is.
        /// </summary>
        private FamilyInstance InsertSleeper(GeometryAnalyzer.HostModel.HostFaceM selectedFace, FamilySymbol sleeperSymbol, Curve lc)
        {
            switch (sleeperSymbol.Family.FamilyPlacementType)
            {
                case FamilyPlacementType.CurveBased: { return CreateFamilyInstanceUtils.NewFamilyInstance(_docH.Doc, selectedFace.FaceI.R, lc as Line, sleeperSymbol); }
                default: { return BeamUtils.Insert(_docH.Doc, lc, sleeperSymbol, false); }
            }
        }

        /// <summary>
        /// Collects all fine-detail faces of the host element, including the TLinked argument, and
        /// returns the one equal to the selected face. It returns null when none matches or when an
        /// exception is caught.
        /// </summary>
        private FaceInfo ComputeReference(HostSplitM host)
        {
            FaceInfo reference = null;
            try
            {
                List<FaceInfo> faces = FaceInfo.GetFacesAll(host.HostModel.HostElement, host.HostModel.TLinked, ViewDetailLevel.Fine);
                reference = faces.Find(f => f.IsEqualTo(host.HostModel.SelectedFace.FaceI, _docH.Doc));
            }
            catch (Exception)
            {

            }
            return reference;
        }
    }
}
