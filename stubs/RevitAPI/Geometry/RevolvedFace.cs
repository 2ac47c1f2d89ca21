// Stand-in for the Revit host (RevitAPI): a face swept by revolving a curve; the stand-in's solids
// make none, so only type tests meet it.
namespace Autodesk.Revit.DB
{
    public abstract class RevolvedFace : Face
    {
    }
}
