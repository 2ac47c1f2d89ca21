/*
 * Pairs an analysed roof beam model with a Revit Element; both are given to the constructor and
 * can be replaced later.
 */
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.Models
{
    public class RoofBeamMInserted
    {
        public RoofBeamM BeamInfo { get; set; }
        public Element Beam { get; set; }

        public RoofBeamMInserted(RoofBeamM beamInfo, Element beam)
        {
            BeamInfo = beamInfo;
            Beam = beam;
        }
    }
}
