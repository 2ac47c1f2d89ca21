/*
 * Chooses a position-vector calculator for an element by testing predicate and calculator pairs in
 * list order and returning the calculator of the first match, with BeamPositionVectorsCalculator
 * as the fallback.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class PositionVectorsCalculatorsProvider : IValueProvider<Element, IPositionVectorsCalculator>
    {
        private List<Tuple<Func<Element, bool>, IPositionVectorsCalculator>> _positionVectorsParsers = new List<Tuple<Func<Element, bool>, IPositionVectorsCalculator>>();

        /// <summary>
        /// A null list throws ArgumentNullException; the list is kept by reference, so later
        /// changes to it by the caller change the lookup.
        /// </summary>
        public PositionVectorsCalculatorsProvider(List<Tuple<Func<Element, bool>, IPositionVectorsCalculator>> positionVectorsParsers)
        {
            if (positionVectorsParsers == null)
            {
                throw new ArgumentNullException();
            }

            _positionVectorsParsers = positionVectorsParsers;
        }


        public IPositionVectorsCalculator Provide(Element item)
        {
            Tuple<Func<Element, bool>, IPositionVectorsCalculator> parser = _positionVectorsParsers.Find(x => x.Item1(item));

            if (parser != null)
            {
                return parser.Item2;
            }

            // Reached when no predicate matched, including when the list is empty; a new beam
            // calculator is made on each such call.
            return new BeamPositionVectorsCalculator();
        }
    }
}
