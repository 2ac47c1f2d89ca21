/*
 * Builds a connection finder for a connection direction. For each group of directions it picks the
 * direction provider and two join processors that are handed to ConnectionFinderByRule. Every rule
 * object is built up front from the host and the rule, whatever the direction, and each branch
 * uses only some of them. The free, start and end group also installs an updater that sets
 * searching directions from connections at the same end. That group also receives an XType finder
 * built by a recursive Create call. Any direction not listed gets the shared NullConnectionFinder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.Models;
using BelveTra.Revit.InsertExtensions.Intersections.IntersectionFinders;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories
{
    public class ConnectionFinderFactory
    {
        private readonly ElementHost _elementHost;
        private readonly SDRule _rule;

        public ConnectionFinderFactory(ElementHost elementHost, SDRule rule)
        {
            _elementHost = elementHost;
            _rule = rule;
        }

        public IConnectionFinder Create(ConnectionDirection connection)
        {
            // No-op updater for the groups that leave searching directions unchanged.
            Action<IEnumerable<EndConnectionData>, Dictionary<int, List<VectorWithStart>>, HashSet<XYZ>> defaultUpdater = (connections, otherConnections, directions) => { };
            var normalSubtypeFilter = new WallJoinsConnectionsEnforceConnectionSubtypeRule(_elementHost, connection);
            var ltPlacesLeftRightOnConnectionSide = new LTJoinsPlaceDetailOnConnectionSideWhenDoublePossitionnFactory(_elementHost).Create(_rule);
            var lPlacesLeftRightOnSide = new LButtJoinsPlaceDetailsOnSingleSideRuleFactory(_elementHost).Create(_rule);
            var tButtOnSingleSideRule = new TButtJoinsPlaceDetailsOnSingleSideRuleFactory(_elementHost).Create(_rule);
            var freeStartEndAndEndConnectionsSingleSideRule = new FreeStartEndAndEnd180ConnectionsDoublePossitonPlaceOnSingleSide(_rule);
            
            switch (connection)
            {
                case ConnectionDirection.XSharp:
                case ConnectionDirection.XType:
                case ConnectionDirection.TToe:
                case ConnectionDirection.TToeType:
                    // X and T toe directions: the second join processor applies the
                    // connection-side rule and then enforces the subtype on its result, while the
                    // first only enforces the subtype.
                    return new ConnectionFinderByRule(_elementHost, _rule, 
                        ltPlacesLeftRightOnConnectionSide.GetDirectionProvider(), defaultUpdater, 
                        normalSubtypeFilter.EnsureWallJoinsConnectionSubtype, 
                        (joins, conTypeSettings) => normalSubtypeFilter.EnsureWallJoinsConnectionSubtype(ltPlacesLeftRightOnConnectionSide.Apply(joins), conTypeSettings),
                        null);
                case ConnectionDirection.CSharp:
                // CSharp keeps the same provider but merges X joins through a new merge manager
                // instead of filtering them.
                return new ConnectionFinderByRule(_elementHost, _rule,
                    ltPlacesLeftRightOnConnectionSide.GetDirectionProvider(), defaultUpdater,
                    normalSubtypeFilter.EnsureWallJoinsConnectionSubtype,
                    (joins, conTypeSettings) => new XTypeConnectionMergeConnectionsManager(_elementHost, _rule).MergeXJoins(joins, conTypeSettings),
                    null);
                case ConnectionDirection.Lean59:
                case ConnectionDirection.Lean43:
                case ConnectionDirection.TButt:
                    // Lean and T butt directions follow the X pattern, using the single-side T
                    // butt rule.
                    return new ConnectionFinderByRule(_elementHost, _rule, 
                        tButtOnSingleSideRule.GetDirectionProvider(),defaultUpdater, 
                        normalSubtypeFilter.EnsureWallJoinsConnectionSubtype,
                        (joins, conTypeSettings) => normalSubtypeFilter.EnsureWallJoinsConnectionSubtype(tButtOnSingleSideRule.Apply(joins), conTypeSettings),
                        null);
                case ConnectionDirection.L:
                case ConnectionDirection.LongL90:
                case ConnectionDirection.ShortL90:
                    // L directions use the L single-side rule only as the direction provider; both
                    // join processors just enforce the subtype.
                    return new ConnectionFinderByRule(_elementHost, _rule, 
                        lPlacesLeftRightOnSide.GetDirectionProvider(), defaultUpdater, 
                        normalSubtypeFilter.EnsureWallJoinsConnectionSubtype, 
                        normalSubtypeFilter.EnsureWallJoinsConnectionSubtype,
                        null);
                case ConnectionDirection.Free:
                case ConnectionDirection.StartEnd:
                case ConnectionDirection.EndStart:
                case ConnectionDirection.End:
                case ConnectionDirection.StartCut:
                case ConnectionDirection.EndCut:
                // The processors here are swapped compared with the other groups: the first
                // applies the single-side rule before enforcing the subtype, and the second only
                // enforces it. The XType finder is a new object built on every call.
                return new ConnectionFinderByRule(_elementHost, _rule, 
                        freeStartEndAndEndConnectionsSingleSideRule.GetDirectionProvider(), UpdateConnectionDataByOtherConnections, 
                        (joins, connectionType) => normalSubtypeFilter.EnsureWallJoinsConnectionSubtype(freeStartEndAndEndConnectionsSingleSideRule.Apply(joins), connectionType), 
                        normalSubtypeFilter.EnsureWallJoinsConnectionSubtype,
                        Create(ConnectionDirection.XType));
                default:
                    return NullConnectionFinder.Instance;
            }
        }
        
        /// <summary>
        /// Sets SearchingDirection for each connection whose connected end has entries in
        /// endsWithOtherConnection; connections at ends absent from the map keep their value.
        /// </summary>
        private void UpdateConnectionDataByOtherConnections(IEnumerable<EndConnectionData> connectionDatas, 
            Dictionary<int, List<VectorWithStart>> endsWithOtherConnection, HashSet<XYZ> availbleDirections)
        {
            foreach (var connection in connectionDatas)
            {
                if (!endsWithOtherConnection.ContainsKey(connection.ConnectedEndIndex)) continue;

                var connections = endsWithOtherConnection[connection.ConnectedEndIndex];
                
                // Only a single other connection yields a candidate, with its direction reversed.
                // For example, one entry with direction (1,0,0) gives (-1,0,0), while two entries
                // give XYZ.Zero. The candidate is kept only if availbleDirections contains it;
                // otherwise Zero is stored.
                var mainConnection = connections.Count == 1 ? connections[0].Direction.Negate() : XYZ.Zero;
                connection.SearchingDirection = availbleDirections.Contains(mainConnection) ? mainConnection : XYZ.Zero;
            }
        }
    }
}
