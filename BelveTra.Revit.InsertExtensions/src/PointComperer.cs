/*
 * Makes PointElementAndCurve items equal when their points lie within 0.0001 of each other,
 * ignoring element and curve.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.Revit.InsertExtensions
{
    public class PointComperer : IEqualityComparer<PointElementAndCurve>
    {
        /// <summary>
        /// Проверка одинаковости двух объектов
        /// </summary>
        public bool Equals(PointElementAndCurve x, PointElementAndCurve y)
        {
            return x.Point.IsAlmostEqualTo(y.Point, 0.0001);
        }
        public int GetHashCode(PointElementAndCurve obj)
        {
            // Each coordinate is rounded to four decimals, and a zero prints as nothing, so (0, 1,
            // 2) hashes the string "12".
            var pointKey = string.Format("{0:#.####}{1:#.####}{2:#.####}", obj.Point.X, obj.Point.Y, obj.Point.Z);

            return pointKey.GetHashCode();
        }
    }
}
