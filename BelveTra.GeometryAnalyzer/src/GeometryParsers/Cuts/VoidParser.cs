/*
 * A chain link whose Calculate returns a new empty list for any input, so it adds no cuts itself.
 * Its static VoidPredicate accepts every element and cutout.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    public class VoidParser : IChainedCutParser
    {
        public Func<IParsedElement, CutInfo, bool> Predicate { get; set; }
        public IChainedCutParser Next { get; set; }
        public ICutParser CutParser { get; set; }

        public List<ICut> Calculate(IParsedElement beam, CutInfo cutInfo)
        {
            return new List<ICut>();
        }

        /// <summary>
        /// The signature matches Predicate, so this method can be assigned to it.
        /// </summary>
        public static bool VoidPredicate(IParsedElement beam, CutInfo cutInfo)
        {
            return true;
        }
    }
}
