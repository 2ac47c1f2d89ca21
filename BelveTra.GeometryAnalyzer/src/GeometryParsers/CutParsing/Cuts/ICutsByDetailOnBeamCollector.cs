using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.Utils;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Utilities;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    /// <summary>
    /// Search for StructuralConnectors of type StructuralConnectionHandlerType.Detail and 
    /// add them to corresponsing beam's <see cref="IParsedBeamWithCuts.HostedDetails"/> property.
    /// </summary>
    public interface ICutsByDetailOnBeamCollector
    {
        /// <summary>
        /// Attaches matching detail connectors found on the beam to the hosted details of the
        /// parsed beam.
        /// </summary>
        void SearchForStructuralConnectorsOnBeam(IParsedBeam parsedBeam);
    }
}
