/*
 * Takes a family instance's side vectors straight from the basis of its own transform: BasisZ
 * gives Right, BasisY gives Bottom and BasisX gives Back, each paired with its negation. No
 * further transform is applied, and other elements yield null.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.Geometry;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class PositionVectorsCalculatorStructuralColumns : IPositionVectorsCalculator
    {
        public PositionVectors Calculate(Element element, Transform t)
        {
            if (element is FamilyInstance beam)
            {
                PositionVectors result = new PositionVectors();
                Transform _t = beam.GetTransform();
                result.Right = _t.BasisZ;
                result.Left = result.Right.Negate();
                result.Bottom = _t.BasisY;
                result.Top = result.Bottom.Negate();
                result.Back = _t.BasisX;
                result.Front = result.Back.Negate();
                return result;
            }

            return null;
        }
    }
}
