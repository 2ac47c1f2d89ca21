/*
 * Computes the bounding planes of a host element from faces of two layers and caches the result
 * per element UniqueId for the life of the instance. Provide gathers the faces through
 * CollectFaces and passes them, with the given position vectors and the identity transform, to
 * BoundingPlanesParser. Exceptions are swallowed, so failures come back as a null or partial
 * result.
 */
namespace BelveTra.GeometryAnalyzer.Services
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using BelveTra.ElementExtentions;
    using BelveTra.ElementUtils;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;
    using BelveTra.Utilities;

    public class HostObjectBoundingPlanesCalculator
    {
        private DocumentContainer _docH;
        /// <summary>
        /// The cache is keyed by UniqueId only, so a cached entry is returned whatever
        /// PositionVectors a later call passes.
        /// </summary>
        private Dictionary<string, BoundingPlanes> _cachedBoundingPlanes = new Dictionary<string, BoundingPlanes>();

        public HostObjectBoundingPlanesCalculator(DocumentContainer docH)
        {
            _docH = docH;
        }

        public BoundingPlanes Provide(Element e, PositionVectors pv)
        {
            BoundingPlanes bp = null;
            try
            {
                // A stored null counts as a miss: the planes are parsed again and the else branch
                // below overwrites the entry.
                if(_cachedBoundingPlanes.ContainsKey(e.UniqueId) && _cachedBoundingPlanes[e.UniqueId] != null)
                {
                    return _cachedBoundingPlanes[e.UniqueId];
                }

                var faces = CollectFaces(e);

                if (faces.IsNullOrEmptyIList())
                {
                    return bp;
                }

                bp = new GeometryParsers.BeamParsers.Implementations.BoundingPlanesParser().Parse(pv, faces, Transform.Identity);

                if(!_cachedBoundingPlanes.ContainsKey(e.UniqueId))
                {
                    _cachedBoundingPlanes.Add(e.UniqueId, bp);
                }
                else
                {
                    _cachedBoundingPlanes[e.UniqueId] = bp;
                }
            }
            catch (System.Exception)
            { }

            return bp;
        }

        private List<FaceInfo> CollectFaces(Element e)
        {
            List<FaceInfo> faces = new List<FaceInfo>();
            try
            {
                List<FaceInfo> botFaces = null;
                List<FaceInfo> topFaces = null;

                // Roofs and floors take the Model and Interior layers; every other element takes
                // Structure and Finish1. Bottom faces are added before top faces, and an exception
                // keeps whatever was added so far.
                if (e is RoofBase || e is Floor)
                {
                    botFaces = FaceInfo.GetFacesInfo(e as HostObject, LayerType.Model);
                    topFaces = FaceInfo.GetFacesInfo(e as HostObject, LayerType.Interior);
                }
                else
                {
                    botFaces = FaceInfo.GetFacesInfo(e as HostObject, LayerType.Structure);
                    topFaces = FaceInfo.GetFacesInfo(e as HostObject, LayerType.Finish1);
                }

                if (!botFaces.IsNullOrEmptyIList())
                {
                    faces.AddRange(botFaces);
                }
                if (!topFaces.IsNullOrEmptyIList())
                {
                    faces.AddRange(topFaces);
                }
            }
            catch (System.Exception)
            { }

            return faces;
        }
    }
}
