/*
 * Defines the shared names, Revit category lists and flags used across the add-in, plus helpers
 * that build configuration folder paths and pick parameter names. Almost every member is a public
 * static field rather than a const, so any code can reassign it at runtime and every later reader
 * sees the new value. The folder helpers take a base folder from AppDomainUtils or
 * ConfigurationRepositoryPathUtils and append fixed subfolder names. Three of them append
 * CONF_PREFIX and create the folder on demand. The two lengthen-name methods use GLOBAL_STATE to
 * choose between the wood and metal spellings of a parameter name.
 */
using System.IO;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D
{
    public static partial class GLOBAL_PARAMETERS
    {
        public static string External = "External";
        public static string Internal = "Internal";
        public static string SplitPart = "Split Part";

        public static string ExtendStartDistance = "Extend Start Distance X";
        public static string ExtendEndDistance = "Extend End Distance X";

        public static string ExtendStart = "Extend_Start_Configuration";
        public static string ExtendEnd = "Extend_End_Configuration";

        public static string IsHeader = "Header";
        public static string IsSill = "Sill";
        public static string IsTopSupportHeader = "Top_Header";

        public static string ReverseStartEndConnections = "Reverse Start/End Connections";

        public static string ROTATED = "Rotated";
        public static string ROTATED180 = "Rotated 180";

        public static string IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY = "Assembly_IsMain";

        public static string SIDING_FROM_END = "From End";
        public static string SIDING_NUMBER = "FM Number";

        public static string ROW = "Row";

        public static string BUILD_IN_PLACE = "Build in Place";
        public static string LINK_TO_WALL = "Link to Connected Wall";

        /// <summary>
        /// Static field initializers run in textual order, so these two copy BUILD_IN_PLACE and
        /// LINK_TO_WALL only once, during type initialization. Reassigning those fields later does
        /// not change these. Moving these lines above their sources would leave them null.
        /// </summary>
        public static string EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE = BUILD_IN_PLACE;
        public static string EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2 = LINK_TO_WALL;

        public static string CENTERED = "Centered";

        public static string START_V = "Start_V";

        public static string END_V = "End_V";

        public static string TOP_FLANGE = "Top Flange";
        public static string BOTTOM_FLANGE = "Bottom Flange";

        public static string BUTT_CONNECTION = "Butt Connection";

        public static string START_EXTENSION = "Start Extension";
        public static string END_EXTENSION = "End Extension";

        public static string START_CUT_OFFSET = "Start Cut Offset";
        public static string END_CUT_OFFSET = "End Cut Offset";

        public static string OFFSET = "Offset";
        public static string START_OFFSET = "Start Offset";
        public static string END_OFFSET = "End Offset";

        public static string START_C = "Start C";
        public static string END_C = "End C";

        public static string START = "Start";
        public static string END = "End";

        public static string START_FLANGE = "Start Flange";
        public static string END_FLANGE = "End Flange";

        public static string LEFT_SIDE = "Left";
        public static string RIGHT_SIDE = "Right";

        public static string IS_T_CONNECTION_START = "Start_TB";
        public static string IS_T_CONNECTION_END = "End_TB";

        public static string CUT_OFFSET = "Cut Offset";

        public static string FACE_OFFSET = "Face Offset";

        public static string LOCK_POSITION = "Lock Position";

        public static string ANALYTICAL_START = "Analytical_Start";
        public static string ANALYTICAL_END = "Analytical_End";

        public static string B_START = "B_Start";
        public static string B_END = "B_End";

        /// <summary>
        /// Defaults to imperial. CONF_PREFIX and CONF_PREFIX_SHORT below are separate fields and
        /// are not computed from DUT.
        /// </summary>
        public static DisplayUnit DUT = DisplayUnit.IMPERIAL;

        /// <summary>
        /// The three sheathing, part and details config-path helpers append this as the last
        /// folder, for example &lt;common tool folder&gt;\Part Configurations\Imperial.
        /// </summary>
        public static string CONF_PREFIX = "Imperial";
        public static string CONF_PREFIX_SHORT = "I";

        public static string TOP_BOTTOM_PLATE = "Top&Bottom Plate";
        public static string FM_START = "FM Start";
        public static string FM_END = "FM End";

        public static string SLOPE_TOP = "Top Slope";
        public static string SLOPE_BOTTOM = "Bottom Slope";
        public static string SLOPE_START_ON_Z_PLANE = "Start Slope_SF";
        public static string SLOPE_END_ON_Z_PLANE = "End Slope_SF";
        public static string SLOPE_START2 = "Start Slope";
        public static string SLOPE_END2 = "End Slope";

        /// <summary>
        /// SLOPE_START and SLOPE_END hold the same text as BRACE_SLOPE_ANGLE_START and
        /// BRACE_SLOPE_ANGLE_END further down. Both pairs therefore name the same parameter.
        /// </summary>
        public static string SLOPE_START = "Slope_Angle_Start";
        public static string SLOPE_END = "Slope_Angle_End";
        public static string SLOPE_START_T = "Slope_Angle_Start_T";
        public static string SLOPE_END_T = "Slope_Angle_End_T";

        public static string ROOF_SLOPE = "Slope";
        public static string ROTATED_BY_SLOPE = "Rotated by Slope";
        public static string SLOPE_ANGLE_START = "Slope Angle Start";
        public static string SLOPE_ANGLE_END = "Slope Angle End";

        public static string START_RIM_SLOPE = "Start Rim Slope";
        public static string END_RIM_SLOPE = "End Rim Slope";

        public static string NOGGING_CUT_START_TOP = "Cut_Start_Top";
        public static string NOGGING_CUT_START_BOT = "Cut_Start_Bot";
        public static string NOGGING_CUT_START_HEIGHT = "Cut_Start_Height";
        public static string NOGGING_CUT_END_TOP = "Cut_End_Top";
        public static string NOGGING_CUT_END_BOT = "Cut_End_Bot";
        public static string NOGGING_CUT_END_HEIGHT = "Cut_End_Height";

        public static string ROOF_SLOPE2 = "Roof Slope";

        public static string V_JOIN_ANGLE_START = "Join_Angle_Start";
        public static string V_JOIN_ANGLE_END = "Join_Angle_End";

        public static string V_JOIN_POSITION = "Position";

        public static string SPLIT_LENGTHEN_START = "Split_Lengthen_Start";
        public static string SPLIT_LENGTHEN_END = "Split_Lengthen_End";
        public static string SPLIT_GAP_START = "Split Gap Start";
        public static string SPLIT_GAP_END = "Split Gap End";

        public static string BRACE_INSERT_RIGHT = "Insert_Right";
        public static string BRACE_INSERT_LEFT = "Insert_Left";
        public static string BRACE_SIDE_OFFSET = "Side Offset";

        /// <summary>
        /// These hold the same text as SLOPE_START and SLOPE_END with an "_SF" suffix, like
        /// SLOPE_START_ON_Z_PLANE does for "Start Slope".
        /// </summary>
        public static string SLOPE_ANGLE_START_ON_Z_Plane = "Slope_Angle_Start_SF";
        public static string SLOPE_ANGLE_END_ON_Z_PLANE = "Slope_Angle_End_SF";
        public static string BRACE_TOP_BOTTOM_PLATES = "Cut Top_Bottom Plates";

        public static string BRACE_SLOPE_ANGLE_START = "Slope_Angle_Start";
        public static string BRACE_SLOPE_ANGLE_END = "Slope_Angle_End";

        public static string BRACE_LENGTHEN_START = "Lengthen_Start";
        public static string BRACE_LENGTHEN_END = "Lengthen_End";

        /// <summary>
        /// The wood names match BRACE_LENGTHEN_START and BRACE_LENGTHEN_END. The metal variants
        /// drop the underscore. GetBeamLenghthenStartParameterName and
        /// GetBeamLenghthenEndParameterName choose between them.
        /// </summary>
        public static string BEAM_LENGTHEN_START = "Lengthen_Start";
        public static string BEAM_LENGTHEN_END = "Lengthen_End";
        public static string BEAM_LENGTHEN_START_METAL = "LengthenStart";
        public static string BEAM_LENGTHEN_END_METAL = "LengthenEnd";

        public static string LAST = "Last";

        public static string SPACING = "Spacing";

        public static string BLOCKING_BEAM_TAG = "BLOCKING";

        public static string NOGGING_BEAM_TAG = "NOGGING";

        public static string TMP_KING_TAG = "KING";
        public static string TMP_TRIMMER_TAG = "TRIMMER";

        public static string TMP_TJOIN_TAG = "TJOIN";

        public static string TMP_BOTTOM_CRIPPLE_TAG = "BOTTOM_CRIPPLE";
        public static string TMP_TOP_CRIPPLE_TAG = "TOP_CRIPPLE";
        public static string TMP_TOP_TRIMMER_TAG = "TOP_TRIMMER";
        public static string TMP_BOTTOM_TRIMMER_TAG = "BOTTOM_TRIMMER";

        public static string TMP_SIDE_TAG = "SIDE";

        public static string IsSplittingElementOnSlopedFrameSplitVertically = "IsSplittingElementOnSlopedFrameSplitVertically";

        public static string IsSplittingElementOnSlopedFrameSplitVerticallyStart = "IsSplittingElementOnSlopedFrameSplitVerticallyStart";
        public static string IsSplittingElementOnSlopedFrameSplitVerticallyEnd = "IsSplittingElementOnSlopedFrameSplitVerticallyEnd";
        public static string IsSplittingElementDoNotSetFalanges = "IsSplittingElementDoNotSetFalanges";

        public static string PlacementIsFromStart = "From Start";
        public static string PlacementIsFromEnd = "From End";

        /// <summary>
        /// Lists the same two categories as allowedCategoriesInt, once as enum values and once as
        /// their int casts. An edit to one list needs the same edit to the other, or the two lists
        /// will disagree.
        /// </summary>
        public static List<BuiltInCategory> allowedCategories = new List<BuiltInCategory>() {
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_GenericModel
        };

        public static List<int> allowedCategoriesInt = new List<int>() {
            (int)BuiltInCategory.OST_StructuralFraming,
            (int)BuiltInCategory.OST_GenericModel
        };


        /// <summary>
        /// This is also the first entry of TagCategories.
        /// </summary>
        public static BuiltInCategory TagCategory = BuiltInCategory.OST_StructuralFramingTags;

        public static IList<BuiltInCategory> TagCategories = new List<BuiltInCategory>(){
            BuiltInCategory.OST_StructuralFramingTags,
            BuiltInCategory.OST_MultiCategoryTags,
            BuiltInCategory.OST_StructuralConnectionHandlerTags
        };

        public static string DIM_CONFS_FOLDER_NAME = "DimensioningConfigurations";

        public static string SDIM_CONFS_FOLDER_NAME = "Smart Dimensions";

        public static string Folder_Configurations = "Configurations";

        public static string VIEW_CONFS_FOLDER_NAME =
            "WorkshopDrawingConfigurations";

        /// <summary>
        /// These product flags start false and are not set anywhere in this class.
        /// </summary>
        public static bool IsFramingTool = false;

        public static bool IsWallPlus = false;

        public static bool IsTruss = false;


        public static bool UseSepartateMetricAndImperialWorkshops = false;
        public static string IsUniqueFrame = "Unique Frame";

        /// <summary>
        /// The text contains a typographic apostrophe (’), not an ASCII one. Any name compared
        /// against it must use the same character.
        /// </summary>
        public static string IsUniqueFrameInGroup = "Unique Frame in Identical Wall’s Group";

        #region Configuration folders methods

        /// <summary>
        /// The path is resolved by three branches checked in order. First, the
        /// wood/CLT/smart-documentation configuration gives &lt;tool folder&gt;\Views\View
        /// Configurations. Second, a "SmartViews" configuration value gives the same path, after
        /// migrating a legacy folder if needed. Otherwise the result is the
        /// WorkshopDrawingConfigurations folder under the tool folder returned for
        /// "SmartAssemblies1401". No branch catches exceptions from the directory calls.
        /// </summary>
        public static string GetWorkshopDrawingConfigurationPathForSmartViews()
        {
            if (AppDomainUtils.ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
            {
                string configPath = Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "Views", "View Configurations");

                return configPath;
            }
            else if (AppDomainUtils.ConfigAppDomain.GetValue("ApplicationData_SubProductD47", "") == "SmartViews")
            {
                string oldConfigPath = Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "View Configurations");
                string newConfigPath = Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "Views", "View Configurations");

                // The move happens only when the legacy folder exists and the new one does not.
                // Directory.Move throws if the destination already exists. If both folders exist,
                // the old one is left in place and the new one is returned.
                if (Directory.Exists(oldConfigPath) && !Directory.Exists(newConfigPath))
                {
                    //create dir
                    Directory.CreateDirectory(Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "Views"));
                    //move it to new place:
                    Directory.Move(oldConfigPath, newConfigPath);
                }

                return newConfigPath;
            }

            return Path.Combine(
                AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(
                    "SmartAssemblies1401",
                    false),
                VIEW_CONFS_FOLDER_NAME);
        }

        /// <summary>
        /// Only builds the path. Unlike the helpers below, it does not create the folder, so the
        /// result may point to a missing directory.
        /// </summary>
        public static string GetConfigurationsFolderPath()
        {
            return Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), Folder_Configurations);
        }

        /// <summary>
        /// Builds &lt;common tool folder&gt;\Sheathing Configurations\&lt;CONF_PREFIX&gt; and tries
        /// to create it.
        /// </summary>
        public static string GetSplitSheathingPartsConfigPath()
        {
            string path = ConfigurationRepositoryPathUtils.GetPathToCommonToolFolder();

            path = Path.Combine(path, "Sheathing Configurations");

            path = Path.Combine(path, CONF_PREFIX);

            // Any failure to create the folder is swallowed and the path is still returned.
            // Callers may therefore receive a path that does not exist.
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

            }
            catch
            { }

            return path;
        }

        /// <summary>
        /// Works the same way as GetSplitSheathingPartsConfigPath but under "Part Configurations".
        /// The folder is created if missing, and creation errors are ignored.
        /// </summary>
        public static string GetSplitPartsConfigPath()
        {
            string path = ConfigurationRepositoryPathUtils.GetPathToCommonToolFolder();

            path = Path.Combine(path, "Part Configurations");

            path = Path.Combine(path, CONF_PREFIX);

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

            }
            catch
            { }

            return path;
        }

        /// <summary>
        /// Works the same way as the two helpers above, under "Details Configurations" plus
        /// CONF_PREFIX. The folder is created on demand, and failures are ignored.
        /// </summary>
        public static string GetFrameDetailsConfigPath()
        {

            string path = ConfigurationRepositoryPathUtils.GetPathToCommonToolFolder();

            path = Path.Combine(path, "Details Configurations");

            path = Path.Combine(path, CONF_PREFIX);

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

            }
            catch
            { }

            return path;
        }

        #endregion
        #region static metal framing parameters

        /// <summary>
        /// Returns "LengthenStart" when GLOBAL_STATE reports the steel tool, otherwise
        /// "Lengthen_Start". The answer depends on state read at call time, so the result should
        /// not be cached across a change of tool.
        /// </summary>
        public static string GetBeamLenghthenStartParameterName()
        {
            if (GLOBAL_STATE.IsSteelTool())
            {
                return BEAM_LENGTHEN_START_METAL;
            }

            return BEAM_LENGTHEN_START;
        }

        /// <summary>
        /// The end-side counterpart: it returns "LengthenEnd" for the steel tool and "Lengthen_End"
        /// otherwise.
        /// </summary>
        public static string GetBeamLenghthenEndParameterName()
        {
            if (GLOBAL_STATE.IsSteelTool())
            {
                return BEAM_LENGTHEN_END_METAL;
            }

            return BEAM_LENGTHEN_END;
        }
        #endregion
    }
}
