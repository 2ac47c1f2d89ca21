/*
 * Declares how a parsed beam's markings are computed; the position analyzer reads them back as
 * List<MarkingInfo>.
 */
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces
{
    public interface IMarkingInfoCollector
    {
        List<MarkingInfo> CalculateBeamMarkings(IParsedBeam beamM);
    }
}
