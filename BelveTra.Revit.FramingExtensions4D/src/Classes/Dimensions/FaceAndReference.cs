/*
 * Wraps a Revit Reference together with the geometry it came from: a face, a point with a solid
 * id, a centerline, or an edge. An optional transform T carries local face geometry into the
 * coordinates where it is used. Origin, normal and plane are derived from the face, with T applied
 * when present. The plane comes from the edge instead when one is set. Static helpers gather the
 * distinct elements behind a list of items, and the IsEqualTo overloads match faces by stable
 * reference or by normal and origin.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public class FaceAndReference
    {
        public Face Face { get; set; }

        public BelveTra.Geometry.DataClasses.PointAndItem Edge { get; set; }
        public BelveTra.Geometry.DataClasses.PointAndItem Edge0 { get; set; }
        public BelveTra.Geometry.DataClasses.PointAndItem Edge1 { get; set; }
        public Reference Reference { get; set; }
        public Transform T { get; set; }
        public Element E { get; set; }
        public XYZ Point { get; set; }
        public Extentions.Common.StorageClasses.LineAndTransform C { get; set; }

        public string SolidGUID;

        /// <summary>
        /// Face-based form; T may be null, in which case origins and normals stay in face
        /// coordinates.
        /// </summary>
        public FaceAndReference(Face face, Reference reference, Transform t = null)
        {
            Face = face;
            Reference = reference;
            T = t;
        }

        /// <summary>
        /// Point-based form with no Face, used by GetSolidElements through its SolidGUID.
        /// </summary>
        public FaceAndReference(Reference reference, XYZ point, string solidGUID = "")
        {
            Point = point;
            Reference = reference;
            SolidGUID = solidGUID;
        }

        /// <summary>
        /// Centerline form; the reference is taken from the wrapped line itself.
        /// </summary>
        public FaceAndReference(Extentions.Common.StorageClasses.LineAndTransform centerline, Transform t = null)
        {
            C = centerline;
            Reference = centerline.L.Reference;
            T = t;
        }

        public FaceAndReference(Reference reference, BelveTra.Geometry.DataClasses.PointAndItem edge, Transform t = null)
        {
            Edge = edge;
            Reference = reference;
            T = t;
        }

        /// <summary>
        /// Uses the face's own reference.
        /// </summary>
        public FaceAndReference(Face planarFace, Transform t = null) : this(planarFace, planarFace.Reference, t)
        {
        }

        public XYZ GetOrigin()
        {
            if (T != null)
                return T.OfPoint(GetNotTransformedOrigin());
            return GetNotTransformedOrigin();
        }

        public XYZ GetNotTransformedOrigin()
        {
            return FaceUtils.GetNotTransformedOrigin(Face);
        }

        /// <summary>
        /// Applies outterT after T, so with both set the face origin is moved by T first and then
        /// by outterT.
        /// </summary>
        public XYZ GetOrigin(Transform outterT)
        {
            if (outterT != null)
                return outterT.OfPoint(GetOrigin());
            return GetOrigin();
        }

        /// <summary>
        /// The normal is measured at the untransformed origin and only then rotated by T, since
        /// T.OfVector ignores translation.
        /// </summary>
        internal XYZ GetNormal()
        {
            if (T != null)
                return T.OfVector( FaceUtils.GetNormal(Face, GetNotTransformedOrigin()));
            return FaceUtils.GetNormal(Face, GetNotTransformedOrigin());
        }

        internal XYZ GetNormalNotTransformed()
        {
            return FaceUtils.GetNormal(Face, GetNotTransformedOrigin());
        }



        /// <summary>
        /// An edge, when set, decides the plane; otherwise the plane passes through the transformed
        /// origin, perpendicular to the transformed normal.
        /// </summary>
        public Plane GetPlane()
        {
            if (Edge == null)
            {
                return PlaneUtils.NewPlane(GetNormal(), GetOrigin());
            }
            else
            {
                return Edge.GetPlane();
            }

        }

        /// <summary>
        /// Returns each non-null E once; any exception yields whatever was collected before it.
        /// </summary>
        public static List<Element> GetElements(List<FaceAndReference> fars)
        {
            List<Element> elems = new List<Element>();
            try
            {
                foreach (FaceAndReference far in fars)
                {
                    if (far != null && far.E != null)
                    {
                        elems.Add(far.E);
                    }
                }
                elems = elems.Distinct().ToList();
            }
            catch { }
            return elems;
        }

        /// <summary>
        /// Returns _mainElement once per distinct non-null SolidGUID. For ids "a", "a", "b" the
        /// result holds _mainElement twice.
        /// </summary>
        public static List<Element> GetSolidElements(List<FaceAndReference> fars, Element _mainElement)
        {
            List<Element> elems = new List<Element>();
            try
            {

                List<string> guids = new List<string>();
                foreach (var far in fars)
                {
                    if (far != null && far.SolidGUID != null)
                    {
                        guids.Add(far.SolidGUID);
                    }
                }
                guids = guids.Distinct().ToList();

                foreach (var guid in guids)
                {
                    elems.Add(_mainElement);
                }
            }
            catch { }
            return elems;
        }

        /// <summary>
        /// Both faces must be present. A matching stable representation counts as equal; otherwise
        /// the transformed normals and origins must both be almost equal. Any exception gives
        /// false.
        /// </summary>
        internal bool IsEqualTo(FaceAndReference x, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                if (Face != null && x.Face != null)
                {
                    if (Face.Reference != null && x.Face.Reference != null && Face.Reference.ConvertToStableRepresentation(doc) == x.Face.Reference.ConvertToStableRepresentation(doc))
                    {
                        return true;
                    }
                    else if (GetNormal().IsAlmostEqualTo(x.GetNormal()) && GetOrigin().IsAlmostEqualTo(x.GetOrigin()))
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Compares stable representations only, with no geometric fallback; a face without a
        /// Reference throws, which is caught and gives false.
        /// </summary>
        internal bool IsEqualTo(Face f, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                if (Face != null && f != null)
                {
                    if (Face.Reference.ConvertToStableRepresentation(doc) == f.Reference.ConvertToStableRepresentation(doc))
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
