/*
 * Builds the schema description under which PartSplitInfo is stored, from a fixed GUID and three
 * fixed strings. Each call returns a new object, but the fixed GUID keeps every call pointing at
 * the same stored data.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify
{
    public class PartSplitInfoSchemaProvider : IProvider<GeneralElementSchema<PartSplitInfo>>
    {
        public GeneralElementSchema<PartSplitInfo> Provide()
        {
            return new GeneralElementSchema<PartSplitInfo>
                (new Guid("840F8810-2C66-4AA4-A34E-34189FE033EE"), "Tools4Revit_Sheating_Panleling_Schema", 
                    "Entity for persisting splited part information", "SheathingPanelingPartInformation");
        }
    }
}
