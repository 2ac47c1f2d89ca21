using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    /// <summary>
    /// The FM module parameters (type, mark, preassembled) written on frame elements, in the
    /// extension form the module writers call them in.
    /// </summary>
    public static class FmModuleParametersExtensions
    {
        public static void SetFmModuleParameters<T>(this IEnumerable<T> elements, string fmModuleType, string fmModuleMark) where T : Element
        {
            FmModuleWriter.SetFmModuleParameters(elements, fmModuleType, fmModuleMark);
        }

        public static void SetPreassembledParameter<T>(this T element, bool preassembled) where T : Element
        {
            CustomJoinFmModuleManager.SetPreassembledParameter(element, preassembled);
        }

        public static void SetPreassembledParameter<T>(this IEnumerable<T> elements, bool preassembled) where T : Element
        {
            foreach (var element in elements ?? new List<T>())
            {
                CustomJoinFmModuleManager.SetPreassembledParameter(element, preassembled);
            }
        }
    }
}
