// Stand-in for the Revit host (RevitAPI): RuledFace, a face swept by a line between two curves.
// The stand-in's solids have planar and cylindrical faces only, so no ruled face is ever made; the
// type is there for the checks that tell faces apart.
namespace Autodesk.Revit.DB
{
    public abstract class RuledFace : Face
    {
        internal RuledFace() { }
    }
}
