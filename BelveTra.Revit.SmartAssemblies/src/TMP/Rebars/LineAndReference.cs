/*
 * Pairs a Revit line with a reference, and keeps its own clone of the line whenever cloning
 * succeeds.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.SmartAssemblies.TMP.Rebars
{
  public class LineAndReference
  {
    public Line L;
    public Reference R;

      public LineAndReference(Line line, Reference reference)
    {
        L = line;
        R = reference;
        if(line != null)
        {
            try
            {
                // If cloning throws, L keeps the caller's line.
                L = line.Clone() as Line;
            }
            catch
            {
            }
        }
    }
  }
}
