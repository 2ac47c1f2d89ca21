/*
 * Classifies nothing: it returns every given face as undefined side faces and assigns no start,
 * end or side groups.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BoundingFacesParserEmpty : IBoundingFacesParser
    {
        /// <summary>
        /// Parse never reads this delegate, so setting it has no effect here.
        /// </summary>
        public Func<Plane, BoundingPlanes, List<FaceInfo>, List<FaceInfo>> ExtractStartEndBoundingFaces { get; set; }
        public BoundingFaces Parse(
            PositionVectors pv,
            BoundingPlanes BP,
            List<FaceInfo> referenceData
            )
        {
            try
            {
                var result = new BoundingFaces();
                // The start, end and side groups stay as a new BoundingFaces leaves them.
                result.UndefinedSideBoundingFaces = referenceData;
                return result;
            }
            catch
            {
            }
            // Reached only if building the result throws.
            return null;
        }
    }
}
