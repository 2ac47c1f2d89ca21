/*
 * Holds one edge on a side of a face or part, together with its face info, a point with its
 * reference, and the side it lies on. The edge's reference and direction are read lazily from E.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Models;

using Autodesk.Revit.DB;

using ReferenceLocation = BelveTra.Geometry.ReferenceLocation;

namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    /// <summary>
    /// This class is used for storring point info on Top, Bottom, Left and Right sides of the surface and part.
    /// </summary>
    public class PointAndReferenceEdgeFaceInfo
    {
        private Reference _r;
        private XYZ _dir;

        public FaceInfo FI { get; set; }
        public Edge E { get; set; }

        public ReferenceLocation ReferenceType { get; set; } = ReferenceLocation.Top;

        /// <summary>
        /// Once a non-null value is cached, changing E no longer changes R or Dir. A null result is
        /// not kept and is retried on the next read.
        /// </summary>
        public Reference R
        {
            get
            {
                if (_r == null)
                {
                    _r = E?.Reference;
                }
                return _r;
            }
            set => _r = value;
        }

        public XYZ Dir
        {
            get
            {
                if (_dir == null)
                {
                    _dir = VectorUtils.GetVectorOfCurve(E?.AsCurve());
                }
                return _dir;
            }
            set => _dir = value;
        }
        public PointAndReference PointReference { get; set; }
    }
}
