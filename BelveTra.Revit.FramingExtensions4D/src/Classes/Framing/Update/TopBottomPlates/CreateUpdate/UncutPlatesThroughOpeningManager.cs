/*
 * Provides settings helpers for plates that run uncut through openings and for limits on where
 * plates may be placed. UncutPlatesThroughOpeningSettings reads the configured count of uncut
 * plates for a segment. It uses that count to decide which sub-plates are uncut, to remove extra
 * beams and to pad the uncut segment's beam list. HorizontalVerticalPlateLimits copies the
 * sloped-only and horizontal-only flags for one stud type from the tool settings. It also checks
 * whether a curve is long enough to hold a plate.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Linq;
using BelveTra.Common.Extentions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    public class UncutPlatesThroughOpeningManager
    {
        public UncutPlatesThroughOpeningManager()
        { }
    }

    public class UncutPlatesThroughOpeningSettings
    {
        private readonly Mark.StudType _plateType;
        private readonly TotalFrame _frame;

        public UncutPlatesThroughOpeningSettings(TotalFrame frame, Mark.StudType plateType)
        {
            _frame = frame;
            _plateType = plateType;
        }

        /// <summary>
        /// Sub-plates are counted from 0: with a configured count of 2, sub numbers 0 and 1 are
        /// uncut and 2 is not. A segment without an uncut segment, or one whose settings lookup
        /// fails (count 0), never qualifies.
        /// </summary>
        public bool IsUncutByOpeningPlate(int plateSubNumber, ProfileSegment bottomSegment)
        {
            return bottomSegment.UnCutSegment != null && plateSubNumber < GetCountOfUncutPlatesThroughOpening(bottomSegment);
        }

        private int GetCountOfUncutPlatesThroughOpening(ProfileSegment bottomSegment)
        {
            try
            {
                return bottomSegment.GetSegmentPlateSetting(_frame, _plateType).Settings.CountOfUncutPlatesThroughOpening;
            }
            catch { }
            return 0;
        }

        public void IfExistsDeleteUncutSegmentSubPlate(ProfileSegment segment, int beamIndex, Document doc)
        {
            try
            {
                if (segment.UnCutSegment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams != null)
                {
                    // Walks from the last beam down to beamIndex, so with 4 beams and beamIndex 2,
                    // beams 3 and 2 get RemoveAll while 0 and 1 are kept.
                    for (int i = segment.UnCutSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count - 1; i >= beamIndex; i--)
                    {
                        segment.UnCutSegment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams[i].RemoveAll(doc);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Expects segment.UnCutSegment and its beam manager to exist, since nothing here is
        /// guarded. At least one empty beam is present afterwards, even when the configured count
        /// is 0. The list is then padded until it reaches the count, and a longer list is left as
        /// it is.
        /// </summary>
        public void InitializeBottomUncut(ProfileSegment segment, Document doc)
        {
            if (segment.UnCutSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count == 0)
            {
                segment.UnCutSegment.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(doc);
            }

            while (segment.UnCutSegment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count < GetCountOfUncutPlatesThroughOpening(segment))
            {
                segment.UnCutSegment.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(doc);
            }
        }
    }

    public class HorizontalVerticalPlateLimits
    {
        private readonly TotalFrame _frame;

        public bool AllowOnlyOnSloped { get; set; }
        public bool AllowOnlyOnHorizontal { get; set; }

        private HorizontalVerticalPlateLimits(TotalFrame frame)
        {
            _frame = frame;
        }

        public static HorizontalVerticalPlateLimits Create(TotalFrame frame, Mark.StudType studType)
        {
            return Create(frame?.CommonWallFrameInfo?.ToolsSettings, studType, frame);
        }

        public static HorizontalVerticalPlateLimits Create(DataClasses.DefaultConfig.ViewModel.ToolSettings toolSettings, Mark.StudType studType, TotalFrame frame = null)
        {
            HorizontalVerticalPlateLimits result = new HorizontalVerticalPlateLimits(frame);
            // Stud types other than these four leave both flags false.
            if (studType == Mark.StudType.BottomStud)
            {
                result.AllowOnlyOnSloped = toolSettings.BottomPlateAllowOnlyOnSloped;
                result.AllowOnlyOnHorizontal = toolSettings.BottomPlateAllowOnlyOnHorizontal;
            }
            else if (studType == Mark.StudType.BottomPad)
            {
                result.AllowOnlyOnSloped = toolSettings.BottomPadAllowOnlyOnSloped;
                result.AllowOnlyOnHorizontal = toolSettings.BottomPadAllowOnlyOnHorizontal;
            }
            else if (studType == Mark.StudType.TopStud)
            {
                result.AllowOnlyOnSloped = toolSettings.TopPlateAllowOnlyOnSloped;
                result.AllowOnlyOnHorizontal = toolSettings.TopPlateAllowOnlyOnHorizontal;
            }
            else if (studType == Mark.StudType.TopCover)
            {
                result.AllowOnlyOnSloped = toolSettings.TopCoverAllowOnlySloped;
                result.AllowOnlyOnHorizontal = toolSettings.TopCoverAllowOnlyOnHorizontal;
            }

            return result;
        }

        public bool IsSegmentAllowed(FramingBeam fb, Curve insertCurve)
        {
            // A beam removed by its delete setting is refused before any length check.
            if (Framing.Studs.Services.DeleteStudService.DeleteStudIfHasDeleteSetting(fb, GLOBAL_SETTINGS.DocumentStatic, null, true))
            {
                return false;
            }
            return IsSegmentAllowed(insertCurve);
        }

        public bool IsSegmentAllowed(Curve insertCurve)
        {
            try
            {
                if (FullTopBottomProfileUpdaterBase.IfVerticalAndLengthIsLessThenMinAllowed(_frame, insertCurve))
                {
                    return false;
                }

                // The minimal distance is read for BottomStud whichever stud type this instance
                // was created for; a length equal to it is refused too.
                double minAllowed = _frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(Mark.StudType.BottomStud);
                if (insertCurve.Length.IsLessOrEqual(minAllowed))
                {
                    return false;
                }
            }
            catch { }
            // Any exception in the checks lets the segment through.
            return true;
        }

        public bool IsLimitedByObsoleteSlopedNonSlopedSettings()
        {
            // Exactly one flag set means a limit applies; both set or both clear count as no
            // limit.
            bool isSame = (AllowOnlyOnSloped && AllowOnlyOnHorizontal) || (!AllowOnlyOnSloped && !AllowOnlyOnHorizontal);
            return !isSame;
        }
    }
}
