/*
 * Clears or supplies searching directions on end connections according to one SDRule. Apply works
 * on EndConnectionData rather than ConnectionData. Unlike the butt join rules, it leaves a
 * SearchingDirection in place only when the rule's X axis location is both start/end full and
 * double sided. GetDirectionProvider returns a delegate for end point or end line rules that
 * computes a vector under that same condition and null otherwise. Apply and the delegate therefore
 * agree on which locations keep a direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories;

public class FreeStartEndAndEnd180ConnectionsDoublePossitonPlaceOnSingleSide
{
    private readonly SDRule _rule;

    public FreeStartEndAndEnd180ConnectionsDoublePossitonPlaceOnSingleSide(SDRule rule)
    {
        _rule = rule;
    }

    public List<EndConnectionData> Apply(List<EndConnectionData> joins)
    {
        try
        {
            if (LocationEnumUtils.IsStartEndFull(_rule.XAxis.Location))
            {
                if (!LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
                {
                    joins?.Where(x => x.SearchingDirection != null)
                        .ForEachExt(x => x.SearchingDirection = null);
                }
            }
            else
            {
                // Locations that are not start/end full lose every searching direction, unlike in
                // the ConnectionData rules.
                joins?.Where(x => x.SearchingDirection != null)
                    .ForEachExt(x => x.SearchingDirection = null);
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
            return GetSearchingDirectionLeftOrRightFromLButPerspective;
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
            LocationEnumUtils.IsStartEndFull(_rule.XAxis.Location))
        {
            // The vector runs from the centre of the host's length curve to the end point, and
            // PickVector resolves it against the host's location line direction.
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
