/*
 * Declares an operation that applies a transform to a PositionVectors object. It returns nothing,
 * so its effect must show in pv itself.
 */
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.HelperClasses
{
    public interface IPositionVectorsAppliedTransformCalculator
    {
        void ApplyTransform(PositionVectors pv);
    }
}
