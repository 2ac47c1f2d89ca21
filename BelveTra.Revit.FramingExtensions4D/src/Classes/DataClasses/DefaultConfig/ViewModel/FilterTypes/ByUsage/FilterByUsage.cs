/*
 * Two predicates classify framing elements by the usage string that BeamCreator.GetBeamUsage
 * returns. Matching is exact and case-sensitive. "Help", "Trimmer" and "Joist" pass both
 * predicates, and any usage not listed fails both.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes.ByUsage
{
    public static class FilterByUsage
    {

        public static bool OnlyStud(Element element)
        {
            var usage = BeamCreator.GetBeamUsage(element);
            return usage == "Stud" || usage == "Help" || usage == "Trimmer" || usage == "Joist" || usage == "Stud-Joist" || usage == "Post";
        }
        public static bool OnlyPlate(Element element)
        {
            var usage = BeamCreator.GetBeamUsage(element);
            return usage == "Plate" || usage == "Help" || usage == "Trimmer" || usage == "Joist" || usage == "Plate-Rim Joist" || usage == "Board"
                || usage == "Rim-Bridging Joist" || usage == "Girder" || usage == "Brace" || usage == "Bridging Joist" || usage == "Purlin";
        }

    }
}
