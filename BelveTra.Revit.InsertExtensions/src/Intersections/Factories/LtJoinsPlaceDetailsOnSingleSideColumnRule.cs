/*
 * Column variant of the single-side rule: unless the rule's X-axis location is double-sided, it
 * clears the direction of every join that has one, and its direction provider always returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories
{
    public class LtJoinsPlaceDetailsOnSingleSideColumnRule : IPlaceDetailOnConnectionSideWhenDoublePossition
    {
        private readonly SDRule _rule;


        public LtJoinsPlaceDetailsOnSingleSideColumnRule(SDRule rule)
        {
            _rule = rule;
        }


        public List<ConnectionData> Apply(List<ConnectionData> joins)
        {
            try
            {
                if (!LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
                    joins?.Where(x => x.ConnectionDirection != null).ForEachExt(x => x.ConnectionDirection = null);
            }
            catch
            {
                // ignored
            }

            // Joins are changed in place and the same list is returned; null stays null, and an
            // exception leaves items cleared up to that point.
            return joins;
        }


        public Func<Line, Line, XYZ, ElementHost, XYZ> GetDirectionProvider() =>
            (l1, l2, p, h) => null;
    }
}
