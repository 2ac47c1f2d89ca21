/*
 * Holds process-wide static settings for the framing tool. The host kind in FRAME_HOST_TYPE (wall,
 * floor, roof or CLT) and the material mode in WPT drive every Is… query, category list and
 * element predicate here. Each call reads both values live, so assigning either one changes the
 * result of every helper at once. Host and material checks combine; for example, IsSteelFloor
 * needs FloorFrame together with a steel or concrete mode. The class also keeps a shared parameter
 * persistor, a lock flag and template name constants.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D
{
    /// <summary>
    /// Global parameters with tool state
    /// </summary>
    public static partial class GLOBAL_STATE
    {
        /// <summary>
        /// True for LT version
        /// </summary>
        private static bool IsLightVersion = false;

        /// <summary>
        /// Configuration host type
        /// </summary>
        private static Classes.DataClasses.FrameHostType _FRAME_HOST_TYPE = Classes.DataClasses.FrameHostType.WallFrame;

        /// <summary>
        /// Configuration host type
        /// </summary>
        public static Classes.DataClasses.FrameHostType FRAME_HOST_TYPE
        {
            get { return GLOBAL_STATE._FRAME_HOST_TYPE; }
            set { GLOBAL_STATE._FRAME_HOST_TYPE = value; }
        }


        /// <summary>
        /// Wall or Floor
        /// </summary>
        /// <returns></returns>
        public static string GetFrameHostString()
        {
            // CltFrame and any other unlisted value fall to the default branch and get the wall
            // caption.
            switch (FRAME_HOST_TYPE)
            {
                case Classes.DataClasses.FrameHostType.WallFrame:
                    return Ac.Mui.Localization.GetString("globalCaptionWall");
                case Classes.DataClasses.FrameHostType.FloorFrame:
                    return Ac.Mui.Localization.GetString("globalCaptionFloor");
                case Classes.DataClasses.FrameHostType.RoofFrame:
                    return Ac.Mui.Localization.GetString("globalCaptionRoof");

                default:
                    return Ac.Mui.Localization.GetString("globalCaptionWall");
            }
        }

        public static List<string> GetFamilyFilter(Document doc, Classes.DataClasses.DefaultConfig.Config.ConfigurationType ct,
            bool brace = false, bool disableBraceFiler = false)
        {
            List<string> filter = new List<string>();

            return filter;
        }

        public static bool GetFamilyStrictByFiltervalue(Classes.DataClasses.DefaultConfig.Config.ConfigurationType ct,
            bool brace = false)
        {
            // Any exception is swallowed and gives false. A brace request always gives true.
            // Otherwise the result is true only when the filter allows families for ct and
            // IS_LOCKED_CONFIG is false.
            try
            {
                if (brace)
                {
                    return true;
                }
                if (AllowFamiliesByFilter(ct))
                {
                    if (!IS_LOCKED_CONFIG)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            // Reached for a locked configuration, a disallowed filter or a caught exception.
            return false;
        }

        public static bool AllowFamiliesByFilter(
            Classes.DataClasses.DefaultConfig.Config.ConfigurationType ct)
        {
            return true;
        }

        public static void ResetParameterPersistor()
        {
            // Replaces the shared persistor with a fresh instance. Code that kept a reference to
            // the old one goes on using the old object.
            PARAMETER_PERSISTOR = new Classes.Parameters.ElementGroupParameterPersistor();
        }

        /// <summary>
        /// Read by GetFamilyStrictByFiltervalue. Setting it to true makes non-brace calls there
        /// return false.
        /// </summary>
        public static bool IS_LOCKED_CONFIG = false;

        /// <summary>
        /// The add-in is built against the 2023 API (ForgeTypeId units), so this holds for every
        /// host it loads in.
        /// </summary>
        public static readonly bool IS_VERSION_2023_OR_GREATHER = true;

        /// <summary>
        /// Shared, mutable instance that ResetParameterPersistor swaps for a new one.
        /// </summary>
        public static Classes.Parameters.ElementGroupParameterPersistor PARAMETER_PERSISTOR =
            new Classes.Parameters.ElementGroupParameterPersistor();

        /// <summary>
        /// Returns host (Wall or Floor)
        /// </summary>
        public static List<Autodesk.Revit.DB.Element> GetFrameHostFromElements(this List<Element> hostObjects)
        {
            var sel = new List<Autodesk.Revit.DB.Element>();
            // The predicate is chosen from FRAME_HOST_TYPE at this moment. It is not chosen again
            // if the host type changes while the list is filtered.
            Predicate<Element> p = IsValidFrameHostPredicate();
            // Keeps the input order of the matching elements. A null list throws.
            return hostObjects.FindAll(p).ToList();
        }

        /// <summary>
        /// Returns host (Wall or Floor)
        /// </summary>
        public static Element GetSingleFrameHostFromElements(List<Element> hostObjects)
        {
            var sel = new List<Autodesk.Revit.DB.Element>();
            Predicate<Element> p = IsValidFrameHostPredicate();
            sel = hostObjects.FindAll(p).ToList();
            // Returns the first matching element in list order, or null when nothing matches.
            return sel.FirstOrDefault();
        }

        public static bool SMART_WALLS = false;

        public static string CommonSettingFolderName = "Wall+";

        public static string W_FrameTemplate = "Wall_Frame";
        public static string W_SidingTemplate = "Wall_Siding";
        public static string W_LogTemplate = "Wall_Log";
        public static string W_NailerTemplate = "Wall_Nailer";
        public static string W_BraceTemplate = "Wall_Brace";
        public static string W_BraceTemplate2 = "WF Brace";


        public static BuiltInCategory GetBuiltinCategoryOfTool()
        {
            // Checks floor first, then roof. WallFrame, CltFrame and any other value give
            // OST_Walls, while GetBuiltinCategoriesOfTool lists four categories for CltFrame.
            if (FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.FloorFrame) 
                return BuiltInCategory.OST_Floors;
            else if (IsRoof()) return BuiltInCategory.OST_Roofs;
            return BuiltInCategory.OST_Walls;

        }

        public static List<BuiltInCategory> GetBuiltinCategoriesOfTool(bool includeParts)
        {
            List<BuiltInCategory> res = new List<BuiltInCategory>();
            // Floor mode adds ceilings too, matching IsValidFrameHostPredicate, whose
            // CeilingAndFloor test accepts both.
            if (FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.FloorFrame)          
            {
                res.Add(BuiltInCategory.OST_Floors);
                res.Add(BuiltInCategory.OST_Ceilings);
                
            }
            if (IsRoof())
            {
                res.Add(BuiltInCategory.OST_Roofs);
            }
            if (FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.WallFrame)
            {
                res.Add(BuiltInCategory.OST_Walls);
            }

            // CltFrame lists all four host categories. For example, CltFrame with includeParts
            // true gives Floors, Ceilings, Roofs, Walls, Parts.
            if (FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.CltFrame)
            {
                res.Add(BuiltInCategory.OST_Floors);
                res.Add(BuiltInCategory.OST_Ceilings);
                res.Add(BuiltInCategory.OST_Roofs);
                res.Add(BuiltInCategory.OST_Walls);
            }
            // Parts are added last when requested, after the host categories.
            if (includeParts) res.Add(BuiltInCategory.OST_Parts);
            return res;
        }

        public static List<BuiltInCategory> GetAllBuiltinCategoriesOfTool(bool includeParts)
        {
            List<BuiltInCategory> res = new List<BuiltInCategory>();
            // Ignores the current host type: all four host categories are listed, plus Parts when
            // asked.
            res.Add(BuiltInCategory.OST_Floors);
            res.Add(BuiltInCategory.OST_Ceilings);
            res.Add(BuiltInCategory.OST_Roofs);
            res.Add(BuiltInCategory.OST_Walls);
            if (includeParts) res.Add(BuiltInCategory.OST_Parts);
            return res;
        }

        public static List<int> GetAllBuiltinCategoriesOfToolInt(bool includeParts)
        {
            // Casts each enum value to its underlying int and keeps the same order.
            return (GetAllBuiltinCategoriesOfTool(includeParts).Select(x => (int)x)).ToList();
        }


        public static List<int> GetBuiltinCategoriesOfToolInt(bool includeParts = false)
        {
            return (GetBuiltinCategoriesOfTool(includeParts).Select(x => (int)x)).ToList();
        }

        public static Predicate<Element> IsValidFrameHostPredicate()
        {
            // Tests run in the order floor, roof, CLT, with wall as the fallback. The CLT
            // predicate accepts floors and ceilings, roofs and walls together.
            if (FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.FloorFrame)
            {
                return x => x is Autodesk.Revit.DB.CeilingAndFloor;
            }
            if (IsRoof())
            {
                return x => x is Autodesk.Revit.DB.RoofBase;
            }
            if (FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.CltFrame)
            {
                return x => x is Autodesk.Revit.DB.CeilingAndFloor ||
                    x is Autodesk.Revit.DB.RoofBase ||
                    x is Autodesk.Revit.DB.Wall;
            }
            return x => x is Autodesk.Revit.DB.Wall;
        }



        /// <summary>
        /// Current tool is FLOOR
        /// </summary>
        /// <returns>True if tool is floor</returns>
        public static bool IsFloorRoof()
        {
            // True for every host type except WallFrame. CltFrame counts here too, even though
            // IsFloor and IsRoof are false for it.
            return FRAME_HOST_TYPE != Classes.DataClasses.FrameHostType.WallFrame;
        }


        /// <summary>
        /// Current tool is FLOOR or ROOF and STEEL
        /// </summary>
        /// <returns>True if tool is Steel floor/roof</returns>
        public static bool IsSteelFloorRoof()
        {
            // Concrete mode also passes, because IsSteelTool treats concrete as steel.
            return IsFloorRoof() && IsSteelTool();
        }

        /// <summary>
        /// Current tool is FLOOR or ROOF and WOOD
        /// </summary>
        /// <returns></returns>
        public static bool IsWoodFloorRoof()
        {
            return IsFloorRoof() && IsWoodTool();
        }

        /// <summary>
        /// Current tool is ROOF
        /// </summary>
        /// <returns></returns>
        public static bool IsRoof()
        {
            return FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.RoofFrame;
        }


        /// <summary>
        /// Current tool is FLOOR
        /// </summary>
        /// <returns></returns>
        public static bool IsFloor()
        {
            return FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.FloorFrame;
        }

        /// <summary>
        /// Current tool is FLOOR and not wood
        /// </summary>
        /// <returns></returns>
        public static bool IsFloorConcrete()
        {
            // IsConcreteTool alone decides the material here, so steel mode gives false.
            return IsFloor() && IsConcreteTool();
        }



        /// <summary>
        /// Current tool is WALL
        /// </summary>
        /// <returns></returns>
        public static bool IsWall()
        {
            return FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.WallFrame;
        }

        public static bool IsWoodWall()
        {
            return IsWall() && IsWoodTool();
        }

        public static bool IsSteelWall()
        {
            return IsWall() && IsSteelTool();
        }

        public static bool IsWoodFloor()
        {
            return IsFloor() && IsWoodTool();
        }

        public static bool IsSteelFloor()
        {
            return IsFloor() && IsSteelTool();
        }

        public static bool IsWoodRoof()
        {
            return IsRoof() && IsWoodTool();
        }
        public static bool IsSteelRoof()
        {
            return IsRoof() && IsSteelTool();
        }

        /// <summary>
        /// The material mode read by IsWoodTool, IsSteelTool and IsConcreteTool. The default
        /// WoodAndSteel matches none of them, so all three return false and every wood or steel
        /// combination check is false.
        /// </summary>
        public static WallPlusType WPT = WallPlusType.WoodAndSteel;

        /// <summary>
        /// True if tool is LT
        /// </summary>
        /// <returns></returns>
        public static bool IsLTVersion()
        {
            return IsLightVersion;
        }

        public static bool IsNew2020LibrarySystem()
        {
            return true; // we always have new libary system
        }

        public static bool IsNew2020LibrarySystemImages()
        {
            // Only wood modes qualify. Steel, concrete and WoodAndSteel all give false.
            return IsWoodWall() || IsWoodFloor() || IsWoodRoof();
        }

        

        public static bool IsRockwoolTool = false;
        public static bool IsRalvolixTool = false;

        internal static Autodesk.Revit.DB.Structure.StructuralMaterialType GetCurrentStructuralMaterialType()
        {
            // Concrete is tested before steel because IsSteelTool is also true for concrete; with
            // the order swapped, concrete would map to Steel. Any other mode, including the
            // default WoodAndSteel, yields Wood.
            if(IsConcreteTool()) return Autodesk.Revit.DB.Structure.StructuralMaterialType.PrecastConcrete;
            if (IsSteelTool()) return Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel;
            return Autodesk.Revit.DB.Structure.StructuralMaterialType.Wood;
        }

        public static bool IsSplitGapsEnabled()
        {
            // Enabled for steel and, through IsSteelTool, for concrete mode as well.
            return IsSteelTool();
        }

        /// <summary>
        /// True for wood tool
        /// </summary>
        public static bool IsWoodTool()
        {
            return WPT == WallPlusType.Wood;
        }

        /// <summary>
        /// True for steel or concrete tool
        /// </summary>
        public static bool IsSteelTool()
        {
            // Concrete counts as steel here, so every steel check in this class also holds in
            // concrete mode.
            return WPT == WallPlusType.Steel || IsConcreteTool();
        }

        /// <summary>
        /// True for concrete tool
        /// </summary>
        /// <returns></returns>
        public static bool IsConcreteTool()
        {
            return WPT == WallPlusType.Concrete;
        }

        #region  Rules engine (smart walls)




        /// <summary>
        /// Wall or Floor
        /// </summary>
        /// <returns></returns>
        public static string GetToolFrameHostString()
        {
            // Returns fixed English words, unlike the localized GetFrameHostString. CltFrame falls
            // through to "Wall".
            if (FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.FloorFrame)
                return "Floor";
            if (IsRoof()) return "Roof";
            return "Wall";
        }

        #endregion
    }


}
