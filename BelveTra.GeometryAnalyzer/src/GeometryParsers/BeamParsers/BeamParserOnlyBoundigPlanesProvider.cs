/*
 * Builds a BeamParserOnlyBoundingPlanes and fills it with a fixed set of collaborators: a
 * per-element position-vectors calculator, a joined-solid extractor, a face collector, a
 * bounding-planes parser and a marking collector based on bounding planes. Only the three
 * frame-related inputs vary, and they are copied from the args.
 */
using System;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Repository.Data.Factory.Interfaces;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers
{
    public class BeamParserOnlyBoundigPlanesProvider : IFactory<IBeamParserWithMarkingCollector, IBeamParserWithMarkingCollectorProviderArgs>
    {
        /// <summary>
        /// Returns a new parser on every call, so no collaborator instance is shared between
        /// parsers built here.
        /// </summary>
        public IBeamParserWithMarkingCollector Construct(IBeamParserWithMarkingCollectorProviderArgs args)
        {
            var converter = new BeamParserOnlyBoundingPlanes()
            {
                PositionVectorsCalculatorProvider = new PositionVectorsCalculatorsProvider(
                    new List<Tuple<Func<Autodesk.Revit.DB.Element, bool>, IPositionVectorsCalculator>>()
                    {
                        new Tuple<Func<Autodesk.Revit.DB.Element, bool>, IPositionVectorsCalculator>( (element) => !(element is Autodesk.Revit.DB.DirectShape),new BeamPositionVectorsCalculator() ),
                        new Tuple<Func<Autodesk.Revit.DB.Element, bool>, IPositionVectorsCalculator>( (element) => element is Autodesk.Revit.DB.DirectShape,new PositionVectorsCalculatorForDirectShape() ),
                    }),
                SolidsExtractor = new JoinedSolidExtractor(),
                BeamFacesCollector = new SimpleFaceInfoCollectorFromSolids(),
                BoundaryPlanesParser = new BoundingPlanesParser(),
                MarkingCollector = new MarkingInfoPointCollectorBoundingPlanesBased(),
                BeamPositionVectorsByFrameAdjuster = args?.PositionVectorsByFrameAdjuster,
                FrameVectors = args?.FrameVectors,
                FrameBP = args?.FrameBP

            };
            return converter;
        }
    }
}
