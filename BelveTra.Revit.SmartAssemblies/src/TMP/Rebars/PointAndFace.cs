using Autodesk.Revit.DB;

namespace BelveTra.Revit.SmartAssemblies.TMP.Rebars
{
    /// <summary>
    /// A point where a curve crosses a face, with that face.
    /// </summary>
    public class PointAndFace
    {
        public XYZ Point;
        public Face Face;

        public PointAndFace(XYZ point, Face face)
        {
            Point = point;
            Face = face;
        }
    }
}
