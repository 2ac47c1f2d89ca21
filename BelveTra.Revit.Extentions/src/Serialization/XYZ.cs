using BelveTra.GeometryAnalyzer.Analyzers;

namespace BelveTra.Revit.Extentions.Serialization
{
    /// <summary>
    /// A point or vector kept in Xml (the coordinates of a Revit XYZ).
    /// </summary>
    public class XYZ : SerializableXYZ
    {
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public XYZ() { }

        public XYZ(Autodesk.Revit.DB.XYZ xyz) : base(xyz) { }
    }
}
