/*
 * Collects Revit Solid objects from elements, tests whether elements cut one another, and builds
 * simple solids such as cylinders, spheres and extruded profiles through
 * GeometryCreationUtilities. GetSolids(GeometryElement) is the shared extraction step: the
 * centroid, family-instance, visible-geometry and multi-element helpers all hand their geometry to
 * it. GetSolidsAndTransforms works differently, walking nested instances recursively and pairing
 * each untransformed symbol solid with the transform that places it. The class holds no fields, so
 * calls may be made in any order. Most public methods swallow exceptions and return null, false or
 * an empty list, so callers must check results rather than expect errors.
 */
using BelveTra.Utilities;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry
{
    public static class SolidUtilities
    {
        /// <summary>
        /// Returns the centroid of the element's solid with the largest surface area, not the
        /// largest volume, or null when the element is null or yields no solids. For example,
        /// solids with areas 2, 10 and 5 give the centroid of the second one. OrderByDescending is
        /// stable, so among equal areas the first in collection order wins. There is no try/catch
        /// here, so a failure inside GetSolids' geometry lookup or Solid.ComputeCentroid reaches
        /// the caller.
        /// </summary>
        public static XYZ ComputeCentroid(Element element, bool includeNotVisible = false)
        {
            if (element != null)
            {
                List<Solid> geomSolids = GetSolids(element, includeNotVisible);
                if (geomSolids != null && geomSolids.Count > 0)
                {
                    var largestSolid = geomSolids.OrderByDescending(x => x.SurfaceArea).First();
                    return largestSolid.ComputeCentroid();
                }
            }
            return null;
        }

        /// <summary>
        /// Reports whether anything cuts the element. It checks coping ids, which are read only for
        /// FamilyInstance elements, and solid-solid cutters. Void instance cuts are not considered
        /// here, unlike the two-argument overload. Any exception thrown along the way yields false.
        /// </summary>
        public static bool IsElementCutted(Element element)
        {
            try
            {
                ICollection<ElementId> copings = null;
                // The pattern "is not null and FamilyInstance" matches exactly what "is
                // FamilyInstance" matches. For any other element, copings stays null.
                if (element is not null and FamilyInstance)
                {
                    copings = (element as FamilyInstance).GetCopingIds();
                }
                var cuttingSolids = SolidSolidCutUtils.GetCuttingSolids(element);

                // A null coping collection from a non-family element relies on
                // CollectionUtils.IsNullOrEmpty to count as no copings, so the result then rests
                // on cuttingSolids alone.
                return !CollectionUtils.IsNullOrEmpty(copings) || !CollectionUtils.IsNullOrEmpty(cuttingSolids);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Tests whether byElement in particular cuts element, by coping, solid-solid cut or void
        /// instance cut. Ids are compared by IntegerValue. If every collection is empty, Any never
        /// runs its lambda and the result is false. If byElement is null and some collection is
        /// non-empty, the lambda throws, the catch swallows it, and the result is still false.
        /// </summary>
        public static bool IsElementCutted(Element element, Element byElement)
        {
            try
            {
                ICollection<ElementId> copings = null;
                if (element is not null and FamilyInstance)
                {
                    copings = (element as FamilyInstance).GetCopingIds();
                }
                var cuttingSolids = SolidSolidCutUtils.GetCuttingSolids(element);
                var voidSolids = InstanceVoidCutUtils.GetCuttingVoidInstances(element);
                // The three tests are joined with short-circuit ||, so later collections are
                // scanned only when earlier ones hold no match.
                return ((copings is not null && copings.Any(x => x.IntegerValue == byElement.Id.IntegerValue)) || (cuttingSolids is not null && cuttingSolids.Any(x => x.IntegerValue == byElement.Id.IntegerValue))) || (voidSolids is not null && voidSolids.Any(x => x.IntegerValue == byElement.Id.IntegerValue));
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns true when the two elements are joined by a solid-solid cut or by an instance
        /// void cut. The void check runs with each element in each argument position, so swapping
        /// first and second does not change the result. Each later check runs only while isCutted
        /// is still false. If a check throws, the catch leaves isCutted at its last value, which is
        /// false.
        /// </summary>
        public static bool IsElementsCutBetweenVoidOrSolid(Element first, Element second)
        {
            bool isCutted = false;
            try
            {
                bool overlap;
                isCutted = SolidSolidCutUtils.CutExistsBetweenElements(first, second, out overlap);
                // instance Void cut
                if (!isCutted)
                {
                    isCutted = InstanceVoidCutUtils.InstanceVoidCutExists(first, second);
                    if (!isCutted)
                    {
                        isCutted = InstanceVoidCutUtils.InstanceVoidCutExists(second, first);
                        if (isCutted)
                        {
                            overlap = true;
                        }
                    }
                }
            }
            catch { }
            return isCutted;
        }
        /// <summary>
        /// Returns the family's own geometry, read at Fine detail with non-visible objects
        /// included, placed in the model and then moved by t. It returns null, not an empty list,
        /// for a non-FamilyInstance or on any exception.
        /// </summary>
        public static List<Solid> GetOriginalGeometryForFamilyInstance(Element e, Autodesk.Revit.DB.Transform t)
        {
            try
            {
                FamilyInstance familyInst = e as FamilyInstance;
                if (familyInst != null)
                {
                    Options geomOptions = new Options();
                    geomOptions.DetailLevel = ViewDetailLevel.Fine;
                    geomOptions.IncludeNonVisibleObjects = true;
                    // This will return the untransformed geometry
                    GeometryElement geomElem = familyInst.GetOriginalGeometry(geomOptions);
                    // to apply the transform so that the geometry
                    // is in the right position:
                    geomElem = geomElem.GetTransformed(familyInst.GetTransform());
                    // t is applied after the instance transform, so it acts in model coordinates.
                    // For example, a translation t of (10,0,0) shifts the already placed solids 10
                    // feet along X.
                    geomElem = geomElem.GetTransformed(t);

                    return GetSolids(geomElem);
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Extension form that gets the element's geometry through GeometryObjectUtils and
        /// delegates to GetSolids(GeometryElement). includeNotVisible is passed through to that
        /// lookup.
        /// </summary>
        public static List<Solid> GetSolids(this Element oElement, bool includeNotVisible = false)
        {
            GeometryElement geometryElement = GeometryObjectUtils.GetGeometryElement(oElement, null, true, includeNotVisible: includeNotVisible);
            return GetSolids(geometryElement);
        }

        /// <summary>
        /// Like GetSolids(Element), but it uses the default visibility of the geometry lookup and
        /// transforms the whole geometry element by t before extracting solids.
        /// </summary>
        public static List<Solid> GetVisibleSolids(Element oElement, Autodesk.Revit.DB.Transform t)
        {
            GeometryElement geometryElement = GeometryObjectUtils.GetGeometryElement(oElement, null, true);
            geometryElement = geometryElement.GetTransformed(t);
            return GetSolids(geometryElement);
        }
        /// <summary>
        /// Collects solids that sit at the top level or exactly one GeometryInstance level down.
        /// Instances nested deeper are not followed; GetSolidsAndTransforms handles those. Solids
        /// are not filtered, so empty or zero-volume solids can appear. Null input gives an empty
        /// list. An exception partway through returns whatever was collected up to that point.
        /// </summary>
        public static List<Solid> GetSolids(GeometryElement oGeometry)
        {
            List<Solid> solids = new List<Solid>();
            try
            {
                if (oGeometry != null)
                {
                    foreach (GeometryObject gObj in oGeometry)
                    {
                        if (gObj != null && gObj is Solid)
                        {
                            solids.Add(gObj as Solid);
                        }
                        if (gObj != null && gObj is GeometryInstance)
                        {
                            // Instance geometry comes from GeometryObjectUtils. Only Solid members
                            // of that element are kept; anything else inside it is ignored.
                            GeometryElement geoElem = GeometryObjectUtils.GetInstanceGeometryElementFromGeometryInstance(gObj);
                            if (geoElem != null)
                            {
                                foreach (GeometryObject gObj1 in geoElem)
                                {
                                    if (gObj1 != null && gObj1 is Solid)
                                    {
                                        var solid = gObj1 as Solid;
                                        if (solid != null)
                                        {
                                            solids.Add(solid);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return solids;
        }

        /// <summary>
        /// Concatenates the solids of every element in order. A null list makes the foreach throw,
        /// and the catch turns that into an empty result. A failure on a later element returns the
        /// solids gathered from earlier elements.
        /// </summary>
        public static List<Solid> GetSolids(List<Element> elements, bool includeNotVisible = false)
        {
            List<Solid> solids = new List<Solid>();
            try
            {
                foreach (var item in elements)
                {
                    var geomSolids = GetSolids(item, includeNotVisible);
                    if (CollectionUtils.IsNullOrEmptyIList(geomSolids) is false)
                    {
                        solids.AddRange(geomSolids);
                    }
                }
            }
            catch { }

            return solids;
        }
        /// <summary>
        /// Copies the solid's non-null faces into a list. A null solid or an enumeration error
        /// yields an empty list.
        /// </summary>
        public static List<Face> GetSolidFaces(this Solid solid)
        {
            List<Face> faces = new();
            try
            {
                if (solid != null)
                {
                    foreach (Autodesk.Revit.DB.Face face in solid.Faces)
                    {
                        if (face != null)
                        {
                            faces.Add(face);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return faces;
        }
        /// <summary>
        /// Turns every edge of the element's solids into a Line, covering top-level solids and
        /// solids one GeometryInstance level down. Each line joins the first two tessellation
        /// points of its edge. Unlike its neighbours, this method has no try/catch, so errors reach
        /// the caller.
        /// </summary>
        public static List<Autodesk.Revit.DB.Line> GetEadgesLinesAll(UIApplication uiApp, Element element)
        {
            List<Autodesk.Revit.DB.Line> lines = new List<Autodesk.Revit.DB.Line>();
            GeometryElement geometryElement = GeometryObjectUtils.GetGeometryElement(element, uiApp.Application.Create);
            if (geometryElement != null)
            {
                foreach (GeometryObject gObj in geometryElement)
                {
                    if (gObj != null && gObj is Solid)
                    {
                        Solid solid = gObj as Solid;
                        if (solid != null && solid.Edges != null)
                        {
                            EdgeArrayIterator ii = solid.Edges.ForwardIterator();
                            while (ii.MoveNext())
                            {
                                if (ii.Current is Autodesk.Revit.DB.Edge)
                                {
                                    Autodesk.Revit.DB.Edge edg = ii.Current as Autodesk.Revit.DB.Edge;
                                    var tesss = edg.Tessellate();
                                    // A straight edge tessellates to just its two endpoints, so
                                    // the line matches the edge exactly. For a curved edge, only
                                    // the first chord of its tessellation is kept. For example, an
                                    // arc tessellated into points p0, p1, p2 and p3 becomes the
                                    // short line from p0 to p1.
                                    var line = LineUtils.NewLine(tesss.ElementAt(0), tesss.ElementAt(1));
                                    lines.Add(line);
                                }
                            }
                        }
                    }
                    if (gObj != null && gObj is GeometryInstance)
                    {
                        GeometryElement geoElem = GeometryObjectUtils.GetInstanceGeometryElementFromGeometryInstance(gObj);
                        if (geoElem != null)
                        {
                            foreach (GeometryObject gObj1 in geoElem)
                            {
                                if (gObj1 != null && gObj1 is Solid)
                                {
                                    var solid = gObj1 as Solid;
                                    if (solid.Edges != null)
                                    {
                                        EdgeArrayIterator ii = solid.Edges.ForwardIterator(); while (ii.MoveNext())
                                        {
                                            if (ii.Current is Autodesk.Revit.DB.Edge)
                                            {
                                                Autodesk.Revit.DB.Edge edg = ii.Current as Autodesk.Revit.DB.Edge;
                                                var tesss = edg.Tessellate();
                                                var line = LineUtils.NewLine(tesss.ElementAt(0), tesss.ElementAt(1));
                                                lines.Add(line);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return lines;
        }
        /// <summary>
        /// Delegates to EdgeUtils for the solid's edge array. A null solid or an exception gives an
        /// empty list.
        /// </summary>
        public static List<Edge> GetSolidEdges(Solid solid)
        {
            List<Edge> edges = new List<Edge>();
            try
            {
                if (solid != null)
                {
                    return EdgeUtils.GetEgdesFromEdgeArray(solid.Edges);
                }
            }
            catch (Exception)
            {

            }
            return edges;
        }
        /// <summary>
        /// Builds a cylinder by extruding a circle of the given radius by height. The circle always
        /// lies in a horizontal plane built from BasisX and BasisY, even when directionVector is
        /// supplied. The base center's Z is elevation (or centerPoint.Z when useElevation is false)
        /// plus offset. For example, centerPoint (1,2,5), elevation 3, offset 0.5 and useElevation
        /// true give a base at (1,2,3.5) that extrudes upward along +Z by default. On failure the
        /// method returns null.
        /// </summary>
        public static Solid CreateCylinder(Document doc,
    XYZ centerPoint,
    double height,
    double elevation,
    double radius, XYZ directionVector = null, bool useElevation = true, double offset = 0)
        {
            try
            {
                CurveLoop curveLoop = new CurveLoop();

                XYZ center = new XYZ(centerPoint.X, centerPoint.Y, (useElevation ? elevation : centerPoint.Z) + offset);
                // The circle is made of two bounded half-arcs, 0 to π and π to 2π, that meet end
                // to end, which closes the CurveLoop.
                var arc1 = CurveUtils.NewArc(center, radius, 0, Math.PI, XYZ.BasisX, XYZ.BasisY);
                var arc2 = CurveUtils.NewArc(center, radius, Math.PI, Math.PI * 2, XYZ.BasisX, XYZ.BasisY);
                curveLoop.Append(arc1);
                curveLoop.Append(arc2);

                List<CurveLoop> curveLoops = new List<CurveLoop>();
                curveLoops.Add(curveLoop);

                // Get solid from CurveLoops: CurveLoop has to be parallel with each other and A translated copy of the first CurveLoop along extrusionDirection must create a physically valid solid.

                return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, directionVector != null ? directionVector : XYZ.BasisZ, height);
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Returns each solid paired with the transform that places it. Top-level solids get
        /// Identity. Solids found inside instances are symbol geometry, still in family
        /// coordinates, and carry the accumulated instance transform. When no options are given, it
        /// uses Fine detail with references computed.
        /// </summary>
        public static List<Tuple<Autodesk.Revit.DB.Transform, Solid>> GetSolidsAndTransforms(Element oElement, Options opt = null)
        {
            List<Tuple<Autodesk.Revit.DB.Transform, Solid>> solids = new List<Tuple<Autodesk.Revit.DB.Transform, Solid>>();
            if (opt == null)
            {
                opt = oElement.Document.Application.Create.NewGeometryOptions();
                opt.ComputeReferences = true;
                opt.DetailLevel = ViewDetailLevel.Fine;
            }
            GeometryElement oGeometry = oElement.get_Geometry(opt);
            if (oGeometry != null)
            {
                foreach (GeometryObject gObj in oGeometry)
                {
                    if (gObj is Solid)
                    {
                        solids.Add(new Tuple<Autodesk.Revit.DB.Transform, Solid>(Autodesk.Revit.DB.Transform.Identity, gObj as Solid));
                    }
                    // Every top-level object is passed on; the helper returns at once for anything
                    // that is not a GeometryInstance.
                    AddSolidsFromGeometryInstance(solids, gObj, Autodesk.Revit.DB.Transform.Identity);
                }
            }
            return solids;
        }

        /// <summary>
        /// Recursively gathers the solids inside an instance's symbol geometry. Each one is stored
        /// with previousTransform × instance.Transform. Example: an outer instance translated by
        /// (10,0,0) holds a nested instance translated by (0,5,0). The nested call receives the
        /// outer transform, so its solids get Identity × T(10,0,0) × T(0,5,0), which is a total
        /// shift of (10,5,0).
        /// </summary>
        private static void AddSolidsFromGeometryInstance(List<Tuple<Autodesk.Revit.DB.Transform, Solid>> solids, GeometryObject obj, Autodesk.Revit.DB.Transform previousTransform)
        {
            GeometryInstance instance = obj as GeometryInstance;
            if (instance != null)
            {
                GeometryElement geomSymbol = instance.GetSymbolGeometry();
                if (geomSymbol != null)
                {
                    foreach (GeometryObject go in geomSymbol)
                    {
                        if (go is Solid)
                        {
                            Solid solid = (Solid)go;
                            solids.Add(new Tuple<Autodesk.Revit.DB.Transform, Solid>(previousTransform.Multiply(instance.Transform), solid));
                        }

                        // Only a child that is itself an instance needs the accumulated transform.
                        // For other children the recursive call returns immediately, so passing
                        // previousTransform to them has no effect.
                        Autodesk.Revit.DB.Transform addTransform = previousTransform;
                        GeometryInstance childInstance = go as GeometryInstance;
                        if (childInstance != null)
                        {
                            addTransform = previousTransform.Multiply(instance.Transform);
                        }
                        AddSolidsFromGeometryInstance(solids, go, addTransform);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a small vertical cylinder centered on point. The base sits height/2 below point
        /// and extrudes height upward, so point lies at mid-height. With the defaults, the cylinder
        /// spans Z from point.Z − 0.1 to point.Z + 0.1 at radius 0.1. There is no try/catch, so
        /// creation errors propagate.
        /// </summary>
        public static Solid GetProximityCylinder(XYZ point, double radius = 0.1, double height = 0.2)
        {
            CurveLoop curveLoop = new CurveLoop();
            XYZ center = point + (XYZ.BasisZ.Negate() * (height / 2));

            var arc1 = CurveUtils.NewArc(center, radius, 0, Math.PI, XYZ.BasisX, XYZ.BasisY);
            var arc2 = CurveUtils.NewArc(center, radius, Math.PI, Math.PI * 2, XYZ.BasisX, XYZ.BasisY);

            curveLoop.Append(arc1);
            curveLoop.Append(arc2);

            List<CurveLoop> curveLoops = new List<CurveLoop>();
            curveLoops.Add(curveLoop);

            return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, XYZ.BasisZ, height);
        }

        public static Solid CreateSphereAt(XYZ centre, double radius)
        {
            // Note that all GeometryCreationUtilities require
            // units in feet => use UnitUtils.ConvertToInternalUnits(...);

            // First we create a half circle profile
            // and then revolve it around the z axis

            // Define a frame at the center,
            // with z=axis orientation and so forth
            Frame frame = new Frame(centre, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

            // define half circle of arc of revolution
            Arc arc = Arc.Create(centre - radius * XYZ.BasisZ,
                centre + radius * XYZ.BasisZ, centre + radius * XYZ.BasisX);

            // cut the arc in half vertically to get the
            // half circle outline
            Curve line = Line.CreateBound(arc.GetEndPoint(1), arc.GetEndPoint(0));

            // create the boundary using the
            // half circle arc and the line
            var curvesBox = new CurveLoop();
            // The arc runs from the bottom pole, through the +X point, to the top pole. The line
            // starts at the arc's end (the top pole) and returns to its start (the bottom pole),
            // so the two curves form one continuous closed half-disk in the XZ plane. Reversing
            // the line's endpoints would break the loop.
            curvesBox.Append(arc);
            curvesBox.Append(line);

            var curvesBoxList = new List<CurveLoop>(1);
            curvesBoxList.Add(curvesBox);

            // revolve that into a sphere
            return GeometryCreationUtilities
              .CreateRevolvedGeometry(frame, curvesBoxList, 0, 2 * Math.PI);
        }

        /// <summary>
        /// Resolves the ids of solids that cut e into elements. Any failure returns an empty list.
        /// </summary>
        public static List<Element> GetSolidCuttingElements(this Element e)
        {
            try
            {
                return ConvertToList(e.Document, SolidSolidCutUtils.GetCuttingSolids(e));
            }
            catch { }

            return new List<Element>();
        }

        /// <summary>
        /// Resolves the void instances that cut e into elements. Any failure returns an empty list.
        /// </summary>
        public static List<Element> GetInstanceVoidCuttingElements(this Element e)
        {
            try
            {
                return ConvertToList(e.Document, InstanceVoidCutUtils.GetCuttingVoidInstances(e));
            }
            catch { }

            return new List<Element>();
        }

        /// <summary>
        /// Ids that do not resolve to an element in doc are skipped. Null or empty input gives an
        /// empty list.
        /// </summary>
        private static List<Element> ConvertToList(Document doc, ICollection<ElementId> ids)
        {
            List<Element> list = new List<Element>();
            if (ids != null && ids.Count > 0)
            {
                foreach (var item in ids)
                {
                    Element element = doc.GetElement(item);
                    if (element != null)
                    {
                        list.Add(element);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Converts the profile curves into the continuous lines returned by CurveArrayUtils,
        /// appends them as a single loop, and extrudes that loop by depth along extrusionDir, on
        /// one side of the profile only. On failure it returns null.
        /// </summary>
        public static Solid GetInflatedSolid(this List<Curve> profileCurves, XYZ extrusionDir, double depth)
        {
            try
            {
                CurveLoop faceLoop = new CurveLoop();
                var listLines = CurveArrayUtils.GetContinuosLinesFromCurveList(profileCurves);
                listLines.ForEach(c => faceLoop.Append(c));
                var curveLoops = new List<CurveLoop>() { faceLoop };

                return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, extrusionDir, depth);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Builds one CurveLoop per inner list and extrudes all of them together into a single
        /// solid. A group keeps its true arcs only when every curve is an Arc, the group closes
        /// within 0.0001, and tessalateArcLoops is false. Otherwise, including under the default
        /// true, the group is converted to lines by CurveArrayUtils. On failure it returns null.
        /// </summary>
        public static Solid GetInflatedSolid(List<List<Curve>> profileCurves, XYZ extrusionDir, double depth, bool tessalateArcLoops = true)
        {
            try
            {
                List<CurveLoop> curveLoops = new List<CurveLoop>();
                foreach (var groupLoop in profileCurves)
                {
                    CurveLoop faceLoop = new CurveLoop();
                    if (groupLoop.All(c => c is Arc) && groupLoop.IsClosedLoop(0.0001) && tessalateArcLoops == false)
                    {
                        groupLoop.ForEach(c => faceLoop.Append(c));
                    }
                    else
                    {
                        var listLines = CurveArrayUtils.GetContinuosLinesFromCurveList(groupLoop);
                        listLines.ForEach(c => faceLoop.Append(c));
                    }
                    curveLoops.Add(faceLoop);
                }

                return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, extrusionDir, depth);
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Makes a solid centered on the profile. The profile is first shifted back along
        /// extrusionDir by depth, then extruded 2×depth forward. For example, with depth 1 and +Z,
        /// a profile at Z=0 moves to Z=−1 and the solid spans Z −1 to 1. The shift is extrusionDir
        /// scaled by depth, so it equals depth only for a unit vector.
        /// </summary>
        public static Solid GetInflatedSolidBothSidesOfExtrusionDir(this List<Curve> profileCurves, XYZ extrusionDir, double depth)
        {
            try
            {
                CurveLoop profileLoop = new CurveLoop();
                var listLines = CurveArrayUtils.GetContinuosLinesFromCurveList(profileCurves);

                Autodesk.Revit.DB.Transform translation = Autodesk.Revit.DB.Transform.CreateTranslation(extrusionDir.Negate() * depth);
                foreach (var c in listLines)
                {
                    profileLoop.Append(c.CreateTransformed(translation));
                }

                var curveLoops = new List<CurveLoop>() { profileLoop };

                return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, extrusionDir, depth*2);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Finds a center from boundary geometry, not from volume. It gathers all solids of the
        /// elements, their faces, and the distinct points on the faces' edges, then reduces those
        /// points with GetMiddlePoint. If any stage is empty or throws, it returns null.
        /// </summary>
        public static XYZ ComputeCenterBySolids(List<Element> elements)
        {
            XYZ pt = null;
            try
            {
                if (CollectionUtils.IsNullOrEmptyIList(elements) is false)
                {
                    var solids = SolidUtilities.GetSolids(elements);
                    var faces = solids.GetFaces();
                    if (CollectionUtils.IsNullOrEmptyIList(faces) is false)
                    {
                        List<XYZ> points = FaceUtils.GetPointsOfFaceEadges(faces).GetDistinctPoints()?.ToList();
                        if (CollectionUtils.IsNullOrEmptyIList(points) is false)
                        {
                            pt = points.GetMiddlePoint();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return pt;
        }

        /// <summary>
        /// Folds a union from left to right: ((s0 ∪ s1) ∪ s2) and so on. A single solid is returned
        /// as it is. An empty or null list makes First throw, which yields null, and any failed
        /// union also returns null for the whole result.
        /// </summary>
        public static Solid JoinSolids(List<Solid> solids)
        {
            try
            {
                Solid joinedSolid = solids.First();
                for (int i = 1, loopTo = solids.Count - 1; i <= loopTo; i++)
                {
                    var nextSolid = solids[i];
                    joinedSolid = BooleanOperationsUtils.ExecuteBooleanOperation(joinedSolid, nextSolid, BooleanOperationsType.Union);
                }
                return joinedSolid;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns the parts of curve c that lie inside solid s. A null s leaves sci null, which
        /// ToList turns into an empty list. Exceptions also give an empty list.
        /// </summary>
        public static List<Curve> ClipBySolid(Solid s, Curve c)
        {
            var results = new List<Curve>();
            try
            {
                SolidCurveIntersectionOptions opt = new SolidCurveIntersectionOptions();
                opt.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

                // Compute the resulting segment
                // of a line clipped by a solid

                SolidCurveIntersection sci = s?.IntersectWithCurve(c, opt);
                results = ToList(sci);
            }
            catch (Exception)
            {

            }
            return results;
        }

        /// <summary>
        /// Converts the intersection's curve segments into a list. Null input or a conversion error
        /// returns an empty list.
        /// </summary>
        public static List<Curve> ToList(SolidCurveIntersection intersectWithCurve)
        {
            var results = new List<Curve>();
            try
            {
                if (intersectWithCurve != null)
                {
                    return intersectWithCurve.ToList();
                }
            }
            catch
            {
            }
            return results;
        }
    }
}
