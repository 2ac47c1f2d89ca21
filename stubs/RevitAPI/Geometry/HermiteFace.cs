// Stand-in for the Revit host (RevitAPI): HermiteFace, a face of free-form (Hermite spline) surface.
// The stand-in's solids have boxes and planar faces only, so no Hermite face is ever made; the type
// is there for the checks that tell faces apart.
namespace Autodesk.Revit.DB
{
    public abstract class HermiteFace : Face
    {
        internal HermiteFace() { }
    }
}
