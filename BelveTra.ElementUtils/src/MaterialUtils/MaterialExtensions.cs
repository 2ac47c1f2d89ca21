/*
 * Extension setters that write one color into a material's cut and surface background pattern
 * colors.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.ElementUtils.MaterialUtils
{
  public static class MaterialExtensions
  {
    // these methods need editing/transaction !!!!!

    public static void SetCutPatternColor(this Material mat, Color color)
    {
      mat.CutBackgroundPatternColor = color;
    }

    public static void SetSurfacePatternColor(this Material mat, Color color)
    {
      mat.SurfaceBackgroundPatternColor = color;
    }
  }
}
