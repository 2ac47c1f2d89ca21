/*
 * Merges the solids that an element yields into a single solid. The caller supplies the extraction
 * function. Both classes call it, remove solids without positive volume, and fold the rest
 * together with Boolean union, returning a list that holds one solid or none. JoinedSolidExtractor
 * sorts by volume first and skips unions that throw, while JoinedSolidExtractorIFC keeps the
 * extractor's order, compares absolute volume and lets a failing union propagate.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class JoinedSolidExtractor : ISolidExtractor
    {
        public List<Solid> Get(Element e, Transform t, Func<Element, Transform, List<Solid>> solidExtractor)
        {
            var result = new List<Solid>();
            if (e != null && solidExtractor != null)
            {
                var solids = solidExtractor(e, t);
                if (!CollectionUtils.IsNullOrEmptyIList(solids))
                {
                    // Solids with zero or negative volume are removed, so the list can become
                    // empty and is checked again.
                    solids?.RemoveAll(x => DoubleUtilities.IsLessOrEqual(x.Volume, 0));
                    if (!CollectionUtils.IsNullOrEmptyIList(solids))
                    {
                        // Sorting largest first makes the largest solid the base of the union. For
                        // example, volumes 2, 5 and 1 are united in the order 5, 2, 1.
                        solids = solids.OrderByDescending(s => s.Volume).ToList();
                        var finalSolid = solids[0];
                        for (int i = 1; i < solids.Count; i++)
                        {
                            try
                            {
                                // If a union throws, that solid is left out and finalSolid keeps
                                // the result built so far.
                                finalSolid = BooleanOperationsUtils.ExecuteBooleanOperation(finalSolid, solids[i], BooleanOperationsType.Union);
                            }
                            catch
                            {
                            }
                        }
                        result.Add(finalSolid);
                    }
                }
            }
            return result;
        }
    }
    public class JoinedSolidExtractorIFC : ISolidExtractor
    {
        public List<Solid> Get(Element e, Transform t, Func<Element, Transform, List<Solid>> solidExtractor)
        {
            var result = new List<Solid>();
            if (e != null && solidExtractor != null)
            {
                var solids = solidExtractor(e, t);
                if (!CollectionUtils.IsNullOrEmptyIList(solids))
                {
                    // The absolute volume is compared, so a solid with negative volume is kept
                    // here while JoinedSolidExtractor drops it.
                    solids?.RemoveAll(x => DoubleUtilities.IsLessOrEqual(System.Math.Abs(x.Volume), 0));
                    if (solids.Count > 0)
                    {
                        var finalSolid = solids[0];
                        for (int i = 1; i < solids.Count; i++)
                        {
                            // There is no try here, so an exception from any union ends Get
                            // without returning a result.
                            finalSolid = BooleanOperationsUtils.ExecuteBooleanOperation(finalSolid, solids[i], BooleanOperationsType.Union);
                        }
                        result.Add(finalSolid);
                    }
                }
            }
            return result;
        }
    }
}
