using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance
{
    /// <summary>
    /// What a framing assembly keeps as extended data: the workshop configuration it was made
    /// with and whether it is a frame or a framed-part assembly.
    /// </summary>
    public class FrameAssemblyInfo
    {
        public FrameAssemblyInfo()
        {
        }

        public FrameAssemblyInfo(GuidAndName assemblyConfiguration)
        {
            AssemblyConfiguration = assemblyConfiguration;
        }

        public GuidAndName AssemblyConfiguration { get; set; }

        public FrameAssemblyType FrameAssemblyType { get; set; } = FrameAssemblyType.Frame;

        /// <summary>Saves this info on the element (an open transaction is needed).</summary>
        public void Perist(Element element)
        {
            new FrameAssemblyInfoSchemaProvider().Provide().SaveInfo(element, this);
        }

        /// <summary>
        /// Saves the configuration on the assembly, keeping the assembly type already stored there.
        /// </summary>
        public static void PeristStatic(Element element, GuidAndName assemblyConfiguration)
        {
            var info = element.Get() ?? new FrameAssemblyInfo();
            info.AssemblyConfiguration = assemblyConfiguration;
            info.Perist(element);
        }
    }

    public static class FrameAssemblyInfoExtensions
    {
        /// <summary>The frame assembly info stored on the element; null when there is none.</summary>
        public static FrameAssemblyInfo Get(this Element element)
        {
            return new InfoFromExtendedDataSchemaProvider<FrameAssemblyInfo>(new FrameAssemblyInfoSchemaProvider()).Provide(element);
        }
    }

    public class FrameAssemblyInfoSchemaProvider : IProvider<GeneralElementSchema<FrameAssemblyInfo>>
    {
        public GeneralElementSchema<FrameAssemblyInfo> Provide()
        {
            return new GeneralElementSchema<FrameAssemblyInfo>
            (
                new System.Guid("3D1B6F52-7A0C-4E8B-9C57-2F4A8E61B9D3"),
                "Tools4Revit_Framing_FrameAssembly_Schema",
                "Entity for persisting framing assembly information",
                "FrameAssemblyInfo"
            );
        }
    }
}
