/*
 * Parses a beam in a normalized frame. The position vectors are mapped onto the XYZ basis, with an
 * extra rotation when Right still differs from +X. The solids are extracted under the same
 * transform so that vectors and geometry agree. After a first plane parse, the transform gains a
 * translation that puts the start of TableFenceL at the origin, and solids, faces and planes are
 * taken again in that frame. Sides are swapped when the fence side is the narrower one, then faces
 * are filtered against the original geometry and bounding faces are parsed. Null is returned when
 * the vectors, the first faces or the first planes are missing.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Extensions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BeamParserWithTransformToXYZBaseAndLeftPointOnZero : IBeamParserBase
    {
        public Func<Element, Transform, List<Solid>> SolidExtractionFunc { get; set; } = SolidUtilities.GetVisibleSolids;
        public Func<Element, Transform, List<Solid>> SolidOriginalExtractionFunc { get; set; } = SolidUtilities.GetOriginalGeometryForFamilyInstance;
        public IValueProvider<Element, IPositionVectorsCalculator> PositionVectorsCalculatorProvider { get; set; }
        public ISolidExtractor SolidsExtractor { get; set; }
        public IValueProvider<List<Solid>, List<FaceInfo>> BeamFacesCollector { get; set; }
        public IBoundingPlanesParser BoundaryPlanesParser { get; set; }
        public IValueProvider<Element, IBoundingFacesParser> BoundaryFacesParserProvider { get; set; }

        public IParsedBeam Parse(Element member, Transform t)
        {
            var pv = PositionVectorsCalculatorProvider.Provide(member).Calculate(member, Transform.Identity);
            if (pv == null)
                return null;
            
            var translation = Transform.Identity;

            // Right, TopSide and FenceSideOp are mapped onto the X, Y and Z basis at the origin,
            // and pv is brought into that frame by the next call.
            translation = TransformUtils.GetTransformToXYZPlane(pv.Right, pv.TopSide, pv.FenceSideOp, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero);
            pv.GetTransformTo(translation);
            
            // When Right is not +X, the extra rotation is applied to the vectors and combined
            // into translation, so the solids follow the same orientation.
            if (!PointUtils.IsTwoPointsEqualByDoubleComparison(pv.Right, XYZ.BasisX))
            {
                var tRight = TransformUtils.GetTransformToXPlane(pv.Right);
                pv.GetTransformTo(tRight);
                translation *= tRight;
                pv.AppliedTransform = translation;
            }

            var solids = SolidsExtractor.Get(member, translation, SolidExtractionFunc);
            var facesData = BeamFacesCollector.Provide(solids);

            if (CollectionUtils.IsNullOrEmptyIList(facesData))
                return null;
            var bp = BoundaryPlanesParser.Parse(pv, facesData, Transform.Identity);
            if (bp == null)
                return null;
            
            // The start point of TableFenceL is moved to the origin. A start at (2, 0, 1) gives a
            // translation by (-2, 0, -1), which is then combined with the existing rotation.
            var tAdd = CurveUtils.GetEndPoint(bp.TableFenceL, 0);
            var tEnd = Transform.CreateTranslation(XYZ.Zero - tAdd);
            translation = tEnd * translation;
            
            // The geometry is re-extracted and the planes are reparsed so that both reflect the
            // shifted frame. This second parse has no null check.
            solids = SolidsExtractor.Get(member, translation, SolidExtractionFunc);
            facesData = BeamFacesCollector.Provide(solids);
            bp = BoundaryPlanesParser.Parse(pv, facesData, Transform.Identity);
            var fenceSideWidth = PlaneUtils.GetDistanceBetweenPlanes(bp.FenceSide, bp.FenceSideOp);
            var tableSideWidth = PlaneUtils.GetDistanceBetweenPlanes(bp.TableSide, bp.TopSide);
            
            // A swap happens only when the widths differ beyond tolerance and the fence side is
            // narrower, for example 0.1 against 0.2. The planes are then reparsed with the swapped
            // vectors.
            if (!DoubleUtilities.IsDoublesEqual(fenceSideWidth, tableSideWidth) && fenceSideWidth < tableSideWidth)
            {
                pv.SwapSides();
                bp = BoundaryPlanesParser.Parse(pv, facesData, Transform.Identity);
                fenceSideWidth = PlaneUtils.GetDistanceBetweenPlanes(bp.FenceSide, bp.FenceSideOp);
                tableSideWidth = PlaneUtils.GetDistanceBetweenPlanes(bp.TableSide, bp.TopSide);
            }
            
            var solidsOriginal =
                SolidsExtractor.Get(member, translation, SolidOriginalExtractionFunc);
            var allFacesOriginal = BeamFacesCollector.Provide(solidsOriginal);
            // Unlike BeamParser, a face also matches an original face when IsFacesEqual holds for
            // the pair.
            var sFaces = facesData.FindAll(x =>
                allFacesOriginal.Any(f => f.F.IsOnFaceByPointDoubleCompare(x.F) || f.F.IsFacesEqual(x.F)) ||
                bp.FaceIsOnSidePlane(x));

            var bf = BoundaryFacesParserProvider.Provide(member).Parse(pv, bp, sFaces);
            
            IParsedBeam pb = new ParsedBeam(member)
                { PV = pv, BP = bp, BF = bf,  Faces = facesData };
            return pb;
        }
    }
}
