using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.ElementUtils;

using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public partial class SystemManager
    {
        /// <summary>
        /// Recursive walk of a connected network from one connector into a tree, as BuildSystemTree,
        /// but taps on a pipe's body (take-offs) become invisible points: the pipe's node gets a
        /// chain of invisible points, one for each group of taps at the same distance from the
        /// entry connector, ordered along the flow; the branches of a group hang under its point,
        /// and a second node of the pipe under the last point goes on through the far end.
        /// takeOffFound is set when a take-off is met; with stopAtTakeOff the walk then stops and
        /// leave is the pipe node that carries it. With firstConnector the element's taps are
        /// handled by the caller and only connectorToGoFrom is walked. Elements of
        /// elementsToOmmitForRangePipeLeave and firstPipeWithTapsId are not walked into. A
        /// direction (twd) follows only its outflow connectors and, with hasReturnElements, only
        /// elements whose system classification names its direction.
        /// </summary>
        private bool BuildSystemTreeWithInvisiblePoints(bool stopAtTakeOff, ref bool takeOffFound, Connector connectorToGoFrom, SystemTreeElement e,
            List<ElementId> visited, List<SystemTreeElement> elements, bool firstConnector, ref SystemTreeElement leave, bool hasReturnElements, TreeWalkDirection twd)
        {
            if (visited.Contains(e.Id))
                return false;
            Parameter par = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            if (par == null)
                return false;
            if (twd != null && hasReturnElements && (String.IsNullOrEmpty(par.AsString()) || par.AsString().IndexOf(twd.GetDirection()) < 0))
                return false;
            visited.Add(e.Id);
            ConnectorManager connectorManager = null;
            if (e.Element is MEPCurve)
                connectorManager = ((MEPCurve)e.Element).ConnectorManager;
            if (e.Element is FamilyInstance)
                connectorManager = ((FamilyInstance)e.Element).MEPModel.ConnectorManager;
            if (connectorManager == null)
                return false;

            if (!elementConnectors.ContainsKey(e.Element.Id.IntegerValue))
            {
                elementConnectors.Add(e.Element.Id.IntegerValue, new Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>());
                elementConnectors[e.Element.Id.IntegerValue].Add(connectorToGoFrom.Origin, SystemTypeEnumeration.ConnectorFlowDirection.OUT);
                foreach (Connector conn in connectorManager.Connectors)
                {
                    if (conn.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001 && !elementConnectors[e.Element.Id.IntegerValue].ContainsKey(conn.Origin))
                        elementConnectors[e.Element.Id.IntegerValue].Add(conn.Origin, SystemTypeEnumeration.ConnectorFlowDirection.IN);
                }
            }
            var pressureDropParameter = ParameterUtilsAc.GetParameter(e.Element, SystemGlobalParameters.PressureDrop_ParameterName);
            if (pressureDropParameter != null)
                e.PressureDrop = pressureDropParameter.AsDouble();
            elements.Add(e);

            SystemTreeElement goOnFrom = e;
            Curve locCurve = e.Element is MEPCurve && e.Element.Location is LocationCurve ? (e.Element.Location as LocationCurve).Curve : null;
            if (!firstConnector && locCurve != null && connectorManager.Connectors.Size > 2)
            {
                XYZ farEnd = CurveUtils.GetEndPoint(locCurve, 0).DistanceTo(connectorToGoFrom.Origin) < 0.0001 ? CurveUtils.GetEndPoint(locCurve, 1) : CurveUtils.GetEndPoint(locCurve, 0);
                Dictionary<XYZ, Connector> midConnCons = new Dictionary<XYZ, Connector>();
                Dictionary<int, List<XYZ>> elementsOnLine = CollectAndGroupConnectorDictionaryWhichLieOnLineWithDirection(connectorToGoFrom.Origin, connectorManager,
                    LineUtils.NewLineBound(connectorToGoFrom.Origin, farEnd), locCurve, (farEnd - connectorToGoFrom.Origin).Normalize(), ref midConnCons, twd);
                if (elementsOnLine != null && elementsOnLine.Count > 0)
                {
                    takeOffFound = true;
                    if (stopAtTakeOff)
                    {
                        leave = e;
                        return true;
                    }
                    SystemTreeElement lastPoint = null;
                    SystemTreeElement firstPoint = BuildTreeWithInvisible(stopAtTakeOff, ref takeOffFound, elementsOnLine, connectorManager, ref e, visited,
                        elements, midConnCons.Keys.ToList(), ref lastPoint, hasReturnElements, twd);
                    if (firstPoint != null)
                    {
                        e.AddChild(firstPoint);
                        goOnFrom = new SystemTreeElement(e.Element);
                        lastPoint.AddChild(goOnFrom);
                    }
                }
            }

            foreach (Connector conn in connectorManager.Connectors)
            {
                // The taps were walked above; a pipe goes on through its ends only.
                if (locCurve != null && CurveUtils.GetEndPoint(locCurve, 0).DistanceTo(conn.Origin) > 0.0001 && CurveUtils.GetEndPoint(locCurve, 1).DistanceTo(conn.Origin) > 0.0001)
                    continue;
                if (firstConnector && conn.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001)
                    continue;
                if (conn.ConnectorType == ConnectorType.Reference || (conn.Domain != Domain.DomainPiping && conn.Domain != Domain.DomainHvac)
                    || (twd != null && conn.Direction != twd.GetFlowOut()))
                    continue;
                WalkConnectorRefs(stopAtTakeOff, ref takeOffFound, conn, goOnFrom, visited, elements, ref leave, hasReturnElements, twd);
                if (stopAtTakeOff && takeOffFound)
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Walks the elements joined to one connector and hangs those that join the tree under
        /// parent; returns the children added.
        /// </summary>
        private List<SystemTreeElement> WalkConnectorRefs(bool stopAtTakeOff, ref bool takeOffFound, Connector conn, SystemTreeElement parent,
            List<ElementId> visited, List<SystemTreeElement> elements, ref SystemTreeElement leave, bool hasReturnElements, TreeWalkDirection twd)
        {
            List<SystemTreeElement> added = new List<SystemTreeElement>();
            foreach (Connector cRef in conn.AllRefs)
            {
                if (cRef.ConnectorType == ConnectorType.Reference || cRef.Owner == null || (twd != null && cRef.Direction != twd.GetFlowIn()))
                    continue;
                if ((elementsToOmmitForRangePipeLeave != null && elementsToOmmitForRangePipeLeave.Contains(cRef.Owner.Id.IntegerValue))
                    || (firstPipeWithTapsId != null && cRef.Owner.Id == firstPipeWithTapsId))
                    continue;
                SystemTreeElement child = new SystemTreeElement(cRef.Owner);
                if (BuildSystemTreeWithInvisiblePoints(stopAtTakeOff, ref takeOffFound, cRef, child, visited, elements, false, ref leave, hasReturnElements, twd))
                {
                    parent.AddChild(child);
                    added.Add(child);
                }
                if (stopAtTakeOff && takeOffFound)
                    break;
            }
            return added;
        }

        /// <summary>
        /// Builds the chain of invisible points of a pipe's taps: one point for each group of
        /// elementsOnLine (in the order of its keys), placed at the group's tap, each under the
        /// one before. The elements joined to the group's tap connectors (those of midPoints) are
        /// walked and hang under its point, marked as joined to the pipe with the group's order
        /// number. Returns the first point; lastPoint is the last one.
        /// </summary>
        private SystemTreeElement BuildTreeWithInvisible(bool stopAtTakeOff, ref bool takeOffFound, Dictionary<int, List<XYZ>> elementsOnLine, ConnectorManager cm,
            ref SystemTreeElement pipeElement, List<ElementId> visited, List<SystemTreeElement> elements, List<XYZ> midPoints, ref SystemTreeElement lastPoint,
            bool hasReturnElements, TreeWalkDirection twd)
        {
            SystemTreeElement firstPoint = null;
            SystemTreeElement leave = null;
            foreach (KeyValuePair<int, List<XYZ>> kv in elementsOnLine.OrderBy(k => k.Key))
            {
                SystemTreeElement point = new SystemTreeElement();
                point.InvisiblePoint = true;
                point.invisiblePointId = Guid.NewGuid();
                point.InvisiblePointLocation = kv.Value[0];
                point.InvisiblePointPoints = new List<XYZ>() { kv.Value[0] };
                point.orderNumber = kv.Key;
                foreach (Connector conn in cm.Connectors)
                {
                    if (!kv.Value.Any(p => p.DistanceTo(conn.Origin) < 0.001) || !midPoints.Any(p => p.DistanceTo(conn.Origin) < 0.001))
                        continue;
                    foreach (SystemTreeElement child in WalkConnectorRefs(stopAtTakeOff, ref takeOffFound, conn, point, visited, elements, ref leave, hasReturnElements, twd))
                    {
                        child.directConnectionToPipe = true;
                        child.orderNumber = kv.Key;
                    }
                }
                if (firstPoint == null)
                    firstPoint = point;
                else
                    lastPoint.AddChild(point);
                lastPoint = point;
            }
            return firstPoint;
        }

        /// <summary>
        /// Groups the tap connectors of a pipe (not at its ends) that lie on line ahead of start in
        /// direction, and for a walk direction only those that let flow out: the taps are ordered
        /// by their distance from start, and those within 0.0001 of each other share one number,
        /// from 1. midConnCons gets each tap's origin with its connector.
        /// </summary>
        private Dictionary<int, List<XYZ>> CollectAndGroupConnectorDictionaryWhichLieOnLineWithDirection(XYZ start, ConnectorManager cm, Line line, Curve locCurve,
            XYZ direction, ref Dictionary<XYZ, Connector> midConnCons, TreeWalkDirection twd)
        {
            Dictionary<XYZ, double> distances = new Dictionary<XYZ, double>();
            foreach (Connector c in cm.Connectors)
            {
                if (c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 0)) < 0.0001 || c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 1)) < 0.0001)
                    continue;
                if (twd != null && c.Direction != twd.GetFlowOut())
                    continue;
                XYZ projection = ProjectionUtils.GetPointProjectedPerpendicular(locCurve as Line, c.Origin);
                if (projection == null || (projection - start).DotProduct(direction) <= 0
                    || Math.Abs(line.GetEndPoint(0).DistanceTo(projection) + projection.DistanceTo(line.GetEndPoint(1)) - line.Length) > 0.0001)
                    continue;
                midConnCons[c.Origin] = c;
                distances[c.Origin] = projection.DistanceTo(start);
            }
            Dictionary<int, List<XYZ>> groups = new Dictionary<int, List<XYZ>>();
            double last = double.MinValue;
            foreach (KeyValuePair<XYZ, double> kv in distances.OrderBy(k => k.Value))
            {
                if (kv.Value - last >= 0.0001)
                    groups.Add(groups.Count + 1, new List<XYZ>());
                groups[groups.Count].Add(kv.Key);
                last = kv.Value;
            }
            return groups;
        }

        /// <summary>
        /// Picks the end of the pipe to walk toward: the end on the side of the tap nearest to the
        /// point; with no tap, the end nearest to the point.
        /// </summary>
        private void GetEndConnectorToGoFromByPointAndNearestTapConnector(Curve locCurve, ConnectorManager cm, ref Connector conEnd, XYZ point, Document doc)
        {
            List<Connector> ends = new List<Connector>();
            Connector nearestTap = null;
            foreach (Connector c in cm.Connectors)
            {
                if (c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 0)) < 0.0001 || c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 1)) < 0.0001)
                    ends.Add(c);
                else if (nearestTap == null || c.Origin.DistanceTo(point) < nearestTap.Origin.DistanceTo(point))
                    nearestTap = c;
            }
            if (nearestTap == null)
            {
                conEnd = ends.OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault() ?? conEnd;
                return;
            }
            XYZ toTap = nearestTap.Origin - point;
            conEnd = ends.OrderByDescending(c => (c.Origin - point).DotProduct(toTap)).FirstOrDefault() ?? conEnd;
        }

        /// <summary>The older walker's nearest connector to a point; conEnd when it finds none.</summary>
        private Connector GetNearestConnectorToReferenceGlobalPoint(Element eSystem, XYZ point, Connector conEnd, UIDocument uiDoc)
        {
            return SystemElementsWalker.SystemElementsWalkerManager.GetNearestConnectorToReferenceGlobalPoint(eSystem, point) ?? conEnd;
        }
    }
}
