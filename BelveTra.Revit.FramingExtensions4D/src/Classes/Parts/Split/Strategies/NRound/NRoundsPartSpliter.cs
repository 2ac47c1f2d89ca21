/*
 * Splits a part in rounds: each round keeps the split curves that cross the current part,
 * preferring those parallel to the frame's left-to-right vector (horizontal) or the rest
 * (vertical), divides the part and applies that direction's gap and division profile. Sub-parts of
 * a round with crossing curves are split again against the full curve list. Otherwise, curves the
 * checker reports as meeting the part in one point, plus inner loop curves when needed, give one
 * final division. SplitNRounds gathers inner loop curves into shared state, lengthens all curves,
 * runs the recursion and finishes the original part. A division yielding no sub-parts is retried
 * once with the opposite priority.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Utilities.ErrorLogUtils;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;

/// <summary>
/// Provides method for splitting part by segments.
/// </summary>
public class NRoundsPartSpliter
{
    /// <summary>
    /// Performs each single division of a part along a list of curves. It is built from the framing
    /// host in the constructor.
    /// </summary>
    private readonly IPartSplitter _singlePartSplitter;
    /// <summary>
    /// Reassigned at the start of every Split call, and nested Split calls overwrite it. It must
    /// therefore be set before any curve selection in that call, so that crossing tests refer to
    /// the part being divided.
    /// </summary>
    IIntersectionCheck _intersectionChecker;
    private Action<List<Part>> _onSplitedPartsCreated;
    /// <summary>
    /// Frame vectors used to read the part profile and to sort curves into horizontal (parallel to
    /// LeftToRight in either sense) and vertical.
    /// </summary>
    private readonly FrameVectorBase _fv;
    private readonly XYZ _starToEndDirection;
    private readonly PartConnectionSettings _startConnectionSettings;
    private readonly PartConnectionSettings _endConnectionSettings;
    private readonly PartJoinInfo _partJoinInfo;
    /// <summary>
    /// Tag given to the splitting curves built from the part's inner loops.
    /// </summary>
    private readonly string _innerLoopCurveTag = "InnerLoopCurve";
    private SheathingLayout _sheathingLayout;
    private SplitPartPriorityMode _priorityMode = SplitPartPriorityMode.PrioritizeVertical;
    /// <summary>
    /// Inner loop curves of the part passed to SplitNRounds. They are appended with AddRange and
    /// never cleared in this class, so a second call on the same instance adds to the curves of the
    /// first.
    /// </summary>
    List<Curve> _partInnerLoopsCurves = new List<Curve>();

    /// <summary>
    /// Base priority for every round. It is horizontal unless SplitNRounds receives VerticaFirst.
    /// </summary>
    SplitPartPriorityMode _splitPartPriorityMode = SplitPartPriorityMode.PrioritizeHorizontal;

    /// <summary>
    /// The connection settings, join info and direction are used only by
    /// MostParentPartFinishedSplitting. The layout decides, per direction, whether a division
    /// profile exists and which gap and profile are applied.
    /// </summary>
    public NRoundsPartSpliter(FramingHost frameHost, PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings, PartJoinInfo partJoinInfo, XYZ starToEndDirection, SheathingLayout sheathingLayout)
    {
        _singlePartSplitter = new SinglePartSplitter(frameHost);
        _fv = frameHost.Fv;
        _startConnectionSettings = startConnectionSettings;
        _endConnectionSettings = endConnectionSettings;
        _partJoinInfo = partJoinInfo;
        _starToEndDirection = starToEndDirection;
        _sheathingLayout = sheathingLayout;
    }

    public void SplitNRounds(Part part, List<SplittingCurve> splitCurves, PartSplitter.SplitPriorityMode splitPriority)
    {
        // Only the inner loops are kept; the returned outer profile is not used here.
        PartAnalyzer.GetPartProfile(part, _fv, out List<List<Curve>> innerLoops);

        innerLoops.ForEach(partInnerLoop => _partInnerLoopsCurves.AddRange(partInnerLoop));

        // Any other mode keeps the horizontal default. Nothing in this class sets the field back
        // to horizontal once it is vertical.
        if (splitPriority == PartSplitter.SplitPriorityMode.VerticaFirst)
        {
            _splitPartPriorityMode = SplitPartPriorityMode.PrioritizeVertical;
        }

        // Each curve is passed through CurveUtils.LenthenCurve with 0.03 at both ends and stored
        // back on the caller's SplittingCurve objects before any round runs.
        splitCurves.ForEach(sc => sc.SplitCurve = CurveUtils.LenthenCurve(sc.SplitCurve, 0.03, 0.03));
        Split(part, splitCurves);

        // Runs once, on the original part, after the whole recursion has returned.
        MostParentPartFinishedSplitting(part);
    }

    private void Split(Part part, List<SplittingCurve> allSplitCurves)
    {
        try
        {
            // A fresh checker for this part, which tests curves against its profile including its
            // inner profiles.
            _intersectionChecker = new PartProfileWithInnerProfilesIntersector(part, _fv);

            // appliedPriorityMode reports the direction the returned curves belong to, or Invalid
            // when no curve crosses in either direction.
            var splitCurvesCrossingPartTotaly = GetSplitCurvesForThisRound(allSplitCurves, _splitPartPriorityMode, out SplitPartPriorityMode appliedPriorityMode);

            if (splitCurvesCrossingPartTotaly.Any())
            {
                // When the layout has no division symbol for the applied direction, the part's
                // inner loop curves are added to this round's curves.
                if (!HasProfile(appliedPriorityMode))
                {
                    _partInnerLoopsCurves.ForEach(x => splitCurvesCrossingPartTotaly.Add(new SplittingCurve(x, _innerLoopCurveTag, false, true)));
                }

                // Lengthen is applied after the inner loop curves are added, so those curves
                // (flagged as inner) keep their length.
                Lengthen(ref splitCurvesCrossingPartTotaly);

                PartMaker dividedPartMaker = _singlePartSplitter.Split(part, splitCurvesCrossingPartTotaly);
                PostSplit(dividedPartMaker, appliedPriorityMode);

                // An empty result means the division produced no sub-parts, which triggers one
                // retry.
                var dividedParts = PartUtilities.GetAllParts(part);
                if (dividedParts.Count == 0 && splitCurvesCrossingPartTotaly.Count > 0)
                {
                    // The retry uses the opposite of the base priority, not of the applied one.
                    // Example: base horizontal and only vertical curves cross, so the first pass
                    // already applied vertical. The retry requests vertical and selects the same
                    // curves again.
                    splitCurvesCrossingPartTotaly = GetSplitCurvesForThisRound(allSplitCurves, GetOtherPriorityMode(_splitPartPriorityMode), out appliedPriorityMode);
                    if (splitCurvesCrossingPartTotaly.Any())
                    {
                        Lengthen(ref splitCurvesCrossingPartTotaly);
                        dividedPartMaker = _singlePartSplitter.Split(part, splitCurvesCrossingPartTotaly);
                        PostSplit(dividedPartMaker, appliedPriorityMode);
                        dividedParts = PartUtilities.GetAllParts(part);
                    }
                }

                // Every sub-part is split again against the full curve list. Recursion continues
                // only through this branch.
                foreach (Part ps in dividedParts)
                {
                    Split(ps, allSplitCurves);
                }
            }
            else
            {
                // Here no curve crosses the part, so appliedPriorityMode is Invalid. The cast
                // holds because the checker was created as PartProfileWithInnerProfilesIntersector
                // above.
                var splitCurveIntersectsOnePoint = (_intersectionChecker as PartProfileWithInnerProfilesIntersector).IntersectsInOnePoint(splitCurvesCrossingPartTotaly, allSplitCurves);
                splitCurvesCrossingPartTotaly.AddRange(splitCurveIntersectsOnePoint);

                // With Invalid, HasProfile checks the horizontal division symbol, and PostSplit
                // below applies the horizontal gap and profile.
                if (!HasProfile(appliedPriorityMode))
                {
                    _partInnerLoopsCurves.ForEach(x => splitCurvesCrossingPartTotaly.Add(new SplittingCurve(x, _innerLoopCurveTag, false, true)));
                }

                Lengthen(ref splitCurvesCrossingPartTotaly);

                // Tested after the inner loop curves are added. A part with inner loops and no
                // horizontal symbol is therefore divided by those loops alone when no other curve
                // reaches it.
                if (splitCurvesCrossingPartTotaly.Any())
                {
                    var dividedPartMaker = _singlePartSplitter.Split(part, splitCurvesCrossingPartTotaly);
                    PostSplit(dividedPartMaker, appliedPriorityMode);
                    var dividedParts = PartUtilities.GetAllParts(part);

                    if (dividedParts.Count == 0 && splitCurvesCrossingPartTotaly.Count > 0)
                    {
                        splitCurvesCrossingPartTotaly = GetSplitCurvesForThisRound(allSplitCurves, GetOtherPriorityMode(_splitPartPriorityMode), out appliedPriorityMode);
                        if (splitCurvesCrossingPartTotaly.Any())
                        {
                            Lengthen(ref splitCurvesCrossingPartTotaly);
                            dividedPartMaker = _singlePartSplitter.Split(part, splitCurvesCrossingPartTotaly);
                            PostSplit(dividedPartMaker, appliedPriorityMode);
                            dividedParts = PartUtilities.GetAllParts(part);
                        }
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Each entry not flagged IsInnerSplittingCurve is replaced by a new SplittingCurve built from
    /// it, which is then lengthened by 1 at both ends. The shared entry's SplitCurve is not set
    /// directly.
    /// </summary>
    private void Lengthen(ref List<SplittingCurve> splitCurvesCrossingPartTotaly)
    {
        for (int i = 0; i < splitCurvesCrossingPartTotaly.Count; i++)
        {
            if (splitCurvesCrossingPartTotaly[i].IsInnerSplittingCurve)
            {
                continue;
            }
            else
            {
                splitCurvesCrossingPartTotaly[i] = new SplittingCurve(splitCurvesCrossingPartTotaly[i]);
                splitCurvesCrossingPartTotaly[i].SplitCurve = CurveUtils.LenthenCurve(splitCurvesCrossingPartTotaly[i].SplitCurve, 1d, 1d);
            }
        }
    }

    /// <summary>
    /// Maps vertical to horizontal, and any other value, including Invalid, to vertical.
    /// </summary>
    private SplitPartPriorityMode GetOtherPriorityMode(SplitPartPriorityMode splitPartPriorityMode)
    {
        if (splitPartPriorityMode == SplitPartPriorityMode.PrioritizeVertical)
        {
            return SplitPartPriorityMode.PrioritizeHorizontal;
        }
        return SplitPartPriorityMode.PrioritizeVertical;
    }

    /// <summary>
    /// Keeps the curves the checker reports as intersecting the part, then those of the requested
    /// direction, falling back to the other direction when none match. Example: request horizontal
    /// while only vertical curves intersect, and the method returns those vertical curves with
    /// PrioritizeVertical. If both directions are empty, it returns an empty list and Invalid.
    /// </summary>
    private List<SplittingCurve> GetSplitCurvesForThisRound(List<SplittingCurve> splitCurves, SplitPartPriorityMode priorityMode, out SplitPartPriorityMode appliedPriorityMode)
    {
        var splitCurvesForThisRound = splitCurves.FindAll(splitCurve => _intersectionChecker.Intersects(splitCurve.SplitCurve as Line));

        appliedPriorityMode = priorityMode;
        var result = GetSplitCurvesByPriority(priorityMode, splitCurvesForThisRound);
        if (!result.Any())
        {
            if (priorityMode == SplitPartPriorityMode.PrioritizeHorizontal)
            {
                appliedPriorityMode = SplitPartPriorityMode.PrioritizeVertical;
                result = GetSplitCurvesByPriority(SplitPartPriorityMode.PrioritizeVertical, splitCurvesForThisRound);
            }
            else
            {
                appliedPriorityMode = SplitPartPriorityMode.PrioritizeHorizontal;
                result = GetSplitCurvesByPriority(SplitPartPriorityMode.PrioritizeHorizontal, splitCurvesForThisRound);
            }
        }

        if (!result.Any())
        {
            appliedPriorityMode = SplitPartPriorityMode.Invalid;
        }

        return result;
    }

    /// <summary>
    /// Horizontal means the curve's direction equals the frame's LeftToRight in either sense. Every
    /// other curve, slanted ones included, counts as vertical.
    /// </summary>
    private List<SplittingCurve> GetSplitCurvesByPriority(SplitPartPriorityMode priorityMode, List<SplittingCurve> splitCurvesForThisRound)
    {
        if (priorityMode == SplitPartPriorityMode.PrioritizeHorizontal)
        {
            splitCurvesForThisRound = splitCurvesForThisRound.FindAll(x => VectorUtils.IsVectorsEqualAnySide(_fv.LeftToRight, VectorUtils.GetVectorOfCurve(x.SplitCurve)));
        }
        else
        {
            splitCurvesForThisRound = splitCurvesForThisRound.FindAll(x => !VectorUtils.IsVectorsEqualAnySide(_fv.LeftToRight, VectorUtils.GetVectorOfCurve(x.SplitCurve)));
        }

        return splitCurvesForThisRound;
    }

    /// <summary>
    /// SplitNRounds calls this itself at the end. It passes the original part with the stored
    /// direction, connection settings and join info to PartSplitter.SetBuildInPlaceForSplitterPart.
    /// </summary>
    public void MostParentPartFinishedSplitting(Part part)
    {
        PartSplitter.SetBuildInPlaceForSplitterPart(part, _starToEndDirection, _startConnectionSettings, _endConnectionSettings, _partJoinInfo);
    }

    private void SetGapsAndSplitProfiles(Part part)
    {
        try
        {
            var allPartsHavingGaps = PartUtilities.GetAllPartsHavingSplits(part);
            if (allPartsHavingGaps.Any())
            {
                var pm = part.PartMaker;
                pm = PartUtils.GetAssociatedPartMaker(part.Document, part.Id);

                if (pm != null)
                {
                    PartSplittingUtils.SetVerticalGapAndDivisionProfile(pm, _sheathingLayout);
                }
            }

            foreach (Part ps in allPartsHavingGaps)
            {
                var pm = ps.PartMaker;
                pm = PartUtils.GetAssociatedPartMaker(part.Document, ps.Id);

                if (pm != null)
                {
                    PartSplittingUtils.SetVerticalGapAndDivisionProfile(pm, _sheathingLayout);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Vertical gets the vertical gap and division profile. Every other mode, Invalid included,
    /// gets the horizontal one.
    /// </summary>
    public void PostSplit(PartMaker dividedPartMaker, SplitPartPriorityMode appliedPriorityMode)
    {
        if (appliedPriorityMode == SplitPartPriorityMode.PrioritizeVertical)
        {
            PartSplittingUtils.SetVerticalGapAndDivisionProfile(dividedPartMaker, _sheathingLayout);
        }
        else
        {
            PartSplittingUtils.SetHorizontalGapAndDivisionProfile(dividedPartMaker, _sheathingLayout);
        }
    }

    /// <summary>
    /// True when the layout returns a division symbol with a valid id for the direction. Horizontal
    /// and Invalid both check the horizontal symbol.
    /// </summary>
    public bool HasProfile(SplitPartPriorityMode appliedPriorityMode)
    {
        if (appliedPriorityMode == SplitPartPriorityMode.PrioritizeVertical)
        {
            var symbol = _sheathingLayout.GetVerticalDivisionSymbol();
            return symbol != null && symbol.Id != ElementId.InvalidElementId;
        }
        else
        {
            var symbol = _sheathingLayout.GetHorizontalDivisionSymbol();
            return symbol != null && symbol.Id != ElementId.InvalidElementId;
        }
    }
}
