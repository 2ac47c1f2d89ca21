/*
 * Finds the element a Revit part was ultimately made from, and derives roof directions: the
 * upslope vector, the normal of the largest planar face, and their cross product. GetPartsHost
 * first walks Part sources down to the deepest source part. It then follows that part's sources
 * until a non-Part element is reached. The upslope vector comes from a footprint roof's
 * slope-arrow line projected onto the roof plane, or else from the largest top face. Most methods
 * catch any exception and return null, so null can mean either missing data or a failed API call.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.ReferencePlanesUtilities;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Geometry.Polygons.Polygons;

namespace BelveTra.Geometry
{
    public static class PartUtilsHelperInGeometry
    {
        #region GET and SET
        /// <summary>
        /// возвращает родителя части (стену, потолок и т.д.). ВАЖНО - как долго будет обрабатываться, пока не знаю, так что если часто используется в цикле, то не кидать
        /// </summary>
        /// <param name="part">проверяемая часть</param>
        /// <returns>родитель части. если не была найдена, то вернет null</returns>
        public static Element GetPartsHost(Part part)
        {
            Element element = null;
            try
            {
                // The deepest source part is looked up first, because only its own sources lead to
                // the host; a part with no Part sources is its own deepest part.
                Part parentPart = GetPartsMostParentPart(part);
                if (parentPart != null)
                {
                    element = GetPartParent(parentPart);
                }
            }
            catch { }
            return element;
        }

        /// <summary>
        /// идем по зависимым частям. последняя часть - та, которая будет обработана первой и будет затем по алгоритму формировать детали
        /// </summary>
        /// <param name="part">проверяемая часть</param>
        /// <returns>часть, от которой зависит данная</returns>
        private static Part GetPartsMostParentPart(Part part)
        {
            Part parentPart = part;
            try
            {
                // Each source that resolves to a Part replaces the result with that part's deepest
                // ancestor, so with several Part sources the last one wins; after an exception the
                // value found so far is returned.
                foreach (LinkElementId id in part.GetSourceElementIds())
                {
                    Element element = part.Document.GetElement(id.HostElementId);
                    if (element is Part)
                        parentPart = GetPartsMostParentPart(element as Part);
                }
            }
            catch { }
            return parentPart;
        }

        /// <summary>
        /// получает родителя части (стену, потолок и т.д.).
        /// с условием того, что части являются первыми на выходе
        /// </summary>
        /// <param name="part">проверяемая часть</param>
        /// <returns>родитель части</returns>
        private static Element GetPartParent(Part part)
        {
            Element element = null;
            try
            {
                List<Element> elements = new List<Element>();
                // Part sources are resolved recursively, so a chain Part, Part, Wall adds the
                // wall; a recursion that finds nothing adds null, and ids that resolve to no
                // element are skipped.
                foreach (LinkElementId id in part.GetSourceElementIds())
                {
                    Element el = part.Document.GetElement(id.HostElementId);
                    if (el != null)
                    {
                        if (el is Part)
                            elements.Add(GetPartParent(el as Part));
                        else
                            elements.Add(el);
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(elements))
                {
                    // Only the first collected entry in source order is returned, even for a part
                    // built from several elements, and that entry may be null.
                    element = elements.FirstOrDefault();
                }
            }
            catch { }
            return element;
        }

        public static XYZ GetRoofStartToEndDirection(RoofBase roof)
        {
            XYZ vector;
            try
            {
                // The cross product of the upslope vector and the roof normal is perpendicular to
                // both, so it lies in the roof plane across the slope; a null upslope vector
                // throws here, and the catch turns that into null.
                vector = GetRoofBottomToTopVector(roof).CrossProduct(GetRoofNormal(roof));
            }
            catch { return null; }
            return vector;
        }

        public static XYZ GetRoofBottomToTopVector(RoofBase roof)
        {
            // The slope arrow is preferred; the largest top face's YVector is used only when no
            // arrow direction is found, and null remains when both fail.
            XYZ vector = GetRoofSlopeArrowDirection(roof);
            if (vector == null)
            {
                PlanarFace face = GetRoofBiggestFace(roof);

                if (face != null)
                {
                    vector = face.YVector;
                }
            }
            return vector;
        }

        public static PlanarFace GetRoofBiggestFace(HostObject roof)
        {
            try
            {
                // Non-planar faces are ignored; because the comparison is strict, equal areas keep
                // the first face found, e.g. areas 10, 25, 25 keep the second face.
                IList<Reference> references = HostObjectUtils.GetTopFaces(roof);
                if (references != null && references.Count > 0)
                {
                    PlanarFace maxPlanarFace = null;
                    double maxArea = double.MinValue;

                    foreach (Reference reference in references)
                    {
                        GeometryObject geomObject = roof.GetGeometryObjectFromReference(reference);
                        if (geomObject != null && geomObject is PlanarFace && (geomObject as PlanarFace).Area > maxArea)
                        {
                            maxPlanarFace = geomObject as PlanarFace;
                            maxArea = maxPlanarFace.Area;
                        }
                    }
                    return maxPlanarFace;
                }
            }
            catch { }
            return null;
        }

        public static XYZ GetRoofSlopeArrowDirection(RoofBase roof)
        {
            try
            {
                // Only footprint roofs are searched for a slope arrow; any other roof returns
                // null, which sends callers to their fallback.
                if (roof is FootPrintRoof)
                {
                    ModelCurve slopeArrowCurve = FindRoofSlopeArrowCurveV2(roof as FootPrintRoof);
                    if (slopeArrowCurve != null)
                    {
                        // The arrow is projected onto a plane through the origin with the roof
                        // normal as its normal; if the projection returns null, the unprojected
                        // curve's direction is used.
                        Curve projectedSlopeArrowCurve = ProjectionUtils.CurveProjectionOnPlane(slopeArrowCurve.GeometryCurve, PlaneUtils.NewPlane(GetRoofNormal(roof), XYZ.Zero));
                        if (projectedSlopeArrowCurve != null)
                        {
                            return projectedSlopeArrowCurve.GetVectorOfCurve();
                        }
                        else
                        {
                            return slopeArrowCurve.GeometryCurve.GetVectorOfCurve();
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        public static ModelCurve FindRoofSlopeArrowCurveV2(FootPrintRoof host, bool takeSlopeArrowCurveIfManySameDirectionCurvesAreFound = true)
        {
            try
            {
                // Every ModelLine that depends on the roof is treated as a slope-arrow candidate.
                List<ModelCurve> slopeArrowCurves = host.GetDependentElements(new ElementClassFilter(typeof(ModelLine))).Select(id => host.Document.GetElement(id) as ModelCurve).ToList();
                if (slopeArrowCurves.Count == 1)
                {
                    return slopeArrowCurves[0];
                }
                else if (slopeArrowCurves.Count > 1)
                {
                    // Several candidates are accepted only when the flag is set and each one
                    // points the same way as the first, in which case the first is returned; zero
                    // candidates or differing directions give null.
                    if (takeSlopeArrowCurveIfManySameDirectionCurvesAreFound && slopeArrowCurves.Count > 1)
                    {
                        XYZ direction = slopeArrowCurves.First().GeometryCurve.GetVectorOfCurve();
                        bool allCurvesHaveEqualDirection = slopeArrowCurves.Skip(1).All(slopeArrow => direction.IsVectorsEqual(slopeArrow.GeometryCurve.GetVectorOfCurve()));
                        if (allCurvesHaveEqualDirection)
                        {
                            return slopeArrowCurves.First();
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        public static XYZ GetRoofNormal(this RoofBase roof)
        {
            try
            {
                IList<Reference> references = HostObjectUtils.GetTopFaces(roof);
                if (IsRoofSlabShapeEdited(roof))
                {
                    // Shape-edited roofs are measured by their bottom faces instead of their top
                    // ones.
                    references = HostObjectUtils.GetBottomFaces(roof);
                }

                PlanarFace maxPlanarFace = null;
                if (references != null && references.Count > 0)
                {
                    double maxArea = double.MinValue;

                    foreach (Reference reference in references)
                    {
                        GeometryObject geomObject = roof.GetGeometryObjectFromReference(reference);
                        if (geomObject != null && geomObject is PlanarFace && (geomObject as PlanarFace).Area > maxArea)
                        {
                            maxPlanarFace = geomObject as PlanarFace;
                            maxArea = maxPlanarFace.Area;
                        }
                    }
                }

                if (maxPlanarFace != null)
                {
                    if (IsRoofSlabShapeEdited(roof))
                    {
                        // The bottom face normal is negated so the result points to the same side
                        // a top-face normal would.
                        return maxPlanarFace.FaceNormal.Negate();
                    }
                    return maxPlanarFace.FaceNormal;
                }
            }
            catch { }
            return null;
        }


        public static bool IsRoofSlabShapeEdited(this RoofBase roof)
        {
            // Returns false for every roof, so GetRoofNormal uses the largest top face and its
            // normal unchanged.
            return false;
        }
        #endregion
    }
}
