using System.IO;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// The framing tool's settings: how frames are cut, coped, mitred, split, aligned and
    /// connected. A frame keeps its own copy; the tool-wide copy is kept in the tool's folder
    /// (GetConfig, Persist).
    /// </summary>
    public class ToolSettings
    {
        public static string FileName = "ToolSettings.xml";

        // cutting and coping
        public bool CutBeams { get; set; } = true;
        public bool UseCopingOrCutting { get; set; }
        public double CopingDistance { get; set; }
        public bool CutOnlyWithSameFrameBeams { get; set; }
        public bool CutTopBottomPlates { get; set; } = true;
        public bool InverseTopBottomPlateCut { get; set; }
        public bool CutNoggingsWithOpenings { get; set; } = true;
        public bool CutLogEnds { get; set; }
        public bool CutNonSteepedRidges { get; set; }
        public bool CutPartHostWithFrameElements { get; set; }
        public bool? DissallowJoins { get; set; } = false;
        public bool ReintersectStudsWithPlatesSolids { get; set; }

        // plates
        public bool? MitterTopBottomPlates { get; set; } = true;
        public bool? MitterSideStudPlates { get; set; } = true;
        public bool ApplyMitterOffToWallToolMitterTopBottomPlates { get; set; }
        public bool DoNotMiterPlatesIfNoBeams { get; set; }
        public TopBottomPlateOnFacePlaneRotation RotatePlateByHostFace { get; set; }
        public RightSideRotateType BottomPlateRotateType { get; set; }
        public RightSideRotateType RIGHT_SIDE_ROTATE_TYPE { get; set; }
        public bool WriteLeftRightToRightSideRotateType { get; set; }
        public BeamZJustification ZJustification { get; set; }
        public bool TopPlateAllowOnlyOnSloped { get; set; }
        public bool TopPlateAllowOnlyOnHorizontal { get; set; }
        public bool TopCoverAllowOnlySloped { get; set; }
        public bool TopCoverAllowOnlyOnHorizontal { get; set; }
        public bool BottomPlateAllowOnlyOnSloped { get; set; }
        public bool BottomPlateAllowOnlyOnHorizontal { get; set; }
        public bool BottomPadAllowOnlyOnSloped { get; set; }
        public bool BottomPadAllowOnlyOnHorizontal { get; set; }
        public bool EnableTopSlopedOffset { get; set; }
        public bool ObsoleteSlopedNonSlopedPlateSettingsMigrated { get; set; }
        public bool TurnOnRidgesWhenTopBottomPlatesCutOutOpeningFound { get; set; }
        public bool PrioritizeTopBottomCutSegmentsCorrectBugResolutionWhenHasDifferentHorSlopedOffset { get; set; }
        public bool AlwaysSetStartEndSlopesOnFramePlane { get; set; }

        // missing beam types: the user's choice to load them from the library or create them without asking
        public bool AutomaticallyLoadTypesByNameFromLibrary { get; set; }
        public bool AllowToCreateNewTypes { get; set; }

        // studs, splits and lengths
        public bool AllowFirstLastSpacingBiggerThenStudSpacing { get; set; }
        public bool? RecalculateFirstLastStudSpacing { get; set; } = false;
        public double SplitStudGap { get; set; }
        public double? MaximumLegthOfTimber { get; set; }
        public double MinimumLegthOfTimberSplit { get; set; }
        public double MinimalCripleCutLength { get; set; }
        public double MinimalBottomCripleCutLength { get; set; }
        public double SplitSidingIfRemainingWidthLessThen { get; set; }
        public double MinimalSidingWithLastRow { get; set; }
        public bool CalculateDL { get; set; } = true;
        public StudsBetweenOpeningOptions StudsBetweenOpeningOptions { get; set; } = new StudsBetweenOpeningOptions();
        public bool AllignWithMainFrame { get; set; }
        public bool AlignWithMainFramePhysicalElements { get; set; }

        // openings
        public bool? AutoAllignCripplesWithStuds { get; set; } = false;
        public bool AutoAllignCriplesWithNearestLeftStud { get; set; }
        public bool ConnectHeadersToInternalKingStuds { get; set; }
        public bool ConnectTopSupportHeadersToInternalKingStuds { get; set; }
        public bool ConnectLongNoggingToInternalOpeningElement { get; set; }
        public bool SelectHeaderConfigurationByCombinedJoinedOpeningWidth { get; set; }
        public bool SelectTopSupportConfigurationByCombinedJoinedOpeningWidth { get; set; }
        public bool SelectKingAndTrimmerConfigurationByCombinedJoinedOpeningWidth { get; set; }
        public bool SeparateJoinedOpeningsFmModules { get; set; }
        public bool RecalculateOpeningProfileAfterOffset { get; set; }
        public bool AllowBraceAnOpeningIntersection { get; set; }
        public FrameOpeningLimitSettings OpeningSizeLimits { get; set; } = new FrameOpeningLimitSettings();
        public ElementIntersectsBoundingBoxResolveType ElementIntersectsBboxResolveType { get; set; }

        // joins with other hosts
        public bool? ConnectNogingToExternalWallEndStud { get; set; }
        public bool ConnectNogingToExternalWallEndStudObsoleteSettingAlreadyMigrated { get; set; }
        public bool ConsiderJoinsInOnElementBoundsAsCrossing { get; set; }
        public bool RecalculateVConnections { get; set; }
        public bool ReactIfFrameHostTopIsAttachedInteriorWall { get; set; }
        public bool ReactIfFrameHostTopIsAttachedExteriorWall { get; set; }
        public bool ReactIfFrameHostBottomIsAttachedInteriorWall { get; set; }
        public bool ReactIfFrameHostBottomIsAttachedExteriorWall { get; set; }

        // other
        public bool EnableFormulasForWoodElements { get; set; }
        public bool UseAdditionalFormulasRoof { get; set; }
        public bool FrameLayersByCurrentLayerProfile { get; set; }
        public bool CopyParametersFromHost { get; set; }
        public bool UpdateBeforeModify { get; set; }
        public bool SortNumberElementsWithFrameCommand { get; set; }
        public bool SortNumberPartsWithFrameCommand { get; set; }
        public bool ActivateTypesFilter { get; set; }
        public bool EnableMainAssemblyAndCopiesSystem { get; set; }

        public ToolSettings()
        {
        }

        /// <summary>
        /// The shortest member of a kind that is kept; a shorter one is deleted (0: none is).
        /// </summary>
        public double GetMinimalDistanceWithDeleteSetting(StudType studType)
        {
            switch (studType)
            {
                case StudType.TopCrippleStud:
                    return MinimalCripleCutLength;
                case StudType.BottomCripleStud:
                    return MinimalBottomCripleCutLength;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Settings read from an older file lack the newer switches; they get their defaults.
        /// </summary>
        public void CheckAndFixToolSettingsCompatability()
        {
            DissallowJoins ??= false;
            MitterTopBottomPlates ??= true;
            MitterSideStudPlates ??= true;
            AutoAllignCripplesWithStuds ??= false;
            RecalculateFirstLastStudSpacing ??= false;
            StudsBetweenOpeningOptions ??= new StudsBetweenOpeningOptions();
            OpeningSizeLimits ??= new FrameOpeningLimitSettings();
        }

        /// <summary>
        /// The settings that belong to the tool, not to a frame (edited by TypeToolSettingsVM);
        /// every other property is an instance setting that a frame keeps in its own copy.
        /// </summary>
        public static readonly string[] TypeToolSettingNames =
        {
            nameof(AutomaticallyLoadTypesByNameFromLibrary),
            nameof(AllowToCreateNewTypes),
            nameof(ActivateTypesFilter),
        };

        /// <summary>
        /// Takes the instance settings (all but TypeToolSettingNames) from the given settings, e.g.
        /// a frame's own copy, keeping this object's tool-wide ones. Nothing happens for null.
        /// </summary>
        public void SetInstanceParameterFields(ToolSettings source)
        {
            if (source == null || ReferenceEquals(source, this))
            {
                return;
            }

            foreach (var property in typeof(ToolSettings).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                if (System.Array.IndexOf(TypeToolSettingNames, property.Name) >= 0)
                {
                    continue;
                }
                property.SetValue(this, CopyValue(property.GetValue(source), property.PropertyType));
            }
        }

        /// <summary>
        /// Values and strings as they are; settings objects (the stud-between-openings options,
        /// the opening size limits) as an XML copy, so the two settings do not share them.
        /// </summary>
        private static object CopyValue(object value, System.Type type)
        {
            if (value == null || type.IsValueType || type == typeof(string))
            {
                return value;
            }
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(type);
                using (var writer = new StringWriter())
                {
                    serializer.Serialize(writer, value);
                    using (var reader = new StringReader(writer.ToString()))
                    {
                        return serializer.Deserialize(reader);
                    }
                }
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Puts the tool-wide switches into GLOBAL_SETTINGS, where the framing code reads them.
        /// </summary>
        public void SetSettingsToStaticFields(Autodesk.Revit.DB.Document doc)
        {
            GLOBAL_SETTINGS.AutomaticallyLoadTypesByNameFromLibrary = AutomaticallyLoadTypesByNameFromLibrary;
            GLOBAL_SETTINGS.AutomaticallyCreateNewTypes = AllowToCreateNewTypes;
            GLOBAL_SETTINGS.ActivateTypesFilter = ActivateTypesFilter;
        }

        private static string GetPath() => Path.Combine(ApplicationData.GetApplicationDataAndToolFolder(), FileName);

        /// <summary>
        /// The tool-wide settings, or new ones when none were saved.
        /// </summary>
        public static ToolSettings GetConfig()
        {
            ToolSettings settings = null;
            try
            {
                if (File.Exists(GetPath()))
                {
                    settings = ApplicationData.DeserializeXmlFromPath(typeof(ToolSettings), GetPath()) as ToolSettings;
                }
            }
            catch
            {
            }
            settings ??= new ToolSettings();
            settings.CheckAndFixToolSettingsCompatability();
            return settings;
        }

        public void Persist()
        {
            ApplicationData.SerializeXmlWithPath(this, GetPath());
        }
    }
}
