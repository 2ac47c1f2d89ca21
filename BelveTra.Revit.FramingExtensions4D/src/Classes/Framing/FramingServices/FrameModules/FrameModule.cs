using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FrameModules
{
    /// <summary>
    /// One preassembled frame module for CNC export: its members, mark, module type and the side of
    /// the opening or frame it belongs to.
    /// </summary>
    public class FrameModule
    {
        public List<FamilyInstance> Elements { get; }

        public string FmModuleMark { get; }

        public string FmModuleType { get; }

        public FrameModuleSide ModuleSide { get; }

        public FrameModule(List<FamilyInstance> elements, string fmModuleMark, string fmModuleType, FrameModuleSide moduleSide = FrameModuleSide.Undefined)
        {
            Elements = elements ?? new List<FamilyInstance>();
            FmModuleMark = fmModuleMark;
            FmModuleType = fmModuleType;
            ModuleSide = moduleSide;
        }

        /// <summary>
        /// Takes the members of another module into this one; mark, type and side stay.
        /// </summary>
        public void Add(FrameModule other)
        {
            if (other?.Elements != null)
            {
                Elements.AddRange(other.Elements);
            }
        }
    }
}
