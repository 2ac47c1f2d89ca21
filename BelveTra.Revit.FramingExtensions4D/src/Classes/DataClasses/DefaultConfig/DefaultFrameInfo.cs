/*
 * Holds the default framing settings of a frame and picks the opening or joined-opening
 * configuration for a given width. The opening's category chooses the door, window or system
 * ranges, and the data's bearing kind chooses the bearing or non-bearing list. The first range
 * that holds the width gives a configuration GUID, which is then looked up in the matching
 * repository. Both lookups return null when no range matches, when the range has no GUID, or when
 * the repository has no configuration with that GUID. The four nogging configurations are built
 * lazily from this object on first read.
 */
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// The default framing settings of a frame: studs, plates, noggings, ridges, bracing, end
    /// joins, and the width ranges that pick an opening or joined-opening configuration.
    /// </summary>
    public class DefaultFrameInfo : BindableBase
    {
        /// <summary>
        /// Backing fields of the lazily built nogging configurations; each is null until it is
        /// first read or set.
        /// </summary>
        private NoggingsConfiguration _noggingsConfiguration;
        private NoggingsConfiguration _verticalNoggingsConfiguration;
        private NoggingsConfiguration _verticalFreeNoggingsConfiguration;
        private NoggingsConfiguration _cutOpeningsConfiguration;

        public DefaultFrameInfo()
        {
        }

        public DefaultWallFrameInfo DefaultWallFrame { get; set; } = new DefaultWallFrameInfo();
        public CommonFrameInfo DefaultWallCommonInfo { get; set; } = new CommonFrameInfo();
        public CommonFramingSettings DefaultCommonFramingSettings { get; set; } = new CommonFramingSettings();
        public VerticalStudsFrameInfo DefaultVerticalStudsInfo { get; set; } = new VerticalStudsFrameInfo();
        public WallFrameOffsetInfo DefaultWallOffsetsInfo { get; set; } = new WallFrameOffsetInfo();
        public FrameRidgeSettings RidgeSettings { get; set; } = new FrameRidgeSettings();
        public PlatePlateCutType PlatePlateCutType { get; set; }

        public BottomPlateSettings BottomPlateSettings { get; set; } = new BottomPlateSettings();
        public BottomPlateSettings SlopedBottomPlateSettings { get; set; } = new BottomPlateSettings();
        public BottomPlateSettings BottomPadSettings { get; set; } = new BottomPlateSettings();
        public BottomPlateSettings SlopedBottomPadSettings { get; set; } = new BottomPlateSettings();
        public TopPlateSettings TopPlateSettings { get; set; } = new TopPlateSettings();
        public TopPlateSettings SlopedTopPlateSettings { get; set; } = new TopPlateSettings();
        public TopPlateSettings TopCoverSettings { get; set; } = new TopPlateSettings();
        public TopPlateSettings SlopedTopCoverSettings { get; set; } = new TopPlateSettings();
        /// <summary>
        /// Four flags, all true by default, one for each pair of sloped and non-sloped plate, cover
        /// or pad settings.
        /// </summary>
        public bool SlopedAndNonSlopedTopPlateAreSymmetrical { get; set; } = true;
        public bool SlopedAndNonSlopedBottomPlateAreSymmetrical { get; set; } = true;
        public bool SlopedAndNonSlopedTopCoversAreSymmetrical { get; set; } = true;
        public bool SlopedAndNonSlopedBottomPadsAreSymmetrical { get; set; } = true;

        public BracingInfo DefaultBracingInfo { get; set; } = new BracingInfo();
        /// <summary>
        /// The corner variant differs from DefaultBracingInfo only by IsCornerBrace, which is set
        /// at construction.
        /// </summary>
        public BracingInfo DefaultCornerBracingInfo { get; set; } = new BracingInfo() { IsCornerBrace = true };
        public BraceGroupSettings DefaultBracingGroupSettings { get; set; } = new BraceGroupSettings();

        /// <summary>
        /// The nogging rows of older configurations; the nogging configurations below are built
        /// from them when a file has none.
        /// </summary>
        public NoggingInfo DefaultNoggingInfo { get; set; } = new NoggingInfo();
        /// <summary>
        /// Seven more rows of the same shape as DefaultNoggingInfo, each starting from a new
        /// NoggingInfo.
        /// </summary>
        public NoggingInfo DefaultNoggingInfo2 { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultNoggingInfo3 { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultNoggingInfo4 { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultNoggingInfo5 { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultNoggingInfo6 { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultNoggingInfo7 { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultNoggingInfo8 { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultVerticalNoggingInfo { get; set; } = new NoggingInfo();
        public NoggingInfo DefaultVerticalFreeNoggingInfo { get; set; } = new NoggingInfo();
        /// <summary>
        /// Unlike the other rows, the cut-openings row is constructed with true.
        /// </summary>
        public NoggingInfo DefaultCutOpeningsInfo { get; set; } = new NoggingInfo(true);

        public NoggingsConfiguration NoggingsConfiguration
        {
            // Built from this object on first read; assigning null makes the next read build a
            // fresh one from the current rows.
            get => _noggingsConfiguration ??= new NoggingsConfiguration(this);
            set => _noggingsConfiguration = value;
        }

        public NoggingsConfiguration VerticalNoggingsConfiguration
        {
            // Same lazy build with the vertical flag; the vertical-free and cut-openings
            // configurations below use their own flags.
            get => _verticalNoggingsConfiguration ??= new NoggingsConfiguration(this, isVertical: true);
            set => _verticalNoggingsConfiguration = value;
        }

        public NoggingsConfiguration VerticalFreeNoggingsConfiguration
        {
            get => _verticalFreeNoggingsConfiguration ??= new NoggingsConfiguration(this, isVerticalFree: true);
            set => _verticalFreeNoggingsConfiguration = value;
        }

        public NoggingsConfiguration CutOpeningsConfiguration
        {
            get => _cutOpeningsConfiguration ??= new NoggingsConfiguration(this, isCutOpening: true);
            set => _cutOpeningsConfiguration = value;
        }

        /// <summary>
        /// Each range set has a bearing list and a non-bearing list, and FindRange reads them.
        /// </summary>
        public OpeningConfigurationRanges WindowOpeningsRanges { get; set; } = new OpeningConfigurationRanges();
        public OpeningConfigurationRanges DoorOpeningsRanges { get; set; } = new OpeningConfigurationRanges();
        public OpeningConfigurationRanges SystemOpeningsRanges { get; set; } = new OpeningConfigurationRanges();
        public OpeningConfigurationRanges WindowWindowJoinRanges { get; set; } = new OpeningConfigurationRanges();
        public OpeningConfigurationRanges DoorWindowJoinRanges { get; set; } = new OpeningConfigurationRanges();

        /// <summary>
        /// Another framing configuration whose opening ranges this one shares.
        /// </summary>
        public ConfigurationNameAndGuid CommonOpeningConfiguration { get; set; }

        /// <summary>
        /// The opening configuration for an opening element of the given width.
        /// </summary>
        public DefaultOpeningFrameInfoBase GetDefaultOpeningFramingSettings(TotalFrame frame, FrameConfigurationData data, Element opening, double width)
        {
            // A null opening, or one with no category, is treated as a window: a null element with
            // width 900 searches WindowOpeningsRanges.
            return GetDefaultOpeningFramingSettings(frame, data, opening?.Category?.Id?.IntegerValue ?? (int)BuiltInCategory.OST_Windows, width, opening);
        }

        public DefaultOpeningFrameInfoBase GetDefaultOpeningFramingSettings(TotalFrame frame, FrameConfigurationData data, FrameOpening fOpening, Document doc, double width)
        {
            // A null opening, or opening info that yields no element, falls back to the window
            // ranges through the overload above.
            return GetDefaultOpeningFramingSettings(frame, data, fOpening?.OpeningInfo?.GetOpening(doc), width);
        }

        /// <summary>
        /// Doors take the door ranges, windows the window ranges and any other category (generic
        /// models, wall openings) the system ranges; the bearing kind of the data picks the bearing
        /// or non-bearing ranges, and the range that holds the width names the configuration.
        /// </summary>
        public DefaultOpeningFrameInfoBase GetDefaultOpeningFramingSettings(TotalFrame frame, FrameConfigurationData data, int category, double width, Element opening)
        {
            WallOpeningType openingType;
            OpeningConfigurationRanges ranges;
            // Category ids are compared as integers against the built-in door and window ids.
            if (category == (int)BuiltInCategory.OST_Doors)
            {
                openingType = WallOpeningType.Door;
                ranges = DoorOpeningsRanges;
            }
            else if (category == (int)BuiltInCategory.OST_Windows)
            {
                openingType = WallOpeningType.Window;
                ranges = WindowOpeningsRanges;
            }
            else
            {
                openingType = WallOpeningType.SystemOpening;
                ranges = SystemOpeningsRanges;
            }

            // The width must be in the same units as the range bounds, and both bounds are
            // inclusive.
            var item = FindRange(ranges, data.BearingTypeOf, width);
            // A matching range with no configuration GUID counts as no match.
            if (item?.ConfigurationGUID == null)
            {
                return null;
            }

            // Copies the data but replaces the opening type with the one the category chose, so
            // the repository is asked for that opening type.
            var confData = new FrameConfigurationData(data.ConfigurationGUID, data.ConfigurationName, data.CT, data.BearingTypeOf, openingType, data.OpeningToOpeningJoinType);
            // The repository is obtained for the frame, from the path built from the copied data.
            var repository = FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>.GeRepository(FrameInfoOpeningConfig.GetPath(confData, false), frame);
            // The first configuration whose GUID equals the range's GUID wins; the result is null
            // when the repository, its list or a match is missing.
            return repository?.Configurations?.FirstOrDefault(x => x.Item.GUID == item.ConfigurationGUID.GUID)?.Item;
        }

        /// <summary>
        /// The joined-opening configuration for the gap between two joined openings: door to
        /// window ranges when the opening is a door, window to window ranges otherwise.
        /// </summary>
        public JoinedOpeningConfig GetDefaultJoindedOpeningSettings(FrameConfigurationData data, FrameOpening opening, Document doc, double gap)
        {
            // A missing element counts as not a door, so the window-to-window ranges and join type
            // apply.
            var element = opening?.OpeningInfo?.GetOpening(doc);
            bool isDoor = element?.Category?.Id?.IntegerValue == (int)BuiltInCategory.OST_Doors;
            var joinType = isDoor ? OpeningOpeningJoinType.DoorToWindow : OpeningOpeningJoinType.WindowToWindow;
            var item = FindRange(isDoor ? DoorWindowJoinRanges : WindowWindowJoinRanges, data.BearingTypeOf, gap);
            if (item?.ConfigurationGUID == null)
            {
                return null;
            }

            // Keeps the data's opening type and sets only the join type, unlike the opening lookup
            // above.
            var confData = new FrameConfigurationData(data.ConfigurationGUID, data.ConfigurationName, data.CT, data.BearingTypeOf, data.OpeningType, joinType);
            // The repository is fetched for the current structural material and the global beam
            // cache.
            var repository = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(confData, GLOBAL_STATE.GetCurrentStructuralMaterialType(), GLOBAL_SETTINGS.GlobalBeamsCache);
            return repository?.Configurations?.FirstOrDefault(x => x.Item.GUID == item.ConfigurationGUID.GUID)?.Item;
        }

        private static CobnfigurationFromToItem FindRange(OpeningConfigurationRanges ranges, BearingType bearingType, double width)
        {
            // Only NonBearing takes the non-bearing list; every other bearing kind takes the
            // bearing list.
            var byBearing = bearingType == BearingType.NonBearing ? ranges?.NonBearingWalls : ranges?.BearingWalls;
            // Overlapping ranges resolve to the first in list order: with 0 to 900 and 900 to
            // 1200, width 900 picks the first and 900.5 picks the second. Null ranges or a null
            // list give null.
            return byBearing?.Ranges?.FirstOrDefault(x => x.From <= width && width <= x.To);
        }
    }
}
