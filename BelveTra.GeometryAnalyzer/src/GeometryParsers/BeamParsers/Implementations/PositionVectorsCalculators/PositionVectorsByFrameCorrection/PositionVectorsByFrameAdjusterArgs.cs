/*
 * Bundles what a frame adjuster reads: the frame's vector and bounding planes, the element, and
 * the position vectors to correct. The constructor stores each argument as given, with no null
 * checks.
 */
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection
{
    public class PositionVectorsByFrameAdjusterArgs
    {
        public FrameVectorBase FrameV { get; set; }
        public BoundingPlanes FrameBp { get; set; }
        public Element E { get; set; }
        public PositionVectors Pv { get; set; }

        public PositionVectorsByFrameAdjusterArgs(FrameVectorBase frameV, BoundingPlanes frameBp, Element e, PositionVectors pv)
        {
            FrameV = frameV;
            FrameBp = frameBp;
            E = e;
            Pv = pv;
        }
    }
}
