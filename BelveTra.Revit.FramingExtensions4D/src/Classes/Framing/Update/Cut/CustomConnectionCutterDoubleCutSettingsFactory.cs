/*
 * Passes the connection, its beams, the targets, the optional void-cutting elements and the uncut
 * flag straight through to a new double-cut-settings cutter.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// Wraps construction so callers depend only on ICustomConnectionCutter.
    /// </summary>
    public static class CustomConnectionCutterDoubleCutSettingsFactory
    {
        /// <summary>
        /// When omitted, the void-cutting list arrives as null and uncutting stays off.
        /// </summary>
        public static ICustomConnectionCutter Create(CustomConnectionBase customConnection, List<FamilyInstance> customConnectionBeams, IEnumerable<FamilyInstance> beamsToCut,
            List<FamilyInstance> elementsCuttingNoggingsWithVoid = null, bool useUnCut = false)
        {
            // Each call builds a fresh cutter, with nothing cached or shared between calls.
            return new CustomConnectionDoubleCutSettingsCutter(customConnection, customConnectionBeams, beamsToCut, elementsCuttingNoggingsWithVoid, useUnCut);
        }
    }
}
