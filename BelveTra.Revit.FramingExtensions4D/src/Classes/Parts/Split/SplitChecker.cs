/*
 * Filters and adjusts the curves used to split parts against pairs of bounding planes.
 * ProcessDivisionCurves looks at each curve that has an original line. It keeps every curve whose
 * original line matches that one, in either direction, and whose split line crosses a bound the
 * original crosses. It then resets the kept curves to their original line and appends the curves
 * that have no original. Helpers swallow exceptions, so callers get null, an unchanged list or
 * partly updated curves instead of an error.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.WorkshopDrawings.Model;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split
{
    public class SplitChecker
    {
        public List<SplittingCurve> ProcessDivisionCurves(List<SplittingCurve> divisionCurves, List<TwoBoundingPlanes> bounds)
        {
            List<SplittingCurve> result = new List<SplittingCurve>();

            foreach (SplittingCurve item in divisionCurves)
            {
                // Null means the curve has no original line or the bounds test threw; such curves
                // are handled only after the loop.
                IntersectedBoundsWithCurve intersectedBounds = GetTotayIntersectedBoundsByOriginalCurve(bounds, item);

                if (intersectedBounds != null)
                {
                    List<SplittingCurve> neededSplittings = divisionCurves.FindAll(x => Geometry.CurveUtils.IsCurvesEqualAnyDirection(x.OriginalCurve, intersectedBounds.OriginalCurve, 0.0001));
                    // If the original line crossed no bounds, Any is false for every candidate and
                    // nothing is added.
                    IEnumerable<SplittingCurve> newSplittings = neededSplittings.Where(x => intersectedBounds.IntersectedBounds.Any(bound => bound.IsLineIntersectingBoundsOrIsEqualToBounds(x.SplitCurve as Autodesk.Revit.DB.Line)));

                    result.AddRange(newSplittings);
                }
            }

            // Kept curves are reset to their original line, undoing any earlier change to
            // SplitCurve.
            result.ForEach(x => x.SplitCurve = x.OriginalCurve);
            result.AddRange(divisionCurves.Where(x => x.OriginalCurve == null));
            result = result.Distinct(new SplittingCurveComparer()).ToList();
            return result;
        }

        private IntersectedBoundsWithCurve GetTotayIntersectedBoundsByOriginalCurve(List<TwoBoundingPlanes> bounds, SplittingCurve divisionCurve)
        {
            try
            {
                if (divisionCurve.OriginalCurve != null)
                {
                    List<TwoBoundingPlanes> intersectedBounds = bounds.FindAll(x => x.IsLineIntersectingBoundsOrIsEqualToBounds(divisionCurve.OriginalCurve as Autodesk.Revit.DB.Line));
                    return new IntersectedBoundsWithCurve(divisionCurve.OriginalCurve, intersectedBounds);
                }
            }
            catch { }

            return null;
        }

        public void LengthenToFirstLastBound(TwoBoundingPlanes bpWidth, List<SplittingCurve> horizontalDivisionCurves)
        {
            try
            {
                // Each split curve is replaced by a line between the two bounds built from its
                // start point; an exception stops the loop, leaving earlier curves already
                // replaced.
                horizontalDivisionCurves.ForEach(x => x.SplitCurve = bpWidth.GetLineBetweenBounds(x.SplitCurve.GetEndPoint(0), false));
            }
            catch { }
        }

        public List<LineBeamAndSegmentUID> FirstRoundSplitFilterBeamsWithSplitParameter(List<LineBeamAndSegmentUID> beamsWithSplitParameter, TwoBoundingPlanes bp, PartSplitter.SplitPriorityMode splitPriority)
        {
            try
            {
                if (splitPriority == PartSplitter.SplitPriorityMode.HorizontalFirst)
                {
                    IEnumerable<LineBeamAndSegmentUID> filteredBeams = beamsWithSplitParameter.Where(x => bp.IsLineIntersectingBoundsOrIsEqualToBounds(x.SegmentLine));
                    return filteredBeams.ToList();
                }
            }
            catch { }

            // Any mode other than HorizontalFirst, or a failed test, returns the same list
            // instance unfiltered.
            return beamsWithSplitParameter;
        }
    }
}
