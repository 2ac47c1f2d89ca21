/*
 * Reads and writes MultiHostAssemblyInfo as extended data on Revit elements, using a schema built
 * from a fixed GUID and fixed names.
 */
using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance
{
    public class MultiHostAssemblyInfoProvider 
        : InfoFromExtendedDataSchemaProvider<MultiHostAssemblyInfo>, IValueSetter<Element, MultiHostAssemblyInfo>
    {
        public MultiHostAssemblyInfoProvider() : base(new MultiHostAssemblyInfoSchemaProvider())
        {
        }

        /// <summary>
        /// Reports true whether or not anything was saved; when the base class has no schema
        /// provider the save is skipped without notice.
        /// </summary>
        public bool SetValue(Element element, MultiHostAssemblyInfo info)
        {
            PersistanceSchemaProvider?.Provide().SaveInfo(element, info);
            return true;
        }
    }

    public class MultiHostAssemblyInfoSchemaProvider : IProvider<GeneralElementSchema<MultiHostAssemblyInfo>>
    {
        /// <summary>
        /// A new schema object is built on each call, always from the same GUID and names, so saves
        /// and reads use one schema.
        /// </summary>
        public GeneralElementSchema<MultiHostAssemblyInfo> Provide()
        {
            return new GeneralElementSchema<MultiHostAssemblyInfo>
            (
                new System.Guid("8A8290EC-242F-4E01-A21A-44CCB57C53CD"),
                "Tools4Revit_Framing_MultiHostAssembly_Schema",
                "Entity for persisting multi host assemblies information",
                "AsseblyInfo"
            );
        }
    }
}
