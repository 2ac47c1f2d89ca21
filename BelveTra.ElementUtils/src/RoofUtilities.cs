/*
 * Finds roofs in a Revit model and its linked models, picks out their faces, and works out a
 * roof's normal, origin and in-plane directions. A picked reference is resolved to a roof, a
 * transform for a linked roof, and one planar face of the requested layer. Roofs come from the
 * current selection or, if none is selected, from a prompt. The direction methods chain together:
 * GetBottomToTopVector tries a slope arrow, then the largest top face's YVector, then optionally a
 * hosted span-direction instance, then optionally a quarter turn, and GetStartToEndDirection
 * crosses the result with GetRoofNormal. The two public static flags are shared mutable state that
 * every later direction call reads, and most methods catch all exceptions and return null, an
 * empty collection or identity.
 */
using Ac.Mui;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    public static class RoofUtilities
    {
        /// <summary>
        /// When true, GetBottomToTopVector replaces its computed direction with the location-curve
        /// direction of the first hosted family instance whose family is named "Roof Span
        /// Direction", projected into the roof plane.
        /// </summary>
        public static bool SearchForHostedLineBasedSpanDirectionElement = false;

        /// <summary>
        /// When true, GetBottomToTopVector turns its result by -π/2 about the roof normal, after
        /// any span-direction override has been applied.
        /// </summary>
        public static bool RotateRoofSpanDirection90DegreeClockwise = false;

        /// <summary>
        /// The roof out value is set whenever the resolved element has category id -2000035, even
        /// if no face matches, and t is set only for a linked roof. The returned face is null when
        /// the layer resolves to 0, when no face of that layer matches, or on any exception.
        /// </summary>
        public static PlanarFace GetFaceAndRoofByReference(List<Document> allDocs, Reference r, LayerType layerType, out HostObject roof, out Transform t, Func<Document, string, LayerType, LayerType> extractPersistedLayerType = null)
        {
            PlanarFace planarFace = null;
            roof = null;
            t = null;
            try
            {
                bool isLinkedRoof = false;
                RevitLinkInstance revitLinkInstance = null;

                Element element = CollectorUtils.GetElement(allDocs, r);
                // A reference into a linked model first resolves to the link instance itself, so
                // the linked element id is needed to reach the roof inside the link.
                if (element?.Category == null || element.Category.Id.IntegerValue != -2000035)
                {
                    if (r.LinkedElementId != ElementId.InvalidElementId)
                    {
                        revitLinkInstance = element as RevitLinkInstance;
                        element = CollectorUtils.GetElement(allDocs, r.LinkedElementId);
                        if (element != null)
                        {
                            isLinkedRoof = true;
                        }
                    }
                }

                if (element?.Category != null && element.Category.Id.IntegerValue == -2000035)
                {
                    roof = (element as RoofBase);
                    if (revitLinkInstance != null)
                    {
                        t = revitLinkInstance.GetTransform();
                    }

                    LayerType newLayerType = layerType;
                    if (extractPersistedLayerType != null)
                    {
                        // The callback may replace the requested layer with a value stored for
                        // this roof, keyed by its UniqueId and read from the last document in
                        // allDocs.
                        newLayerType = extractPersistedLayerType(allDocs.Last(), roof.UniqueId, layerType);
                    }
                    // A layer value of 0 skips the face search, but roof and t have already been
                    // assigned.
                    if (newLayerType != 0)
                    {
                        if (isLinkedRoof)
                        {
                            try
                            {
                                // GlobalPoint is in host coordinates, and the inverse link
                                // transform maps it into the linked model, where the roof's faces
                                // lie. The face is then matched by point containment within 0.0001
                                // internal units.
                                XYZ gPT = t.Inverse.OfPoint(r.GlobalPoint);
                                List<PlanarFace> planarFaces = HostObjectUtilities.GetPlanarFaces(element as HostObject, newLayerType);
                                if (!CollectionUtils.IsNullOrEmptyIList(planarFaces))
                                {
                                    planarFace = planarFaces.Find((PlanarFace x) => x.IsPointOnFace(gPT, 0.0001));
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            List<PlanarFace> list = HostObjectUtilities.GetPlanarFaces(element as HostObject, newLayerType);
                            // For a roof in the host model, the picked face itself is returned,
                            // but only if it equals one of the faces of the requested layer.
                            // Picking a side face therefore yields null.
                            GeometryObject selectedGeometry = element.GetGeometryObjectFromReference(r);
                            if (selectedGeometry != null && selectedGeometry is PlanarFace)
                            {
                                if (list.Any((PlanarFace tf) => tf.IsFacesEqual(selectedGeometry as PlanarFace)))
                                {
                                    planarFace = selectedGeometry as PlanarFace;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return planarFace;
        }

        /// <summary>
        /// Collects the faces behind the host's top or bottom references, drops faces of zero area,
        /// and appends the rest largest first. After an exception it returns whatever has been
        /// appended so far.
        /// </summary>
        public static FaceArray GetTopOrBottomFaces(HostObject objRoof, bool top)
        {
            FaceArray faceArray = new FaceArray();
            try
            {
                IList<Reference> list = null;
                if (!top)
                {
                    list = HostObjectUtils.GetBottomFaces(objRoof);
                }
                else
                {
                    list = HostObjectUtils.GetTopFaces(objRoof);
                }
                List<Face> faces = new List<Face>();
                foreach (Reference item in list)
                {
                    GeometryObject geometryObjectFromReference = objRoof.GetGeometryObjectFromReference(item);
                    if (geometryObjectFromReference is Face)
                    {
                        Face face = geometryObjectFromReference as Face;
                        if (face != null && face.Area > 0.0)
                        {
                            faces.Add(face);
                        }
                    }
                }
                // Sorting by area descending puts the biggest face at index 0; for example, areas
                // 5, 20 and 12 come out as 20, 12, 5.
                foreach (Face face in from x in faces
                                       orderby x.Area descending
                                       select x)
                {
                    faceArray.Append(face);
                }
                return faceArray;
            }
            catch
            {
            }
            return faceArray;
        }

        /// <summary>
        /// Copies the FaceArray into a List in the same largest-first order.
        /// </summary>
        public static List<Face> GetTopOrBottomFacesList(HostObject objRoof, bool top)
        {
            List<Face> list = new List<Face>();
            foreach (Face item in RoofUtilities.GetTopOrBottomFaces(objRoof, top))
            {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Uses the current selection filtered to category id -2000035, and prompts for one element
        /// only when that filtered selection is empty. Selected elements that are not RoofBase
        /// become null entries through the as cast, and the method returns null rather than an
        /// empty list when nothing was found.
        /// </summary>
        public static List<RoofBase> GetSelectedOrPrompt(UIDocument uiDoc)
        {
            List<Element> list = SelectionUtils.GetElementsFromSelection(uiDoc, new List<int>
            {
                -2000035
            });
            if (list.Count == 0)
            {
                Element element = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, new SelectionFilter.ElementCategoryFilter(new BuiltInCategory[1]
                {
                    BuiltInCategory.OST_Roofs
                }), Localization.GetString("messageSelectRoof", "Please select roof."));
                if (element != null && element != null && element is RoofBase)
                {
                    list.Add(element);
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(list))
            {
                return (from x in list
                        select x as RoofBase).ToList();
            }
            return null;
        }

        /// <summary>
        /// Unlike GetSelectedOrPrompt, the prompt picks a point on an element across the host and
        /// all linked documents, so a linked roof can be returned together with its link transform.
        /// Roofs from the current selection always get a null transform, and the result is an empty
        /// list rather than null when nothing is found.
        /// </summary>
        public static List<HostAndTransform> GetSelectedOrPromptIncludingLinked(UIDocument uiDoc)
        {
            List<HostAndTransform> list = new List<HostAndTransform>();
            List<Element> selectedRoofs = SelectionUtils.GetElementsFromSelection(uiDoc, new List<int>
            {
                -2000035
            });
            if (selectedRoofs.Count == 0)
            {
                List<Document> allDocuments = DocumentUtils.GetAllDocuments(uiDoc.Document);
                ISelectionFilter selectionFilter = new RoofFaceSelectionFilter(allDocuments);
                Reference reference = SelectionUtils.PromptUserToSelectAndGetReference(uiDoc.Application, ObjectType.PointOnElement, selectionFilter, Localization.GetString("messageSelectRoof", "Please select roof."));
                if (reference != null)
                {
                    Transform t = null;
                    HostObject roof = null;
                    // Only the roof and transform outputs are used here; the returned face is
                    // ignored, so a roof is added even when the picked point is not on its top
                    // layer.
                    PlanarFace faceAndRoofByReference = RoofUtilities.GetFaceAndRoofByReference(allDocuments, reference, LayerType.Top, out roof, out t);
                    if (roof != null && roof.Category != null && roof.Category.Id.IntegerValue == -2000035)
                    {
                        list.Add(new HostAndTransform(roof, t));
                    }
                }
            }
            else
            {
                selectedRoofs.ForEach(delegate (Element r)
                {
                    list.Add(new HostAndTransform(r as HostObject, null));
                });
            }
            return list;
        }

        /// <summary>
        /// Orders by the elevation of GetLevel, then by element id. ToList forces the query inside
        /// the try, so if it throws, the input list comes back in its original order.
        /// </summary>
        public static List<RoofBase> SortByLevelAndId(List<RoofBase> selectedFloors)
        {
            try
            {
                selectedFloors = (from x in selectedFloors
                                  orderby x.GetLevel().Elevation, x.Id.IntegerValue
                                  select x).ToList();
            }
            catch
            {
            }
            return selectedFloors;
        }

        /// <summary>
        /// Builds a rotation whose inverse first takes leftToRightDir onto the vector from
        /// GetXYZWithZ, turning about bottomToTopDir. It then takes the rotated bottomToTopDir onto
        /// world Z, turning about the rotated leftToRightDir. Returns identity on any exception.
        /// </summary>
        public static Transform GetTransformToWallPossiton(XYZ bottomToTopDir, XYZ leftToRightDir)
        {
            try
            {
                double precision = 0.008;
                XYZ flatLeftToRightDir = leftToRightDir.GetXYZWithZ();
                double rotateAngle = leftToRightDir.AngleTo(flatLeftToRightDir);
                Transform transform = Transform.CreateRotationAtPoint(bottomToTopDir, rotateAngle, XYZ.Zero);
                // AngleTo gives an unsigned angle in [0, π], so the sign is found by trial: if
                // rotating by +angle misses the target within 0.008, -angle is used instead. For
                // an angle of 0.3, exactly one of ±0.3 lines the vectors up in the general case.
                if (!transform.Inverse.OfVector(leftToRightDir).Normalize().IsVectorsEqual(flatLeftToRightDir, precision))
                {
                    transform = Transform.CreateRotationAtPoint(bottomToTopDir, 0.0 - rotateAngle, XYZ.Zero);
                }
                XYZ rotatedBottomToTopDir = transform.Inverse.OfVector(bottomToTopDir).Normalize();
                double tiltAngle = bottomToTopDir.AngleTo(XYZ.BasisZ);
                XYZ direction = transform.Inverse.OfVector(leftToRightDir).Normalize();
                Transform transform2 = Transform.CreateRotationAtPoint(direction, tiltAngle, XYZ.Zero);
                if (!transform2.Inverse.OfVector(rotatedBottomToTopDir).Normalize().IsVectorsEqual(XYZ.BasisZ, precision))
                {
                    // The flipped rotation uses the same rotated direction as its axis as the
                    // first attempt.
                    transform2 = Transform.CreateRotationAtPoint(direction, 0.0 - tiltAngle, XYZ.Zero);
                }
                // The product applies transform2 first and transform second, so its inverse undoes
                // transform before transform2. That is the same order in which the two checks
                // above used the inverses.
                transform2 = transform * transform2;
                return transform2;
            }
            catch
            {
            }
            return Transform.Identity;
        }

        /// <summary>
        /// The mapping is preset to an empty array so the out value is non-null before the API
        /// call; the method returns null if roof creation throws.
        /// </summary>
        public static FootPrintRoof NewFootPrintRoof(Document doc, CurveArray footPrint, Level level, RoofType roofType, out ModelCurveArray footPrintToModelCurvesMapping)
        {
            footPrintToModelCurvesMapping = new ModelCurveArray();
            try
            {
                return doc.Create.NewFootPrintRoof(footPrint, level, roofType, out footPrintToModelCurvesMapping);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Treats every ModelLine that depends on the roof as a slope-arrow candidate, without
        /// checking its name. A single candidate is returned as it is. With several, the first is
        /// returned only when the flag is set and every other candidate has the same direction, as
        /// compared by IsVectorsEqual; otherwise the result is null.
        /// </summary>
        public static ModelCurve FindSlopeArrowCurveV2(FootPrintRoof host, bool takeSlopeArrowCurveIfManySameDirectionCurvesAreFound = true)
        {
            try
            {
                List<ModelCurve> list = (from id in host.GetDependentElements(new ElementClassFilter(typeof(ModelLine)))
                                         select host.Document.GetElement(id) as ModelCurve).ToList();

                if (list.Count == 1)
                {
                    return list[0];
                }
                else if (list.Count > 1)
                {
                    if (takeSlopeArrowCurveIfManySameDirectionCurvesAreFound && list.Count > 1)
                    {
                        XYZ direction = list.First().GeometryCurve.GetVectorOfCurve();
                        bool isCurvesOfSameDirection = list.Skip(1).All(slopeArrow => direction.IsVectorsEqual(slopeArrow.GeometryCurve.GetVectorOfCurve()));
                        if (isCurvesOfSameDirection)
                        {
                            return list.First();
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>All model curves of the roof's profiles, profile after profile.</summary>
        public static List<ModelCurve> ToList(this ModelCurveArray curves)
        {
            return curves.Cast<ModelCurve>().ToList();
        }

        /// <summary>
        /// FindSlopeArrowCurve uses this flat list to test slope-arrow end points against every
        /// profile edge at once.
        /// </summary>
        public static List<ModelCurve> ToList(this ModelCurveArrArray profiles)
        {
            return profiles.Cast<ModelCurveArray>().SelectMany(x => x.Cast<ModelCurve>()).ToList();
        }

        /// <summary>
        /// Scans all model curves in the roof's document named "Slope Arrow" and keeps those with
        /// at least one end point on one of this roof's profile curves. It then applies the same
        /// single-curve or same-direction rule as FindSlopeArrowCurveV2, returning null when host
        /// is null or nothing qualifies.
        /// </summary>
        public static ModelCurve FindSlopeArrowCurve(FootPrintRoof host, bool takeSlopeArrowCurveIfManySameDirectionCurvesAreFound = true)
        {
            try
            {
                if (host != null)
                {
                    FilteredElementCollector filteredElementCollector = new FilteredElementCollector(host.Document);
                    CurveElementFilter filter = new CurveElementFilter(CurveElementType.ModelCurve);
                    List<ModelCurve> list = new List<ModelCurve>();
                    var v = from x in filteredElementCollector.OfClass(typeof(CurveElement)).WherePasses(filter)
                            where x.Name == "Slope Arrow"
                            select x;
                    if (v != null && v.Count() > 0)
                    {
                        List<ModelCurve> profiles = host.GetProfiles().ToList();
                        foreach (ModelCurve item in v)
                        {
                            XYZ sP = CurveUtils.GetEndPoint(item.GeometryCurve, 0);
                            XYZ eP = CurveUtils.GetEndPoint(item.GeometryCurve, 1);
                            if (profiles.Any((ModelCurve x) => x.GeometryCurve.IsPointOnCurve(sP) || x.GeometryCurve.IsPointOnCurve(eP)))
                            {
                                list.Add(item);
                            }
                        }
                    }
                    if (list.Count == 1)
                    {
                        return list[0];
                    }
                    if (takeSlopeArrowCurveIfManySameDirectionCurvesAreFound && list.Count > 1)
                    {
                        XYZ direction = list.First().GeometryCurve.GetVectorOfCurve();
                        bool isCurvesOfSameDirection = list.Skip(1).All((ModelCurve slopeArrow) => direction.IsVectorsEqual(slopeArrow.GeometryCurve.GetVectorOfCurve()));
                        if (isCurvesOfSameDirection)
                        {
                            return list.First();
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Takes the normal of the largest planar face among the top faces, skipping non-planar
        /// faces. For a slab-shape-edited roof it uses the bottom faces instead and negates the
        /// outward bottom normal, so the result faces the same way a top-face normal would. Returns
        /// null when no planar face is found or an exception occurs.
        /// </summary>
        public static XYZ GetRoofNormal(RoofBase roof)
        {
            try
            {
                IList<Reference> topFaces = HostObjectUtils.GetTopFaces(roof);
                if (IsRoofSlabShapeEdited(roof))
                {
                    topFaces = HostObjectUtils.GetBottomFaces(roof);
                }
                PlanarFace planarFace = null;
                if (topFaces != null && topFaces.Count > 0)
                {
                    double biggestArea = double.MinValue;
                    foreach (Reference item in topFaces)
                    {
                        GeometryObject geometryObjectFromReference = roof.GetGeometryObjectFromReference(item);
                        if (geometryObjectFromReference != null && geometryObjectFromReference is PlanarFace && (geometryObjectFromReference as PlanarFace).Area > biggestArea)
                        {
                            planarFace = (geometryObjectFromReference as PlanarFace);
                            biggestArea = planarFace.Area;
                        }
                    }
                    if (planarFace != null)
                    {
                        if (IsRoofSlabShapeEdited(roof))
                        {
                            return planarFace.FaceNormal.Negate();
                        }
                        return planarFace.FaceNormal;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Uses the first planar face in the order GetPlanarFaces returns, not the biggest one.
        /// Unlike its neighbours this method has no try/catch, so exceptions reach the caller, and
        /// null is returned when no face exists.
        /// </summary>
        public static XYZ GetRoofOrigin(this RoofBase roof)
        {
            if (IsRoofSlabShapeEdited(roof))
            {
                List<PlanarFace> planarFaces = roof.GetPlanarFaces(LayerType.Bottom);
                if (planarFaces != null && planarFaces.Count > 0)
                {
                    // Lifts the bottom face origin by the thickness along the normal; for example,
                    // origin z = 10, normal (0,0,1) and thickness 0.5 give z = 10.5.
                    return planarFaces[0].Origin + GetRoofNormal(roof) * roof.GetThickness();
                }
            }
            else
            {
                List<PlanarFace> planarFaces2 = roof.GetPlanarFaces(LayerType.Top);
                if (planarFaces2 == null || planarFaces2.Count == 0)
                {
                    planarFaces2 = roof.GetPlanarFaces(LayerType.Bottom);
                }
                if (planarFaces2 != null && planarFaces2.Count > 0)
                {
                    return planarFaces2[0].Origin;
                }
            }
            return null;
        }

        /// <summary>
        /// By the right-hand rule, bottom-to-top (0,1,0) crossed with normal (0,0,1) gives (1,0,0).
        /// Returns null if either input is null and the product throws.
        /// </summary>
        public static XYZ GetStartToEndDirection(RoofBase roof)
        {
            try
            {
                return GetBottomToTopVector(roof).CrossProduct(GetRoofNormal(roof));
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The fallback YVector comes from the largest planar top face. This keeps working even for
        /// slab-shape-edited roofs, whose normal is taken from bottom faces.
        /// </summary>
        public static XYZ GetBottomToTopVector(this RoofBase roof)
        {
            XYZ bottomToTop = GetSlopeArrowDirection(roof);
            if (bottomToTop == null)
            {
                PlanarFace biggestFace = GetBiggestFace(roof);
                if (biggestFace != null)
                {
                    bottomToTop = biggestFace.YVector;
                }
            }
            if (SearchForHostedLineBasedSpanDirectionElement)
            {
                XYZ spanDirection = roof.GetHostedFamilyInstanceElementsSimple().FirstOrDefault(x => x.Symbol.FamilyName == "Roof Span Direction").GetVectorOfElementLocationCurve();
                if (spanDirection != null)
                {
                    // The span direction is projected into the roof plane. It is negated when
                    // IsVectorPointingToSide reports that it does not point to the side of the
                    // current bottom-to-top vector, so it keeps the up-slope sense.
                    spanDirection = spanDirection.VectorProjectionOnPlane(GetRoofNormal(roof));
                    if (spanDirection != null)
                    {
                        if (!spanDirection.IsVectorPointingToSide(bottomToTop))
                        {
                            spanDirection = spanDirection.Negate();
                        }
                        bottomToTop = spanDirection;
                    }
                }
            }
            if (RotateRoofSpanDirection90DegreeClockwise)
            {
                // With the normal pointing up along Z, rotating by -π/2 turns (0,1,0) into
                // (1,0,0), which is clockwise as seen from above.
                bottomToTop = Transform.CreateRotation(GetRoofNormal(roof), -1.5707963267948966).OfVector(bottomToTop);
            }
            return bottomToTop;
        }

        /// <summary>
        /// True only when the slab shape editor exists, is enabled, and the global
        /// HostObjectUtilities switch allows bottom faces. If reading the editor throws, the result
        /// is false.
        /// </summary>
        public static bool IsRoofSlabShapeEdited(RoofBase roof)
        {
            try
            {
                if (roof.SlabShapeEditor != null && roof.SlabShapeEditor.IsEnabled && HostObjectUtilities.Is_BottomFaceAllowedInVectorCalculations)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the planar top face with the largest area, skipping non-planar faces. The result
        /// is null when none exists or an exception occurs, and slab-shape editing is not taken
        /// into account here.
        /// </summary>
        public static PlanarFace GetBiggestFace(HostObject roof)
        {
            try
            {
                IList<Reference> topFaces = HostObjectUtils.GetTopFaces(roof);
                if (topFaces != null && topFaces.Count > 0)
                {
                    PlanarFace result = null;
                    double biggestArea = double.MinValue;
                    foreach (Reference item in topFaces)
                    {
                        GeometryObject geometryObjectFromReference = roof.GetGeometryObjectFromReference(item);
                        if (geometryObjectFromReference != null && geometryObjectFromReference is PlanarFace && (geometryObjectFromReference as PlanarFace).Area > biggestArea)
                        {
                            result = (geometryObjectFromReference as PlanarFace);
                            biggestArea = result.Area;
                        }
                    }
                    return result;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Applies only to FootPrintRoof, and takes its arrow from FindSlopeArrowCurveV2's
        /// dependent-line search. The arrow is projected onto a plane through the origin with the
        /// roof normal, so its direction lies in the roof plane; the unprojected direction is used
        /// when the projection is null. Other roof types, a roof with no arrow, and any exception
        /// all give null.
        /// </summary>
        public static XYZ GetSlopeArrowDirection(RoofBase roof)
        {
            try
            {
                if (roof is FootPrintRoof)
                {
                    ModelCurve modelCurve = FindSlopeArrowCurveV2(roof as FootPrintRoof);
                    if (modelCurve != null)
                    {
                        Curve curve = modelCurve.GeometryCurve.CurveProjectionOnPlane(PlaneUtils.NewPlane(GetRoofNormal(roof), XYZ.Zero));
                        if (curve != null)
                        {
                            return curve.GetVectorOfCurve();
                        }
                        return modelCurve.GeometryCurve.GetVectorOfCurve();
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
