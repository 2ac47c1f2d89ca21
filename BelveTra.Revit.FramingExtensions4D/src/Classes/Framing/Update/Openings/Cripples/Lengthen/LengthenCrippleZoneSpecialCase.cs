/*
 * Extends a sill cripple zone line at either end when an opening side has a custom trimmer that
 * holds only the SillToHeader position and a king definition with zero beams. It does this only
 * when the tool settings enable cripple alignment with studs, the global state is floor or wall,
 * and the bounding-box resolve type casts to 0. Each end's extension is half the trimmer's last
 * item dimension plus half the stud width. The constructor reads frame vectors and layer width
 * once. The derived class replaces the per-opening checks and trimmer lookup with values supplied
 * to its constructor. Most failures are swallowed, leaving the line unchanged or the check false.
 */
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using Document = Autodesk.Revit.DB.Document;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Lengthen
{
    public class LengthenCrippleZoneSpecialCase
    {
        private readonly Document _doc;
        private readonly FrameVectors _fv;
        /// <summary>
        /// Protected so the joined-opening subclass can pass the same frame to its own special-case
        /// check.
        /// </summary>
        protected readonly TotalFrame _frame;
        /// <summary>
        /// Read once in the constructor and passed to every width lookup, so later layer changes
        /// are not seen by this instance.
        /// </summary>
        private readonly double _currentLayerWidth;

        public LengthenCrippleZoneSpecialCase(WallFramingManager frameManager)
            : this(frameManager.Frame, frameManager.FrameHost.Document)
        {
        }

        public LengthenCrippleZoneSpecialCase(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _fv = frame.CommonWallFrameInfo.FrameV;
            _currentLayerWidth = frame.GetCurrentLayerWidth();
            _doc = doc;
        }


        /// <summary>
        /// Entry point: tests the whole-opening condition, then lets each end decide on its own, so
        /// a line may grow at the start, the end, both or neither.
        /// </summary>
        public Line LengthenSillCrippleZone(Line line, FrameOpening fOpening)
        {
            try
            {
                if (IsSpecialCase(fOpening))
                {
                    // The start is lengthened first, and LengthenEnd then works on the already
                    // lengthened line.
                    line = LengthenStart(line, fOpening);
                    line = LengthenEnd(line, fOpening);
                }
            }
            catch
            {
            }
            return line;
        }

        public Line LengthenStart(Line line, FrameOpening fOpening)
        {
            try
            {
                if (IsSpecialCaseStart(fOpening))
                {
                    var lengthen = GetStartLengthen(fOpening);
                    // LengthenLine(lengthen, 0) extends only the start. An exception from
                    // GetStartLengthen is caught here and the input line is returned.
                    return line.LengthenLine(lengthen, 0);
                }
            }
            catch
            {
            }

            return line;
        }

        /// <summary>
        /// Example: a left trimmer last item of 1.5 and a stud width of 3.5 give 0.75 + 1.75 = 2.5.
        /// With includeTrimmer false, only the stud half is used.
        /// </summary>
        public double GetStartLengthen(FrameOpening fOpening, bool includeTrimmer = true)
        {
            double l = 0;
            if (includeTrimmer)
            {
                var trAndc = new CustomTypeLeftRightSideAnalyzer(GetCustomTrimmerType(fOpening, FrameSide.Left),
                    _currentLayerWidth, _doc, _fv, null);
                l += trAndc.GetLastItemDimension(FrameSide.Left) / 2;
            }

            // Uses the first stud-block item whose JoinItemDefinition Count is above zero. If
            // there is none, or the width is null, nothing is added for the stud.
            var studWidth = _frame.GetStudBlock().Definition.Items.FirstOrDefault(x => x?.JoinItemDefinition?.Count > 0)?.GetItemSideWidth(_doc, _currentLayerWidth);
            if (studWidth != null)
            {
                l += (double)studWidth / 2;
            }

            return l;
        }

        /// <summary>
        /// Virtual so the joined-opening subclass can supply trimmers passed in rather than the
        /// opening's own. The base version ignores side.
        /// </summary>
        protected virtual CustomTrimmerType GetCustomTrimmerType(FrameOpening fOpening, FrameSide side)
        {
            return fOpening.TrimmerStudsManager.CustomTrimmerType;
        }

        public Line LengthenEnd(Line line, FrameOpening fOpening)
        {
            try
            {
                if (IsSpecialCaseEnd(fOpening))
                {
                    var lengthen = GetEndLengthen(fOpening);
                    return line.LengthenLine(0, lengthen);
                }
            }
            catch
            {
            }

            return line;
        }

        public double GetEndLengthen(FrameOpening fOpening, bool includeTrimmer = true)
        {
            double l = 0;
            // Unlike GetStartLengthen, a failure in the trimmer lookup is caught here, so the stud
            // half is still added.
            try
            {
                if (includeTrimmer)
                {
                    var trAndc = new CustomTypeLeftRightSideAnalyzer(GetCustomTrimmerType(fOpening, FrameSide.Right),
                        _currentLayerWidth, _doc, _fv, null);
                    l += trAndc.GetLastItemDimension(FrameSide.Right) / 2;
                }
            }
            catch
            {
            }

            var studWidth = _frame.GetStudBlock().Definition.Items.FirstOrDefault(x => x?.JoinItemDefinition?.Count > 0)?.GetItemSideWidth(_doc, _currentLayerWidth);
            if (studWidth != null)
            {
                l += (double)studWidth / 2;
            }

            return l;
        }

        public virtual bool IsSpecialCase(FrameOpening fOpening)
        {
            return IsSpecialCase(fOpening, _frame);
        }

        /// <summary>
        /// Comparing the nullable setting with == true makes a null setting count as off. Any
        /// exception, such as a null settings path, yields false.
        /// </summary>
        public static bool IsSpecialCase(FrameOpening fOpening, TotalFrame frame)
        {
            try
            {
                return frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds == true
                       && (GLOBAL_STATE.IsFloor() || GLOBAL_STATE.IsWall())
                       && (int)frame.CommonWallFrameInfo.ToolsSettings.ElementIntersectsBboxResolveType == 0
                       &&
                       (IsSpecialCaseStartStatic(fOpening) || IsSpecialCaseEndStatic(fOpening));
            }
            catch
            {
            }

            return false;
        }

        public virtual bool IsSpecialCaseStart(FrameOpening fOpening)
        {
            return IsSpecialCaseStartStatic(fOpening);
        }

        public virtual bool IsSpecialCaseEnd(FrameOpening fOpening)
        {
            return IsSpecialCaseEndStatic(fOpening);
        }

        private static bool IsSpecialCaseStartStatic(FrameOpening fOpening)
        {
            // Both conditions go through null-conditional chains, so a missing trimmer type or
            // king definition makes the comparison false rather than throwing.
            return fOpening?.TrimmerStudsManager?.CustomTrimmerType?.CustomTypeLeft
                       ?.ContainsOnlyTrimmerPosition(TrimmerType.SillToHeader) == true
                   && fOpening?.OpeningSettings?.CustomKingType?.CustomKingTypeLeft?.Definition
                       ?.GetTotalBeamCount() ==
                   0;
        }

        private static bool IsSpecialCaseEndStatic(FrameOpening fOpening)
        {
            return fOpening?.TrimmerStudsManager?.CustomTrimmerType?.CustomTypeRight
                       ?.ContainsOnlyTrimmerPosition(TrimmerType.SillToHeader) == true
                   && fOpening?.OpeningSettings?.CustomKingType?.CustomKingTypeRight?.Definition
                       ?.GetTotalBeamCount() ==
                   0;
        }
    }

    /// <summary>
    /// Handles joined openings. Whether each end is special, and which trimmers to measure, are
    /// fixed at construction instead of being read from the FrameOpening passed in.
    /// </summary>
    public class LengthenCrippleZoneSpecialCaseJoinedOpening : LengthenCrippleZoneSpecialCase
    {
        private readonly bool _startTrimmerIsSillToHeaderAndKingZero;
        private readonly bool _endTrimmerIsSillToHeaderAndKingZero;
        private readonly CustomTrimmerType _leftTrimmer;
        private readonly CustomTrimmerType _rightTrimmer;

        public LengthenCrippleZoneSpecialCaseJoinedOpening(WallFramingManager frameManager, bool startTrimmerIsSillToHeaderAndKingZero, bool endTrimmerIsSillToHeaderAndKingZero, CustomTrimmerType leftTrimmer, CustomTrimmerType rightTrimmer) : base(frameManager)
        {
            _startTrimmerIsSillToHeaderAndKingZero = startTrimmerIsSillToHeaderAndKingZero;
            _endTrimmerIsSillToHeaderAndKingZero = endTrimmerIsSillToHeaderAndKingZero;
            _leftTrimmer = leftTrimmer;
            _rightTrimmer = rightTrimmer;
        }

        public override bool IsSpecialCase(FrameOpening fOpening)
        {
            // Overload resolution picks the new two-argument method declared in this class, so the
            // check uses the stored flags rather than the base's static per-opening tests.
            return IsSpecialCase(fOpening, _frame);
        }

        public override bool IsSpecialCaseStart(FrameOpening fOpening)
        {
            return _startTrimmerIsSillToHeaderAndKingZero;
        }

        public override bool IsSpecialCaseEnd(FrameOpening fOpening)
        {
            return _endTrimmerIsSillToHeaderAndKingZero;
        }

        /// <summary>
        /// Hides the base static method. It repeats the same setting and mode tests, but calls the
        /// virtual end checks, which here return the constructor flags.
        /// </summary>
        public new bool IsSpecialCase(FrameOpening fOpening, TotalFrame frame)
        {
            try
            {
                return frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds == true
                       && (GLOBAL_STATE.IsFloor() || GLOBAL_STATE.IsWall())
                       && (int)frame.CommonWallFrameInfo.ToolsSettings.ElementIntersectsBboxResolveType == 0
                       &&
                       (IsSpecialCaseStart(fOpening) || IsSpecialCaseEnd(fOpening));
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Any side other than Right, including Left, gets the left trimmer.
        /// </summary>
        protected override CustomTrimmerType GetCustomTrimmerType(FrameOpening fOpening, FrameSide side)
        {
            if (side == FrameSide.Right)
            {
                return _rightTrimmer;
            }
            else
            {
                return _leftTrimmer;
            }
        }

    }
}
