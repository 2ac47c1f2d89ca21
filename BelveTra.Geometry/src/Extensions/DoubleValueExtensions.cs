/*
 * Angle and ordering checks on doubles, as extension methods. Ordering and the exact 0, 90 and 180
 * degree tests go to DoubleUtilities and AngleUtils. The range checks compare radians against
 * Math.PI / 2 and Math.PI.
 */
using System;

namespace BelveTra.Geometry.Extensions
{
    public static class DoubleValueExtensions
    {
        public static bool IsMoreThan0 (this double d) 
            => d.IsMoreAndNotEqual(0);

        public static bool IsLessAndNotEqual(this double d, double compareTo) 
            => Utilities.DoubleUtilities.IsLessAndNotEqual(d, compareTo);

        public static bool IsMoreAndNotEqual(this double d, double compareTo) 
            => Utilities.DoubleUtilities.IsMoreAndNotEqual(d, compareTo);

        public static bool IsMoreOrEqual(this double d, double compareTo) 
            => Utilities.DoubleUtilities.IsMoreOrEqual(d, compareTo);

        public static bool IsAngle0(this double d)
            => AngleUtils.IsAngle0(d);

        public static bool IsAngle90(this double d)
            => AngleUtils.IsAngle90(d);

        public static bool IsAngle0or90(this double d)
            => AngleUtils.Is0Or90(d);

        public static bool IsAngle180(this double d)
            => AngleUtils.IsAngle180(d);

        public static bool IsAngle0or180(this double d)
            => AngleUtils.Is0Or180(d);

        /// <summary>
        /// This is a plain comparison with no tolerance, so Math.PI / 2 itself gives false and any
        /// negative value gives true.
        /// </summary>
        public static bool IsAngleLess90(this double d)
            => d < Math.PI / 2;

        /// <summary>
        /// Values that DoubleUtilities counts as equal to Math.PI / 2 or Math.PI are rejected
        /// first, so a value just above 90 degrees but within that tolerance is false even though
        /// it passes d &gt; Math.PI / 2.
        /// </summary>
        public static bool IsAngleMore90Less180(this double d)
            => !Utilities.DoubleUtilities.IsDoublesEqual(d, Math.PI / 2)
               && !Utilities.DoubleUtilities.IsDoublesEqual(d, Math.PI)
               && d > Math.PI / 2
               && d < Math.PI;

        /// <summary>
        /// This is the same pattern as the check above, widened to the range 0 to Math.PI, with 0
        /// also excluded by tolerance.
        /// </summary>
        public static bool IsAngleBetween0And180AnNotEqual0or90or180(this double d)
            => !Utilities.DoubleUtilities.IsDoublesEqual(d, 0)
               && !Utilities.DoubleUtilities.IsDoublesEqual(d, Math.PI / 2)
               && !Utilities.DoubleUtilities.IsDoublesEqual(d, Math.PI)
               && d > 0
               && d < Math.PI;
    }
}
