using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BelveTra.Geometry.Extensions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BeamParser : IBeamParserBase
    {
        /// <summary>
        /// Both delegates are handed to SolidsExtractor. The visible-solid one feeds the faces and
        /// bounding planes, and the original-geometry one feeds the faces used for filtering and
        /// for the extra plane sets.
        /// </summary>
        public Func<Element, Transform, List<Solid>> SolidExtractionFunc { get; set; } = SolidUtilities.GetVisibleSolids;
        public Func<Element, Transform, List<Solid>> SolidOriginalExtractionFunc { get; set; } = SolidUtilities.GetOriginalGeometryForFamilyInstance;
        public IValueProvider<Element, IPositionVectorsCalculator> PositionVectorsCalculatorProvider { get; set; }
        public ISolidExtractor SolidsExtractor { get; set; }
        public IValueProvider<List<Solid>, List<FaceInfo>> BeamFacesCollector { get; set; }
        public IBoundingPlanesParser BoundaryPlanesParser { get; set; }
        public IValueProvider<Element, IBoundingFacesParser> BoundaryFacesParserProvider { get; set; }

        IPositionVectorsByFrameAdjuster _positionVectorsByFrameAdjuster;
        /// <summary>
        /// Frame data is optional: frame adjustment runs only when both of these and the
        /// constructor's adjuster are non-null.
        /// </summary>
        public FrameVectorBase FrameVectors { get; set; }
        public BoundingPlanes FrameBP { get; set; }

        public BeamParser(IPositionVectorsByFrameAdjuster positionVectorsByFrameAdjuster)
        {
            _positionVectorsByFrameAdjuster = positionVectorsByFrameAdjuster;
        }
        /// <summary>
        /// Returns null when no position vectors are produced, when the visible solids yield no
        /// faces, or when no bounding planes are found. Exceptions are not caught here.
        /// </summary>
        public IParsedBeam Parse(Element beam, Transform t)
        {
            var beamPvs = PositionVectorsCalculatorProvider.Provide(beam).Calculate(beam, Transform.Identity);
            if (beamPvs == null)
                return null;

            // The clone is taken before frame adjustment, so ElementPv and BpByElementPv keep the
            // element's own vectors even when beamPvs is replaced below.
            var elementPv = beamPvs.Clone();
            if (_positionVectorsByFrameAdjuster != null && FrameVectors != null && FrameBP != null)
            {
                beamPvs = _positionVectorsByFrameAdjuster.Provide(new PositionVectorsByFrameAdjusterArgs(FrameVectors, FrameBP, beam, beamPvs));
            }
              
            var solids = SolidsExtractor.Get(beam, t, SolidExtractionFunc);
            var facesData = BeamFacesCollector.Provide(solids);

            if (CollectionUtils.IsNullOrEmptyIList(facesData))
                return null;
            var bp = BoundaryPlanesParser.Parse(beamPvs, facesData, Transform.Identity);
            if (bp == null)
                return null;
            
            var solidsOriginal =
                SolidsExtractor.Get(beam, t, SolidOriginalExtractionFunc);
            var allFacesOriginal = BeamFacesCollector.Provide(solidsOriginal);
            // A visible face is kept when it lies on some original-geometry face by point
            // comparison, or when bp places it on a side plane. Only these faces go to the
            // bounding-faces parser.
            var sFaces = facesData.FindAll(x =>
                allFacesOriginal.Any(f =>
                    f.F.IsOnFaceByPointDoubleCompare(x.F)) ||
                    bp.FaceIsOnSidePlane(x));

            var bf = BoundaryFacesParserProvider.Provide(beam).Parse(beamPvs, bp, sFaces);
            var bpOriginalGeometry = BoundaryPlanesParser.Parse(beamPvs, allFacesOriginal, Transform.Identity);
            var bpElementPv = BoundaryPlanesParser.Parse(elementPv, allFacesOriginal, Transform.Identity);
            
            IParsedBeam pb = new ParsedBeam(beam)
                { ElementPv = elementPv, PV = beamPvs, BP = bp, BF = bf, BpOriginalGeometry = bpOriginalGeometry, BpByElementPv = bpElementPv,  Faces = facesData, JoinedSolid = solids[0] };
            CorrectOriginalBoundingPlanes(pb);
            return pb;
        }
        
        /// <summary>
        /// Moves the four planes of BpOriginalGeometry along their own normals so that the
        /// front-back and top-bottom distances match b() and h(), with the element's Horizontal and
        /// Vertical Offset parameters added. Example: b() = 0.5 and a front-back distance of 0.4
        /// give a difference of 0.1, so Back and Front each get 0.05. A Horizontal Offset of 0.02
        /// turns that into 0.07 for Back and 0.03 for Front. Any exception is written to Debug
        /// output and ends the correction at that point.
        /// </summary>
        void CorrectOriginalBoundingPlanes(IParsedBeam parsedBeam)
        {
            try
            {
                var bpHorizontal = parsedBeam.b();
                var bpVertical = parsedBeam.h();
                // A zero value gives no target size, so the planes are left unchanged.
                if (bpHorizontal.IsDoubleEqual(0.0) || bpVertical.IsDoubleEqual(0.0))
                {
                    return;
                }

                var frontBackDistance = parsedBeam.BpOriginalGeometry.Back.DistanceTo(parsedBeam.BpOriginalGeometry.Front);
                var topBottomDistance = parsedBeam.BpOriginalGeometry.Top.DistanceTo(parsedBeam.BpOriginalGeometry.Bottom);
                if (bpHorizontal.IsDoubleEqual(frontBackDistance) && bpVertical.IsDoubleEqual(topBottomDistance))
                {
                    return;
                }

                var differenceHoriziontal = bpHorizontal - frontBackDistance;
                var differenceVertical = bpVertical - topBottomDistance;
                var correctorBackTemp = differenceHoriziontal / 2d;
                var correctorFrontTemp = differenceHoriziontal / 2d;

                var correctorBottomTemp = differenceVertical / 2d;
                var correctorTopcTemp = differenceVertical / 2d;
                var parHoriziontalOffset =
                    ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(parsedBeam.E, "Horizontal Offset");
                var parVertcalOffset =
                    ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(parsedBeam.E, "Vertical Offset");

                if (!parHoriziontalOffset.IsDoubleEqual(0d))
                {
                    // When the back normal from the element vectors points opposite to the
                    // original-geometry one, the offset is negated so that it acts in the
                    // direction of the planes being moved.
                    if (parsedBeam.BpByElementPv.Back.Normal.AreEqual(parsedBeam.BpOriginalGeometry.Back.Normal.Negate()))
                    {
                        parHoriziontalOffset *= -1d;
                    }

                    correctorBackTemp += parHoriziontalOffset;
                    correctorFrontTemp -= parHoriziontalOffset;
                }

                if (!parVertcalOffset.IsDoubleEqual(0d))
                {
                    if (parsedBeam.BpByElementPv.Bottom.Normal.AreEqual(parsedBeam.BpOriginalGeometry.Bottom.Normal.Negate()))
                    {
                        parVertcalOffset *= -1d;
                    }
                    correctorBottomTemp += parVertcalOffset;
                    correctorTopcTemp -= parVertcalOffset;
                }

                // Each plane is rebuilt from its origin moved along its normal by its corrector,
                // keeping the same normal.
                parsedBeam.BpOriginalGeometry.Front = parsedBeam.BpOriginalGeometry.Front.Origin
                    .AddVector(parsedBeam.BpOriginalGeometry.Front.Normal.Multiply(correctorFrontTemp))
                    .NewPlane(parsedBeam.BpOriginalGeometry.Front.Normal);
                parsedBeam.BpOriginalGeometry.Back = parsedBeam.BpOriginalGeometry.Back.Origin
                    .AddVector(parsedBeam.BpOriginalGeometry.Back.Normal.Multiply(correctorBackTemp))
                    .NewPlane(parsedBeam.BpOriginalGeometry.Back.Normal);
                parsedBeam.BpOriginalGeometry.Top = parsedBeam.BpOriginalGeometry.Top.Origin
                    .AddVector(parsedBeam.BpOriginalGeometry.Top.Normal.Multiply(correctorBottomTemp))
                    .NewPlane(parsedBeam.BpOriginalGeometry.Top.Normal);
                parsedBeam.BpOriginalGeometry.Bottom = parsedBeam.BpOriginalGeometry.Bottom.Origin
                    .AddVector(parsedBeam.BpOriginalGeometry.Bottom.Normal.Multiply(correctorTopcTemp))
                    .NewPlane(parsedBeam.BpOriginalGeometry.Bottom.Normal);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }
    }
}
