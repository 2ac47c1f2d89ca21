/*
 * Pairs two values, Left and Right, with two bounding planes that face away from each other:
 * Plane1 at the left origin faces against the normal and Plane2 at the right origin faces along
 * it. The pair spans an interval along that normal. Both join methods widen this instance by
 * taking over the other's value and plane at one end, and return true when the caller may drop the
 * other.
 */
using BelveTra.Geometry;
using BelveTra.Repository;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging
{
    public class LeftRightCureAndBounds<T>: TwoBoundingPlanes
    {
        public T Left;
        public T Right;
        public string OpeningUid;
        public LeftRightCureAndBounds(T left, T right, XYZ normal, XYZ leftOrigin, XYZ rightOrigin)
        {
            Left = left;
            Right = right;
            // Plane1's normal is negated, so the two planes point outward in opposite directions
            // and the interval lies between their origins.
            this.Plane1 = Plane.CreateByNormalAndOrigin(normal.Negate(), leftOrigin);
            this.Plane2 = Plane.CreateByNormalAndOrigin(normal, rightOrigin);
        }

        public bool Join(LeftRightCureAndBounds<T> other, double joinDistance)
        {
            // The merge needs a signed distance from this right plane to the other's left plane
            // that is greater than zero and at most joinDistance. With joinDistance 0.2, a gap of
            // 0.1 merges and a gap of 0.3 does not. A zero or negative distance also does not
            // merge.
            var distance = PlaneUtils.GetDistanceBetweenPlanesWithSign(Plane2, other.Plane1);
            if (DoubleUtilities.IsMoreThenZero(distance) && DoubleUtilities.IsLessOrEqual(distance, joinDistance))
            {
                Right = other.Right;
                Plane2 = other.Plane2;
                return true;
            }

            return false;
        }

        public bool JoinOverlappingAndContained(LeftRightCureAndBounds<T> other)
        {
            // If the other's left origin lies inside this interval, this interval takes the
            // other's right end unless that end is inside too. If only the other's right origin is
            // inside, this interval takes its left end. In both cases the result is true. If the
            // other fully encloses this interval, neither origin is inside and the method returns
            // false.
            if (this.IsPointBetweenBounds(other.Plane1.Origin, true))
            {
                if (!this.IsPointBetweenBounds(other.Plane2.Origin, true))
                {
                    Right = other.Right;
                    Plane2 = other.Plane2;
                }
                return true;
            }
            else if (this.IsPointBetweenBounds(other.Plane2.Origin, true))
            {
                if (!this.IsPointBetweenBounds(other.Plane1.Origin, true))
                {
                    Left = other.Left;
                    Plane1 = other.Plane1;
                }
                return true;
            }

            return false;
        }        
    }
}
