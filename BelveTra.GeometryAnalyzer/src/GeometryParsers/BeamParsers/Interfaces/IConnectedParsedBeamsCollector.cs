/*
 * Declares how the beams joined to one parsed beam are found in a list, which the position
 * analyzer passes whole, the beam itself included.
 */
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces
{
    public interface IConnectedParsedBeamsCollector
    {
        List<ConnectedParsedBeamInfo> CollectConnectedBeams(IParsedBeam beamM, List<IParsedBeam> otherBeams);
    }
}
