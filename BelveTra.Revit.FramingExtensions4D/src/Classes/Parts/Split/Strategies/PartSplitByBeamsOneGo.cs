/*
 * Collects, in one pass, every splitting curve for a sheathing part. Sources are horizontal lines
 * at the part's bottom and top extent, horizontal opening lines, optional joined-opening lines,
 * vertical lines, opening profile curves and, when split-parameter priority is on, curves where
 * beams flagged with the SplitPart parameter cross the part. GenerateDivisionCurves bounds the
 * part across its width with planes through the join info start and end points, and along its
 * height with planes from its extreme points. It passes those bounds to the overridden horizontal
 * and vertical generators and concatenates their results.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.GeometryUtils;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.BeamWithDivisionProfile;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.Utilities;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    /// <summary>
    /// Overrides the base's curve generators. Its own fields repeat the host, its document and the
    /// opening profile curves that are also passed to the base constructor.
    /// </summary>
    public class PartSplitByBeamsOneGo : PartDividingAttachToStuds
    {
        private readonly Document _doc;
        readonly FramingHost _frameHost;
        /// <summary>
        /// The constructor replaces this empty list with the caller's list, so a null argument
        /// makes the AddRange in GenerateDivisionCurves throw.
        /// </summary>
        readonly List<SplittingCurve> _openingProfileSplitCurves = new List<SplittingCurve>();

        public PartSplitByBeamsOneGo(SplitLinesGenerator splitLinesGenerator, FramingHost frameHost,
            List<SplitByFrame> splitByFrames, PartOrSheathingConfiguration sheathingConfig,
            PartJoinInfo partJoinInfo, List<SplittingCurve> openingProfileSplitCurves, PartSplitter.SplitPriorityMode splitPriority)
            : base(splitLinesGenerator, frameHost, splitByFrames, sheathingConfig, partJoinInfo, openingProfileSplitCurves, splitPriority)
        {
            _frameHost = frameHost;
            _doc = frameHost.Document;
            _openingProfileSplitCurves = openingProfileSplitCurves;
        }

        public override List<SplittingCurve> GenerateDivisionCurves(Part part)
        {
            // Both planes share the left-to-right normal and pass through the part's start and end
            // points, so they bound the part across its width; horizontal lines are taken between
            // them.
            TwoBoundingPlanes partWidthBP = new TwoBoundingPlanes
            {
                Plane1 = PlaneUtils.NewPlane(this.GetLeftToRightDirection(), this.partJoinInfo.PartStartPoint),
                Plane2 = PlaneUtils.NewPlane(this.GetLeftToRightDirection(), this.partJoinInfo.PartEndPoint),

                Plane1IsBottomOfOriginal = true,
                Plane2IsTopOfOriginal = true,
            };


            List<SplittingCurve> shortHorizontalSplitsRemoved;
            var horizontalSplitLines = this.GenerateHorizontalSplitLines(part, partWidthBP, out shortHorizontalSplitsRemoved);

            // The part's extreme points along bottom-to-top give a height bounding pair.
            // FirstOrDefault takes the first pair, or null if none is returned, and
            // SplitVertically draws its lines between these bounds.
            ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part, FrameV.BottomToTop, FrameV.Normal, FrameV.BottomToTop, out var partBottom, out var partTop);
            var partHiegth1BP = PartSplitCalculationUtils.GetBoundingPlanes(partBottom, partTop, FrameV.BottomToTop,
                new List<Curve>()).FirstOrDefault();

            var divisionCurves = new List<SplittingCurve>();
            divisionCurves.AddRange(horizontalSplitLines);

            if (this.AddJoinedOpeningTopBottomLines)
            {
                divisionCurves.AddRange(this.CreateJoinedOpeningsHorizontalSplitLines());
            }
            divisionCurves.AddRange(this.SplitVertically(part, partHiegth1BP));
            divisionCurves.AddRange(this._openingProfileSplitCurves);

            // The null-conditional check skips this block both when there is no smart walls
            // integration and when split-parameter priority is off.
            if (this._smartWallsIntegration?.IsGenerateDivisionsBySplitParameterByPriorityEnabled() == true)
            {
                var intersector = new PartPofileIntersector(part, this._frameHost.Fv);
                // For an unsloped frame the distance stays -1. Otherwise it is tan(slope) times
                // part thickness; for example, a slope whose tangent is 0.5 on a 0.1 thick part
                // gives 0.05.
                double slopedFrameAdditionalLengthenDistance = -1;
                var slope = _frameHost.GetFrameHostSlope();
                if (!slope.IsZero())
                {
                    slopedFrameAdditionalLengthenDistance = slope.SafeTan() * part.GetPartThickness();
                }

                // Flattens every beam of every frame in _splitByFrames and keeps only those whose
                // SplitPart parameter reads true.
                var framesWithSplitParameters = this._splitByFrames
                    .SelectMany(frame => frame.Frame
                    .GetAllFrameBeams(this._doc)
                    .Where(b => b.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.SplitPart)));


                // A beam that yields no curve against the part profile returns null and is
                // dropped.
                var splittingCurvesByIntersections = framesWithSplitParameters
                    .Select(x => intersector.GetSplitingCurve(x, slopedFrameAdditionalLengthenDistance))
                    .Where(x => x != null).ToList();

                divisionCurves.AddRange(splittingCurvesByIntersections);
            }

            return divisionCurves;
        }

        /// <summary>
        /// Adds vertical lines to the inherited vertical list in this order: start line,
        /// opening-side splits, end line, then smart walls lines. The start and end come from the
        /// part's extreme points along the direction given by GetDirection.
        /// </summary>
        protected override List<SplittingCurve> SplitVertically(Part part, TwoBoundingPlanes bp)
        {
            GetDirection(out var _, out var direction);
            ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part, direction, FrameV.Normal, FrameV.BottomToTop, out var elementStart, out var elementEnd);

            XYZ start = elementStart;
            XYZ end = elementEnd;

            if (this.sheathingLayout.SpecialStartEndSplitLines)
            {
                AddVerticalDivisionLine(new SplittingCurve(bp.GetLineBetweenBounds(start)));
            }

            if (this.sheathingLayout.SplitVerticalyNearOpeningType.IsSplitRequired())
            {
                this.AddSplitsOnOpeningSide(bp, start, end, direction);
            }

            if (this.sheathingLayout.SpecialStartEndSplitLinesEnd)
            {
                AddVerticalDivisionLine(new SplittingCurve(bp.GetLineBetweenBounds(end)));
            }

            // When smart walls splitting is set to run after frame splitting, it is skipped here;
            // PartSplitTwoRoundsByPriority checks the same flag after its rounds.
            if (!this._smartWallsIntegration.Settings.SplitBySmartWallsLogicAfterFrameFinishedSplitting)
            {
                var splitCurves = this._smartWallsIntegration.SplitBySmartWallsSettingsByPriorityMode(part, elementStart, bp);
                // Tag "1" places these curves in the vertical group that
                // PartSplitTwoRoundsByPriority applies after the "0" lines.
                splitCurves.ForEach(splitCurve => splitCurve.Tag = "1");
                splitCurves.ForEach(this.AddVerticalDivisionLine);
            }
            // Returns the list that AddVerticalDivisionLine fills, not a new copy.
            return this._verticalDivisionCurves;
        }

        /// <summary>
        /// Overrides regular behavior to accomodate for layered split
        /// seperates horizontal split lines inside original sheathing element + aditional horizontal openings
        /// </summary>
        protected override List<SplittingCurve> GenerateHorizontalSplitLines(Part part, TwoBoundingPlanes bpWidth,
out List<SplittingCurve> shortHorizontalSplits, bool addHorizontalOpeningSplitLines = true)
        {
            // Nothing is reported as removed, so the out list is always empty.
            shortHorizontalSplits = new List<SplittingCurve>();
            var horizontalSplitLines = GenereateHorizontalSplitLinesBySplitParameter(part, bpWidth, FrameV,
                this.sheathingLayout.SpecialStartEndSplitLines,
                this.sheathingLayout.SpecialStartEndSplitLinesEnd);

            // Opening lines follow the bottom and top lines in the returned list.
            horizontalSplitLines.AddRange(this.GenerateHorizontalOpeningSplitLines());

            return horizontalSplitLines;
        }

        /// <summary>
        /// Returns at most two lines, tagged "HoriznotalSplit", at the part's bottom and top
        /// extremes along frameVectors.BottomToTop, each controlled by its flag. The list is empty
        /// when split-parameter priority is off or the integration is null. Any exception is
        /// swallowed and yields whatever was added before it.
        /// </summary>
        private List<SplittingCurve> GenereateHorizontalSplitLinesBySplitParameter(Part part, TwoBoundingPlanes bp,
            FrameVectorBase frameVectors, bool addFirstSplitLine, bool addLastSplitLine)
        {
            var results = new List<SplittingCurve>();
            try
            {
                if (this._smartWallsIntegration?.IsGenerateDivisionsBySplitParameterByPriorityEnabled() == true)
                {
                    var direction = frameVectors.BottomToTop;
                    ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part, direction, frameVectors.Normal, direction, out var elementStart, out var elementEnd);

                    var firstLine = bp.GetLineBetweenBounds(elementStart);

                    if (addFirstSplitLine)
                    {
                        results.Add(new SplittingCurve(firstLine, "HoriznotalSplit"));
                    }

                    if (addLastSplitLine)
                    {
                        results.Add(new SplittingCurve(bp.GetLineBetweenBounds(elementEnd), "HoriznotalSplit"));
                    }
                }
            }
            catch
            {

            }

            return results;
        }

    }
}
