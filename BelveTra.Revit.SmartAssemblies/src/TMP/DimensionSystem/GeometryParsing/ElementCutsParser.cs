using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.GeometryParsing
{
    /// <summary>
    /// Reads the planar faces of an element's solids, in model coordinates, against the up and
    /// right directions of a view.
    /// </summary>
    public class ElementCutsParser
    {
        public ElementCuts Parse(Element element, View view)
        {
            var cuts = new ElementCuts();
            foreach (var face in GetPlanarFaces(element))
            {
                var normal = GetNormal(face);
                if (normal.CrossProduct(view.RightDirection).IsZeroLength())
                    cuts.LeftRightFaces.Add(face);
                else if (normal.CrossProduct(view.UpDirection).IsZeroLength())
                    cuts.TopBottomFaces.Add(face);
            }

            cuts.LeftRightFaces = cuts.LeftRightFaces.OrderBy(x => x.GetOrigin().DotProduct(view.RightDirection)).ToList();
            cuts.TopBottomFaces = cuts.TopBottomFaces.OrderBy(x => x.GetOrigin().DotProduct(view.UpDirection)).ToList();

            // The planes stand on the outermost faces; a side with no face has none.
            cuts.planes = new ElementPlanes(
                cuts.TopBottomFaces.Count > 0 ? Plane.CreateByNormalAndOrigin(view.UpDirection, cuts.TopBottomFaces.Last().GetOrigin()) : null,
                cuts.TopBottomFaces.Count > 0 ? Plane.CreateByNormalAndOrigin(view.UpDirection.Negate(), cuts.TopBottomFaces.First().GetOrigin()) : null,
                cuts.LeftRightFaces.Count > 0 ? Plane.CreateByNormalAndOrigin(view.RightDirection.Negate(), cuts.LeftRightFaces.First().GetOrigin()) : null,
                cuts.LeftRightFaces.Count > 0 ? Plane.CreateByNormalAndOrigin(view.RightDirection, cuts.LeftRightFaces.Last().GetOrigin()) : null);
            return cuts;
        }

        /// <summary>The planar faces that carry a reference, each with the transform of its solid.</summary>
        public List<FaceAndReference> GetPlanarFaces(Element element)
        {
            var faces = new List<FaceAndReference>();
            foreach (var solidAndTransform in SolidUtilities.GetSolidsAndTransforms(element))
            {
                foreach (Face face in solidAndTransform.Item2.Faces)
                {
                    if (face is PlanarFace && face.Reference != null)
                        faces.Add(new FaceAndReference(face, face.Reference, solidAndTransform.Item1));
                }
            }
            return faces;
        }

        /// <summary>The corners of the element's faces, in model coordinates.</summary>
        public List<XYZ> GetPoints(Element element)
        {
            var points = new List<XYZ>();
            foreach (var face in GetPlanarFaces(element))
            {
                foreach (EdgeArray loop in face.Face.EdgeLoops)
                {
                    foreach (Edge edge in loop)
                    {
                        var curve = edge.AsCurve();
                        points.Add(face.T == null ? curve.GetEndPoint(0) : face.T.OfPoint(curve.GetEndPoint(0)));
                    }
                }
            }
            return points;
        }

        public static XYZ GetNormal(FaceAndReference face)
        {
            var normal = ((PlanarFace)face.Face).FaceNormal;
            return face.T == null ? normal : face.T.OfVector(normal);
        }
    }
}
