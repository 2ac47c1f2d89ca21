/*
 * Turns solids into FaceInfo entries through FaceInfo.GetFacesAll and drops entries whose F has
 * zero area or is a HermiteFace or RuledFace. It then runs JoinedFacesInfo.CollectJoinedFaces on
 * the filtered list and returns that list.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class FaceInfoCollectorWithJoinedFacesCollector : IValueProvider<List<Solid>, List<FaceInfo>>
    {
        public List<FaceInfo> Provide(List<Solid> solids)
        {
            var result = FaceInfo.GetFacesAll(solids);
            result.RemoveAll(x => DoubleUtilities.IsDoublesEqual(x.F.Area, 0) 
                                    || x.F is HermiteFace
                                    || x.F is RuledFace);
            // Runs after filtering, so the removed entries take no part in the joined-faces pass.
            JoinedFacesInfo.CollectJoinedFaces(result);
            return result;
        }
    }
}
