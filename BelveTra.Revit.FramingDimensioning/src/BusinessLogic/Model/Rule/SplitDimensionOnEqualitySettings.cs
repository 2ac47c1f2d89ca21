/*
 * Splits Revit dimensions whose segments repeat the same value into several dimensions: one per
 * run of equal segments that is long enough, plus one for the references of shorter runs.
 * GetEqualSegments turns a dimension into runs of references. SplitByEquality recreates each
 * qualifying run along the original dimension line with the original type, inside one
 * subtransaction per dimension. If HasMinusSegments is true for any new dimension, that
 * dimension's work is rolled back and the original stays; otherwise the original is deleted.
 * Errors per dimension are swallowed and the new dimensions are returned.
 */
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class OpeningSettings
    {
        public OpeningSettings()
        {
            IncludeOpenings = true;
            BaseOffset = 1.5;
        }
        public double BaseOffset { get; set; }
        public bool IncludeOpenings { get; set; }
    }

    public class SplitDimensionOnEqualitySettings
    {
        public bool SplitDimensionsOnEquality { get; set; }
        public bool UseEqualityFormula { get; set; }
        /// <summary>
        /// A run must span at least this many segments, that is, contain one more reference than
        /// this, to get its own dimension; the default 2 needs three references.
        /// </summary>
        public int MinimumNumberOfEqualSegmentsToSplit { get; set; } = 2;

        /// <summary>
        /// Each input dimension is handled on its own: the inner try plus the empty outer catch
        /// means a failure on one dimension skips it and moves on to the next.
        /// </summary>
        public static List<Dimension> SplitByEquality(List<Dimension> dims, View v, SplitDimensionOnEqualitySettings settings)
        {
            var results = new List<Dimension>();

            try
            {
                foreach(var dim in dims)
                {
                    try
                    {
                        DimensionType dimT = dim.DimensionType;
                        // Dimensions with too few segments are left untouched and are not part of
                        // the result.
                        if (dim?.Segments == null || dim.NumberOfSegments < 2 || (dim.NumberOfSegments < settings.MinimumNumberOfEqualSegmentsToSplit)) continue;
                        // Marks where this dimension's new results begin, so every rollback path
                        // removes exactly what it added.
                        int resultsStart = results.Count;
                        SubTransaction trans = SubTransactionUtilities.Start(v.Document);
                        try
                        {
                            var equalRuns = GetEqualSegments(dim);
                            // Size - 1 is a run's segment count, since n references bound n - 1
                            // segments. If no run reaches the minimum, the dimension is kept as
                            // is.
                            if (!equalRuns.Any(x => x.Size - 1 >= settings.MinimumNumberOfEqualSegmentsToSplit)) continue;
                            var failedByOpenings = false;
                            var dimensionLine = dim.Curve as Line;
                            // heldBackRefs gathers the references of short runs. usedreferences,
                            // compared through stable representations, stops a reference from
                            // being added twice, because consecutive runs share their boundary
                            // reference.
                            ReferenceArray heldBackRefs = new ReferenceArray();
                            List<Reference> usedreferences = new List<Reference>();

                            // Example with minimum 2 and runs of 2, 2 and 4 references: the first
                            // two runs are held back as three distinct references, the third
                            // becomes its own dimension, and then the three held-back references
                            // are dimensioned together.
                            foreach (var equalRun in equalRuns)
                            {
                                if (equalRun.Size - 1 < settings.MinimumNumberOfEqualSegmentsToSplit)
                                {
                                    foreach (var element in equalRun)
                                    {
                                        var r = (Reference)element;
                                        if (!usedreferences.Any(x => x.ConvertToStableRepresentation(v.Document) == r.ConvertToStableRepresentation(v.Document)))
                                        {
                                            heldBackRefs.Append(r);
                                            usedreferences.Add(r);
                                        }
                                    }
                                    continue;
                                }
                                // When the original has no DimensionType, the overload without a
                                // type argument is used; otherwise the two branches do the same
                                // work.
                                if (dimT != null)
                                {
                                    var d = v.Document.Create.NewDimension(v, dimensionLine, equalRun, dimT);
                                    // A new dimension for which HasMinusSegments is true marks the
                                    // whole original as failed and leaves the loop.
                                    if (d.HasMinusSegments())
                                    {
                                        failedByOpenings = true;
                                        break;
                                    }
                                    if (d != null && dim.NumberOfSegments >= settings.MinimumNumberOfEqualSegmentsToSplit)
                                    {
                                        results.Add(d);
                                        if (DimensionUtilities.AreDimesionSegmentsEqual(d))
                                        {
                                            ParameterUtilsAc.SetParameterValue(d, (BuiltInParameter)(-1004514), 2);
                                        }
                                    }
                                }
                                else
                                {
                                    var d = v.Document.Create.NewDimension(v, dimensionLine, equalRun);
                                    if (d.HasMinusSegments())
                                    {
                                        failedByOpenings = true;
                                        break;
                                    }
                                    if (d != null && dim.NumberOfSegments >= settings.MinimumNumberOfEqualSegmentsToSplit)
                                    {
                                        results.Add(d);
                                        if (DimensionUtilities.AreDimesionSegmentsEqual(d))
                                        {
                                            ParameterUtilsAc.SetParameterValue(d, (BuiltInParameter)(-1004514), 2);
                                        }
                                    }
                                }
                                // Held-back references are flushed only after a long run is
                                // created, and only when at least two exist, since one reference
                                // cannot make a dimension.
                                if (heldBackRefs.Size > 1)
                                {
                                    try
                                    {
                                        if (dimT != null)
                                        {
                                            var dd = v.Document.Create.NewDimension(v, dimensionLine, heldBackRefs, dimT);
                                            if (dd.HasMinusSegments())
                                            {
                                                failedByOpenings = true;
                                                break;
                                            }
                                            if (dd != null) results.Add(dd);
                                        }
                                        else
                                        {
                                            var dd = v.Document.Create.NewDimension(v, dimensionLine, heldBackRefs);
                                            if (dd.HasMinusSegments())
                                            {
                                                failedByOpenings = true;
                                                break;
                                            }
                                            if (dd != null) results.Add(dd);
                                        }
                                    }
                                    catch { }
                                    // The reset happens even when creating the held-back dimension
                                    // threw, so those references are not carried to the next
                                    // flush.
                                    heldBackRefs = new ReferenceArray();
                                    usedreferences = new List<Reference>();
                                }
                            }

                            // On failure the subtransaction is rolled back and this dimension's
                            // entries are removed from results, leaving the original in place.
                            if (failedByOpenings)
                            {
                                SubTransactionUtilities.RollBack(trans);
                                results.RemoveRange(resultsStart, results.Count - resultsStart);
                                continue;
                            }

                            // Short runs after the last long run are still pending here and get
                            // one final dimension.
                            if (heldBackRefs.Size > 1)
                            {
                                Dimension dx = null;
                                try
                                {
                                    if (dimT == null)
                                        dx = v.Document.Create.NewDimension(v, dimensionLine, heldBackRefs);
                                    else
                                        dx = v.Document.Create.NewDimension(v, dimensionLine, heldBackRefs, dimT);
                                }
                                catch
                                {

                                }
                                if (dx.HasMinusSegments())
                                {
                                    failedByOpenings = true;
                                }
                                else
                                {
                                    if (dx != null) results.Add(dx);
                                }
                            }
                            if (failedByOpenings)
                            {
                                SubTransactionUtilities.RollBack(trans);
                                results.RemoveRange(resultsStart, results.Count - resultsStart);
                                continue;
                            }
                            // The original is deleted only after every replacement was created
                            // without a HasMinusSegments failure.
                            DocumentUtils.DeleteElement(dim);
                        }
                        catch
                        {
                            // Any exception undoes this dimension's changes and results before it
                            // is rethrown to the per-dimension catch, which swallows it.
                            SubTransactionUtilities.RollBack(trans);
                            results.RemoveRange(resultsStart, results.Count - resultsStart);
                            throw;
                        }
                        finally
                        {
                            SubTransactionUtilities.Commit(trans);
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return results;
        }

        /// <summary>
        /// Groups a dimension's references into runs of consecutive equal segments. The reference
        /// where the value changes ends one run and starts the next, so neighbouring runs share it.
        /// For example, segments 10, 10, 20 with references R0 to R3, the third segment being the
        /// last nonzero one, give the runs R0, R1, R2 and R2, R3.
        /// </summary>
        public static List<ReferenceArray> GetEqualSegments(Dimension dim)
        {
            var resultsReferences = new List<ReferenceArray>();
            // -1 means no run value is set yet. While it holds, each reference is appended, and
            // leading zero-length segments keep it unset.
            double runValue = -1;
            ReferenceArray runRefs = new ReferenceArray();
            // The loop visits segment indices only, so the closing reference at i + 1 is added,
            // and the final run emitted, when the last nonzero segment is reached.
            int lastNotZero = DimensionUtilities.GetLastIndexOfNonZeroSegment(dim);
            for (int i = 0; i < dim.Segments.Size; i++)
            {
                var segment = dim.Segments[i];
                if (runValue == -1)
                {
                    if (!segment.Value.Value.IsDoublesEqual(0.0)) { runValue = segment.Value.Value; }
                    runRefs.Append(dim.References[i]);
                }
                else
                {
                    // A zero segment adds no reference to the run.
                    if (!segment.Value.Value.IsDoublesEqual(0.0)) { runRefs.Append(dim.References[i]); }
                    if (!segment.Value.Value.IsDoublesEqual(runValue))
                    {
                        runValue = segment.Value.Value;
                        resultsReferences.Add(runRefs);
                        runRefs = new ReferenceArray();
                        if (!segment.Value.Value.IsDoublesEqual(0.0)) { runRefs.Append(dim.References[i]); }
                    }
                    if (i == lastNotZero)
                    {
                        runRefs.Append(dim.References[i + 1]);
                        if (!segment.Value.Value.IsDoublesEqual(0.0)) { resultsReferences.Add(runRefs); }
                    }
                }
            }
            return resultsReferences;
        }

        public SplitDimensionOnEqualitySettings()
        {
        }
    }
}
