/*
 * Declares the beam parser contracts. A base parser, configured with position-vector, solid, face
 * and bounding-plane components, turns an element into an IParsedBeam. A cuts parser wraps a base
 * parser with a cut precollector and a chained cut parser to produce an IParsedBeamWithCuts. A
 * third variant adds a marking collector to the base parser.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Utils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces
{
    public interface IBeamParserBase
    {
        /// <summary>
        /// Selects a position-vectors calculator per element, and the rafter factory supplies one
        /// that accepts every element.
        /// </summary>
        IValueProvider<Element, IPositionVectorsCalculator> PositionVectorsCalculatorProvider { get; set; }
        ISolidExtractor SolidsExtractor { get; set; }
        IValueProvider<List<Solid>, List<FaceInfo>> BeamFacesCollector { get; set; }
        IBoundingPlanesParser BoundaryPlanesParser { get; set; }
        IValueProvider<Element, IBoundingFacesParser> BoundaryFacesParserProvider { get; set; }
        /// <summary>
        /// BeamsPositionAnalyzer calls this with Transform.Identity and drops null results.
        /// </summary>
        IParsedBeam Parse(Element beam, Transform t);

    }

    public interface IBeamParserForCuts
    {
        IBeamParserBase BeamParser { get; set; }
        ICutsPrecollector InitialCutsCollector { get; set; }
        IChainedCutsParser CutsParser { get; set; }
        IParsedBeamWithCuts Parse(Element beam, Transform t);
    }

    /// <summary>
    /// Base beam parser with additional features for collecting markings. 
    /// <see cref="BeamParserOnlyPositionVectors"/> uses this ability.
    /// </summary>
    public interface IBeamParserWithMarkingCollector: IBeamParserBase
    {
        /// <summary>
        /// BeamsPositionAnalyzer calls this collector after parsing and stores its output under the
        /// "Markings" key.
        /// </summary>
        IMarkingInfoCollector MarkingCollector { get; set; }
    }
}
