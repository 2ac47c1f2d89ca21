using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;

namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.BeamPositionAnalyzer
{
    /// <summary>
    /// Contract for the position pass. Every provider, filter, parser and collector must be
    /// assigned before CalculatePositions is called.
    /// </summary>
    public interface IBeamsPositionAnalyzer
    {
        /// <summary>
        /// Must return only beams with basic information:
        /// Yet unneccessery information (bounding volumes, 
        /// center lines, faces, additional information etc.) 
        /// need not to be present.
        /// </summary>
        IValueProvider<Document, List<Element>> BeamsProvider { get; set; } 
        IFilter<Element> MultiFilter { get; set; }
        IConnectedParsedBeamsCollector ConnectedBeamsCollector { get; set; }
        IBeamParserWithMarkingCollector BeamsParser { get; set; }
        IValueGeterAndSetter<Element, Parameter, object> PostionParameterProvider { get; set; }
        /// <summary>
        /// Returns true only if the position string was written.
        /// </summary>
        bool CalculatePositions();
    }
}
