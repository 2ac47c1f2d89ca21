/*
 * Builds side vectors named for a machine's table, top and fences from a family instance's facing
 * and hand orientations, then turns them a quarter turn about Left. For a hand-flipped instance,
 * it also passes a half turn about FenceSide to GetTransformTo. Elements that are not family
 * instances yield null.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class PositionVectorsCalculatorForDetailsInCncMachine : IPositionVectorsCalculator
    {
        public PositionVectors Calculate(Element element, Transform t)
        {
            if (element is FamilyInstance beam)
            {
                PositionVectors result = new PositionVectors();
                result.TableSide = beam.FacingOrientation;
                result.TopSide = result.Back.Negate();
                result.Right = beam.HandOrientation;
                result.Left = result.Right.Negate();
                result.FenceSideOp= beam.FacingOrientation.CrossProduct(beam.HandOrientation).Normalize();
                result.FenceSide = result.Bottom.Negate();

                // The rotation axis is Left, so Left and Right stay as they are while the four
                // side vectors each turn 90 degrees.
                Transform transform = Transform.CreateRotation(result.Left, Math.PI / 2);
                result.TableSide = transform.OfVector(result.TableSide);
                result.TopSide = transform.OfVector(result.TopSide);
                result.FenceSideOp = transform.OfVector(result.FenceSideOp);
                result.FenceSide = transform.OfVector(result.FenceSide);

                // After the half turn, AppliedTransform is reset to Identity, so the result
                // records no applied transform.
                if (beam.HandFlipped)
                {
                Transform transform180 = Transform.CreateRotation(result.FenceSide, Math.PI);

                result.GetTransformTo(transform180);
                result.AppliedTransform = Transform.Identity;    
                }

                return result;
            }

            return null;
        }
    }
}
