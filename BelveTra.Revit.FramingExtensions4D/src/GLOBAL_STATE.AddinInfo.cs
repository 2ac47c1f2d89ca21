using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D
{
    // Piece of GLOBAL_STATE split off (unchanged): the dynamic-update add-in infos of the assembly tools.
    public static partial class GLOBAL_STATE
    {
        public static Classes.WorkShop.Managers.xx.SmartAssembliesAddinInfo
            SMART_ASSEMBLIES_DYNAMIC_SETTINGS = null;

        public static Classes.WorkShop.Managers.xx.FramingAddinInfo 
            FRAMING_ASSEMBLIES_DYNAMIC_SETTINGS = null;
    }
}
