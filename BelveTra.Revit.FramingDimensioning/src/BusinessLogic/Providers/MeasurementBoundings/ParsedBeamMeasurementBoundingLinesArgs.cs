/*
 * Carries the parsed beam and the view that MeasurementBoundingInfoByParsedBeamAndViewProvider
 * reads; that provider returns null for other argument types.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.MeasurementBoundings
{
    public class ParsedBeamMeasurementBoundingLinesArgs : IMeasurementBoundingLinesArgs
    {
        public IParsedBeam B { get; set; }
        public View V { get; set; }

    }
}
