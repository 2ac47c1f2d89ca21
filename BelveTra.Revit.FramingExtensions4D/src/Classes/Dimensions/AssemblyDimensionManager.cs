/*
 * Places overall dimensions on framing members in Revit views. It collects the members' faces as
 * the view shows them and gathers the endpoints of every face edge. It sorts those points along a
 * search direction and keeps the two outermost. Each extreme is matched to a planar face facing
 * that direction, or falls back to the edge's end-point reference, and the two are turned into a
 * ReferenceArray. The dimension line is then offset from the members' extreme points by the
 * configured distance on the configured side. GetMostDistantGabarits refreshes _mostDistantPoints,
 * which the line-placing code reads afterwards, so it must run first in each call.
 */
using BelveTra.ElementUtils.Comparers;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.CollectionExtensions;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// Frame host whose own axes, not the view's, define the measuring and offset directions.
        /// </summary>
        private FramingHost _hostObject;

        /// <summary>
        /// Dimensions the views of the given frame host, measured along its own directions.
        /// </summary>
        public AssemblyDimensionManager(FramingHost hostObject)
        {
            _hostObject = hostObject;
            // Both directions are captured once here, and every later sort, offset and line in
            // this class is built from them.
            FrameHostBottomToTopDirection = hostObject.Fv.BottomToTop;
            FrameHostStartToEndDirection = hostObject.Fv.LeftToRight;
        }

        //WIDTH DIMENSION


        public Dimension CreateGabaritDimensionWidth(View view, XYZ searchDirection, List<FamilyInstance> elements, FrameDimensionConfig dimConfig,
            FamilyInstance beam1, FamilyInstance beam2, XYZ topBiggestZPoint, XYZ bottomLowestZPoint)
        {
            // Any failure while searching or creating is swallowed, and the method then returns
            // null, as it also does when no extremes are found.
            try
            {
                // Besides the two extremes, this call refreshes _mostDistantPoints, which the Top
                // and Bottom cases below read.
                List<FaceAndReference> priority = GetMostDistantGabarits(view, searchDirection, elements);

                if (priority.Count > 0)
                {
                    // Holds one reference for the lowest extreme and one for the highest along
                    // searchDirection.
                    var ra = GetReferenceArray(priority, searchDirection);
                    var item = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);

                    DimensionType dimType = null;
                    // If the configured type cannot be resolved, dimType stays null and the
                    // dimension is created below without a type, taking the document's default.
                    try
                    {
                        dimType = item.GetDimensionType(view.Document);
                    }
                    catch
                    { }
                    // Provisional line through topBiggestZPoint along the host's start-to-end
                    // direction. It is passed to the distance calculation and is kept as the final
                    // line only when the position is neither Top nor Bottom.
                    Line l = LineUtils.NewLineUnbound(topBiggestZPoint, FrameHostStartToEndDirection);

                    var distance = item.GetDimensionDistanceFromFrame(view.Document, dimType, view, l, ra);

                    // Offset vector along the host's up direction. For example, a distance of 0.5
                    // with an up direction of (0,0,1) gives (0,0,0.5): Bottom subtracts it from
                    // the bottom extreme, and Top adds it to the top extreme.
                    var pAdj = FrameHostBottomToTopDirection * distance;
                    switch (item.PositionType)
                    {
                        case FrameDimensionPositionType.Bottom:
                            // The line direction is the view direction crossed with up, so it lies
                            // in the view plane. For example, a view direction of (0,-1,0) crossed
                            // with (0,0,1) gives (-1,0,0).
                            l = LineUtils.NewLineUnbound(_mostDistantPoints.Bottom + pAdj.Negate(), view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection));
                            break;
                        case FrameDimensionPositionType.Top:
                            l = LineUtils.NewLineUnbound(_mostDistantPoints.Top + pAdj, view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection));
                            break;
                        default:
                            break;
                    }

                    Dimension d;
                    if (dimType == null)
                    {
                        d = view.Document.Create.NewDimension(view, l, ra);
                    }
                    else
                    {
                        d = view.Document.Create.NewDimension(view, l, ra, dimType);
                    }

                    return d;
                }

            }
            catch { }
            return null;
        }

        public List<PointAndReference> GetBottomBeamReferencesPointAndReference(View view, XYZ searchDirection, FamilyInstance bottomBeam)
        {
            // Roof frames take the outermost references of the bottom beam with no point attached.
            // Other frames search along the host's bottom-to-top direction, whatever
            // searchDirection is.
            if (IsRoofFrame())
            {
                var refs = GetBottomBeamReferences(view, searchDirection, bottomBeam);
                var references = new List<PointAndReference>();
                foreach (Reference r in refs)
                {
                    // Only the reference matters here; each entry is tagged "Beam".
                    references.Add(new PointAndReference(XYZ.Zero, r, "Beam"));
                }

                return references;
            }
            else
            {
                return GetTopBottomPointReferences(view.Document, bottomBeam, null, FrameHostBottomToTopDirection);
            }

        }

        private List<PointAndReference> GetTopBottomPointReferences(View view, FamilyInstance beamBottom, FamilyInstance beam2, XYZ searchDirection)
        {
            if (IsRoofFrame())
            {
                // For roof frames, the extremes across all members along searchDirection are
                // gathered and each is expanded into its references.
                var priority1 = GetMostDistantGabarits(view, searchDirection, _allElements);

                var references = new List<PointAndReference>();
                foreach (var faceAndReference in priority1)
                {
                    var ra = GetReferenceArray(faceAndReference, searchDirection);
                    foreach (Reference r in ra)
                    {
                        references.Add(new PointAndReference(XYZ.Zero, r, "Beam"));
                    }
                }
            }

            // The returned list comes from the document-level overload for both kinds of frame.
            return GetTopBottomPointReferences(view.Document, beamBottom, beam2, searchDirection);
        }

        public ReferenceArray GetBottomBeamReferences(View view, XYZ searchDirection, FamilyInstance bottomBeam)
        {
            ReferenceArray ra = new ReferenceArray();
            List<FaceAndReference> priority = new List<FaceAndReference>();

            // Picks the source geometry: the given bottom beam alone, or every member of a roof
            // frame when no beam is given. Otherwise priority stays empty and the fallback below
            // is used.
            if (bottomBeam != null)
            {
                priority = GetMostDistantGabarits(view, searchDirection, new List<FamilyInstance>() { bottomBeam });
            }
            else if (IsRoofFrame())
            {

                priority = GetMostDistantGabarits(view, searchDirection, _allElements);
            }

            if (priority.Count > 0)
            {
                // Only the first extreme, the lowest along searchDirection, is used, so the array
                // holds a single reference.
                ra = GetReferenceArray(priority.First(), searchDirection);
            }
            else
            {
                // When no extremes were gathered, the references come from the document-level
                // top/bottom lookup instead.
                ra = GetTopBottomReferences(view.Document, bottomBeam, null, searchDirection);
            }

            return ra;
        }

        /// <summary>
        /// Collects every face of the given members, as the view displays them, and returns the two
        /// outermost boundaries along searchDirection, lowest first. The result always holds two
        /// entries when the extreme points are found. The members' extreme points along the frame
        /// host's directions are kept for placing the dimension line on its configured side.
        /// </summary>
        private List<FaceAndReference> GetMostDistantGabarits(View view, XYZ searchDirection, List<FamilyInstance> elements)
        {
            // A side effect on shared state: each call overwrites these extremes, so the
            // Top/Bottom/Left/Right placement must follow the matching search.
            _mostDistantPoints = ElementGeometryBoundaryUtils.GetFourMostDistantPointsDirections(elements, FrameHostBottomToTopDirection, FrameHostStartToEndDirection);
            bool showBalloon = true;

            var allPlanarFacesByDirection = new List<PlanarFace>();

            // Identity transform used when matching extreme points to faces, so the inverse
            // conversion leaves points unchanged.
            var t = Transform.Identity;
            // Faces are taken as the view displays them, with their own transforms.
            var faces = elements.SelectMany(x => x.GetFacesAll(view)).ToList();

            if (showBalloon)
            {
                faces = elements.SelectMany(x => x.GetFacesAll(view)).ToList();
            }
            else
            {
                var planarFaces = elements.SelectMany(x => x.GetFacesAll()).ToList();
                faces = planarFaces.Select(x => new FaceAndTransfom(x, Transform.Identity)).ToList();
            }


            // Faces without a transform get identity, so later OfPoint and Inverse calls have a
            // transform to apply.
            faces.Where(x => x.T == null).ForEachExt(x => x.T = Transform.Identity);

            // Keeps only the faces oriented along searchDirection; these are the candidates the
            // extreme points are matched against.
            allPlanarFacesByDirection = FaceUtils.FindPlannarFacesByDirection(searchDirection, faces).Select(x => x.Face).Cast<PlanarFace>().ToList();

            var priority = GetPriorityByDirection(view.Document, t, faces, allPlanarFacesByDirection, searchDirection);

            return priority;
        }

        //HEIGHT DIMENSION

        public Dimension CreateGabaritDimensionHeight(Document doc, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig, List<FamilyInstance> elements)
        {
            // Stays null when no extremes are found or when creation fails.
            Dimension d = null;

            try
            {

                var priority = GetMostDistantGabarits(view, vector, elements);
                if (priority.Count > 0)
                {
                    var ra = GetReferenceArray(priority, vector);


                    // Default vertical line one unit to the left of the first extreme. It is used
                    // when the position is neither Left nor Right, or when resolving the type or
                    // distance throws.
                    Line l = LineUtils.NewLineUnbound(priority.First().Edge.Point + FrameHostStartToEndDirection.Negate() * 1, FrameHostBottomToTopDirection);

                    var item = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);

                    DimensionType dimType = null;
                    // The type, distance and placement share one try, so a failure there still
                    // creates the dimension, using the default line and possibly no type.
                    try
                    {
                        dimType = item.GetDimensionType(doc);

                        var distance = item.GetDimensionDistanceFromFrame(doc, dimType, view, l, ra);

                        switch (item.PositionType)
                        {
                            case FrameDimensionPositionType.Left:
                                // Left moves the line past the leftmost extreme by the distance
                                // against the start-to-end direction; Right moves it past the
                                // rightmost extreme along that direction.
                                l = LineUtils.NewLineUnbound(_mostDistantPoints.Left + FrameHostStartToEndDirection.Negate() * distance, FrameHostBottomToTopDirection);
                                break;
                            case FrameDimensionPositionType.Right:
                                l = LineUtils.NewLineUnbound(_mostDistantPoints.Right + FrameHostStartToEndDirection * distance, FrameHostBottomToTopDirection);
                                break;
                            default:
                                break;
                        }
                    }
                    catch
                    { }




                    if (dimType == null)
                    {
                        d = doc.Create.NewDimension(view, l, ra);
                    }
                    else
                    {

                        d = doc.Create.NewDimension(view, l, ra, dimType);
                    }


                }

            }
            catch
            { }

            return d;
        }


        /// <summary>
        /// Computes the same vertical line as the height dimension but creates nothing. It returns
        /// null when no extremes are found or an outer step fails.
        /// </summary>
        public Line GetLeftRightDimensionLine(View view, XYZ vector, FrameDimensionConfig dimConfig, List<FamilyInstance> elements)
        {
            Line l = null;

            try
            {
                var priority = GetMostDistantGabarits(view, vector, elements);
                if (priority.Count > 0)
                {
                    var ra = GetReferenceArray(priority, vector);

                    l = LineUtils.NewLineUnbound(priority.First().Edge.Point + FrameHostStartToEndDirection.Negate() * 1, FrameHostBottomToTopDirection);

                    var item = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);

                    DimensionType dimType = null;
                    try
                    {
                        dimType = item.GetDimensionType(view.Document);

                        var distance = item.GetDimensionDistanceFromFrame(view.Document, dimType, view, l, ra);

                        switch (item.PositionType)
                        {
                            case FrameDimensionPositionType.Left:
                                l = LineUtils.NewLineUnbound(_mostDistantPoints.Left + FrameHostStartToEndDirection.Negate() * distance, FrameHostBottomToTopDirection);
                                break;
                            case FrameDimensionPositionType.Right:
                                l = LineUtils.NewLineUnbound(_mostDistantPoints.Right + FrameHostStartToEndDirection * distance, FrameHostBottomToTopDirection);
                                break;
                            default:
                                break;
                        }
                    }
                    catch
                    { }


                }

            }
            catch
            { }

            return l;
        }

        /// <summary>
        /// Horizontal counterpart: the default line runs one unit below the first extreme along
        /// start-to-end. It is then moved below the bottom extreme or above the top extreme by the
        /// configured distance.
        /// </summary>
        public Line GetTopBottomDimensionLine(View view, XYZ vector, FrameDimensionConfig dimConfig, List<FamilyInstance> elements)
        {
            Line l = null;

            try
            {
                var priority = GetMostDistantGabarits(view, vector, elements);
                if (priority.Count > 0)
                {
                    var ra = GetReferenceArray(priority, vector);

                    l = LineUtils.NewLineUnbound(priority.First().Edge.Point + FrameHostBottomToTopDirection.Negate() * 1, FrameHostStartToEndDirection);

                    var item = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);

                    DimensionType dimType = null;
                    try
                    {
                        dimType = item.GetDimensionType(view.Document);

                        var distance = item.GetDimensionDistanceFromFrame(view.Document, dimType, view, l, ra);
                        switch (item.PositionType)
                        {
                            case FrameDimensionPositionType.Bottom:
                                l = LineUtils.NewLineUnbound(_mostDistantPoints.Bottom + FrameHostBottomToTopDirection.Negate() * distance, FrameHostStartToEndDirection);
                                break;
                            case FrameDimensionPositionType.Top:
                                l = LineUtils.NewLineUnbound(_mostDistantPoints.Top + FrameHostBottomToTopDirection * distance, FrameHostStartToEndDirection);
                                break;
                            default:
                                break;
                        }
                    }
                    catch
                    { }


                }

            }
            catch
            { }

            return l;
        }

        /// <summary>
        /// Builds two references, one per extreme, from the first and last entries. It expects a
        /// non-empty list, because First throws on empty.
        /// </summary>
        private static ReferenceArray GetReferenceArray(List<FaceAndReference> priority, XYZ dimensionDirection)
        {
            ReferenceArray ra = new ReferenceArray();

            var first = priority.First();

            var last = priority.Last();

            // An edge perpendicular to the measuring direction marks the boundary directly, so its
            // reference is preferred. Otherwise the face or end-point reference stored in the
            // entry is used.
            if (first.Edge != null && first.Edge.Item.Reference != null && VectorUtils.IsVectorsPerpendicular(dimensionDirection, first.Edge.GetVector(Transform.Identity)))
            {
                ra.Append(first.Edge.Item.Reference);
            }
            else
            {
                ra.Append(first.Reference);
            }

            if (last.Edge != null && last.Edge.Item.Reference != null && VectorUtils.IsVectorsPerpendicular(dimensionDirection, last.Edge.GetVector(Transform.Identity)))
            {
                ra.Append(last.Edge.Item.Reference);
            }
            else
            {
                ra.Append(last.Reference);
            }

            return ra;

        }

        /// <summary>
        /// Single-extreme version of the same rule, yielding a one-reference array.
        /// </summary>
        private static ReferenceArray GetReferenceArray(FaceAndReference priority, XYZ dimensionDirection)
        {
            ReferenceArray ra = new ReferenceArray();

            var first = priority;

            if (first.Edge != null && first.Edge.Item.Reference != null && VectorUtils.IsVectorsPerpendicular(dimensionDirection, first.Edge.GetVector(Transform.Identity)))
            {
                ra.Append(first.Edge.Item.Reference);
            }
            else
            {
                ra.Append(priority.Reference);
            }

            return ra;

        }



        /// <summary>
        /// Always yields two entries, low extreme first. Each extreme point is matched to a face
        /// from allFacesByDirection that contains it; if none does, the end-point reference of the
        /// edge at that point is used. If no extremes were found, reading them here throws.
        /// </summary>
        public static List<FaceAndReference> GetPriorityByDirection(Document doc, Transform t, List<FaceAndTransfom> allFaces, List<PlanarFace> allFacesByDirection, XYZ searchDirection)
        {
            PointAndItem mdp0;
            PointAndItem mdp1;

            var pr = new List<FaceAndReference>();

            GetMostDistantPointsByDirection(doc, allFaces, searchDirection, out mdp0, out mdp1);

            // Points are brought into the faces' space through the inverse of t, and matched with
            // a tolerance of 0.0001 in Revit internal units.
            var face1 = allFacesByDirection.Find(x => PointUtils.IsPointOnFace(x, ConvertEdgeP(mdp0.Point, t), 0.0001));
            var face2 = allFacesByDirection.Find(x => PointUtils.IsPointOnFace(x, ConvertEdgeP(mdp1.Point, t), 0.0001));

            if (face1 != null)
            {
                pr.Add(new FaceAndReference(face1, t));
            }
            else
            {
                pr.Add(new FaceAndReference(mdp0.GetEndPointReference(), mdp0, null));
            }

            if (face2 != null)
            {
                pr.Add(new FaceAndReference(face2, t));
            }
            else
            {
                pr.Add(new FaceAndReference(mdp1.GetEndPointReference(), mdp1, null));
            }

            return pr;
        }
        /// <summary>
        /// Maps a point back through the inverse of t; a null transform returns the point as is.
        /// </summary>
        public static XYZ ConvertEdgeP(XYZ p, Transform t)
        {
            if (t != null)
            {
                return t.Inverse.OfPoint(p);
            }

            return p;
        }

        /// <summary>
        /// Both outputs stay null when no edge points are collected or any step fails, and callers
        /// then see no extremes.
        /// </summary>
        public static void GetMostDistantPointsByDirection(Document doc, List<FaceAndTransfom> allFaces, XYZ vec, out PointAndItem mdp0, out PointAndItem mdp1)
        {
            mdp0 = null;
            mdp1 = null;

            try
            {
                // Each face's edges contribute their endpoints, placed by that face's transform.
                var eps = new List<PointAndItem>();
                foreach (var f in allFaces)
                {
                    var edges = FaceUtils.GetEdges(f.Face);
                    eps.AddRange(GetEdgesAndPoints(doc, edges, f.T));
                }

                if (!CollectionUtils.IsNullOrEmptyIList(eps))
                {
                    var comparer = new PointAndEdgeDirectionComaparer(vec);

                    // The list is ordered by the comparer built on vec, and its two ends are taken
                    // as the extremes along vec.
                    eps.Sort(comparer);

                    mdp0 = eps.First();
                    mdp1 = eps.Last();

                    try
                    {
                        var mdp00 = eps.First();
                        // Several entries at the extreme point mean edges meet at a corner, so the
                        // edge used for the reference has to be chosen.
                        var edgesAtPoint = eps.FindAll(x => mdp00.Point.IsAlmostEqualTo(x.Point));
                        if (edgesAtPoint.Count > 1)
                        {
                            // Plane through the origin with normal vec. A straight edge whose
                            // direction is unchanged by projecting onto it is perpendicular to
                            // vec. For vec (1,0,0), an edge along (0,0,1) is kept, while one along
                            // (1,0,0) projects to zero and is rejected.
                            var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                            try
                            {
                                mdp00 = edgesAtPoint.Where(x => x.C is Line).FirstOrDefault(x => VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C)));
                            }
                            catch { }

                            // When no straight perpendicular edge exists, the extreme from the
                            // sort is kept.
                            if (mdp00 != null)
                            {
                                mdp0 = mdp00;
                            }
                        }
                    }
                    catch
                    { }
                    try
                    {
                        // Same corner resolution for the far extreme.
                        var mdp00 = eps.Last();
                        var edgesAtPoint = eps.FindAll(x => mdp00.Point.IsAlmostEqualTo(x.Point));
                        if (edgesAtPoint.Count > 1)
                        {
                            var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                            try
                            {
                                mdp00 = edgesAtPoint.Where(x => x.C is Line).FirstOrDefault(x => VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C)));
                            }
                            catch { }
                            if (mdp00 != null)
                            {
                                mdp1 = mdp00;
                            }
                        }
                    }
                    catch
                    { }


                    // The measuring direction is recorded on both extremes for later reference
                    // building.
                    mdp0.PlaneNormal = vec;
                    mdp1.PlaneNormal = vec;
                }
            }
            catch
            {

            }
        }

        public static List<PointAndItem> GetEdgesAndPoints(Document doc, List<Edge> edges, Transform t)
        {
            var eps = new List<PointAndItem>();
            try
            {
                // A null edge list yields an empty result.
                if (edges != null)
                {
                    if (t == null)
                    {
                        // A missing transform is treated as identity.
                        t = Transform.Identity;
                    }

                    foreach (Edge e in edges)
                    {
                        // Edges without a reference cannot be dimensioned, so they are skipped.
                        if (e != null && e.Reference != null)
                        {
                            if (CopiedGeometryHelper.SM_USE_VIEW_Geometry)
                            {
                                // With view geometry in use, edges lacking a start end-point
                                // reference are skipped, so their points never become extremes.
                                if (e.GetEndPointReference(0) == null)
                                {
                                    continue;
                                }
                            }

                            var crv = e.AsCurve();
                            if (crv != null)
                            {
                                // Index 0 marks the start point and index 1 the end point, each
                                // carrying the transformed curve.
                                eps.Add(new PointAndItem(t.OfPoint(CurveUtils.GetEndPoint(crv, 0)), e, 0, crv.CreateTransformed(t)));
                                eps.Add(new PointAndItem(t.OfPoint(CurveUtils.GetEndPoint(crv, 1)), e, 1, crv.CreateTransformed(t)));
                                if (crv is Arc)
                                {
                                    // Arcs also add their midpoint with index 2, because a curved
                                    // edge can bulge past both of its endpoints.
                                    eps.Add(new PointAndItem(t.OfPoint(CurveUtils.GetMiddlePointOfCurve(crv)), e, 2, crv));
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }



            // On failure, the points gathered before it are still returned.
            return eps;
        }
    }
}
