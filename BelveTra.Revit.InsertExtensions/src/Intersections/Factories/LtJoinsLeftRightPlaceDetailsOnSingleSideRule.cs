/*
 * Clears connection directions from joins when the rule's X-axis location covers a full axis on
 * one side only, and supplies a direction function chosen by the kind of rule. Apply changes the
 * items of the given list in place and returns that same list. GetDirectionProvider returns a
 * delegate that callers invoke with two lines, an end point and a host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.Geometry;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories
{
    public class LtJoinsLeftRightPlaceDetailsOnSingleSideRule : IPlaceDetailOnConnectionSideWhenDoublePossition
    {
        private readonly SDRule _rule;


        public LtJoinsLeftRightPlaceDetailsOnSingleSideRule(SDRule rule)
        {
            _rule = rule;
        }


        public List<ConnectionData> Apply(List<ConnectionData> joins)
        {
            try
            {
                // All three checks share one action, so a location that is full on left/right,
                // start/end or top/bottom and is not double-sided clears every non-null direction;
                // any later matching check finds nothing left to clear.
                if (LocationEnumUtils.IsLeftRightFull(_rule.XAxis.Location))
                    if (!LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
                        joins?.Where(x => x.ConnectionDirection != null).ForEachExt(x => x.ConnectionDirection = null);

                if (LocationEnumUtils.IsStartEndFull(_rule.XAxis.Location))
                    if (!LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
                        joins?.Where(x => x.ConnectionDirection != null).ForEachExt(x => x.ConnectionDirection = null);


                if (LocationEnumUtils.IsTopBottomFull(_rule.XAxis.Location))
                    if (!LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
                        joins?.Where(x => x.ConnectionDirection != null).ForEachExt(x => x.ConnectionDirection = null);
            }
            catch
            {
                // ignored
            }

            // A null list comes back as null, and if an exception occurs, items cleared before it
            // stay cleared.
            return joins;
        }


        public Func<Line, Line, XYZ, ElementHost, XYZ> GetDirectionProvider()
        {
            // End rules win over height rules; height rules get a vector with every coordinate at
            // double.MaxValue, and any other rule gets a function that returns null.
            if (_rule.IsEndRule())
                return GetSearchingDirectionStartEndFromLButPerspective;

            if (_rule.IsHeightRule())
                return (l1, l2, p, h) => new XYZ(double.MaxValue, double.MaxValue, double.MaxValue);

            return (l1, l2, p, h) => null;
        }


        private XYZ GetSearchingDirectionStartEndFromLButPerspective(Line mainLine, Line otherElementLine, XYZ endPoint, ElementHost elementHost)
        {
            if (LocationEnumUtils.IsStartEndFull(_rule.XAxis.Location))
            {
                // Only the centre of the host's length curve and the end point feed this vector;
                // PickVector then chooses between it and the host's location line direction.
                var directionVector = VectorUtils.GetVector(LineUtils.GetCenter(elementHost.LengthCurve), endPoint);
                directionVector = VectorUtils.PickVector(elementHost.GetLocationLineDirection(), directionVector);
                return directionVector;
            }

            return null;
        }
    }
}
