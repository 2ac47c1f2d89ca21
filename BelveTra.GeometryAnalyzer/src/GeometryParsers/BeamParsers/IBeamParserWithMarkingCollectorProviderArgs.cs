/*
 * Carries the frame vectors, the frame bounding planes and the position-vector adjuster that the
 * provider copies onto each parser it builds.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection;

using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers
{
    public class IBeamParserWithMarkingCollectorProviderArgs
    {
        public FrameVectorBase FrameVectors { get; private set; }
        public BoundingPlanes FrameBP { get; private set; }
        public IPositionVectorsByFrameAdjuster PositionVectorsByFrameAdjuster { get; private set; }

        /// <summary>
        /// Stores the three values as given. The setters are private, so these values cannot be
        /// replaced after construction.
        /// </summary>
        public IBeamParserWithMarkingCollectorProviderArgs(FrameVectorBase frameVectors, BoundingPlanes frameBP, IPositionVectorsByFrameAdjuster positionVectorsByFrameAdjuster)
        { 
            FrameVectors = frameVectors;
            FrameBP = frameBP;
            PositionVectorsByFrameAdjuster = positionVectorsByFrameAdjuster;
        }
    }
}
