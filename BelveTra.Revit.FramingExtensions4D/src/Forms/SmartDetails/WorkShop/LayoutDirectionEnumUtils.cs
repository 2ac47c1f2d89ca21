/*
 * Decides whether a layout direction may be chosen for a smart-detail rule. Center, End, Start and
 * StartEnd always pass, and further directions are OR-ed in from checks on the isLayout flag, the
 * rule name and its connection type.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public static class LayoutDirectionEnumUtils
    {
        public static bool IsLayoutDirectionAllowed(LayoutDirection layoutdirectionEnum, SDRule rule, bool isLayout = true)
        {
            bool res = 
                (layoutdirectionEnum == LayoutDirection.Center ||
                layoutdirectionEnum == LayoutDirection.End ||
                layoutdirectionEnum == LayoutDirection.Start ||
                layoutdirectionEnum == LayoutDirection.StartEnd);

            // RealIntersection is considered only when isLayout is false, and then only if
            // AllowRealIntersectionAsYLayout accepts the rule.
            if (!isLayout)
            {
                if (AllowRealIntersectionAsYLayout(rule))
                    res = res || layoutdirectionEnum == LayoutDirection.RealIntersection;
            }

            if (rule.RuleName == "PointEndFaces" ||
                rule.RuleName == "PointBased" ||
                rule.RuleName == "PointSideFaces")
            {
                res = res || layoutdirectionEnum == LayoutDirection.ByGravityPoint;
            }
            // ConnectionCenter needs one of these two names and a FloorPerimeter connection type,
            // so PointEndFaces never gets it.
            if (rule.RuleName == "PointBased" || rule.RuleName == "PointSideFaces")
            {
                if (rule.ConnTypeSettings.ConnectionType == ConnectionType.FloorPerimeter)
                {
                    res = res || layoutdirectionEnum == LayoutDirection.ConnectionCenter;
                }
            }
            return res;
        }
        public static bool AllowRealIntersectionAsYLayout(SDRule rule)
        {
            // Both must hold: a point-based rule whose connection type reports a horizontal or
            // vertical intersection virtual type.
            return rule.IsPointBased() && rule.ConnTypeSettings.ConnectionType.IsHorizontalOrVerticalIntersectionVirtualConnectionType();
        }
    }
}
