/*
 * Builds six paired direction vectors for a family instance from its facing and hand orientations,
 * each side the negation of its opposite, and hands any non-null, non-identity transform to
 * GetTransformTo; any other element yields null.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BeamPositionVectorsCalculator : IPositionVectorsCalculator
    {
        public PositionVectors Calculate(Element element, Transform t)
        {
            if (element is FamilyInstance beam)
            {
                PositionVectors result = new PositionVectors();
                result.Back = beam.FacingOrientation;
                result.Front = result.Back.Negate();
                result.Right = beam.HandOrientation;
                result.Left = result.Right.Negate();
                // Bottom is the normalized cross product facing × hand, and Top is its opposite.
                result.Bottom = beam.FacingOrientation.CrossProduct(beam.HandOrientation).Normalize();
                result.Top = result.Bottom.Negate();

                if (t != null && !t.IsIdentity)
                    result.GetTransformTo(t);

                return result;
            }

            return null;
        }
    }
}
