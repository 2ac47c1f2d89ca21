/*
 * Builds the per-gap framing settings for a group of joined wall openings. GetInBetweens asks
 * OpeningJoinAnalyzer for the vertical segments between neighbouring openings and wraps each one
 * in an InBetweenVerticalOpeningJoin. It gives the outer two segments trimmer settings from the
 * group's left and right sides, and gives the inner ones settings from GetConfig. GetConfig reuses
 * a config already stored on the joined opening when it can. Otherwise it derives one from the
 * frame defaults, using the measured gap between the two openings. Door checks read the Revit
 * element category, and every helper turns a failure into null or false.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public class InBetweenBase
    {
        protected FramingHost _frameHost;
        protected Document _doc;
        protected TotalFrame _frame;
        protected FrameVectors _frameVectors;

        /// <summary>
        /// Leaves every field null, so GetInBetweens and GetConfig can only run after Frame and the
        /// other state are set some other way.
        /// </summary>
        public InBetweenBase()
        {

        }

        protected List<InBetweenVerticalOpeningJoin> _inBetweens;

        public InBetweenBase(FramingHost frameHost, TotalFrame frame, FrameVectors frameVectors)
        {
            _frameVectors = frameVectors;
            _frame = frame;
            _frameHost = frameHost;
            _doc = frameHost.Document;
        }

        public TotalFrame Frame { get => _frame; set => _frame = value; }

        public List<InBetweenVerticalOpeningJoin> GetInBetweens(JoinedFrameOpening jOpening, bool takeConfigsFromOpenings = false)
        {
           
            try
            {
                // Each opening's top point has to follow the frame's bottom-to-top direction
                // before the joins are analysed; any failure here is ignored and the analysis
                // still runs.
                jOpening.OpeningsInJoin.ForEach(x => x.OpeningInfo.SetTopPoint(_frameVectors.BottomToTop));
            }
            catch { }

            var inbetweens = OpeningJoinAnalyzer.AnalyzeJoins(jOpening, _frameVectors, _doc, this, _frame, _frameHost);

            var joins = new List<InBetweenVerticalOpeningJoin>();

            for (int i = 0; i < inbetweens.Count; i++)
            {
                CommonVerticalSegmentsBetweenJoinedOpenings inbetween = inbetweens[i];

                var join = new InBetweenVerticalOpeningJoin()
                { InBetween = inbetween };

                // With a single segment, this first branch wins, so that segment is marked only as
                // most left and gets the left trimmer settings.
                if (i == 0)
                {
                    //first
                    join.Config = JoinedOpeningConfig.ConvertFrom(jOpening
                        .GetTrimmerSettings(FrameSide.Left, _frame, _frameHost), GetConfig(inbetween, jOpening, takeConfigsFromOpenings), true);

                    join.IsMostLeftInBetweenInJoinedOpening = true;
                }
                else if (i == inbetweens.Count - 1)
                {
                    //last
                    join.Config = JoinedOpeningConfig.ConvertFrom(jOpening
                        .GetTrimmerSettings(FrameSide.Right, _frame, _frameHost), GetConfig(inbetween, jOpening, takeConfigsFromOpenings), false);
                    join.IsMostRightInBetweenInJoinedOpening = true;
                }
                else
                {
                    join.Config = GetConfig(inbetween, jOpening, takeConfigsFromOpenings);
                    // For inner segments, InsertFromRight is true only when the opening on the
                    // segment's left is a door.
                    join.InsertFromRight = (LeftSideOfInBetweenIsDoor(inbetween, jOpening));
                }

                joins.Add(join);
            }

            // Runs after all configs are set, because it changes the trimmer of configs that were
            // already built.
            ResetOpeningOffsetsInGapsIfGapIsZero(joins);

            return joins;
        }

        /// <summary>
        /// Inner segments whose GapWidth is zero or less, such as two openings that touch, stop
        /// adding opening side offsets to their trimmer. The outer segments are left alone. An
        /// exception, for example from a null Config, ends the loop and leaves the remaining
        /// segments unchanged.
        /// </summary>
        private void ResetOpeningOffsetsInGapsIfGapIsZero(List<InBetweenVerticalOpeningJoin> inBetweens)
        {
            var tolerance = 0d;
            try
            {
                var inbetweensWithNoGap = inBetweens
                    .Where(x => !x.IsMostLeftInBetweenInJoinedOpening
                        && !x.IsMostRightInBetweenInJoinedOpening 
                        &&  x.InBetween.GapWidth.IsLessOrEqual(tolerance));

                foreach (var item in inbetweensWithNoGap)
                {
                    item.Config.Trimmer.IncludeOpeningSideOffsets = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Looks up the openings on each side by their item identifiers; any exception, including
        /// one from the other overload, makes this return null.
        /// </summary>
        public JoinedOpeningConfig GetConfig(CommonVerticalSegmentsBetweenJoinedOpenings inBetween, JoinedFrameOpening jOpening, bool takeConfigsFromOpenings = false)
        {
            try
            {
                var leftOpening = jOpening.FindFrameOpening(inBetween.Left.Item);

                var rigthOpening = jOpening.FindFrameOpening(inBetween.Right.Item);

                return GetConfig(leftOpening, rigthOpening, jOpening, takeConfigsFromOpenings);
            }
            catch { }

            return null;
        }
        /// <summary>
        /// At least one of the two openings must be non-null, since the width calculation below
        /// dereferences leftOpening ?? rightOpening.
        /// </summary>
        public JoinedOpeningConfig GetConfig(FrameOpening leftOpening, FrameOpening rightOpening, JoinedFrameOpening jOpening, bool takeConfigsFromOpenings = false)
        {
            // A stored config is reused unless the caller asks to take configs from the openings.
            // With both openings given, the stored segment must match both UIDs; with one, it only
            // has to match that side.
            if (jOpening?.InBetweens?.InBetweens != null && !takeConfigsFromOpenings)
            {
                InBetweenVerticalOpeningJoin inBtw = null;

                if (leftOpening != null && rightOpening != null)
                {
                    inBtw = jOpening.InBetweens.InBetweens.Find(x => x.InBetween.Left.Item == leftOpening.OpeningInfo.OpeningUID
                    && x.InBetween.Right.Item == rightOpening.OpeningInfo.OpeningUID);
                }
                else if (leftOpening != null)
                {
                    inBtw = jOpening.InBetweens.InBetweens.Find(x => x.InBetween.Left.Item == leftOpening.OpeningInfo.OpeningUID);
                }
                else if (rightOpening != null)
                {
                    inBtw = jOpening.InBetweens.InBetweens.Find(x => x.InBetween.Right.Item == rightOpening.OpeningInfo.OpeningUID);
                }

                if (inBtw?.Config != null)
                {
                    return inBtw.Config;
                }
            }

            var openingToCalculateWidth = leftOpening ?? rightOpening;

            var openingEl = openingToCalculateWidth.OpeningInfo.GetOpening(_doc);

            var isDoor = openingEl.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors;

            // If the left opening is not a door and a right opening exists, the right opening's
            // element and width are used instead, so a door on the left keeps priority.
            if (!isDoor)
            {
                if (rightOpening != null)
                {
                    openingEl = rightOpening.OpeningInfo.GetOpening(_doc);
                    openingToCalculateWidth = rightOpening;
                }
            }

            var gap = openingEl.GetWidth(_frameHost);

            // With both openings present, the gap is the distance along LeftToRight between the
            // start of the left opening's right curve and the start of the right opening's left
            // curve, offsets included. For example, start points at 1.0 and 1.4 along that
            // direction give a gap of 0.4. If this fails, the gap stays at the opening's width.
            if (leftOpening != null && rightOpening != null)
            {
                try
                {
                    var leftCurve = leftOpening.OpeningInfo.GetRightCurveWithOpeningOffset(_frameVectors, leftOpening, false, true);

                    var rightCurve = rightOpening.OpeningInfo.GetLeftCurveWithOpeningOffset(_frameVectors, rightOpening, false, true);

                    gap = rightCurve.GetEndPoint(0).GetDistance(leftCurve.GetEndPoint(0), _frameVectors.LeftToRight);
                }
                catch { }
            }

            // The frame configuration is always fetched for the window opening type, even when a
            // door is involved.
            var config = _frame.GetFrameConfigurationData(_frameHost, WallOpeningType.Window);

            var cnf = _frame.DefaultFrameInfo.GetDefaultJoindedOpeningSettings(
              config,
             openingToCalculateWidth
            , _doc
            , gap);

            return cnf;
        }

        /// <summary>
        /// Returns true only when the opening's element is in the Revit doors category; a missing
        /// opening or any other failure returns false.
        /// </summary>
        public bool IsDoorConfig(FrameOpening fOpening)
        {
            try
            {
                var opening = fOpening.OpeningInfo.GetOpening(_doc);

                return opening.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors;
            }
            catch { }

            return false;
        }

        protected bool LeftSideOfInBetweenIsDoor(CommonVerticalSegmentsBetweenJoinedOpenings inBetween, JoinedFrameOpening jOpening)
        {
            try
            {
                var leftOpening = jOpening.FindFrameOpening(inBetween.Left.Item);

                return IsDoorConfig(leftOpening);
            }
            catch { }

            return false;
        }

        protected bool RightSideOfInBetweenIsDoor(CommonVerticalSegmentsBetweenJoinedOpenings inBetween, JoinedFrameOpening jOpening)
        {
            try
            {
                var rightOpening = jOpening.FindFrameOpening(inBetween.Right.Item);

                return IsDoorConfig(rightOpening);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True when the opening on either side of the segment is a door; the left side is checked
        /// first.
        /// </summary>
        protected bool AnySideOfInBetweenIsDoor(CommonVerticalSegmentsBetweenJoinedOpenings inBetween, JoinedFrameOpening jOpening)
        { 
            return LeftSideOfInBetweenIsDoor(inBetween, jOpening) || RightSideOfInBetweenIsDoor(inBetween, jOpening);
        }
    }
}
