using BelveTra.GeometryAnalyzer.Analyzers;

namespace BelveTra.Revit.Extentions.Serialization
{
    /// <summary>
    /// A corner of a cut (curtain panel) kept in Xml.
    /// </summary>
    public class PelreLiaCutPoint : SerializableXYZ
    {
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public PelreLiaCutPoint() { }

        public PelreLiaCutPoint(Autodesk.Revit.DB.XYZ xyz) : base(xyz) { }
    }
}
