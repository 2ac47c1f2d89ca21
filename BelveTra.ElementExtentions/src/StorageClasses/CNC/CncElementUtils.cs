using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
    /// <summary>
    /// Builds CNC elements from framing members and measures where two members meet.
    /// </summary>
    public static class CncElementUtils
    {
        /// <summary>
        /// One CNC element of the given member type for each member with a location curve (see
        /// <see cref="CNCElement.Create"/>); members without one are left out.
        /// </summary>
        public static List<CNCElement> ExtractLocationCurvesForTrussMembers(List<FamilyInstance> members, CNCElementType memberType)
        {
            var result = new List<CNCElement>();
            foreach (var member in members ?? new List<FamilyInstance>())
            {
                var cncElement = member == null ? null : CNCElement.Create(member);
                if (cncElement != null)
                {
                    cncElement.MemberType = memberType;
                    result.Add(cncElement);
                }
            }
            return result;
        }

        /// <summary>
        /// The closest points of two bounded lines: the point on the first (returned) and on the
        /// second (out). Null when either line is missing.
        /// </summary>
        public static XYZ GetClosestPointOnFirst(Line first, Line second, out XYZ pointOnSecond)
        {
            pointOnSecond = null;
            if (first == null || second == null)
                return null;
            XYZ p = first.GetEndPoint(0), q = second.GetEndPoint(0);
            XYZ d1 = first.GetEndPoint(1) - p, d2 = second.GetEndPoint(1) - q, r = p - q;
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), f = d2.DotProduct(r), c = d1.DotProduct(r), b = d1.DotProduct(d2);
            double denominator = a * e - b * b;
            double s = denominator > 1e-12 ? Clamp((b * f - c * e) / denominator) : 0;
            double t = (b * s + f) / e;
            if (t < 0 || t > 1)
            {
                t = Clamp(t);
                s = Clamp((t * b - c) / a);
            }
            pointOnSecond = q + d2 * t;
            return p + d1 * s;
        }

        private static double Clamp(double value) => Math.Max(0, Math.Min(1, value));
    }
}
