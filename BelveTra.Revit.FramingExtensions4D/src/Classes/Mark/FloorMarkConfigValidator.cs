/*
 * Copies one stud kind's mark values onto another kind's entry in a MarkConfig, finding both
 * entries in StudsMarkParameters by their StudsType.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark
{
    public static class FloorMarkConfigValidator
    {
        private static void CopyValuesFromTo(StudType from, StudType to, MarkConfig config)
        {
            try
            {
                // First throws when no entry has the kind, so if either kind is missing the empty
                // catch returns with the config unchanged.
                var studFrom = config.StudsMarkParameters.First(x => x.StudsType == from);
                if (studFrom != null)
                {
                    var studTo = config.StudsMarkParameters.First(x => x.StudsType == to);
                    if (studTo != null)
                    {
                        studFrom.CopyValuesTo(studTo);
                    }
                }
            }
            catch { }
        }
    }
}
