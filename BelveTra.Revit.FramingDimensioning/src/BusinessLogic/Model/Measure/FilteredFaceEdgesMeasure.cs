/*
 * Face measure whose edges come from a caller-supplied list instead of the face itself; Initialize
 * runs only after the list is stored, so GetEdgesWithTransform already returns the filtered list
 * when Initialize runs.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class FilteredFaceEdgesMeasure : FaceMeasure
    {
        readonly IEnumerable<EdgeWithTransform> _filteredFaceEdges = new List<EdgeWithTransform>();


        public FilteredFaceEdgesMeasure(Face face, Transform transform, XYZ xView, XYZ yView
            , List<EdgeWithTransform> filteredFaceEdges) : base(face, transform, xView, yView, true)
        {
            _filteredFaceEdges = filteredFaceEdges;
            this.Initialize();
        }


        public override IEnumerable<EdgeWithTransform> GetEdgesWithTransform()
        {
            return _filteredFaceEdges;
        }

    }
}
