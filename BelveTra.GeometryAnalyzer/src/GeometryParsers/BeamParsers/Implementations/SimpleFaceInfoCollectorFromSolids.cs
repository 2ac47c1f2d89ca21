/*
 * Turns solids into FaceInfo entries through FaceInfo.GetFacesAll and removes entries whose F has
 * zero area or is a HermiteFace or RuledFace. It applies the same filter as the joined-faces
 * collector but skips the JoinedFacesInfo.CollectJoinedFaces step.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class SimpleFaceInfoCollectorFromSolids : IValueProvider<List<Solid>, List<FaceInfo>>
    {
        public List<FaceInfo> Provide(List<Solid> solids)
        {
            var result = FaceInfo.GetFacesAll(solids);
            result.RemoveAll(x => DoubleUtilities.IsDoublesEqual(x.F.Area, 0)
                                    || x.F is HermiteFace
                                    || x.F is RuledFace);
            return result;
        }
    }
}
