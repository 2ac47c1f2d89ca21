/*
 * Builds a Revit selection filter that accepts family instances whose location-line direction is
 * parallel to given vectors. GetFilter chooses the filter from GLOBAL_STATE.IsFloorRoof(). In the
 * floor/roof case, the element direction is projected with XYZ.BasisZ and compared to bottomToTop
 * projected the same way. It is also projected with bottomToTop and compared to the normal.
 */
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement
{
    public class ExternalElementSelectionFilter
    {
        public static ISelectionFilter GetFilter(XYZ bottomToTop, XYZ normal)
        {
            if (GLOBAL_STATE.IsFloorRoof())
            {
                return new LocationLineParallelToVectorsOnZPlaneFilter(bottomToTop, normal);
            }
            // Outside the floor/roof case, both vectors are handed unprojected to the general
            // filter.
            XYZ[] vectors = new XYZ[] { bottomToTop, normal };
            return new LocationLineParallelToVectorsFilter(vectors);
        }
    }

    public class LocationLineParallelToVectorsOnZPlaneFilter : ISelectionFilter
    {
        private readonly List<XYZ> _vectorsOnZPlane;
        private readonly List<XYZ> _vectorsOnNormalPlane;
        private XYZ _bottomToTop;
        public LocationLineParallelToVectorsOnZPlaneFilter(XYZ vectorToProjectOnZPlane, XYZ normalVector)
        {
            _bottomToTop = vectorToProjectOnZPlane;
            // The Z-plane reference is computed once here, so each AllowElement call only projects
            // the candidate's direction.
            _vectorsOnZPlane = new List<XYZ> { ProjectionUtils.VectorProjectionOnPlane(vectorToProjectOnZPlane, XYZ.BasisZ) };
            _vectorsOnNormalPlane = new List<XYZ> { normalVector };
        }
        /// <summary>
        /// Elements that are not family instances, or that yield no location-line vector, are
        /// rejected; otherwise a match in either plane is enough.
        /// </summary>
        public bool AllowElement(Element element)
        {
            if (element is FamilyInstance)
            {
                XYZ lcVec = LocationUtils.GetVectorOfElementLocationLine(element);
                if (lcVec != null)
                {
                    return (IsParallelInZPlane(lcVec) || IsParallelInNormalPlane(lcVec));
                }
            }
            return false;
        }
        private bool IsParallelInZPlane(XYZ lcVec)
        {
            XYZ vecProject = ProjectionUtils.VectorProjectionOnPlane(lcVec, XYZ.BasisZ);
            foreach (XYZ v in _vectorsOnZPlane)
            {
                if (VectorUtils.AreParallel(vecProject, v))
                {
                    return true;
                }
            }
            return false;
        }
        private bool IsParallelInNormalPlane(XYZ lcVec)
        {
            // Projection here uses _bottomToTop, not the stored normal, so the normal is compared
            // against a direction with its bottom-to-top component handled by ProjectionUtils.
            XYZ vecProject = ProjectionUtils.VectorProjectionOnPlane(lcVec, _bottomToTop);
            foreach (XYZ v in _vectorsOnNormalPlane)
            {
                if (VectorUtils.AreParallel(vecProject, v))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returning false blocks picking sub-element references such as faces or edges.
        /// </summary>
        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
