using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection
{
    /// <summary>
    /// Corrects a beam's position vectors by the frame it lies in.
    /// </summary>
    public interface IPositionVectorsByFrameAdjuster : IValueProvider<PositionVectorsByFrameAdjusterArgs, PositionVectors>
    {
    }
}
