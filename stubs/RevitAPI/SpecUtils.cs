// Stand-in for the Revit host (RevitAPI): SpecUtils lists the specs (kinds of parameter value) the stand-in knows.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public static class SpecUtils
    {
        public static IList<ForgeTypeId> GetAllSpecs() => SpecTypeId.All();
    }
}
