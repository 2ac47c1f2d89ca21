/*
 * Reduces joins to the points where more than one join meets, grouping them by point with an XYZ
 * equality comparer. At each shared point it keeps every join when the rule's X-axis location is
 * double-sided, and otherwise keeps just one. Joins that are alone at their point are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories
{
    public class XTypeConnectionMergeConnectionsManager
    {
        private readonly ElementHost _host;
        private readonly ConnectionDirection _connection;
        private readonly SDRule _rule;
        
        
        public XTypeConnectionMergeConnectionsManager(ElementHost host, SDRule rule)
        {
            _host = host;
            _rule = rule;
        }


        public List<ConnectionData> MergeXJoins(List<ConnectionData> joins, ConnTypeSettings connTypeSettings)
        {
            var xjoins = new List<ConnectionData>();

            try
            {
                foreach (var xjoinsGroup in joins.GroupBy(x => x.Point, new XYZEqualityComparer()))
                    if (xjoinsGroup.Count() > 1)
                    {
                        if (LocationEnumUtils.IsDoubleSidedLocation(_rule.XAxis.Location))
                        {
                            xjoins.AddRange(xjoinsGroup);
                        }
                        else
                        {
                            // The kept join is the first whose direction equals the rule's
                            // location, or else the first in the group; for example, three joins
                            // at one point with none matching keep only the first.
                            var xjoin = xjoinsGroup.FirstOrDefault(x => x.ConnectionDirection == _rule.XAxis.Location);
                            if (xjoin == null)
                                xjoin = xjoinsGroup.FirstOrDefault();
                            xjoins.Add(xjoin);
                        }
                    }
            }
            catch
            {
                // ignored
            }

            // An exception, such as one from a null list, returns the joins collected before it
            // instead of throwing.
            return xjoins;
        }
    }
}
