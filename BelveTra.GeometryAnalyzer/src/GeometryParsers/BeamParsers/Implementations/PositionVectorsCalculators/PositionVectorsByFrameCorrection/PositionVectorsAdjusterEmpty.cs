/*
 * Passes position vectors through without frame correction: Provide returns args.Pv as given, so a
 * null args throws and a null Pv comes back null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection
{
    public class PositionVectorsAdjusterEmpty: IPositionVectorsByFrameAdjuster
    {
        public PositionVectors Provide(PositionVectorsByFrameAdjusterArgs args)
        {
            return args.Pv;
        }
    }
}
