/*
 * Pairs a parsed beam with point-and-reference entries: one for each end of every edge of every
 * parsed face, plus two at the beam's solid-based start point when the instance exposes a Front
 * reference. Beams whose parsed face list is null or empty give null. The entries come from an
 * iterator, so the geometry is read only when AllReferences is enumerated, and it is read again on
 * each enumeration.
 */
namespace BelveTra.GeometryAnalyzer.Providers
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using BelveTra.ElementExtentions;
    using BelveTra.Geometry;
    using BelveTra.Geometry.DataClasses;
    using BelveTra.Geometry.ReferencePlanesUtilities;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
    using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
    using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;
    using BelveTra.Utilities;

    public class ParsedBeamWithCutsAndReferencesProvider : IValueProvider<IParsedBeamWithCuts, ParsedBeamWithCutsAndReferences>
    {
        private DocumentContainer _docH = null;
        public ParsedBeamWithCutsAndReferencesProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public ParsedBeamWithCutsAndReferences Provide(IParsedBeamWithCuts parsedBeam)
        {
            // Without this check, an empty face list would skip the edge loop below but still
            // yield the two start-point entries.
            if (!parsedBeam.ParsedBeam.Faces.IsNullOrEmptyIList())
            {
                return new ParsedBeamWithCutsAndReferences()
                {
                    ParsedBeam = parsedBeam,
                    AllReferences = GetReferences(parsedBeam.ParsedBeam)
                };
            }
            else return null;
        }

        /// <summary>
        /// A face with four edges yields eight entries. Each carries the face, the edge, the
        /// endpoint's coordinates and that endpoint's reference, and the two yields differ only in
        /// the end index, 0 or 1.
        /// </summary>
        private IEnumerable<PointAndReferenceEdgeFaceInfo> GetReferences(IParsedBeam parsedBeam)
        {
            foreach (FaceInfo fi in parsedBeam.Faces)
            {
                foreach (Edge e in fi.EdgesAll)
                {
                    yield return new PointAndReferenceEdgeFaceInfo()
                    {
                        ReferenceType = ReferenceLocation.FaceEdge,
                        FI = fi,
                        E = e,
                        PointReference = 
                        new PointAndReference(
                            CurveUtils.GetEndPoint(e.AsCurve(), 0), 
                            e.GetEndPointReference(0))
                    };
                    yield return new PointAndReferenceEdgeFaceInfo()
                    {
                        ReferenceType = ReferenceLocation.FaceEdge,
                        FI = fi,
                        E = e,
                        PointReference =
                        new PointAndReference(
                            CurveUtils.GetEndPoint(e.AsCurve(), 1), 
                            e.GetEndPointReference(1))
                    };
                }
            }

            // Both start entries share the Front reference and the point from Start_P_by_Solids
            // and are tagged Left. They differ only in Dir: the top side normal in the first, the
            // FenceSideOp normal in the second.
            var start = ReferencePlaneUtils.GetReferenceFromInstanceByType(parsedBeam.E as FamilyInstance, FamilyInstanceReferenceType.Front);
            if (start != null)
            {
                yield return new PointAndReferenceEdgeFaceInfo()
                {
                    ReferenceType = ReferenceLocation.Left,
                    R = start,
                    PointReference =
                    new PointAndReference(
                        parsedBeam.Start_P_by_Solids(),
                        start),
                    Dir = parsedBeam.BP.TopSide.Normal
                };

                yield return new PointAndReferenceEdgeFaceInfo()
                {
                    ReferenceType = ReferenceLocation.Left,
                    R = start,
                    PointReference =
                    new PointAndReference(
                        parsedBeam.Start_P_by_Solids(),
                        start),
                    Dir = parsedBeam.BP.FenceSideOp.Normal
                };
            }
        }
    }
}
