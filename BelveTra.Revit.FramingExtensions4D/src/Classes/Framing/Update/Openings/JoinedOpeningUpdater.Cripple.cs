/*
 * Chooses cripple settings for a join from the configs of its in-between segments, and builds the
 * placement data and start line for a top cripple. The instance overloads order each segment's
 * in-betweens so that ones not marked most-left or most-right come first. They then pass the
 * configs to the static chooser. That chooser takes the first DoorToWindow config, or else the
 * first config of any other join type. The sill variant skips configs with blank names and prefers
 * WindowToWindow. Each method returns null when an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    /// <summary>
    /// Для соединения передает кривую для студа юнит
    /// </summary>
    public partial class JoinedOpeningUpdater:InBetweenBase
    {
        /// <summary>
        /// Достает из джоина настройки крипла
        /// </summary>
        /// <returns></returns>
        private JoinedCrippleSettings PickCrippleSettings(List<SharedSegmentAndHeader> joined)
        {
            try
            {
                // OrderBy on a bool puts false before true, so inner in-betweens come before edge
                // ones inside each segment, while segments keep their list order. The query is
                // deferred, so errors while enumerating it surface in the static overload's own
                // try block.
                var allConfigs = joined.SelectMany(x=>x.SharedSegment.InBetweens.OrderBy(y=>y.IsMostLeftInBetweenInJoinedOpening||

                    y.IsMostRightInBetweenInJoinedOpening)
                        .Select(y=>y.Config));
                // An empty join or one with no in-betweens gives an empty sequence, and the result
                // is null.
                return PickCrippleSettings(allConfigs);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Достает из джоина настройки крипла
        /// </summary>
        /// <returns></returns>
        private JoinedCrippleSettings PickCrippleSettings(SharedSegmentAndHeader sharedHeader)
        {
            try
            {
                // Same ordering as the list overload, applied to a single shared segment.
                var allConfigs = sharedHeader.SharedSegment.InBetweens.OrderBy(x => x.IsMostLeftInBetweenInJoinedOpening ||

                    x.IsMostRightInBetweenInJoinedOpening)
                    .Select(y => y.Config);
                return PickCrippleSettings(allConfigs);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Выбор настроек крипла
        /// </summary>
        /// <param name="allConfigsInJoin"></param>
        /// <returns></returns>
        private static JoinedCrippleSettings PickCrippleSettings(IEnumerable<JoinedOpeningConfig> allConfigsInJoin)
        {
            try
            {
                // A DoorToWindow config wins even when it comes after other configs in the ordered
                // sequence. The deferred query may be enumerated up to twice, once for each
                // FirstOrDefault.
                var firstWdConfig = allConfigsInJoin.FirstOrDefault(x => x.JoinType == OpeningOpeningJoinType.DoorToWindow);
                if (firstWdConfig != null)
                    return firstWdConfig.CrippleSettings;
                // Since the previous search found nothing, this takes the first config in order,
                // whatever its type.
                var firstWworWddW = allConfigsInJoin.FirstOrDefault(x =>x.JoinType!= OpeningOpeningJoinType.DoorToWindow);
                if (firstWworWddW != null)
                    return firstWworWddW.CrippleSettings;
            }
            catch
            {
                
            }
            return null;
        }

        /// <summary>
        /// Выбор настроек крипла. Отличается от основного - например если WDdW и WW то берем при WW
        /// </summary>
        /// <param name="allConfigsInJoin"></param>
        /// <returns></returns>
        private static JoinedCrippleSettings PickCrippleSettingsForSillIfToPlaceTrimmers(IEnumerable<JoinedOpeningConfig> allConfigsInJoin)
        {
            try
            {
                // Configs whose ConfigurationName is null, empty or whitespace are ignored in both
                // searches.
                var firstWdConfig = allConfigsInJoin.Where(x=>!string.IsNullOrWhiteSpace(x.ConfigurationName)).FirstOrDefault(x => x.JoinType == OpeningOpeningJoinType.WindowToWindow);
                if (firstWdConfig != null)
                    return firstWdConfig.CrippleSettings;

                // The fallback excludes the enum's default value, so a named config with that join
                // type is never chosen.
                var firstWworWddW = allConfigsInJoin.Where(x => !string.IsNullOrWhiteSpace(x.ConfigurationName)).FirstOrDefault(x => x.JoinType != default(OpeningOpeningJoinType));
                if (firstWworWddW != null) //4.3.0.2
                    return firstWworWddW.CrippleSettings;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// С нижнего подрезка по линии вверх
        /// </summary>
        /// <param name="jOpening"></param>
        /// <param name="customHeader"></param>
        /// <returns></returns>
        private Tuple<CripplePlacementData, Line> GetTopCrippleData(JoinedFrameOpening jOpening, SharedSegmentAndHeaderSimple customHeader)
        {
            try
            {  
                // The managers are initialized on the same creationData list before the lookup, so
                // the entry found below has gone through that initialization.
                var creationData = GetTopCrippleCreationData(jOpening);
                InitTopCrippleManagers(jOpening, creationData);
                int storeyIndex = 0;

                // Finds the first entry whose ContainedHeaderUids includes the header's Uid. A
                // null UID list counts as no match because of the ?. and == true.
                var curData = creationData.Find(cropData => cropData.ContainedHeaderUids?.Any(h => h == customHeader.Uid) == true);
                if (curData != null)
                {
                    PrepareForTopCripleCreation(jOpening, curData, storeyIndex, out var cScale, out var topTrimmerSymbol, out var cm,out var cData);
                    storeyIndex++;

                    var st = cm.GetLeftSegment();

                    // The line starts at the start point of the left segment's profile curve and
                    // runs along the frame's LeftToRight vector scaled by cScale.
                    var line = LineUtils.NewLineBound(st.ProfileCurve.GetStartPoint(), st.ProfileCurve.GetStartPoint() + _frameVectors.LeftToRight * cScale);

                    return new Tuple<CripplePlacementData, Line>(cData, line);
                }
            }
            catch
            {
                
            }
            // Reached when no creation entry contains the header, or when any step throws.
            return null;
        }

        /// <summary>
        /// This is a public static writable field, so changing it affects every updater in the
        /// process. It defaults to true.
        /// </summary>
        public static bool DoNotPlaceShorterBottomTrimmersInTwoSegmentJoin=true;


        /// <summary>
        /// Private and static, so the value is shared by all instances. It defaults to true.
        /// </summary>
        private static bool _takeHeaderAndOtherElementConfigurationsEachTime = true;
    }
}
