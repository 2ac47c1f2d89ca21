/*
 * Pairs a Revit face with an optional transform from the face's own coordinates to model
 * coordinates. It answers geometric queries in model coordinates: normal, origin, X vector, plane,
 * projection and intersections with curves. Model-space inputs are first mapped into face space
 * with the inverse transform. The face is then queried, and any points that come back are mapped
 * forward with the transform. A null transform means face and model coordinates coincide.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry
{
    public class FaceAndTransfom
    {
        public Face Face;
        public Transform T = null;
        public List<Edge> Edges = new List<Edge>();

        public Element Element {
            get;
            set;
        }

        public FaceAndTransfom()
        {
        }

        public FaceAndTransfom(Face face, Transform t)
        {
            Face = face;
            T = t;
        }

        /// <summary>
        /// Face normal in model coordinates
        /// </summary>
        /// <returns>Normal or null</returns>
        public XYZ GetNormal()
        {
            // OfVector applies rotation and scaling but not translation, which is what a direction
            // needs.
            if (T != null)
                return T.OfVector(FaceUtils.GetNormal(Face));
            else
                return FaceUtils.GetNormal(Face);
        }

        /// <summary>
        /// Face origin in model coordinates
        /// </summary>
        /// <returns>Origin or null</returns>
        public XYZ GetOrigin()
        {
            if (T != null)
                return T.OfPoint(GetNotTransformedOrigin());
            else
                return GetNotTransformedOrigin();
        }

        public XYZ GetNotTransformedOrigin()
        {
            return FaceUtils.GetNotTransformedOrigin(Face);
        }

        public XYZ GetXVector()
        {
            // Only a planar face exposes an X vector, so any other kind of face yields null.
            if (Face is PlanarFace face)
            {
                if (T != null)
                    return T.OfVector(face.XVector);
                else
                    return face.XVector;
            }
            return null;
        }

        public void Draw(Document doc)
        {
            // DrawFaceEadges calls T.OfPoint on every point, so T must be non-null first. This
            // leaves T set to identity afterwards, and later queries then take their transformed
            // branches with that identity.
            if (T == null)
                T = Transform.Identity;
            DrawFaceEadges(doc, Face, false, 1);
        }

        public List<ModelLine> DrawFaceEadges(Document oDocument, Face face, bool drawOriginNormal = false, double originNormalDistance = 1)
        {
            var res = new List<ModelLine>();

            if (face != null)
            {
                foreach (EdgeArray oEdgeArr in face.EdgeLoops)
                {
                    foreach (Edge oEdge in oEdgeArr)
                    {
                        // Each edge is tessellated into face-space points, and one model line is
                        // drawn per consecutive pair after mapping through T. For example, an edge
                        // tessellated into 4 points gives 3 lines.
                        var polylinePoints = oEdge.Tessellate().ToList();
                        for (int i = 0; i < polylinePoints.Count - 1; i++)
                        {
                            var ml = DrawUtils.DrawLine(oDocument, T.OfPoint(polylinePoints[i]), T.OfPoint(polylinePoints[i + 1]));
                            res.Add(ml);
                        }
                    }
                }
            }
            return res;
        }

        public SetComparisonResult Intersect(Curve lineInModel)
        {
            return Intersect(lineInModel, out _);
        }

        SetComparisonResult Intersect(Curve lineInModel, out IntersectionResultArray intersectionResultArray)
        {
            intersectionResultArray = new IntersectionResultArray();
            try
            {
                // The curve is moved into face space with the inverse transform, rather than
                // moving the face into model space. An identity transform skips that extra copy.
                // Any exception is reported as Disjoint with an empty result array.
                if (T != null && !T.IsIdentity)
                {
                    return Face.Intersect(lineInModel.CreateTransformed(T.Inverse), out intersectionResultArray);
                }

                return Face.Intersect(lineInModel, out intersectionResultArray);
            }
            catch
            {
            }
            return SetComparisonResult.Disjoint;
        }

        public List<XYZ> GetIntersections(Curve oCurve)
        {
            try
            {
                List<XYZ> res = new List<XYZ>();

                IntersectionResultArray intersectionResultArray = null;
                // Points are collected only when the result is Overlap. Each point comes back in
                // face space and is mapped to model space with T. The method returns an empty list
                // when nothing overlaps and null if anything throws.
                if (Intersect(oCurve, out intersectionResultArray) == SetComparisonResult.Overlap)
                {
                    foreach (var item in intersectionResultArray)
                    {
                        if (item is IntersectionResult intersectionResult)
                        {
                            if (intersectionResult.XYZPoint != null)
                            {
                                var pt = intersectionResult.XYZPoint;
                                if (this.T != null)
                                {
                                    pt = this.T.OfPoint(pt); ;
                                }

                                res.Add(pt);
                            }
                        }
                    }
                }
                return res;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public XYZ GetPointProjected(XYZ point)
        {
            if (Face != null && point != null)
            {
                if (T != null)
                {
                    // The model point is taken into face space, projected onto the face, and the
                    // projected point is mapped back with T. The result is null when either input
                    // is null or the projection gives no point.
                    var p = Face.Project(T.Inverse.OfPoint(point));
                    if (p?.XYZPoint != null)
                    {
                        return T.OfPoint(p.XYZPoint);
                    }
                }
                else
                {
                    var p = Face.Project(point);
                    if (p?.XYZPoint != null)
                    {
                        return p.XYZPoint;
                    }
                }
            }
            return null;
        }

        public Plane GetPlane()
        {
            try
            {
                // A plane is built only for a planar face, from its model-space normal and origin.
                // Other faces, or any exception, give null.
                if (Face is PlanarFace)
                {
                    return PlaneUtils.NewPlane(GetNormal(), GetOrigin());
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
