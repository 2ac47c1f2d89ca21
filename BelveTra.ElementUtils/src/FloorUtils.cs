/*
 * Helpers for Revit floors. They read a floor's thickness, normal, origin, span direction and
 * start-to-end direction, and build a rotation that turns a pair of floor directions into a
 * wall-like orientation. They also list floor types, boundary curves and faces picked by
 * reference, including floors in linked documents, create floors and slabs, and set concrete
 * cantilever offsets on a floor's boundary model lines. The geometry readers chain together:
 * GetFloorFace picks the top or bottom face, GetFloorOrigin and GetFloorNormal project onto that
 * face, and the span and start-to-end directions build on the normal. Two public static flags
 * change GetFloorSpanDirection for every caller. Cantilever offsets depend on deleting the floor
 * inside a rolled-back sub-transaction, so that path needs an open transaction.
 */
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Exceptions;
using Ac.Mui;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Utilities.Comparers;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.StorageClasses;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace BelveTra.ElementUtils
{
    public static class FloorUtils
    {
        /// <summary>
        /// When true, GetFloorSpanDirection replaces the angle-based span vector with the
        /// location-curve direction of the first hosted family instance whose family name is "Roof
        /// Span Direction". Because the field is static and mutable, the setting applies to every
        /// caller in the process.
        /// </summary>
        public static bool SearchForHostedLineBasedSpanDirectionElement = false;
        /// <summary>
        /// When true, the span vector is rotated by minus a quarter turn about the floor normal
        /// after any "Roof Span Direction" override has been applied.
        /// </summary>
        public static bool RotateRoofSpanDirection90DegreeClockwise = false;

        public static double GetFloorThickness(Floor floor)
        {
            return GetFloorThickness(floor.FloorType);
        }

        /// <summary>
        /// Total thickness is the sum of the compound structure layer widths. A null type or a type
        /// with no layers gives 0; for example, layers of 0.1 and 0.4 give 0.5 in Revit internal
        /// units.
        /// </summary>
        public static double GetFloorThickness(FloorType floor)
        {
            double floorThickness = 0;
            if (floor != null)
            {
                foreach (CompoundStructureLayer layer in CompoundStructureLayerUtils.GetCompoundStructureLayers(floor))
                {
                    floorThickness += layer.Width;
                }
            }

            return floorThickness;
        }

        /// <summary>
        /// Both the face and the projection point come from GetFloorFace and GetFloorOrigin, so the
        /// two always refer to the same face. Any exception, such as a null origin, yields
        /// XYZ.Zero, so callers must be ready for a zero vector. A successful result is snapped and
        /// normalized by RoundOffMicroValues.
        /// </summary>
        public static XYZ GetFloorNormal(Floor floor)
        {
            try
            {
                FloorFace floorface = GetFloorFace(floor);
                XYZ anyPointOnFace = GetFloorOrigin(floor);
                XYZ result = floor.GetNormalAtVerticalProjectionPoint(anyPointOnFace, floorface);
                if (floorface == FloorFace.Bottom)
                {
                    result = result.Negate();
                }
                return RoundOffMicroValues(result);
            }
            catch { }
            return XYZ.Zero;
        }

        public static FloorFace GetFloorFace(this Floor floor)
        {
            // The bottom face is chosen only when slab shape editing is enabled and
            // HostObjectUtilities.Is_BottomFaceAllowedInVectorCalculations allows it; otherwise
            // the top face is used.
            if (IsFloorSlabShapeEdited(floor))
                return FloorFace.Bottom;
            else
                return FloorFace.Top;
        }

        public static bool IsFloorSlabShapeEdited(this Floor floor)
        {
            // Any exception while reading SlabShapeEditor counts as not shape-edited, which sends
            // callers to the top face.
            try
            {
                if (floor.SlabShapeEditor != null && floor.SlabShapeEditor.IsEnabled && HostObjectUtilities.Is_BottomFaceAllowedInVectorCalculations)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static XYZ GetFloorOrigin(this Floor floor)
        {
            // The projection is tried with up to three sample points: the model origin, then the
            // centre of the model bounding box (a null view selects the model box), then any point
            // on the chosen face. Each later try runs only if the previous projection returned
            // null.
            FloorFace floorface = GetFloorFace(floor);
            XYZ sample = XYZ.Zero;
            XYZ result = floor.GetVerticalProjectionPoint(sample, floorface);
            if (result == null)
            {
                BoundingBoxXYZ bb = floor.get_BoundingBox(null);
                sample = (bb.Min + bb.Max) / 2;
                result = floor.GetVerticalProjectionPoint(sample, floorface);
                if (result == null)
                {
                    sample = GetAnyPointOnFloorFace(floor, floorface);
                    if (sample != null)
                    {
                        result = floor.GetVerticalProjectionPoint(sample, floorface);
                    }
                }
            }
            // For the bottom face, the projected point is moved against that face's normal by
            // GetFloorThickness, the sum of the layer widths. A 0.5 thick floor therefore shifts
            // the point 0.5 along the negated normal.
            if (floorface == FloorFace.Bottom)
            {
                //Get according to the normal for point moving down the floor thickness as per normal
                result += floor.GetNormalAtVerticalProjectionPoint(result, floorface).Negate() * GetFloorThickness(floor);
            }
            return result;
        }

        /// <summary>
        /// Only the first top or bottom face reference is used. A null result comes from a missing
        /// reference, a non-face geometry object, or any exception.
        /// </summary>
        private static XYZ GetAnyPointOnFloorFace(Floor floor, FloorFace floorFace)
        {
            try
            {
                Reference reference = null;
                if (floorFace == FloorFace.Top)
                {
                    reference = HostObjectUtils.GetTopFaces(floor).FirstOrDefault();
                }
                else
                {
                    reference = HostObjectUtils.GetBottomFaces(floor).FirstOrDefault();
                }
                if (reference != null)
                {
                    Face face = floor.GetGeometryObjectFromReference(reference) as Face;
                    if (face != null)
                    {
                        return FaceUtils.GetAnyPointOnFace(face);
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Components with magnitude below 1e-6 are set to zero before the vector is normalized.
        /// For example, (1e-7, 0, 2) becomes (0, 0, 2), which normalizes to (0, 0, 1).
        /// </summary>
        public static XYZ RoundOffMicroValues(XYZ p)
        {
            XYZ r = new XYZ(RoundOffMicroDouble(p.X), RoundOffMicroDouble(p.Y), RoundOffMicroDouble(p.Z));
            return r.Normalize();
        }

        private static double RoundOffMicroDouble(double x)
        {
            double r = x;
            // The comparison is strict, so a component of exactly 0.000001 is kept.
            if (Math.Abs(x) < 0.000001)
            {
                r = 0.0;
            }
            else
            {
                r = x;
            }
            return r;
        }

        public static void GetSpanSymbols(Floor floor)
        {
            try
            {
                if (floor != null)
                {
                    List<ElementId> symbols = floor.GetSpanDirectionSymbolIds() as List<ElementId>;
                    foreach (ElementId id in symbols)
                    {
                        Element symb = CollectorUtils.GetElement(floor.Document, id);
                    }
                }
            }
            catch { }
        }

        public static XYZ GetFloorSpanDirection(Floor floor)
        {
            try
            {
                // The span vector starts as the X axis rotated about Z by SpanDirectionAngle. An
                // angle of π/2 gives (0, 1, 0).
                Transform transform = Transform.CreateRotationAtPoint(XYZ.BasisZ, floor.SpanDirectionAngle, XYZ.Zero);
                XYZ vector = transform.OfVector(XYZ.BasisX).Normalize();

                try
                {//#Roof Span Direction Element

                    if (SearchForHostedLineBasedSpanDirectionElement)
                    {
                        XYZ rsdVector = LocationUtils.GetVectorOfElementLocationCurve(HostUtils.GetHostedFamilyInstanceElementsSimple(floor).FirstOrDefault(x => x.Symbol.FamilyName == "Roof Span Direction"));
                        //in case of rsd is not line based
                        if (rsdVector != null)
                        {
                            // The override vector is first projected onto the plane of the floor
                            // normal. It is then flipped, if needed, so it points to the same side
                            // as the angle-based vector, with a threshold of 0.
                            rsdVector = ProjectionUtils.VectorProjectionOnPlane(rsdVector, GetFloorNormal(floor));
                            if (rsdVector != null)
                            {
                                if (!VectorUtils.IsVectorPointingToSide(rsdVector, vector, 0))
                                {
                                    rsdVector = rsdVector.Negate();
                                }
                                vector = rsdVector;
                            }
                        }
                    }
                    // Failures inside this inner block are swallowed, so the vector keeps whatever
                    // value it held at that point, usually the angle-based one.
                    if (RotateRoofSpanDirection90DegreeClockwise)
                    {
                        vector = Transform.CreateRotation(GetFloorNormal(floor), -Math.PI / 2).OfVector(vector);
                    }
                }
                catch { }
                return vector;
            }
            catch { }
            return XYZ.Zero;
        }

        /// <summary>
        /// The span vector is projected onto the floor plane and crossed with the normal, which
        /// gives an in-plane direction perpendicular to the span. With span X and normal Z, X × Z
        /// gives (0, -1, 0). Any exception returns XYZ.Zero.
        /// </summary>
        public static XYZ GetFloorStartToEndDirection(this Floor floor)
        {
            try
            {
                XYZ normal = GetFloorNormal(floor);
                XYZ spanVector = GetFloorSpanDirection(floor);
                spanVector = ProjectionUtils.VectorProjectionOnPlane(spanVector, normal);
                XYZ cross = spanVector.CrossProduct(normal);
                return cross.Normalize();
            }
            catch { }
            return XYZ.Zero;
        }

        /// <summary>
        /// Two rotations are composed. The first, about bottomToTop by beta, brings leftToRight
        /// onto its horizontal projection (z set to 0). The second, about the rotated leftToRight,
        /// brings bottomToTop onto Z by alpha. Each rotation first tries +angle and checks the
        /// result within epsilon 0.008, then switches to -angle if the check fails. With
        /// bottomToTop = Z and leftToRight = X, both angles are 0 and the result is the identity.
        /// Any exception also returns the identity.
        /// </summary>
        public static Transform GetFloorTransformToWallPossiton(XYZ bottomToTop, XYZ leftToRight)
        {
            try
            {
                double epsilon = 0.008;
                XYZ v1 = PointUtils.GetXYZWithZ(leftToRight, 0);

                double beta = leftToRight.AngleTo(v1);
                Transform t = Transform.CreateRotationAtPoint(bottomToTop, beta, XYZ.Zero);
                if (!VectorUtils.IsVectorsEqual(t.Inverse.OfVector(leftToRight).Normalize(), v1, epsilon))
                {
                    t = Transform.CreateRotationAtPoint(bottomToTop, -beta, XYZ.Zero);
                }

                XYZ v2 = t.Inverse.OfVector(bottomToTop).Normalize();
                double alpha = bottomToTop.AngleTo(XYZ.BasisZ);
                XYZ vn = t.Inverse.OfVector(leftToRight).Normalize();
                Transform t2 = Transform.CreateRotationAtPoint(vn, alpha, XYZ.Zero);
                if (!VectorUtils.IsVectorsEqual(t2.Inverse.OfVector(v2).Normalize(), XYZ.BasisZ, epsilon))
                {
                    // The retry rotates the other way about the same axis, vn.
                    t2 = Transform.CreateRotationAtPoint(vn, -alpha, XYZ.Zero);
                }
                // The product t * t2 applies t2 first and then t.
                t2 = t * t2;
                return t2;
            }
            catch { }
            return Transform.Identity;
        }

        /// <summary>
        /// Floor types are keyed by name. Foundation slabs are skipped, and for duplicate names the
        /// first type encountered wins. The entries are then reordered by an alphanumeric
        /// invariant-culture comparer on the names. The method returns null when the document has
        /// no floor types or when every type is a foundation slab.
        /// </summary>
        public static Dictionary<string, FloorType> GetFloorTypesDictionary(Document doc)
        {
            Dictionary<string, FloorType> floorTypesDic = null;
            try
            {
                List<Element> floorsTyps = FloorTypes(doc);
                if (floorsTyps != null && floorsTyps.Count > 0)
                {
                    floorTypesDic = new Dictionary<string, FloorType>();
                    foreach (FloorType flt in floorsTyps)
                    {
                        if (!flt.IsFoundationSlab)
                        {
                            if (!floorTypesDic.ContainsKey(flt.Name))
                            {
                                floorTypesDic.Add(flt.Name, flt);
                            }
                        }
                    }
                    if (floorTypesDic != null && floorTypesDic.Count > 0)
                    {
                        try
                        {
                            AlphanumComparatorIvariantCultureInfo<string> alphanumComparator = new AlphanumComparatorIvariantCultureInfo<string>();
                            floorTypesDic = floorTypesDic.OrderBy(x => x.Key, alphanumComparator).ToDictionary(x => x.Key, y => y.Value);
                        }
                        catch
                        {
                            floorTypesDic = GetFloorTypesDictionary(doc);
                        }

                    }
                }
            }
            catch { }
            return floorTypesDic;
        }

        /// <summary>
        /// The returned list is never null; a failed collection gives an empty list.
        /// </summary>
        public static List<Element> FloorTypes(Document doc)
        {
            List<Element> floorTypes = null;
            try
            {
                FilteredElementCollector fec = new FilteredElementCollector(doc);
                floorTypes = fec.WhereElementIsElementType().OfClass(typeof(FloorType)).ToElements().ToList();
            }
            catch { }
            if (floorTypes == null)
            {
                floorTypes = new List<Element>();
            }
            return floorTypes;
        }

        /// <summary>
        /// The footprint is a closed square with sides of 0.1 at the origin, built
        /// counter-clockwise by four lines that share endpoints. The new floor is created as
        /// structural. Creating it needs an open transaction, and any failure returns null.
        /// </summary>
        public static Floor CreateDummyFloor(Document doc)
        {
            try
            {
                CurveArray footprint = new CurveArray();
                Line l1 = LineUtils.NewLineBound(new XYZ(0, 0, 0), new XYZ(0, 0.1, 0));
                Line l2 = LineUtils.NewLineBound(new XYZ(0, 0.1, 0), new XYZ(0.1, 0.1, 0));
                Line l3 = LineUtils.NewLineBound(new XYZ(0.1, 0.1, 0), new XYZ(0.1, 0, 0));
                Line l4 = LineUtils.NewLineBound(new XYZ(0.1, 0, 0), new XYZ(0, 0, 0));
                footprint.Append(l1);
                footprint.Append(l2);
                footprint.Append(l3);
                footprint.Append(l4);
                if (footprint.Size == 4)
                {
                    return doc.Create.NewFloor(footprint, true);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Curves come from two sources. The analytical model's active curves are read first. The
        /// boundary found by deleting the floor and rolling back is then joined into continuous
        /// lines. That boundary replaces the analytical curves when there are no analytical curves
        /// or when both lists have the same count.
        /// </summary>
        public static List<Curve> GetFloorBoundaryCurves(Floor floor)
        {
            List<Curve> lns = new List<Curve>();
            try
            {
                Options opt = floor.Document.Application.Create.NewGeometryOptions();
                opt.DetailLevel = ViewDetailLevel.Fine;
                AnalyticalModel am = floor.GetAnalyticalModel();
                if (am != null)
                {
                    lns = am.GetCurves(AnalyticalCurveType.ActiveCurves).ToList();
                }
                if (lns == null)
                {
                    lns = new List<Curve>();
                }
                List<Curve> deletedFloorBoundaryLines = ElementGeometryBoundaryUtils.GetBoundaryCurvesByDeletingElement(floor);
                if (!CollectionUtils.IsNullOrEmptyIList(deletedFloorBoundaryLines))
                {
                    deletedFloorBoundaryLines = CurveArrayUtils.GetContinuosLinesFromCurveList(deletedFloorBoundaryLines);
                }
                // If the deletion lookup returned null while analytical curves exist, the count
                // comparison throws and the analytical curves are returned.
                if (CollectionUtils.IsNullOrEmptyIList(lns) || (!CollectionUtils.IsNullOrEmptyIList(lns) && lns.Count == deletedFloorBoundaryLines.Count))
                {
                    lns = deletedFloorBoundaryLines;
                }
            }
            catch { }
            return lns;
        }

        /// <summary>
        /// The reference is resolved either directly to a floor or, through a link instance, to a
        /// floor in a linked document searched across allDocs. The floor is returned through the
        /// out parameter even when no face is resolved. The transform is set only for linked picks
        /// and stays null for host floors. With LayerType.Undifiend, no face is looked up and the
        /// method returns null.
        /// </summary>
        public static PlanarFace GetFaceAndFloorByReference(List<Document> allDocs, Reference r, LayerType layerType, out HostObject floor, out Transform t)
        {
            PlanarFace retVal = null;
            floor = null;
            t = null;
            try
            {
                bool isLinkedElement = false;
                RevitLinkInstance rvtLink = null;
                Element elm = allDocs.GetElement(r);
                if (elm != null && elm.Category != null && elm.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors)
                {
                    //selected directly the floor top face
                }
                else
                {
                    // For a pick in a link, the top-level element is the RevitLinkInstance, and
                    // LinkedElementId names the floor inside the linked document.
                    if (r.LinkedElementId != ElementId.InvalidElementId) //Linked Floors Pickup
                    {
                        rvtLink = elm as RevitLinkInstance;

                        elm = allDocs.GetElement(r.LinkedElementId);
                        if (elm != null)
                        {
                            isLinkedElement = true;
                        }
                    }
                }
                if (elm != null && elm.Category != null && elm.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors)
                {
                    floor = elm as Floor;
                    if (rvtLink != null)
                    {
                        t = rvtLink.GetTransform();
                    }
                    if (layerType != LayerType.Undifiend)
                    {
                        if (isLinkedElement)
                        {
                            try
                            {
                                // The picked global point is mapped into link coordinates by the
                                // inverse link transform. The matching face is the first layer
                                // face that contains that point within 0.0001.
                                XYZ gPT = t.Inverse.OfPoint(r.GlobalPoint);
                                List<PlanarFace> linkFloorTopFaces = HostObjectUtilities.GetPlanarFaces(elm as HostObject, layerType);
                                if (!CollectionUtils.IsNullOrEmptyIList(linkFloorTopFaces))
                                {
                                    retVal = linkFloorTopFaces.Find(x => PointUtils.IsPointOnFace(x, gPT, 0.0001));
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // For a host floor, the picked geometry must itself be a planar face
                            // equal to one of the floor's faces for the requested layer.
                            List<PlanarFace> floorTopFaces = HostObjectUtilities.GetPlanarFaces(elm as HostObject, layerType);
                            GeometryObject selectedGeometry = elm.GetGeometryObjectFromReference(r);
                            if (selectedGeometry != null && selectedGeometry is PlanarFace pf && floorTopFaces.Any(tf => FaceUtils.IsFacesEqual(tf, pf)))
                            {
                                retVal = selectedGeometry as PlanarFace;
                            }
                        }
                    }
                }
            }
            catch { }
            return retVal;
        }

        /// <summary>
        /// The faces' references come from HostObjectUtils, and only faces with positive area are
        /// kept. Any exception returns the faces gathered so far, which may be an empty array.
        /// </summary>
        public static FaceArray GetTopOrBottomFaces(HostObject objfloor, bool top)
        {
            //this function repeated from the host utilities because of the assembly cyclic relation
            //but type has changed here from plannar face to FaceArray
            FaceArray retVal = new FaceArray();
            try
            {
                IList<Reference> topReferences = null;
                if (!top)
                {
                    topReferences = HostObjectUtils.GetBottomFaces(objfloor);
                }
                else
                {
                    topReferences = HostObjectUtils.GetTopFaces(objfloor);
                }
                foreach (var floorRef in topReferences)
                {
                    GeometryObject faceO = objfloor.GetGeometryObjectFromReference(floorRef);
                    if (faceO is Face)
                    {
                        Face fce = faceO as Face;
                        if (fce != null)
                        {
                            if (fce.Area > 0)
                            {
                                retVal.Append(fce);
                            }
                        }
                    }
                }
            }
            catch { }
            return retVal;
        }

        public static FamilyInstance GetNearestFamilyInstance(Floor floor, FamilySymbol holeSymbol, XYZ holePoint, XYZ bottomToTop, XYZ leftToRight, double length)
        {

            // Any null argument returns null before the inserts are searched.
            if (floor == null || holeSymbol == null || holePoint == null || bottomToTop == null || leftToRight == null) return null;

            List<Element> inserts = HostUtils.GetInserts(floor);
            foreach (Element e in inserts)
            {
                FamilyInstance fi = e as FamilyInstance;
                if (fi != null)
                {
                    // Location is compared within Revit's default tolerance; length is compared
                    // with exact equality, so lengths differing only by rounding do not match.
                    if (holeSymbol.Id == fi.Symbol.Id && (fi.Location as LocationPoint).Point.IsAlmostEqualTo(holePoint))
                    {
                        // The parameter names "Lenght", "Length" and "lengte" are tried in that
                        // order, and only the first one found is compared. A mismatch on that
                        // parameter does not fall through to the next name, and the loop moves on
                        // to the next insert.
                        Parameter paramLeng = fi.GetParameter("Lenght");
                        if (paramLeng == null)
                        {
                            paramLeng = fi.GetParameter("Length");
                        }
                        if (paramLeng == null)
                        {
                            paramLeng = fi.GetParameter("lengte");
                        }
                        if (paramLeng != null && paramLeng.AsDouble() == length)
                        {
                            return fi;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The current selection, filtered to floors, is used first, and those floors get a null
        /// transform. If nothing is selected, the user picks a point on a floor face in any open
        /// document. GetFaceAndFloorByReference is called with LayerType.Top, and only the floor
        /// and link transform it returns are kept. A cancelled pick gives an empty list.
        /// </summary>
        public static List<HostAndTransform> GetSelectedOrPromptIncludingLinked(UIDocument uiDoc)
        {
            List<HostAndTransform> Floors = new List<HostAndTransform>();
            List<Element> selElements = SelectionUtils.GetElementsFromSelection(uiDoc, (new List<int> { (int)BuiltInCategory.OST_Floors }));
            if (selElements.Count == 0)
            {
                List<Document> allDocs = uiDoc.Document.GetAllDocuments();

                ISelectionFilter isf = new FloorFaceSelectionFilter(allDocs, LayerType.Undifiend);
                Reference r = SelectionUtils.PromptUserToSelectAndGetReference(uiDoc.Application, ObjectType.PointOnElement, isf, Localization.GetString("messageSelectFloor", "Please select floor"));
                if (r != null)
                {
                    Transform tr = null;
                    HostObject slb = null;
                    PlanarFace slbPln = FloorUtils.GetFaceAndFloorByReference(allDocs, r, LayerType.Top, out slb, out tr);
                    if (slb != null && slb.Category != null && slb.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors)
                    {
                        Floors.Add(new HostAndTransform(slb, tr));
                    }
                }
            }
            else
            {
                selElements.ForEach(r => Floors.Add(new HostAndTransform(r as Floor, null)));
            }
            return Floors;
        }

        /// <summary>
        /// Floors are sorted by their level's elevation, then by element id. Any exception, such as
        /// a floor without a level, returns the list in its input order.
        /// </summary>
        public static List<Floor> SortByLevelAndId(List<Floor> selectedFloors)
        {
            try
            {
                selectedFloors = selectedFloors.OrderBy(x => LevelUtils.GetLevel(x, false).Elevation).ThenBy(y => y.Id.IntegerValue).ToList();
            }
            catch { }
            return selectedFloors;
        }

        public static Transform GetTransformToWallPossiton(XYZ bottomToTopDir, XYZ leftToRightDir)
        {
            try
            {
                double epsilon = 0.008;
                XYZ v1 = PointUtils.GetXYZWithZ(leftToRightDir, 0);
                double beta = leftToRightDir.AngleTo(v1);
                Transform t = Transform.CreateRotationAtPoint(bottomToTopDir, beta, XYZ.Zero);
                if (!VectorUtils.IsVectorsEqual(t.Inverse.OfVector(leftToRightDir).Normalize(), v1, epsilon))
                {
                    t = Transform.CreateRotationAtPoint(bottomToTopDir, -beta, XYZ.Zero);
                }
                XYZ v2 = t.Inverse.OfVector(bottomToTopDir).Normalize();
                double alpha = bottomToTopDir.AngleTo(XYZ.BasisZ);
                XYZ vn = t.Inverse.OfVector(leftToRightDir).Normalize();
                Transform t2 = Transform.CreateRotationAtPoint(vn, alpha, XYZ.Zero);
                if (!VectorUtils.IsVectorsEqual(t2.Inverse.OfVector(v2).Normalize(), XYZ.BasisZ, epsilon))
                {
                    t2 = Transform.CreateRotationAtPoint(vn, -alpha, XYZ.Zero);
                }
                t2 = t * t2;
                return t2;
            }
            catch { }
            return Transform.Identity;
        }

        /// <summary>
        /// This is a thin wrapper around Document.Create.NewFloor that turns any exception into a
        /// null return. It needs an open transaction.
        /// </summary>
        public static Floor NewFloor(this Autodesk.Revit.DB.Document doc, CurveArray footPrint, Level level, FloorType floorType, bool structural)
        {
            try
            {
                return doc.Create.NewFloor(footPrint, floorType, level, structural);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This is a thin wrapper around Document.Create.NewSlab, with a slope arrow and slope,
        /// that turns any exception into a null return.
        /// </summary>
        public static Floor NewSlab(this Autodesk.Revit.DB.Document doc, FloorType floorType, CurveArray profile, Level level, Line slopeArrow, double slope, bool isStructural)
        {
            try
            {
                return doc.Create.NewSlab(profile, level, slopeArrow, slope, isStructural);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each straight boundary model line is projected to a horizontal line at Z 0. It is
        /// matched in either direction, within 0.0001, against the cantilever lines. A match sets
        /// WALL_HOST_OFFSET_PARAM to that cantilever's offset. Because the model lines are found
        /// through a sub-transaction, the caller must have an open transaction.
        /// </summary>
        public static void SetConcreteCantilever(Document doc, Floor floor, List<ConcreteCantilever> cantilevers)
        {
            List<ModelLine> boundaryModelLines = GetBoundaryModelLines(doc, floor);
            foreach (ModelLine ml in boundaryModelLines)
            {
                Line curve = ml.GeometryCurve as Line;
                if (curve != null)
                {
                    Curve projectedLine = CurveUtils.GetHorizontalLineZ0(curve);
                    ConcreteCantilever c = cantilevers.Find(x => CurveUtils.IsCurvesEqualAnyDirection(x.Line, projectedLine, 0.0001));
                    if (c != null)
                    {
                        ParameterUtilsAc.SetParameterValue(ml, BuiltInParameter.WALL_HOST_OFFSET_PARAM, c.Offset);
                    }
                }
            }
        }

        /// <summary>
        /// Top and bottom pass through unchanged. When spacing equals the panel width, left and
        /// right keep their defaults. Otherwise, a side without an adjacent panel gets 0. A side
        /// with an adjacent panel takes the negated default of the opposite side when that default
        /// is positive, and its own default otherwise. For example, with spacing 2, width 1.5, a
        /// left neighbour, a right default of 0.2 and no right neighbour, left becomes -0.2 and
        /// right becomes 0.
        /// </summary>
        public static void GetConcreteCantileversByAdjacentPanels(bool leftAdjacentPanelExists, bool rightAdjacentPanelExists,
            double defaultConcreteCantileverTop, double defaultConcreteCantileverBottom, double defaultConcreteCantileverLeft, double defaultConcreteCantileverRight,
            double panelWidth, double spacing,
            out double recalculatedConcreteCantileverTop, out double recalculatedConcreteCantileverBottom, out double recalculatedConcreteCantileverLeft, out double recalculatedConcreteCantileverRight)
        {
            recalculatedConcreteCantileverTop = defaultConcreteCantileverTop;
            recalculatedConcreteCantileverBottom = defaultConcreteCantileverBottom;
            if (DoubleUtilities.IsDoublesEqual(spacing, panelWidth))
            {
                recalculatedConcreteCantileverLeft = defaultConcreteCantileverLeft;
                recalculatedConcreteCantileverRight = defaultConcreteCantileverRight;
            }
            else
            {
                if (leftAdjacentPanelExists)
                {
                    if (defaultConcreteCantileverRight > 0)
                        recalculatedConcreteCantileverLeft = defaultConcreteCantileverRight * -1;
                    else
                        recalculatedConcreteCantileverLeft = defaultConcreteCantileverLeft;
                }
                else
                {
                    recalculatedConcreteCantileverLeft = 0.0;
                }
                if (rightAdjacentPanelExists)
                {
                    if (defaultConcreteCantileverLeft > 0)
                        recalculatedConcreteCantileverRight = defaultConcreteCantileverLeft * -1;
                    else
                        recalculatedConcreteCantileverRight = defaultConcreteCantileverRight;
                }
                else
                {
                    recalculatedConcreteCantileverRight = 0.0;
                }
            }
        }

        /// <summary>
        /// Only model lines that carry WALL_HOST_OFFSET_PARAM are kept as boundary lines.
        /// </summary>
        private static List<ModelLine> GetBoundaryModelLines(Document doc, Floor floor)
        {
            List<ModelLine> boundaryModelLines = new List<ModelLine>();
            List<ModelLine> allModelLines = GetModelLines(doc, floor);
            return allModelLines.Where(ml => ml.HasParameter(BuiltInParameter.WALL_HOST_OFFSET_PARAM)).ToList();
        }

        private static List<ModelLine> GetModelLines(Document doc, Floor floor)
        {
            List<ModelLine> modelLines = new List<ModelLine>();
            ICollection<ElementId> couplerConstructionIds = GetRelatedElementIds(doc, floor);
            if (!CollectionUtils.IsNullOrEmpty(couplerConstructionIds))
            {
                foreach (ElementId eId in couplerConstructionIds)
                {
                    Element rElm = doc.GetElement(eId);
                    ModelLine ml = rElm as ModelLine;
                    if (ml != null)
                    {
                        modelLines.Add(ml);
                    }
                }
            }
            return modelLines;
        }

        /// <summary>
        /// Document.Delete returns the ids of the floor and every element deleted along with it.
        /// Rolling back the sub-transaction restores them all, so the ids describe the floor's
        /// dependent elements without changing the model. This must run inside an open transaction.
        /// </summary>
        private static ICollection<ElementId> GetRelatedElementIds(Document doc, Floor floor)
        {
            ICollection<ElementId> ids = null;
            using (SubTransaction st = new SubTransaction(doc))
            {
                st.Start();
                ids = doc.Delete(floor.Id);
                st.RollBack();
            }
            return ids;
        }

        /// <summary>
        /// Names the floor does not have are skipped. A value is written only to shared, writable,
        /// user-modifiable parameters. If a name is listed twice, the later tuple's value is the
        /// one that remains.
        /// </summary>
        public static void SetSharedParameters(Floor createdFloor, List<Tuple<string, double>> parameterinfos)
        {
            foreach (Tuple<string, double> t in parameterinfos)
            {
                if (createdFloor.HasParameter(t.Item1))
                {
                    Parameter p = createdFloor.GetParameter(t.Item1);
                    if (p.IsShared && !p.IsReadOnly && p.UserModifiable)
                    {
                        p.SetParameterValue(t.Item2);
                    }
                }
            }
        }
    }
}
