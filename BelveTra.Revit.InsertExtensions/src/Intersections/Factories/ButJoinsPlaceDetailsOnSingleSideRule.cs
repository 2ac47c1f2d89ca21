/*
 * Implements a single-side placement rule for butt joins, built around one SDRule. Apply clears
 * ConnectionDirection on the joins when the rule's X axis location is start/end full but not
 * double sided. GetDirectionProvider gives callers a delegate that yields a vector only for end
 * point or end line rules. It does so only when the location is both double sided and start/end
 * full, and returns null in every other case.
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

public class ButJoinsPlaceDetailsOnSingleSideRule : IPlaceDetailOnConnectionSideWhenDoublePossitionEnds
{
    private readonly SDRule _rule;

    public ButJoinsPlaceDetailsOnSingleSideRule(SDRule rule)
    {
        _rule = rule;
    }

    public List<ConnectionData> Apply(List<ConnectionData> joins)
    {
        try
        {
            // Joins keep their directions for any location that is not start/end full, and for
            // start/end full locations that are double sided.
            if (LocationEnumUtils.IsStartEndFull(_rule.XAxis.Location))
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
        if (_rule.IsEndPointRule() || _rule.IsEndLineRule())
        {
            return GetSearchingDirection;
        }
        else
        {
            // The fallback delegate ignores its four arguments and always yields null.
            return (_, _, _, _) => null;
        }
    }

    private XYZ GetSearchingDirection(
        Line mainLine,
        Line otherElementLine,
        XYZ endPoint,
        ElementHost elementHost)
    {
        // The vector runs from the centre of the host's length curve to the end point, and
        // PickVector then resolves it against the host's location line direction.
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
