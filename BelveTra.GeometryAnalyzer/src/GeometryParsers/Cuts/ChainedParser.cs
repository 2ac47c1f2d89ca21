/*
 * Runs one cut parser in a chain of parsers for a beam and its cut info. If `Predicate` accepts
 * the input, `CutParser` computes the cuts. If nothing comes back, the same input goes to `Next`,
 * so the first parser in the chain that yields cuts wins.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    public class ChainedParser : IChainedCutParser
    {
        public Func<IParsedElement, CutInfo, bool> Predicate { get; set; } = null;
        public IChainedCutParser Next { get; set ;} = null;

        public ICutParser CutParser { get; set; } = null;

        public List<ICut> Calculate(IParsedElement beam, CutInfo cutInfo)
        {
            List<ICut> cutList = new List<ICut>();
            if (this.Predicate.Invoke(beam, cutInfo))
            {
                cutList = this.CutParser.Calculate(beam, cutInfo);
            }

            // The list starts empty, so a rejected predicate also falls through to `Next`; the
            // last link returns an empty list when nothing matched.
            if (CollectionUtils.IsNullOrEmptyIList(cutList) && this.Next != null)
            {
                cutList = this.Next.Calculate(beam, cutInfo);
            }

            return cutList;
        }
    }
}
