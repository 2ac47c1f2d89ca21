using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D
{
    // Piece of GLOBAL_STATE split off (unchanged): the assembly creation callback.
    public static partial class GLOBAL_STATE
    {
        /// <summary>
        /// By default this reports success without creating anything. Assign a real callback to
        /// build assemblies.
        /// </summary>
        public static Func<List<Classes.Selection.WallAndFrames>, Autodesk.Revit.UI.Result>
            CreateAssemblyCalback = x => Autodesk.Revit.UI.Result.Succeeded;
    }
}
