/*
 * Sets GLOBAL_STATE's shared FRAME_HOST_TYPE from the host type chosen in the insert-by-category
 * rules, translating each rule host type into the matching frame host type: wall, floor, roof,
 * truss, rafter or CLT.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D
{
    // Piece of GLOBAL_STATE split off (unchanged): frame host type from the 010 insert-by-category host type.
    public static partial class GLOBAL_STATE
    {
        /// <summary>
        /// Each NURBS surface variant maps to its plain wall, floor or roof type. A host type
        /// matched by none of these leaves FRAME_HOST_TYPE unchanged.
        /// </summary>
        public static void InitFrameHostType(BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType hostType)
        {
            // The checks are separate ifs, but hostType equals at most one of the values, so at
            // most one assignment runs.
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.WALL)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.WallFrame;
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.ROOF)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.RoofFrame;
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.FLOOR)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.FloorFrame;
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.TRUSS)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.TrussFrame;
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.RAFTER)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.RafterFrame;
            // A CLT wall gets its own CltFrame type rather than WallFrame.
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.CLT_WALL)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.CltFrame;
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.NURBS_SURFACE_WALL)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.WallFrame;
            // A NURBS ceiling is framed as a floor and is given FloorFrame.
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.NURBS_SURFACE_CEILING)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.FloorFrame;
            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.NURBS_SURFACE_ROOF)
                FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.RoofFrame;
        }
    }
}
