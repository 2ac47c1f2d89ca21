/*
 * Maps the current frame host mode to the Revit element types that may host a frame. The three
 * lists are built once in the static constructor, and each call returns one of those shared
 * instances.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Settings
{
    public static class ValidFrameHostTypes
    {
        private static readonly List<Type> ValidRoofFrameHostTypes;
        private static readonly List<Type> ValidWallFrameHostTypes;
        private static readonly List<Type> ValidFloorFrameHostTypes;

        /// <summary>
        /// Reads GLOBAL_STATE.FRAME_HOST_TYPE on every call, so the result follows the current
        /// mode. Any unlisted mode falls back to the wall list. The caller receives the shared list
        /// itself, so changing it changes every later result.
        /// </summary>
        public static List<Type> GetValidFrameHostTypes()
        {
            switch (GLOBAL_STATE.FRAME_HOST_TYPE)
            {
                case FrameHostType.WallFrame:
                    return ValidWallFrameHostTypes;
                case FrameHostType.FloorFrame:
                    return ValidFloorFrameHostTypes;
                case FrameHostType.RoofFrame:
                    return ValidRoofFrameHostTypes;
                default:
                    return ValidWallFrameHostTypes;
            }
        }

        static ValidFrameHostTypes()
        {
            // RoofBase is listed alongside its FootPrintRoof and ExtrusionRoof subclasses, so both
            // exact-type and base-type checks can match.
            var roof = new List<Type>();
            roof.Add(typeof(Autodesk.Revit.DB.RoofBase));
            roof.Add(typeof(Autodesk.Revit.DB.FootPrintRoof));
            roof.Add(typeof(Autodesk.Revit.DB.ExtrusionRoof));
            ValidRoofFrameHostTypes = roof;

            var wall = new List<Type>();
            wall.Add(typeof(Autodesk.Revit.DB.Wall));
            ValidWallFrameHostTypes = wall;

            // Ceilings share the floor list, so floor-frame mode accepts both.
            var floorOrCeiling = new List<Type>();
            floorOrCeiling.Add(typeof(Autodesk.Revit.DB.Floor));
            floorOrCeiling.Add(typeof(Autodesk.Revit.DB.Ceiling));
            ValidFloorFrameHostTypes = floorOrCeiling;
        }
    }
}
