/*
 * Plain holder for two FaceInfo values, two vectors and an angle; nothing here computes or checks
 * them.
 */
namespace BelveTra.GeometryAnalyzer.Models
{
    using BelveTra.Geometry;
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;

    public class ConnectedFaces
    {
        public FaceInfo FI1 { get; set; }

        public FaceInfo FI2 { get; set; }

        public XYZ V1 { get; set; }

        public XYZ V2 { get; set; }

        public double V1ToV2Angle { get; set; }
    }
}
