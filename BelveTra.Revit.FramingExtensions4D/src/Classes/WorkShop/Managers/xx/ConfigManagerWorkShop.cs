using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    public static class ConfigManagerWorkShop
    {
        /// <summary>
        /// Fills each configuration's dimension type from doc: the saved type is found by id, UID
        /// or name among the document's dimension types.
        /// </summary>
        public static void InitDimensionTypes(List<SmartAssembliesSettingsVM> configs, Document doc)
        {
            var dimensionTypes = DimensionTypeConfigItem.GetAllDimensionTypesInProject(doc);
            foreach (var config in configs)
            {
                if (config.CommonDimensionType == null)
                {
                    config.CommonDimensionType = new DimensionTypeConfigItem();
                }
                config.CommonDimensionType.SetAllTemplates<DimensionType>(doc, dimensionTypes);
            }
        }
    }
}
