/*
 * Holds process-wide, mutable framing switches and thresholds as static fields, plus helpers that
 * read the current tool state from GLOBAL_STATE to decide which layer and configuration types are
 * disabled and which UI options show. It also keeps the document set by SetStaticDocument and two
 * lazily built caches of framing types read from that document. The beam-presence checks read the
 * beam cache. The prompting variants can hide the progress window, ask the user to load types from
 * the library, rebuild the cache and restart the global transaction. Because every member is
 * static, a change made anywhere is seen by all later callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.InsertElements;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
using BelveTra.Revit.FramingExtensions4D.Classes.Configuration.ConfigurationFilters;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Ac.ProgressBar;
using System.Windows.Forms;


namespace BelveTra.Revit.FramingExtensions4D
{
    public static partial class GLOBAL_SETTINGS
    {

        /// <summary>
        /// The fields below are read and written directly by other code, with no locking or change
        /// notification. A value set at one point stays in effect for every later operation until
        /// something reassigns it.
        /// </summary>
        public static bool AllowSeparateCutsOnEnd = false;
        public static bool PUSH_V_0 = false;

        public static bool AllowHeaderToTopPlateTrimmerTypeInSimpleOpenings = false;
        public static bool AutomaticallyLoadTypesByNameFromLibrary = false;
        public static bool AutomaticallyCreateNewTypes = false;
        public static bool ActivateTypesFilter = false;

        public static bool SeparateCustomJoinConfigsByFrameType = false;
        public static bool EnableLinkToConfiguration = false;
        public static bool CustomStudsOnlyTwoRowsTwoCount = false;
        public static bool CustomNoggingsOnlyOneRow = false;
        public static bool Rotate180StudVisibleInWoodTools = false;
        public static bool CheckForWallSweepsAndReveals = false;
        /// <summary>
        /// These two flags have no initializer, so they start as false, the same as the explicitly
        /// initialized flags around them.
        /// </summary>
        public static bool CopyMaterialFromLayerToElements;
        public static bool DeleteCantMakeTypeErrors;

        public static double PartAssemblyIncludePartFromOtherLayerIfOverlapByPercentage = 0.7;
        public static bool BraceOperationsAlwaysForceShortUpdate = true;
        public static bool SplitTopBottomPlatesWithFrameCommand = false;
        public static bool SplitBridgingWithFrameCommand = false;
        public static bool SplitStudsWithFrameCommand = false;
        public static bool CreatePartsWithFrameCommand = true;
        public static bool SplitPartsWithFrameCommand = false;

        public static bool ExcludePartWithFrameWallCommand = false;
        public static bool AddDetailsWithFrameCommand = true;
        public static bool UseShortUpdateWerePossible = true;

        /// <summary>
        /// A single shared options object is created at type initialization. Changing its members
        /// changes it for every reader, and reassigning the field replaces it globally.
        /// </summary>
        public static ResolveFramingQuestionsOptions ResolveFramingQuestions = new ResolveFramingQuestionsOptions();

        /// <summary>
        /// The optimization switches all start false, so the full behavior runs unless one of them
        /// is turned on.
        /// </summary>
        public static bool OPTIMIZATION_ENABLE_ARRAYS = false;
        public static bool OPTIMIZATION_REGENERATE = false;
        public static bool OPTIMIZATION_DISABLE_REFRESH = false;
        public static bool OPTIMIZATION_DISABLE_CENTER_PARAMETRS = false;
        public static bool OPTIMIZATION_DISABLE_SECTION_ROTATION_PARAMETER = false;
        public static bool OPTIMIZATION_DISABLE_SET_EXTENDED = false;
        public static bool OPTIMIZATION_DISABLE_DISSALLOW_JOINS = false;


        public static bool ExcludeBuildInPlaceElementsForCncMarking = false;
        public static double ThinLongOpeningWithOnlyCrriplesWidthToHeightRatio = 10;

        public static bool USE_SHEET_NUMBER_POSTFIX = false;

        public static bool ModelGroupTypeAffectFrameHostIdentity = false;
        public static bool ModelGroupInstanceAffectFrameHostIdentity = false;
        public static bool AllHostAreUniqueInGroup = false;
        public static bool TRY_TO_REFRESH_AFTER_ASSIGNING_CURVE = true;

        /// <summary>
        /// This is the backing store for EnableMainAssemblyAndCopiesMode at the end of the class.
        /// It is independent of SA_ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE, so setting one does not
        /// change the other.
        /// </summary>
        private static bool ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE = false;

        /// <summary>
        /// Returns true for every configuration type and every mt value, and neither argument is
        /// inspected.
        /// </summary>
        public static bool IsFrameTypeVisible(ConfigurationType ct, int mt)
        {
            return true;
        }

        /// <summary>
        /// Builds a fresh list of layer types to switch off for the current tool. For walls, only
        /// the steel tool disables anything: WoodLog, Nailer and Batting, plus VerticalSiding and
        /// Siding when IsRockwoolTool is also set. A wall with any other tool gets an empty list.
        /// </summary>
        public static List<FrameLayerType> GetDisabledLayerTypes()
        {
            List<FrameLayerType> res = new List<FrameLayerType>();


            if (GLOBAL_STATE.IsWall())
            {
                if (GLOBAL_STATE.IsSteelTool())
                {
                    res.Add(FrameLayerType.WoodLog);
                    res.Add(FrameLayerType.Nailer);
                    res.Add(FrameLayerType.Batting);
                    if (GLOBAL_STATE.IsRockwoolTool)
                    {
                        res.Add(FrameLayerType.VerticalSiding);
                        res.Add(FrameLayerType.Siding);
                    }
                }
            }
            else
            {
                // Unlike GetDisabledFrameTypesForTool, which tests IsFloorRoof, this branch runs
                // for any state where IsWall is false. It always disables WoodLog, Nailer and
                // VerticalSiding, and the concrete tool adds batting, sheeting, paneling and both
                // frame layers.
                res.Add(FrameLayerType.WoodLog);
                res.Add(FrameLayerType.Nailer);
                res.Add(FrameLayerType.VerticalSiding);
                if (GLOBAL_STATE.IsConcreteTool())
                {
                    res.Add(FrameLayerType.VerticalSiding);
                    res.Add(FrameLayerType.Batting);
                    res.Add(FrameLayerType.Sheeting);
                    res.Add(FrameLayerType.Sheeting2);
                    res.Add(FrameLayerType.Paneling);
                    res.Add(FrameLayerType.SecondaryFrame);
                    res.Add(FrameLayerType.Frame);
                }


            }

            return res;
        }

        /// <summary>
        /// Combines the tool-dependent list with the frame types the user has unchecked in the
        /// configuration filter view model. The All check adds an unchecked item only if it is not
        /// already present, so a type disabled by both the tool and the filter appears once. If
        /// reading the filter throws, the exception is swallowed and the types gathered so far are
        /// returned, which always includes the tool list.
        /// </summary>
        public static List<ConfigurationType> GetDisabledFrameTypes()
        {
            List<ConfigurationType> res = GetDisabledFrameTypesForTool();

            try
            {
                var invisibleFrameTypes = FrameConfigurationsFilterVm.Get().Model.Filter.Where(x => !x.IsSelected).ToList();

                foreach (var invisible in invisibleFrameTypes)
                {
                    if (res.All(x => x != invisible.Item)) res.Add(invisible.Item);
                }
            }
            catch { }


            return res;
        }

        public static List<ConfigurationType> GetDisabledFrameTypesForTool()
        {

            // NONE and Steel are disabled in every state, so the result always holds at least
            // these two entries.
            List<ConfigurationType> res = new List<ConfigurationType>() { ConfigurationType.NONE, ConfigurationType.Steel};

            if (GLOBAL_STATE.IsWall())
            {
                if (GLOBAL_STATE.IsSteelTool())
                {
                    res.Add(ConfigurationType.WoodLog);
                    res.Add(ConfigurationType.WoodNailer);
                    res.Add(ConfigurationType.Batting);
                    if (GLOBAL_STATE.IsRockwoolTool)
                    {
                        res.Add(ConfigurationType.VerticalSiding);
                        res.Add(ConfigurationType.Siding);
                    }
                }
            }

            // This test is a separate if rather than an else of the wall branch, so any state for
            // which both IsWall and IsFloorRoof are true collects entries from both blocks.
            if (GLOBAL_STATE.IsFloorRoof())
            {
                res.Add(ConfigurationType.WoodLog);
                res.Add(ConfigurationType.WoodNailer);
                res.Add(ConfigurationType.VerticalSiding);
                if (GLOBAL_STATE.IsConcreteTool())
                {
                    res.Add(ConfigurationType.VerticalSiding);
                    res.Add(ConfigurationType.Batting);
                    res.Add(ConfigurationType.SecondaryFrame);
                    res.Add(ConfigurationType.Wood);
                }
            }


            return res;
        }

        /// <summary>
        /// Set global doc cache object
        /// </summary>
        /// <param name="doc"></param>
        public static void SetStaticDocument(Document doc)
        {
            // DocumentStatic feeds the lazy GlobalBeamsCache and GlobalDetailsStatic getters, and
            // DetailSettings.doc gets the same document. Neither cache is cleared here, so a cache
            // built from an earlier document stays until it is set to null or replaced.
            DocumentStatic = doc;
            DetailSettings.doc = doc;
        }

        /// <summary>
        /// A null ToolSettings means headers connect to the internal king studs.
        /// TopSupportHeaderStud headers follow ConnectTopSupportHeadersToInternalKingStuds, and
        /// every other stud type follows ConnectHeadersToInternalKingStuds.
        /// </summary>
        public static bool IsConnectHeadersToInternalKing(ToolSettings toolSettings, Classes.Mark.StudType headerStudType)
        {
            if (toolSettings == null) return true;

            if (headerStudType == Classes.Mark.StudType.TopSupportHeaderStud)
                return toolSettings.ConnectTopSupportHeadersToInternalKingStuds;
            else
                return toolSettings.ConnectHeadersToInternalKingStuds;
        }

        /// <summary>
        /// This is the backing field for GlobalBeamsCache; null means the cache has not been built
        /// yet or was reset through the setter.
        /// </summary>
        private static BeamTypesCahce _globalBeamsStatic = null;

        /// <summary>
        /// Builds the beam type cache from DocumentStatic on first read, passing true for both
        /// flags of InitMaterialClassTypes. While DocumentStatic is null the getter returns null
        /// and tries again on the next read. Assigning null through the setter forces a rebuild
        /// from the current document on the next access, while the prompting methods below assign a
        /// freshly reset cache instead.
        /// </summary>
        public static BeamTypesCahce GlobalBeamsCache
        {
            get
            {

                if (_globalBeamsStatic == null && DocumentStatic != null)
                {

                    _globalBeamsStatic = DefaultSettingsUtilities.InitMaterialClassTypes(DocumentStatic, true, true);
 
                }

                return _globalBeamsStatic;
            }
            set => _globalBeamsStatic = value;

        }

        /// <summary>
        /// This field is public, so code that writes it directly bypasses the getter. Writing null
        /// makes the next GlobalDetailsStatic read rebuild it.
        /// </summary>
        public static BeamTypesCahce _globalDetailsStatic = null;
        /// <summary>
        /// Built lazily in the same way as GlobalBeamsCache, but with the second
        /// InitMaterialClassTypes flag set to false. The two caches are therefore separate objects,
        /// and rebuilding one leaves the other unchanged.
        /// </summary>
        public static BeamTypesCahce GlobalDetailsStatic
        {
            get
            {
                if (_globalDetailsStatic == null && DocumentStatic != null)
                {

                    _globalDetailsStatic = DefaultSettingsUtilities.InitMaterialClassTypes(DocumentStatic, true, false);
                }

                return _globalDetailsStatic;
            }
            set => _globalDetailsStatic = value;

        }


        /// <summary>
        /// Whether the type preview is visible
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        internal static bool IsTypePreviewVsible(ConfigurationType ct, bool nogging = false)
        {



            try
            {
                if (nogging)
                {


                    // Only the nogging path can return true. For a siding configuration the
                    // condition holds whatever the host type, because one of the two or-branches
                    // is always true, while WoodLog and Batting return true only while
                    // FRAME_HOST_TYPE is None. Example: WoodLog with a host type set returns
                    // false, but a siding type with the same host returns true. Any other type,
                    // nogging false, or an exception gives false.
                    if (ConfigurationTypeUtils.IsSidingConfiguration(ct) || ct == ConfigurationType.WoodLog
                        || ct == ConfigurationType.Batting)
                    {
                        return GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.None || (ConfigurationTypeUtils.IsSidingConfiguration(ct) && GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None );
                 
                    }

                }
            }
            catch { }




            return false;
        }

        /// <summary>
        /// 180 Rotation Button is always visible
        /// Except if Wood material is current and OPEN_ALL_TREE not activated - this case 180 rotation whould be set to Off
        /// </summary>
        /// <returns></returns>
        public static bool IsRotate180Visible()
        {

            try
            {
          
                // If reading the current material throws, the exception is swallowed and the
                // button is reported as visible.
                if (GLOBAL_STATE.GetCurrentStructuralMaterialType() == StructuralMaterialType.Wood && !OPEN_ALL_TREE)
                {
                    return false;
                }
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Any Beam by Default...
        /// </summary>
        /// <returns></returns>
        public static bool IsAnyBeamPresent(bool showMessage = true)
        {
     
            // Reading GlobalBeamsCache here may build it from DocumentStatic. When no cache can be
            // obtained, or any step throws, the method returns true. With a cache, it returns true
            // only if the list for the current structural material holds at least one type whose
            // usage from BeamCreator.GetBeamUsage is not blank; types with blank usage do not
            // count.
            try
            {
                if(GlobalBeamsCache != null)
                {

                    StructuralMaterialType normalStructuralType = GLOBAL_STATE.GetCurrentStructuralMaterialType();
                    if (GlobalBeamsCache.BeamTypesByStrMaterial != null && GlobalBeamsCache.BeamTypesByStrMaterial.ContainsKey(normalStructuralType)
                        && GlobalBeamsCache.BeamTypesByStrMaterial[normalStructuralType].Count > 0)
                    {
                        //has at least one type with usage
                        if(GlobalBeamsCache.BeamTypesByStrMaterial[normalStructuralType].Any(x=>!string.IsNullOrWhiteSpace(BeamCreator.GetBeamUsage(x))))
                            return true;
                    }

                    // Reached when the material has no list, an empty list, or only types without
                    // usage. The warning appears only when showMessage is true, and false is
                    // returned either way.
                    if (showMessage)
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageRunLoadTypesCommand"), MessageBoxIcon.Warning);

                    return false;
                }
            }
            catch { }

            return true;
        }


        /// <summary>
        /// Any Beam by Default...
        /// </summary>
        /// <returns></returns>
        public static bool IsAnyBeamPresentIfNoPromptToLoad(Document doc, bool initDetails = false)
        {

            // The first check is silent, so the user sees only the yes/no prompt below and not the
            // warning from IsAnyBeamPresent.
            var anyBeam = IsAnyBeamPresent(false);
            try
            {
 
                if (!anyBeam)
                {
                    bool activeProgress = false;
                    // The progress window is hidden while the modal prompt is up. It is shown
                    // again afterwards only if it was visible before, so a caller that had no
                    // progress window does not get one.
                    if (Progress.IsShown)
                    {
                        Progress.Hide();
                        activeProgress = true;
                    }
                    var prompt = MessageBoxUtilities.ShowMessageYesNo(Localization.GetString("messageNoStrFramingTypesRunLoadTypesCommand"), MessageBoxIcon.Question);

                    if (prompt == DialogResult.Yes)
                    {
                        UIApplication uiApplication = new UIApplication(doc.Application);
                        // The loader receives the current global transaction. After a Yes answer,
                        // StartTransaction is called whether loading succeeded or not, so the
                        // caller carries on inside a transaction.
                        var result = new LoadFramingTypesFromLibraryService(uiApplication, GlobalTransaction.Transaction).LoadFamiliesFromLibrary();

                        if(result == Result.Succeeded)
                        {
                            // After a successful load, the cache is replaced with types reset and
                            // read again from doc, and the presence check is repeated against it.
                            // If loading fails, anyBeam stays false.
                            GlobalBeamsCache = DefaultSettingsUtilities.ResetThenInitMaterialClassTypes(doc, true, true);

                            anyBeam = IsAnyBeamPresent(false);
                        }

                        //Start Transaction Back:
                        GlobalTransaction.StartTransaction();

                    }

                    if (activeProgress)
                    {
                        Progress.Show(false);
                    }
                   
                }
            }
            catch { }






            // Any exception in the prompt path is swallowed, and the last computed anyBeam is
            // returned.
            return anyBeam;
        }


        /// <summary>
        /// try to find type by specified family name - for examle "M_MF Stud-Joist"
        /// </summary>
        /// <returns></returns>
        static bool CheckIfSpecificBeamsArePresent(Document doc)
        {

            // Returns true when no cache is available, when no family name applies to the current
            // state, or when anything throws. False comes only from a named family with no
            // matching type for the current material under the empty types filter.
            try
            {
                if (GlobalBeamsCache != null)
                {

                    string familyName = GetRequiredFamilyName(doc);

                    if (!string.IsNullOrWhiteSpace(familyName))
                    {
                        return GlobalBeamsCache?.FindTypeByFamilyName(familyName, GLOBAL_STATE.GetCurrentStructuralMaterialType(), DefaultFrameInfoWPF.GetEmptyTypesFilter()) != null;
                    }
                        

                }
                
            }
            catch { }

            return true;
        }


        /// <summary>
        /// Based on current state 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        static string GetRequiredFamilyName(Document doc)
        {
            try
            {
                // The branches are tested in this order: wood wall, wood floor, wood roof, steel
                // wall or floor, steel roof; the first match wins. Metric documents get names
                // starting with M_, and every other display unit system gets names starting with
                // I_. Example: a steel floor in a metric document returns M_MF Stud-Joist.
                if (GLOBAL_STATE.IsWoodWall())
                {
                    if(doc.DisplayUnitSystem == DisplayUnit.METRIC)
                    {
                        return "M_WF Stud";
                    }
                    else
                    {
                        return "I_WF Stud";
                    }
                }
                else if (GLOBAL_STATE.IsWoodFloor())
                {
                    if (doc.DisplayUnitSystem == DisplayUnit.METRIC)
                    {
                        return "M_WF Joist";
                    }
                    else
                    {
                        return "I_WF Joist";
                    }
                }
                else if (GLOBAL_STATE.IsWoodRoof())
                {
                    if (doc.DisplayUnitSystem == DisplayUnit.METRIC)
                    {
                        return "M_Roof_Frame Common Joist";
                    }
                    else
                    {
                        return "I_Roof_Frame Common Joist";
                    }
                }
                else if(GLOBAL_STATE.IsSteelWall() || GLOBAL_STATE.IsSteelFloor())
                {
                    if (doc.DisplayUnitSystem == DisplayUnit.METRIC)
                    {
                        return "M_MF Stud-Joist";
                    }
                    else
                    {
                        return "I_MF Stud-Joist";
                    }
                }
                else if (GLOBAL_STATE.IsSteelRoof())
                {
                    if (doc.DisplayUnitSystem == DisplayUnit.METRIC)
                    {
                        return "M_MF Rafter Joist";
                    }
                    else
                    {
                        return "I_MF Rafter Joist";
                    }
                }








            }
            catch { }

            // A state matching no branch, or an exception, gives an empty string, which
            // CheckIfSpecificBeamsArePresent treats as nothing to check.
            return string.Empty;
        }


        /// <summary>
        /// Follows the same flow as IsAnyBeamPresentIfNoPromptToLoad, but after a successful load
        /// it also rebuilds the details cache and returns it through globalDetails. That argument
        /// is written only on success, and GlobalDetailsStatic is not changed unless the caller
        /// passed its backing field by reference.
        /// </summary>
        public static bool IsAnyBeamPresentIfNoPromptToLoadAlsoInitDetails(Document doc, ref BeamTypesCahce globalDetails)
        {

            var anyBeam = IsAnyBeamPresent(false);
            try
            {

                if (!anyBeam)
                {
                    bool activeProgress = false;
                    if (Progress.IsShown)
                    {
                        Progress.Hide();
                        activeProgress = true;
                    }
                    var prompt = MessageBoxUtilities.ShowMessageYesNo(Localization.GetString("messageNoStrFramingTypesRunLoadTypesCommand"), MessageBoxIcon.Question);

                    if (prompt == DialogResult.Yes)
                    {
                        UIApplication uiApplication = new UIApplication(doc.Application);
                        var result = new LoadFramingTypesFromLibraryService(uiApplication, GlobalTransaction.Transaction).LoadFamiliesFromLibrary();

                        if (result == Result.Succeeded)
                        {
                            GlobalBeamsCache = DefaultSettingsUtilities.ResetThenInitMaterialClassTypes(doc, true, true);

                            anyBeam = IsAnyBeamPresent(false);

                            // The details cache is built with the same arguments the
                            // GlobalDetailsStatic getter uses, with false as the second flag.
                            globalDetails = DefaultSettingsUtilities.InitMaterialClassTypes(doc, true, false);

                        }


                        //Start Transaction Back:
                        GlobalTransaction.StartTransaction();
                    }


                    if (activeProgress)
                    {
                        Progress.Show(false);
                    }
                }
            }
            catch { }





            return anyBeam;
        }

        /// <summary>
        /// Since R2019 It is possible to split framing Object by different values
        /// </summary>
        /// <returns></returns>
        public static bool IsFrameEndSplitsEnabled(ConfigurationType ct, Document doc)
        {
            // Returns true for every configuration type and document, and neither argument is
            // read.
            return true;
        }

        public static bool START_FRAME_COPY_TRIGGER = false;
        public static bool CALCULATE_INSERTS_MASS = false;
        public static bool ADD_INSERTS_TO_ASSEMBLY = false;
        public static bool ADD_CORE_LAYERS_TO_ASSEMBLY = false;
        /// <summary>
        /// By default, inserts and core layers are left out of assemblies, while elements hosted on
        /// parts and on frame hosts are added and assembly mass is calculated.
        /// </summary>
        public static bool ADD_PART_HOSTED_ELEMENTS_TO_ASSEMBLY = true;
        public static bool ADD_FRAMEHOST_HOSTED_ELEMENTS_TO_ASSEMBLY = true;
        public static bool CALCULATE_ASSEMBLY_MASS = true;
        public static bool AUTO_ALLIGN_CRIPPLES_WITH_STUDS = true;


        public static bool ENABLE_PARAMETER_CACHE = true;

        public static bool DISALLOW_JOINS = false;
        public static bool ADD_TOP_OPENING_CRIPLES_IF_INTERSECTING_OTHER_OPENING = true;
        public static bool MITTER_TOP_BOTTOM_PLATES = false;
        public static bool MITTER_SIDE_STUDS_WITH_PLATES = false;
        public static bool SPLIT_TOP_BOTTOM_PLATE_PERPENDICULAR = true;


        public static bool USE_WEAK_EVENTS = true;

        //#SMJ-20:
        public static bool TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE = false;

        public static bool TEMPORARY_FIND_TYPES_BY_ID = false;
        public static bool ALLOW_ALL_MATERIAL_TYPES_IN_TYPE_LIST = false;
        public static bool OPEN_ALL_TREE = false;
        public static bool DETAILS_FLIP_HAND = false;

        /// <summary>
        /// global switch - when changing type list 
        /// </summary>
        public static bool DETAILS_FILTER_TYPES_BY_MATERIAL = true;
     

        public static bool CREATE_SAME_ASSEMBLIES = true;
        public static bool INCLUDE_FRAME_HOST_TO_ASSEMBLY = false;


        public static bool LENGTHEN_ANALYTICAL_LINES = true;

        public static bool CutTopBottomPlatesForSteel = false;

        public static double NewRangeStepI = 2.0;
        public static double NewRangeStepM = 2.0;

        public static double NOGGING_BOTTOM_TOP_OVERLAP_DELTA = 0.03;

        //New Version
        public static bool IsSmartAssemblies = true;
        public static bool IsSmartAssembliesTool = false;


        public static bool USE_ZERO_LENGTH_SIDING_FOR_ALL = false;
        public static bool USE_KIRIL_INSERT_METHOD = true;


        public static StructuralType STRUCTURAL_TYPE = StructuralType.Beam;
        public static bool USE_KIRILL_INSERT_METHOD_TOP_BOTTOM = true;

        public static bool REPLACE_ZERO_WITH_DOT_IN_DIMENSION = true;
        public static bool ROTATE90_TOP_BOTTOM_PLATE_VISIBLE = false;

        public static bool ROTATE180_BY_WALL_DRAW_DIRECTION = true;
        public static double MAX_WALL_CONNECTIONS_OFFSET = 0.5;
        public static bool DEPTH_OF_BEAM_IS_ALWAYS_READONLY = true;
        public static bool IS_DEPTH_BY_CORE_READONLY = false;
        public static bool AGA_BUILD = false;
        public static bool ALLOW_GENERIC_MODEL = false;
        public static bool DISABLE_SELECT_CONFIGURATION_CONFIG = true;


        public static bool DEPTH_BY_CORE_IS_VISBLE_FOR_OPENINGS = true;
        public static bool ROTATE180_READONLY_WOOD = false;

        public static bool CONFIGURATION_FAMILY_BY_SELECTED_SYMBOL_WOOD = false;
        public static bool LOCK_ONLY_AGA_WOOD_FAMILY = true;
        public static bool LOCK_MATERIAL = false;
        public static bool MATERIAL_VISIBLE = false;

        public static bool DBG_ROTATE_BEAMS = true;

        public static bool ASSEMBLY_VIEW_NAME_CHANGES_ON_VIEW_TYPE_CHANGED = true;

       
        //Rotate symbol on insert right side - script
        public static RightSideRotateType RIGHT_SIDE_ROTATE_TYPE = RightSideRotateType.Rotate;
        public static bool ROTATE_WOOD_JOIN_TYPES_TO_INSIDE = false;
        public static bool DEPTH_BY_CORE_IS_NOT_READONLY_FORALL = true;


        public static bool SPLIT_WHEN_NON_MAIN_WALL_TB_1 = true;
        public static double SPLIT_TOPBOTTOM_TRESHOLD = 0.01;

        public static StudType StandartHeaderStudType = StudType.HeaderStud;

        public static bool UseFramingDimensioningSystem = false;



        //#SMJ-11
        public static System.Collections.Generic.List<string> OpeningTabIds = new System.Collections.Generic.List<string>() {
                   "WindowFraming",
                    "DoorFraming",
                    "OpeningFraming"
        };

        public static bool ALLOW_CENTER_FOR_FREE_BOTH = false;
        public static bool ALLOW_DGLR_BIGGER_THEN_STUD_SPACING = true;
        public static bool ALLOW_ALLIGN_TO_SET_NEW_CENTER = false;
        public static bool INVERSE_TOPBOTTOM_PLATE_CUT = true;


        //ASE-54: NEW ISSUES - Consider Joins on element bounds as crossing 
        public static bool CONSIDER_JOINS_ON_ELEMENT_BOUNDS_AS_CROSSING = true;


        public static bool SA_ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE = false;
       
        public static string SDC = "SDC";
        /// <summary>
        /// The text is looked up once, when the class is initialized, so the stored value does not
        /// follow any later localization change.
        /// </summary>
        public static string ASSEMBLY_CREATED = Localization.GetString("labelAssemblyCreatedUpdated", "Assembly Created-Updated");

        /// <summary>
        /// This delegate picks the main assembly from a list of instances. It defaults to
        /// FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews and can be reassigned to
        /// change that choice for every caller.
        /// </summary>
        public static Func<List<AssemblyInstance>, AssemblyInstance> FramingMainAssemblyCallback = FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews;

        /// <summary>
        /// Gives public access to the private ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE field; reads and
        /// writes pass straight through with no other effect.
        /// </summary>
        public static bool EnableMainAssemblyAndCopiesMode { get => ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE; set => ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE = value; }
    }
}
