using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public static class HipValleyTypeValidation
    {
        /// <summary>
        /// Finds the saved beam type among the model's types, by unique id and else by family and
        /// type name, and binds the saved type to it; FoundInCurrentProject tells whether it was found.
        /// </summary>
        public static void FindAndSetType(this SerializedType type, List<FamilySymbol> beamTypes)
        {
            if (type == null || beamTypes == null)
                return;
            var found = beamTypes.FirstOrDefault(x => x.UniqueId == type.TypeUID)
                ?? beamTypes.FirstOrDefault(x => x.FamilyName == type.TypeFamilyName && x.Name == type.TypeName);
            type.FoundInCurrentProject = found != null;
            if (found != null && found.UniqueId != type.TypeUID)
                type.CopyTypeFields(new SerializedType(found));
        }
    }
}
