/*
 * Builds a BeamsPositionAnalyzer set up for rafters. It supplies the document's structural framing
 * beams and keeps only those that pass both a non-empty-beam test for the given material and a
 * rafter-by-name test. Each kept beam is parsed only into position vectors, with a line-based
 * marking collector. Beams are linked by location-line intersections at their ends, and the result
 * is written into the "CNC Part Position" text parameter. Every component is assigned before the
 * analyzer is returned, so CalculatePositions can be called on it straight away.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Implementations.ElementValues;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Implementations.Parameters;

namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.BeamPositionAnalyzer.AllRaftersByNama
{
    public class RaftersPositionAnalyzerFactory
    {
        /// <summary>
        /// The material defaults to wood and is used only by the non-empty-beam filter.
        /// </summary>
        public static IBeamsPositionAnalyzer Construct(
            Document doc, 
            StructuralMaterialType beamsMaterialType = StructuralMaterialType.Wood)
        {
            var myAnalyzer = new BeamsPositionAnalyzer(doc);
            myAnalyzer.BeamsProvider = ConstructStructuralFramingInstancesProvider(doc);
            myAnalyzer.MultiFilter = ConstructRaftersFilter(beamsMaterialType);

            // The calculator list has a single entry whose predicate accepts every element, so
            // every beam gets a BeamPositionVectorsCalculator.
            myAnalyzer.BeamsParser = new BeamParserOnlyPositionVectors
            { 
                PositionVectorsCalculatorProvider = new PositionVectorsCalculatorsProvider(new List<Tuple<System.Func<Autodesk.Revit.DB.Element, bool>, IPositionVectorsCalculator>>
                {
                    Tuple.Create<System.Func<Autodesk.Revit.DB.Element, bool>,
                                 IPositionVectorsCalculator>
                                (e => true, new BeamPositionVectorsCalculator())
                }),

                MarkingCollector = new BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors.MarkingInfoPointCollectorLineBased()
            };

            myAnalyzer.ConnectedBeamsCollector = new ConnectedParsedBeamsCollectorByLocationLineIntersectionsAtEndsAndProjectionOnHorizontalPlane();             
            myAnalyzer.PostionParameterProvider = ConstructParameterProvider();

            return myAnalyzer;
        }

        private static IValueProvider<Document, List<Element>> ConstructStructuralFramingInstancesProvider(Document doc)
        {
            return new StructuralFramingBeamsProvider();
        }

        /// <summary>
        /// An element must pass both filters of the And-composite to be kept. That composite is
        /// then the only member of the multi-composite that is returned.
        /// </summary>
        public static IMultiCompositionFilter<Element> ConstructRaftersFilter(StructuralMaterialType materialType)
        {
            IFilter<Element> filterRafters = new IsRafterByNameStart();
            IFilter<Element> filterNonEmpty = new IsNonEmptyBeam(materialType);
            

            var compositRaftersFilter = new CompositeElementAndFilter<Element> { Name = "Project Rafters", Guid = "D6CC88F0-4793-4C70-A6BD-3FE40F5EF32F" };
            compositRaftersFilter.Filters.Add(filterNonEmpty);
            compositRaftersFilter.Filters.Add(filterRafters);

            var resultFilter = new MultiCompositeElementFilter { Name = "Project Rafters", Guid = "09938FE1-B393-4A53-8B66-8AEFDE92AF24" };
            resultFilter.Filters.Add(compositRaftersFilter);

            return resultFilter;
        }

        private static IValueGeterAndSetter<Element, Parameter, object> ConstructParameterProvider()
        {
            // Reads and writes the named parameter as a string, and the analyzer writes the joined
            // marking distances through it.
            return new StringByParamValueProvider(new ParameterByParameterNameProvider("CNC Part Position"));
        }
    }
}
