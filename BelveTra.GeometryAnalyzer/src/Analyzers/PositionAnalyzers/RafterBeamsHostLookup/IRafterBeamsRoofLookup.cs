/*
 * Declares a component that pairs rafter beams with roofs. It exposes providers and
 * multi-composite filters for both beams and roofs, a beam parser, a factory that builds a roof
 * filter from a parsed beam, and two host-mark parameter accessors. SearchAndWriteHostId runs the
 * lookup and reports success as a bool.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Repository.Data.Factory.Interfaces;

namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.RafterBeamsHostLookup
{
    public interface IRafterBeamsRoofLookup
    {
        /// <summary>
        /// Must return only beams with basic information:
        /// Yet unneccessery information (bounding volumes, 
        /// center lines, faces, additional information etc.) 
        /// need not to be present.
        /// </summary>
        IValueProvider<Document, List<Element>> BeamsProvider { get; set; }
        IMultiCompositionFilter<Element> MultiRafterBeamsFilter { get; set; }
        IBeamParserWithMarkingCollector BeamsParser { get; set; }
        IValueProvider<Document, List<Element>> RoofProvider { get; set; }
        IMultiCompositionFilter<Element> MultiRoofsFilter { get; set; }
        IValueGeterAndSetter<Element, Parameter, object> BeamRoofHostMarkParameterProvider { get; set; }
        IValueGeterAndSetter<Element, Parameter, object> HostMarkParameterProvider { get; set; }
        /// <summary>
        /// Produces one composition filter per parsed beam, so the roof test can depend on that
        /// beam's parsed geometry.
        /// </summary>
        IFactory<ICompositionFilter<Element>, IParsedBeam> RoofBelongsToBeamFilterFactory { get; set; }
        bool SearchAndWriteHostId();
    }
}
