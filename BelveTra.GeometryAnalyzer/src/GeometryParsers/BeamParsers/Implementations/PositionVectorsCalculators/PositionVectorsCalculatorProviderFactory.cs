/*
 * Builds a provider that picks an IPositionVectorsCalculator for a Revit Element from four
 * predicate–calculator pairs: DirectShape instances, structural framing, a category matched by raw
 * id, and structural columns. Each Provide call creates new calculator instances and a new list.
 * Every predicate returns false for a null element, through the explicit null check or the
 * null-conditional chain.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;
using System.Collections.Generic;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators
{
    public class PositionVectorsCalculatorProviderFactory : IProvider<IValueProvider<Element, IPositionVectorsCalculator>>
    {
        public IValueProvider<Element, IPositionVectorsCalculator> Provide()
        {
            List<Tuple<Func<Element, bool>, IPositionVectorsCalculator>> providers = new List<Tuple<Func<Element, bool>, IPositionVectorsCalculator>>();

            // The pairs are passed in this order; DirectShape is tested by type, while the other
            // three are tested by category id.
            providers.Add(new Tuple<Func<Element, bool>, IPositionVectorsCalculator>(e => e != null && e is DirectShape, new PositionVectorsCalculatorForDirectShape()));
            providers.Add(new Tuple<Func<Element, bool>, IPositionVectorsCalculator>(e => e?.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming, new BeamPositionVectorsCalculator()));
            // This predicate compares the category id with a raw integer rather than with a
            // BuiltInCategory member.
            providers.Add(new Tuple<Func<Element, bool>, IPositionVectorsCalculator>(e => e?.Category?.Id.IntegerValue == -2009030, new PositionVectorsCalculatorForDetailsInCncMachine()));
            providers.Add(new Tuple<Func<Element, bool>, IPositionVectorsCalculator>(e => e?.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns, new PositionVectorsCalculatorStructuralColumns()));

            return new PositionVectorsCalculatorsProvider(providers);
        }
    }
}
