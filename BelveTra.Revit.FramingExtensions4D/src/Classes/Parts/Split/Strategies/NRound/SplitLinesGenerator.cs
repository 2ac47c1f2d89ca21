/*
 * Builds splitting curves for a single part from beam segment lines, asking a
 * PartProfileIntersectorForNRounds, built from that part and its frame vectors, for one curve per
 * segment. The resulting list can then be passed through Generate together with a pair of bounding
 * planes.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;

/// <summary>
/// Provides not intersecting and not parallel to the part profile with inner profiles split curves.
/// </summary>
public class SplitLinesGenerator
{
    /// <summary>
    /// Created once in the constructor for the given part, so an instance serves only that part.
    /// </summary>
    PartProfileIntersectorForNRounds _intersector;

    public SplitLinesGenerator(Part part, FrameVectorBase fv)
    {
        _intersector = new PartProfileIntersectorForNRounds(part, fv);
    }

    /// <summary>
    /// Produces one curve per segment in input order, each requested from the intersector with an
    /// empty tag. If a call throws, the curves built before it are returned.
    /// </summary>
    public List<SplittingCurve> GenerateLengthenIfIntersectsOuterProfile(List<LineBeamAndSegmentUID> beamsWithSplitParameter)
    {
        List<SplittingCurve> result = new List<SplittingCurve>();
        try
        {
            foreach (var segmentUID in beamsWithSplitParameter)
            {
                result.Add(_intersector.GetSplitingCurve(segmentUID.SegmentLine, string.Empty));
            }
        }
        catch
        {
        }

        return result;
    }

    public List<SplittingCurve> Generate(TwoBoundingPlanes bp, List<SplittingCurve> splittingCurvesWithLengthenedIfIntersectsOuterProfile)
    {
        List<SplittingCurve> result = new List<SplittingCurve>();
        foreach (var splitCurve in splittingCurvesWithLengthenedIfIntersectsOuterProfile)
        {
            if (bp.IsLineIntersectingBoundsOrIsEqualToBounds(splitCurve.SplitCurve as Line))
            {
                result.Add(splitCurve);
            }
            else
            {
                result.Add(splitCurve);
            }
        }

        return result;
    }
}
