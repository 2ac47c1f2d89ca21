/*
 * Column variant of the single-side placement rule, which both factories select when the host is a
 * StrColumnHost. Apply clears every join's ConnectionDirection whenever the X axis location is not
 * double sided, with no start/end or left/right test. The direction provider is returned for every
 * rule type and computes a vector only for double-sided locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories;

public class LButtJoinsPlaceDetailsOnSingleSideColumnRule : IPlaceDetailOnConnectionSideWhenDoublePossitionEnds
{
    private readonly SDRule _rule;

    public LButtJoinsPlaceDetailsOnSingleSideColumnRule(SDRule rule)
    {
        _rule = rule;
    }

    public List<ConnectionData> Apply(List<ConnectionData> joins)
    {
        try
        {
            if (!LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
            {
                joins?.Where(x => x.ConnectionDirection.HasValue)
                    .ForEachExt(x => x.ConnectionDirection = null);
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
        return PickSideWhenDoubleSideFound;
    }

    private XYZ PickSideWhenDoubleSideFound(
        Line mainLine,
        Line otherElementLine,
        XYZ endPoint,
        ElementHost elementHost)
    {
        if (LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
        {
            // Uses the main line's centre and direction rather than the host's length curve, so
            // the result depends only on the main line and the end point.
            var vec = mainLine.GetCenter().GetVector(endPoint);
            vec = mainLine.Direction.PickVector(vec);
            return vec;
        }

        return null;
    }
}
