/*
 * Produces a lightweight parsed beam that holds only position vectors and a box of bounding planes
 * built from them, without collecting solids or faces. The position vectors are computed with the
 * caller's transform. The two end planes come from the end points of the beam's LC_by_Solids
 * curve, and the four side planes are oriented by the position vectors. Of the injected
 * properties, Parse uses only PositionVectorsCalculatorProvider.
 */
using Autodesk.Revit.DB;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;

using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BeamParserOnlyPositionVectors : IBeamParserWithMarkingCollector
    {
        public IValueProvider<Element, IPositionVectorsCalculator> PositionVectorsCalculatorProvider { get; set; }
        public ISolidExtractor SolidsExtractor { get; set; }
        public IValueProvider<List<Solid>, List<FaceInfo>> BeamFacesCollector { get; set; }
        public IBoundingPlanesParser BoundaryPlanesParser { get; set; }
        public IValueProvider<Element, IBoundingFacesParser> BoundaryFacesParserProvider { get; set; }
        public ICutsPrecollector InitialCutsCollector { get; set; }
        public IMarkingInfoCollector MarkingCollector { get; set; }

        public Func<Element, Transform, List<Solid>> SolidExtractionFunc { get; set; } = SolidUtilities.GetVisibleSolids;

        public IParsedBeam Parse(Element beam, Transform t)
        {
            // There is no exception handling here, so errors from the calculator reach the caller.
            PositionVectors positionVectors = PositionVectorsCalculatorProvider.Provide(beam).Calculate(beam, t);
            if (positionVectors != null)
            {
                IParsedBeam result = new ParsedBeam(beam)
                {
                    PV = positionVectors,
                };
                // End points 0 and 1 of LC_by_Solids fix both the length direction and the
                // positions of the Left and Right planes.
                XYZ cubePt0 = CurveUtils.GetEndPoint(result.LC_by_Solids, 0);
                XYZ cubePt1 = CurveUtils.GetEndPoint(result.LC_by_Solids, 1);
                XYZ cubeLengthVector = cubePt0.GetVector(cubePt1);
                // The centroid is the midpoint of the two ends. For example, ends (0,0,0) and
                // (10,0,0) give (5,0,0).
                XYZ centroid = new List<XYZ> { cubePt0, cubePt1 }.GetMeanPoint();
                // Left's normal is the negated length vector and Right's is the vector itself, so
                // the end planes face opposite ways. The four side planes all pass through the
                // centroid, so they carry orientation but not the beam's cross-section extent.
                BoundingPlanes boundaryPlanes = new BoundingPlanes()
                {
                    Left = PlaneUtils.NewPlane(cubeLengthVector.Negate(), cubePt0),
                    Right = PlaneUtils.NewPlane(cubeLengthVector, cubePt1),
                    Front = PlaneUtils.NewPlane(positionVectors.Front, centroid),
                    Back = PlaneUtils.NewPlane(positionVectors.Back, centroid),
                    Bottom = PlaneUtils.NewPlane(positionVectors.Bottom, centroid),
                    Top = PlaneUtils.NewPlane(positionVectors.Top, centroid)
                };
                result.BP = boundaryPlanes;
                return result;
            }
            // Null means no position vectors could be calculated, and no bounding planes are
            // built.
            return null;
        }
    }
}
