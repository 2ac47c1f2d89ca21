/*
 * Non-column single-side placement rule for L butt joins, keyed on left/right locations. Apply
 * clears ConnectionDirection on the joins when the rule's location is left/right full but not
 * double sided. GetDirectionProvider picks one of two delegates. Side rules get a direction taken
 * along the other element's line, and end rules get the centre-to-end-point vector used by the
 * other rules. Any other rule gets a delegate that returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories;

public class LButtJoinsPlaceDetailsOnSingleSideRule : IPlaceDetailOnConnectionSideWhenDoublePossitionEnds
{
    private readonly SDRule _rule;

    public LButtJoinsPlaceDetailsOnSingleSideRule(SDRule rule)
    {
        _rule = rule;
    }

    public List<ConnectionData> Apply(List<ConnectionData> joins)
    {
        try
        {
            if (LocationEnumUtils.IsLeftRightFull(_rule.XAxis.Location))
            {
                if (!LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
                {
                    joins?.Where(x => x.ConnectionDirection.HasValue)
                        .ForEachExt(x => x.ConnectionDirection = null);
                }
            }
        }
        catch
        {
            // ignored
        }

        return joins;
    }

    public Func<Line, Line, XYZ, ElementHost, XYZ> GetDirectionProvider()
    {
        if (_rule.IsSideRule())
        {
            return GetSearchingDirectionLeftOrRightFromLButPerspective;
        }
        else if (_rule.IsEndRule())
        {
            return GetSearchingDirectionStartEndFromLButPerspective;
        }
        else
        {
            return (_, _, _, _) => null;
        }
    }

    private XYZ GetSearchingDirectionLeftOrRightFromLButPerspective(
        Line mainLine,
        Line otherElementLine,
        XYZ endPoint,
        ElementHost elementHost)
    {
        if (LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location) &&
            LocationEnumUtils.IsLeftRightFull(_rule.XAxis.Location))
        {
            // This is the offset from the centre of the length curve to the end point. The width
            // curve shifted by it becomes the search line used to find which end of the other
            // element touches it.
            var vec = endPoint - elementHost.LengthCurve.GetCenter();
            var searchLine = elementHost.WidthCurve.MoveLine(vec);

            // i is 0 when the other line's first end lies on the search line, otherwise 1, and j
            // below is the opposite index; for example i = 1 gives j = |1 - 1| = 0.
            var i =
                searchLine.IsPointInLine(otherElementLine.GetEndPoint(0))
                    ? 0
                    : 1;
            var j = Math.Abs(i - 1);

            // Unit vector along the other element from end i to end j; it is negated below when
            // the connection settings ask for the opposite side.
            var dir = (otherElementLine.GetEndPoint(j) - otherElementLine.GetEndPoint(i))
                .Normalize();

            if (_rule.ConnTypeSettings.PlaceDetailOnOppositeSideWhenLButt)
            {
                dir = dir.Negate();
            }

            return dir;
        }
        else
        {
            return null;
        }
    }

    public XYZ GetSearchingDirectionStartEndFromLButPerspective(
        Line mainLine,
        Line otherElementLine,
        XYZ endPoint,
        ElementHost elementHost)
    {
        if (LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location) &&
            LocationEnumUtils.IsStartEndFull(_rule.XAxis.Location))
        {
            var vec = elementHost.LengthCurve.GetCenter().GetVector(
                endPoint);
            vec = elementHost.GetLocationLineDirection().PickVector(vec);
            return vec;
        }
        else
        {
            return null;
        }
    }
}
