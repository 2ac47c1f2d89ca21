/*
 * Pairs a Revit face, an edge point or a plain point with the reference that identifies it, plus
 * an optional transform, so callers can get origins, normals and planes in the transformed frame
 * and compare entries. Origin and normal come from FaceUtils on the untransformed face and are
 * then mapped through T. GetPlane uses them only when no Edge is held. The static helpers reduce
 * lists of these entries to elements, swallow any exception and return what was collected up to
 * that point.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry.DataClasses
{
    public class FaceAndReference
    {
        public Face Face { get; set; }
        public PointAndItem Edge { get; set; }
        public PointAndItem Edge0 { get; set; }
        public PointAndItem Edge1 { get; set; }
        public Reference Reference { get; set; }
        /// <summary>
        /// Optional transform from the face's own coordinates into the caller's frame; null means
        /// the face geometry is used as it is.
        /// </summary>
        public Transform T { get; set; }
        public Element E { get; set; }
        public XYZ Point { get; set; }
        /// <summary>
        /// Set through the point constructor; GetSolidElements counts the distinct values of this
        /// field.
        /// </summary>
        public string SolidGUID;

        public FaceAndReference(Face face, Reference reference, Transform t = null)
        {
            Face = face;
            Reference = reference;
            T = t;
        }

        public FaceAndReference(Reference reference, XYZ point, string solidGUID = "")
        {
            Point = point;
            Reference = reference;
            SolidGUID = solidGUID;
        }

        public FaceAndReference(Reference reference, PointAndItem edge, Transform t = null)
        {
            Edge = edge;
            Reference = reference;
            T = t;
        }

        /// <summary>
        /// Takes the face's own reference, so the result matches the first constructor called with
        /// planarFace.Reference.
        /// </summary>
        public FaceAndReference(Face planarFace, Transform t = null) : this(planarFace, planarFace.Reference, t)
        { }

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

        /// <summary>
        /// The outer transform is applied after T, so a face placed by T and then by outterT ends
        /// up in outterT's frame.
        /// </summary>
        public XYZ GetOrigin(Transform outterT)
        {
            if (outterT != null)
                return outterT.OfPoint(GetOrigin());
            else
                return GetOrigin();
        }

        /// <summary>
        /// The normal is evaluated at the untransformed origin and only then mapped with OfVector,
        /// which rotates it without moving it.
        /// </summary>
        internal XYZ GetNormal()
        {
            if (T != null)
                return T.OfVector(FaceUtils.GetNormal(Face, GetNotTransformedOrigin()));
            else
                return FaceUtils.GetNormal(Face, GetNotTransformedOrigin());
        }

        internal XYZ GetNormalNotTransformed()
        {
            return FaceUtils.GetNormal(Face, GetNotTransformedOrigin());
        }

        /// <summary>
        /// When Edge is set its plane wins. That plane is built from Edge.PlaneNormal, so the edge
        /// must have had its normal assigned first, as GetMostDistantPointsByDirection does.
        /// </summary>
        public Plane GetPlane()
        {
            if (Edge == null)
                return PlaneUtils.NewPlane(GetNormal(), GetOrigin());
            else
            {
                return Edge.GetPlane();
            }
        }

        public static List<Element> GetElements(List<FaceAndReference> fars)
        {
            var result = new List<Element>();
            try
            {
                foreach(var far in fars)
                {
                    if(far != null && far.E != null)
                        result.Add(far.E);
                }
                // Duplicates are removed with the default equality of Element.
                result = result.Distinct().ToList();
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Yields _mainElement once per distinct non-null SolidGUID: entries with GUIDs "a", "a"
        /// and "b" give a list holding _mainElement twice.
        /// </summary>
        public static List<Element> GetSolidElements(List<FaceAndReference> fars, Element _mainElement)
        {
            var result = new List<Element>();
            try
            {
                var onlyGUIDs = new List<string>();

                foreach (var far in fars)
                {
                    if (far != null && far.SolidGUID != null)
                        onlyGUIDs.Add(far.SolidGUID);
                }
                onlyGUIDs = onlyGUIDs.Distinct().ToList();

                foreach (var g in onlyGUIDs)
                {
                    result.Add(_mainElement);
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Matching stable reference strings decide first. Otherwise the faces count as equal when
        /// both their transformed normals and their transformed origins are almost equal. Any
        /// exception gives false.
        /// </summary>
        internal bool IsEqualTo(FaceAndReference x, Document doc)
        {
            try
            {
                if (Face != null && x.Face != null)
                {
                    if (Face.Reference != null && x.Face.Reference != null && Face.Reference.ConvertToStableRepresentation(doc) == x.Face.Reference.ConvertToStableRepresentation(doc))
                        return true;
                    if (GetNormal().IsAlmostEqualTo(x.GetNormal()) && GetOrigin().IsAlmostEqualTo(x.GetOrigin()))
                        return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Only stable representations are compared here; a null reference on either face throws
        /// inside the try and so gives false.
        /// </summary>
        internal bool IsEqualTo(Face f, Document doc)
        {
            try
            {
                if (Face != null && f != null)
                {
                    if (Face.Reference.ConvertToStableRepresentation(doc) == f.Reference.ConvertToStableRepresentation(doc))
                        return true;
                }
            }
            catch { }
            return false;
        }
    }
}
