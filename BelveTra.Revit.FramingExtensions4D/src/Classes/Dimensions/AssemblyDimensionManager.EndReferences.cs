/*
 * Gathers Revit references on frame member ends and faces so that assembly dimensions can be
 * placed, and creates the vertical height dimension from them. Most lookups cast an unbound line
 * through a member, intersect it with the member's solids, and keep the face at one end of the
 * hits. When USE_EDGE is on and that face is not planar, an edge of it is used instead. The host's
 * bottom-to-top direction, its Fv normal, INTERSECTION_OFFSET and USE_EDGE are shared by every
 * lookup. Errors are caught inside each method, so callers get empty or partial arrays, or a null
 * dimension, rather than exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// Appends end references, with their hit points, of every lengthened top and bottom beam
        /// to the caller's list ra. Top beams are handled before bottom beams, so their entries
        /// come first in ra.
        /// </summary>
        private void GetLenghtenedReferences(Document doc, XYZ vector, List<FamilyInstance> bottomBeams, List<FamilyInstance> topBeams, List<PointAndReference> ra)
        {
            try
            {
                foreach (FamilyInstance topBeam in topBeams)
                {
                    // The try is per beam, so a failure on one beam skips only that beam and the
                    // loop carries on with the rest.
                    try
                    {
                        int lengthlenDirection = 0;
                        // IsLengthlened reports a direction code through its out value. Only 0, 1
                        // and 10 are handled below; any other code leaves referenceArray null, and
                        // nothing is added for that beam.
                        bool isLengthlened = IsLengthlened(topBeam, out lengthlenDirection);
                        if (isLengthlened)
                        {
                            List<PointAndReference> referenceArray = null;
                            // GetBeamEndsReferencesAndPoint keeps the hit lying furthest against
                            // the vector it is given when the beam axis is parallel to it. Code 0
                            // passes vector and yields the end on the minus-vector side. Code 1
                            // passes the negation and yields the end on the plus-vector side.
                            if (lengthlenDirection == 0)
                            {
                                referenceArray = GetBeamEndsReferencesAndPoint(doc, topBeam, vector);
                            }
                            else if (lengthlenDirection == 1)
                            {
                                referenceArray = GetBeamEndsReferencesAndPoint(doc, topBeam, vector.Negate());
                            }
                            else if (lengthlenDirection == 10)
                            {
                                // Code 10 takes both ends and joins them into one list, first the
                                // minus-vector end and then the plus-vector end.
                                referenceArray = GetBeamEndsReferencesAndPoint(doc, topBeam, vector);
                                List<PointAndReference> referenceArray2 = GetBeamEndsReferencesAndPoint(doc, topBeam, vector.Negate());
                                if (referenceArray2 != null && referenceArray != null)
                                {
                                    foreach (var item in referenceArray2)
                                    {
                                        referenceArray.Add(item);
                                    }
                                }
                            }
                            if (referenceArray != null)
                            {
                                foreach (var item in referenceArray)
                                {
                                    ra.Add(item);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Same steps as the top-beam loop, applied to the bottom beams.
                foreach (FamilyInstance bottomBeam in bottomBeams)
                {
                    try
                    {
                        int lengthlenDirection = 0;
                        bool isLengthlened = IsLengthlened(bottomBeam, out lengthlenDirection);
                        if (isLengthlened)
                        {
                            List<PointAndReference> referenceArray = null;
                            if (lengthlenDirection == 0)
                            {
                                referenceArray = GetBeamEndsReferencesAndPoint(doc, bottomBeam, vector);
                            }
                            else if (lengthlenDirection == 1)
                            {
                                referenceArray = GetBeamEndsReferencesAndPoint(doc, bottomBeam, vector.Negate());
                            }
                            else if (lengthlenDirection == 10)
                            {
                                referenceArray = GetBeamEndsReferencesAndPoint(doc, bottomBeam, vector);
                                List<PointAndReference> referenceArray2 = GetBeamEndsReferencesAndPoint(doc, bottomBeam, vector.Negate());
                                if (referenceArray2 != null && referenceArray != null)
                                {
                                    foreach (var item in referenceArray2)
                                    {
                                        referenceArray.Add(item);
                                    }
                                }
                            }
                            if (referenceArray != null)
                            {
                                foreach (var item in referenceArray)
                                {
                                    ra.Add(item);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Joins the end reference found on beam1 with the one found on beam2, beam1's entries
        /// first. If an exception occurs partway, whatever was appended so far is returned.
        /// </summary>
        private ReferenceArray GetWallEndsReferences(Document doc, FamilyInstance beam1, FamilyInstance beam2, XYZ vector)
        {
            ReferenceArray referenceArray = new ReferenceArray();
            try
            {
                ReferenceArray ra1 = GetWallEndsReferences1(doc, beam1, vector);
                ReferenceArray ra2 = GetWallEndsReferences2(doc, beam2, vector);
                foreach (var item in ra1)
                {
                    referenceArray.Append(item as Reference);
                }
                foreach (var item in ra2)
                {
                    referenceArray.Append(item as Reference);
                }
            }
            catch
            {
            }
            return referenceArray;
        }

        /// <summary>
        /// Finds one reference at the start side of beam1 along vector. The line runs along vector
        /// through the first location end point, raised by INTERSECTION_OFFSET in the host's
        /// bottom-to-top direction. If nothing is found, the line is shifted sideways and the
        /// search is retried.
        /// </summary>
        private ReferenceArray GetWallEndsReferences1(Document doc, FamilyInstance beam1, XYZ vector)
        {
            ReferenceArray ra = new ReferenceArray();
            try
            {
                int count = 0;
                Curve intersectionCurve = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0) + this.FrameHostBottomToTopDirection * INTERSECTION_OFFSET, vector);
                while (true)
                {
                    List<Face> refs = new List<Face>();
                    List<XYZ> points = IntersectionUtils.FindIntersectionsMethod(intersectionCurve, beam1, ref refs);
                    Transform t = null;
                    if (points != null && points.Count > 1)
                    {
                        // When the first hit face resolves to a FamilySymbol, the hits are
                        // recomputed with the EPP variant. That variant also returns transform t,
                        // which IsPlanar and GetMostDistantEdge later use to map the face's points
                        // into the line's space.
                        if (doc.GetElement(refs[0].Reference) is FamilySymbol)
                        {
                            points = FindIntersectionsMethodEPP(intersectionCurve, beam1, ref refs, beam1.Document.Application, out t);
                        }
                    }
                    if (points != null && points.Count > 1)
                    {
                        // SortBy reorders points and refs together along vector, so the same index
                        // still pairs each point with its face.
                        SortBy(ref points, ref refs, vector, doc);
                        // If the first two sorted hits run along vector, refs[0] is the face at
                        // the minus-vector side; otherwise refs[1] is taken. For a non-planar
                        // face, the edge chosen is the one furthest toward -vector.
                        if (VectorUtils.GetVector(points[0], points[1]).IsAlmostEqualTo(vector))
                        {

                            if (!USE_EDGE)
                            {
                                ra.Append(refs[0].Reference);
                            }
                            else
                            {
                                if (!IsPlanar(refs[0], vector, t))
                                {
                                    ra.Append(GetMostDistantEdge(refs[0], vector.Negate(), t));
                                }
                                else
                                {
                                    ra.Append(refs[0].Reference);
                                }
                            }

                        }
                        else
                        {
                            if (!USE_EDGE)
                            {
                                ra.Append(refs[1].Reference);
                            }
                            else
                            {
                                if (!IsPlanar(refs[1], vector, t))
                                {
                                    ra.Append(GetMostDistantEdge(refs[1], vector.Negate(), t));
                                }
                                else
                                {
                                    ra.Append(refs[1].Reference);
                                }
                            }

                        }
                    }
                    // At most three casts are made: the original line, then one shifted by +0.25·H
                    // along the host Fv normal, then one shifted by -0.25·H. Each shift starts
                    // from the unshifted end point, so they do not add up. For example, with H =
                    // 0.5 the offsets are +0.125 and then -0.125.
                    if (ra.IsEmpty && count < 2)
                    {
                        count++;
                        XYZ p1 = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0);
                        XYZ v1 = this._hostObject.Fv.Normal * FramingBeamUtils.GetH(beam1) * 0.25;
                        if (count > 1)
                        {
                            v1 = this._hostObject.Fv.Normal.Negate() * FramingBeamUtils.GetH(beam1) * 0.25;
                        }
                        intersectionCurve = LineUtils.NewLineUnbound(p1 + this.FrameHostBottomToTopDirection * INTERSECTION_OFFSET + v1, vector);
                        continue;
                    }
                    break;
                }
            }
            catch
            {
            }
            return ra;
        }

        /// <summary>
        /// Mirrors GetWallEndsReferences1 for beam2, but keeps the face at the plus-vector end of
        /// the hits, and picks non-planar edges toward +vector rather than -vector.
        /// </summary>
        private ReferenceArray GetWallEndsReferences2(Document doc, FamilyInstance beam2, XYZ vector)
        {
            ReferenceArray ra = new ReferenceArray();
            try
            {
                int count = 0;
                Line intersectionCurve = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam2), 0) + this.FrameHostBottomToTopDirection * INTERSECTION_OFFSET, vector);
                while (true)
                {
                    Transform t = null;
                    List<Face> refs = new List<Face>();
                    List<XYZ> points = IntersectionUtils.FindIntersectionsMethod(intersectionCurve, beam2, ref refs);
                    if (points != null && points.Count > 1)
                    {
                        if (doc.GetElement(refs[0].Reference) is FamilySymbol)
                        {
                            points = FindIntersectionsMethodEPP(intersectionCurve, beam2, ref refs, beam2.Document.Application, out t);
                        }
                    }
                    if (points != null && points.Count > 1)
                    {
                        SortBy(ref points, ref refs, vector, doc);
                        if (VectorUtils.GetVector(points[0], points[1]).IsAlmostEqualTo(vector))
                        {
                            if (!USE_EDGE)
                            {
                                // When the sorted hits run along vector, the last face is the one
                                // furthest along vector.
                                ra.Append(refs.Last().Reference);
                            }
                            else
                            {
                                if (!IsPlanar(refs.Last(), vector, t))
                                {
                                    ra.Append(GetMostDistantEdge(refs.Last(), vector, t));
                                }
                                else
                                {
                                    ra.Append(refs.Last().Reference);
                                }
                            }
                        }
                        else
                        {
                            if (!USE_EDGE)
                            {
                                // Otherwise the sorted order is taken to be reversed, so refs[0]
                                // is treated as the plus-vector end.
                                ra.Append(refs[0].Reference);
                            }
                            else
                            {
                                if (!IsPlanar(refs[0], vector, t))
                                {
                                    ra.Append(GetMostDistantEdge(refs[0], vector, t));
                                }
                                else
                                {
                                    ra.Append(refs[0].Reference);
                                }
                            }
                        }
                    }
                    if (ra.IsEmpty && count < 2)
                    {
                        count++;
                        XYZ p1 = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam2), 0);
                        XYZ v1 = this._hostObject.Fv.Normal * FramingBeamUtils.GetH(beam2) * 0.25;
                        if (count > 1)
                        {
                            v1 = this._hostObject.Fv.Normal.Negate() * FramingBeamUtils.GetH(beam2) * 0.25;
                        }
                        intersectionCurve = LineUtils.NewLineUnbound(p1 + this.FrameHostBottomToTopDirection * INTERSECTION_OFFSET + v1, vector);
                        continue;
                    }
                    break;
                }
            }
            catch
            {
            }
            return ra;
        }

        /// <summary>
        /// Returns at most one reference: the end face (or edge) of the member lying against
        /// vector. Unlike the wall variants, the hits are not sorted, so only the order in which
        /// the first two come back decides which one is taken.
        /// </summary>
        private static ReferenceArray GetBeamEndsReferences(Document doc, FamilyInstance beam1, XYZ vector)
        {
            ReferenceArray ra = new ReferenceArray();
            try
            {
                // This line starts at the first location end point and follows the member's
                // location direction, so it runs along the member's own axis. If the first two
                // hits lie along neither vector nor its negation, nothing is appended and the
                // array stays empty.
                Curve intersectionCurve = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0), LocationUtils.GetVectorOfElementLocationLine(beam1));
                List<Face> refs = new List<Face>();
                List<XYZ> points = IntersectionUtils.FindIntersectionsMethod(intersectionCurve, beam1, ref refs);
                Transform t = null;
                if (points != null && points.Count > 1)
                {
                    // The same FamilySymbol check as in the wall lookups: hits on symbol geometry
                    // are recomputed with the EPP variant so that t is set.
                    if (doc.GetElement(refs[0].Reference) is FamilySymbol)
                    {
                        points = FindIntersectionsMethodEPP(intersectionCurve, beam1, ref refs, beam1.Document.Application, out t);
                    }
                }
                if (points != null && points.Count > 1)
                {
                    if (VectorUtils.GetVector(points[0], points[1]).IsAlmostEqualTo(vector))
                    {
                        if (!USE_EDGE)
                        {
                            ra.Append(refs[0].Reference);
                        }
                        else
                        {
                            if (!IsPlanar(refs[0], vector, t))
                            {
                                ra.Append(GetMostDistantEdge(refs[0], vector.Negate(), t));
                            }
                            else
                            {
                                ra.Append(refs[0].Reference);
                            }
                        }
                    }
                    else if (VectorUtils.GetVector(points[0], points[1]).IsAlmostEqualTo(vector.Negate()))
                    {
                        if (!USE_EDGE)
                        {
                            ra.Append(refs[1].Reference);
                        }
                        else
                        {
                            if (!IsPlanar(refs[1], vector, t))
                            {
                                ra.Append(GetMostDistantEdge(refs[1], vector.Negate(), t));
                            }
                            else
                            {
                                ra.Append(refs[1].Reference);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return ra;
        }

        /// <summary>
        /// Same axis cast as GetBeamEndsReferences, but each entry also carries the hit point, and
        /// there is no second direction test.
        /// </summary>
        private static List<PointAndReference> GetBeamEndsReferencesAndPoint(Document doc, FamilyInstance beam1, XYZ vector)
        {
            List<PointAndReference> ra = new List<PointAndReference>();
            try
            {
                Curve intersectionCurve = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0), LocationUtils.GetVectorOfElementLocationLine(beam1));
                List<Face> refs = new List<Face>();
                List<XYZ> points = IntersectionUtils.FindIntersectionsMethod(intersectionCurve, beam1, ref refs);
                Transform t = null;
                if (points != null && points.Count > 1)
                {
                    if (doc.GetElement(refs[0].Reference) is FamilySymbol)
                    {
                        points = FindIntersectionsMethodEPP(intersectionCurve, beam1, ref refs, beam1.Document.Application, out t);
                    }
                }
                if (points != null && points.Count > 1)
                {
                    // For example, with hits at x=0 and x=10 on a beam along vector +X: if
                    // points[0] is at x=0, the test passes and that end is used. If the hits came
                    // back reversed, the else branch takes points[1], which is again x=0.
                    if (VectorUtils.GetVector(points[0], points[1]).IsAlmostEqualTo(vector))
                    {
                        if (!USE_EDGE)
                        {
                            ra.Add(new PointAndReference(points[0], refs[0].Reference, ""));
                        }
                        else
                        {
                            if (!IsPlanar(refs[0], vector, t))
                            {
                                ra.Add(new PointAndReference(points[0], GetMostDistantEdge(refs[0], vector.Negate(), t), ""));
                            }
                            else
                            {
                                ra.Add(new PointAndReference(points[0], refs[0].Reference, ""));
                            }
                        }
                    }
                    else
                    {
                        // Every case that fails the test lands here, including an axis that is not
                        // parallel to vector, so one entry is always returned whenever at least
                        // two hits exist.
                        if (!USE_EDGE)
                        {
                            ra.Add(new PointAndReference(points[1], refs[1].Reference, ""));
                        }
                        else
                        {
                            if (!IsPlanar(refs[1], vector, t))
                            {
                                ra.Add(new PointAndReference(points[1], GetMostDistantEdge(refs[1], vector.Negate(), t), ""));
                            }
                            else
                            {
                                ra.Add(new PointAndReference(points[1], refs[1].Reference, ""));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return ra;
        }

        /// <summary>
        /// Returns the reference of the face edge whose midpoint projects furthest along vec. It
        /// falls back to the face's own reference when the face has no edges or when an exception
        /// occurs. One such case is no edge having a reference: farthestEdge then stays null, and
        /// the dereference on return throws.
        /// </summary>
        private static Reference GetMostDistantEdge(Face face, XYZ vec, Transform t = null)
        {
            try
            {
                List<Edge> edges = FaceUtils.GetEdges(face);
                Edge farthestEdge = null;
                XYZ prjt = null;
                if (edges != null)
                {
                    // Projecting each midpoint onto a line through the origin along vec turns
                    // "furthest along vec" into a comparison of points on that one line.
                    Line line = LineUtils.NewLineUnbound(XYZ.Zero, vec);
                    foreach (var item in edges)
                    {
                        if (item != null && item.Reference != null)
                        {
                            XYZ mp1 = CurveUtils.GetMiddlePointOfCurve(item.AsCurve());
                            // t carries symbol-space edge points into the space where the cast
                            // line lives, matching the hits the face came from.
                            if (t != null)
                            {
                                mp1 = t.OfPoint(mp1);
                            }
                            XYZ projectionMax = ProjectionUtils.GetPointProjected(line, mp1);
                            if (farthestEdge == null)
                            {
                                farthestEdge = item;
                                prjt = projectionMax;
                            }
                            else
                            {
                                // A later edge replaces the current best only when the step from
                                // the best projection to its own projection points along vec.
                                if (VectorUtils.GetVector(prjt, projectionMax).IsAlmostEqualTo(vec))
                                {
                                    farthestEdge = item;
                                    prjt = projectionMax;
                                }
                            }
                        }
                    }
                    return farthestEdge.Reference;
                }
            }
            catch
            {
            }
            return face.Reference;
        }

        /// <summary>
        /// Returns at most one reference for a stud, chosen by studDimensionMode. In OnLocationLine
        /// mode, a centre reference from GetCenterReference is used when it reports success.
        /// Otherwise a side reference is found on a plane built from vector or from the stud's
        /// facing orientation. When onlyPerpendicularToVector is set, studs that do not fit vector
        /// yield an empty array.
        /// </summary>
        private ReferenceArray GetWallEndsReferences(StudsDimensioningType studDimensionMode, Document doc, FamilyInstance beam1, XYZ vector, Curve intersectionCurve, View view, bool onlyPerpendicularToVector = false)
        {
            ReferenceArray referenceArray = new ReferenceArray();
            try
            {
                if (studDimensionMode == StudsDimensioningType.OnLocationLine && LocationUtils.GetLocationCurveCurve(beam1) != null)
                {
                    if (onlyPerpendicularToVector)
                    {
                        // The perpendicularity filter applies here only in OnLocationLine mode;
                        // OnFacingSide has its own check further down.
                        if (!VectorUtils.IsVectorsPerpendicular(LocationUtils.GetVectorOfElementLocationCurve(beam1), vector))
                        {
                            return referenceArray;
                        }
                    }
                    // GetCenterReference fills referenceArray itself. If it fails, the code falls
                    // through to the face-based lookup.
                    if (GetCenterReference(vector, beam1, referenceArray))
                    {
                        return referenceArray;
                    }
                }
                if (intersectionCurve == null)
                {
                    // A caller-supplied intersectionCurve is used as given. Only a null one is
                    // replaced by the default cast through the first end point.
                    intersectionCurve = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0) + this.FrameHostBottomToTopDirection * INTERSECTION_OFFSET, vector);
                }
                List<Face> refs = new List<Face>();
                List<XYZ> points = IntersectionUtils.FindIntersectionsMethod(intersectionCurve, beam1, ref refs);
                Transform t = null;
                if (points != null && points.Count > 1)
                {
                    if (doc.GetElement(refs[0].Reference) is FamilySymbol)
                    {
                        points = FindIntersectionsMethodEPP(intersectionCurve, beam1, ref refs, beam1.Document.Application, out t);
                    }
                }
                bool anotherIntersectionRequired = false;
                try
                {
                    if (!points.Any())
                    {
                        // If the cast hit nothing, the line is recast through the middle of the
                        // first planar face that FindPlannarFacesByDirection returns for vector
                        // among the stud's faces in the view. That face's transform is applied
                        // first when it has one.
                        var maxAreaFace = FaceUtils.FindPlannarFacesByDirection(vector, FaceUtils.GetFacesAll(beam1, view)).FirstOrDefault();

                        XYZ midlePointFace = FaceUtils.GetMiddlePointOfFace(maxAreaFace.Face);
                        if (maxAreaFace.T != null)
                        {
                            midlePointFace = maxAreaFace.T.OfPoint(midlePointFace);
                        }
                        intersectionCurve = LineUtils.NewLineUnbound(midlePointFace + this.FrameHostBottomToTopDirection * INTERSECTION_OFFSET, vector);
                        Transform eppTransform = null;
                        points = IntersectionUtils.FindIntersectionsMethodEPP(intersectionCurve, beam1, ref refs, ref eppTransform, null);
                        if (points != null && points.Count > 1)
                        {
                            // Once this recast succeeds, the facing-orientation plane is skipped
                            // below, and the plane is built from vector instead.
                            anotherIntersectionRequired = true;

                            if (doc.GetElement(refs[0].Reference) is FamilySymbol)
                            {
                                points = FindIntersectionsMethodEPP(intersectionCurve, beam1, ref refs, beam1.Document.Application, out t);
                            }
                        }
                    }
                }
                catch
                {
                }
                // The hit points only gate this step; the reference appended comes from
                // GetMostSideRefenecesOnPlane, not from refs.
                if (points != null && points.Count > 0)
                {
                    Transform trans = Transform.Identity;
                    if (studDimensionMode == StudsDimensioningType.OnFacingSide)
                    {
                        if (!anotherIntersectionRequired)
                        {
                            // If the stud faces along the host normal (start-to-end crossed with
                            // bottom-to-top, either sign), the facing direction cannot serve as
                            // BasisX, so vector is used instead.
                            anotherIntersectionRequired = VectorUtils.IsVectorsEqualAnySide(beam1.FacingOrientation, FrameHostStartToEndDirection.CrossProduct(FrameHostBottomToTopDirection));
                        }
                        if (!anotherIntersectionRequired)
                        {

                            trans.BasisX = beam1.FacingOrientation;
                            if (onlyPerpendicularToVector)
                            {
                                // On the facing-side plane, a stud whose facing orientation is not
                                // parallel to vector (either sign) is dropped when only
                                // perpendicular studs are wanted.
                                if (!VectorUtils.IsVectorsEqualAnySide(beam1.FacingOrientation, vector))
                                {
                                    return referenceArray;
                                }
                            }
                        }
                        else
                        {
                            trans.BasisX = vector;
                        }
                    }
                    else
                    {
                        trans.BasisX = vector;
                    }
                    // Roof frames always use vector as BasisX, overriding whatever the mode chose
                    // above.
                    if (IsRoofFrame())
                    {
                        trans.BasisX = vector;
                    }
                    // BasisY follows the stud's axis; BasisZ and Origin stay as in
                    // Transform.Identity.
                    trans.BasisY = LocationUtils.GetVectorOfElementLocationLine(beam1);
                    PointAndReference minSideref, maxSideRef;
                    // Only the max-side reference of the pair is kept, and it is only appended
                    // when one was found.
                    EdgeDimensionUtils.GetMostSideRefenecesOnPlane(new List<Element>() { beam1 }, view, trans, out minSideref, out maxSideRef, view.ViewDirection);
                    if (maxSideRef != null)
                    {
                        referenceArray.Append(maxSideRef.ReferenceAPI);
                    }
                }
            }
            catch
            {
            }
            return referenceArray;
        }

        /// <summary>
        /// Creates one vertical dimension between the bottom beam nearest one side of the section
        /// and beam2. It returns null if anything before creation fails. NewDimension changes the
        /// document, so this has to run inside an open Revit transaction.
        /// </summary>
        public Dimension CretateSimpleDimensionsHeight(Document doc, List<FamilyInstance> bottomBeams, FamilyInstance beam2, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig)
        {
            Dimension dimension = null;
            try
            {
                // The probe point is 500 units to the right of the view origin along the view's
                // RightDirection, so this picks the rightmost-looking bottom beam as a default.
                FamilyInstance beam1 = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + view.RightDirection * 500);
                if (beam2 != null && view != null)
                {
                    // The default dimension line is vertical, through beam1's first end point
                    // moved back 1.0 along the beam's own direction. It is used unchanged if the
                    // config steps throw or PositionType is neither Left nor Right.
                    Line dimLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0) + LocationUtils.GetVectorOfElementLocationLine(beam1).Negate() * 1.0, this.FrameHostBottomToTopDirection);

                    FrameDimensionConfigItem config = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);
                    DimensionType dimensionType = null;
                    // References are collected from the beam picked first. The switch below only
                    // moves the line, and ra1 is not rebuilt for a newly picked beam1.
                    ReferenceArray ra1 = this.GetTopBottomReferences(doc, beam1, beam2, vector);
                    try
                    {
                        dimensionType = config.GetDimensionType(doc);

                        // distance is the offset from the frame end to the dimension line,
                        // supplied by the config.
                        double distance = config.GetDimensionDistanceFromFrame(doc, dimensionType, view, dimLine, ra1);
                        int dim1Poz = 0;
                        switch (config.PositionType)
                        {
                            case FrameDimensionPositionType.Left:

                                beam1 = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + view.RightDirection.Negate() * 500);
                                var c = LocationUtils.GetLocationCurveCurve(beam1);
                                // This takes the end that lies leftmost. If the curve runs
                                // rightward, end 0 is leftmost; in any other direction end 1 is
                                // used. For example, a curve from x=0 to x=10 running rightward
                                // gives a line at x = 0 - distance.
                                if (!VectorUtils.Get2DVector(c).IsAlmostEqualTo(view.RightDirection))
                                {
                                    dim1Poz = 1;
                                }
                                dimLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(c, dim1Poz) + view.RightDirection.Negate() * distance, this.FrameHostBottomToTopDirection);
                                break;
                            case FrameDimensionPositionType.Right:
                                beam1 = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + view.RightDirection * 500);
                                c = LocationUtils.GetLocationCurveCurve(beam1);
                                // This is the mirror of the Left case: a rightward curve uses end
                                // 1, so the same curve from x=0 to x=10 gives a line at x = 10 +
                                // distance.
                                if (VectorUtils.Get2DVector(c).IsAlmostEqualTo(view.RightDirection))
                                {
                                    dim1Poz = 1;
                                }
                                dimLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(c, dim1Poz) + view.RightDirection * distance, this.FrameHostBottomToTopDirection);
                                break;

                        }
                    }
                    catch
                    {
                    }

                    // If the config steps threw before a type was obtained, the dimension is
                    // created with the document's default type.
                    if (dimensionType == null)
                    {
                        dimension = doc.Create.NewDimension(view, dimLine, ra1);
                    }
                    else
                    {
                        dimension = doc.Create.NewDimension(view, dimLine, ra1, dimensionType);
                    }
                }
            }
            catch
            {
            }
            return dimension;
        }

        /// <summary>
        /// Joins the bottom beam's references with beam2's references, bottom first. The order in
        /// which the two are appended is the order of the references passed to NewDimension.
        /// </summary>
        private ReferenceArray GetTopBottomReferences(Document doc, FamilyInstance beamBottom, FamilyInstance beam2, XYZ vector)
        {
            ReferenceArray ra = new ReferenceArray();
            try
            {
                ReferenceArray ra1 = GetTopBottomReferences1(doc, beamBottom, vector);
                ReferenceArray ra2 = GetTopBottomReferences2(doc, beam2, vector);
                foreach (var item in ra1)
                {
                    ra.Append(item as Reference);
                }
                foreach (var item in ra2)
                {
                    ra.Append(item as Reference);
                }
            }
            catch
            {
            }
            return ra;
        }
    }
}
