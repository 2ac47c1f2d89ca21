/*
 * Builds a tree of connected MEP elements by walking connector references. It records which
 * connector each element was entered through, then rebuilds downstream chains from that record to
 * estimate fitting pressure drops and sum them along lines. BuildSystemTree must run first: it
 * fills the shared elementConnectors map (owner element id, then connector origin, then an IN/OUT
 * flag), and BuildLine only follows connectors found in that map. SetLineDrop ties the two halves
 * together: it rebuilds a chain from each tree element and passes it to CalculateSupplyLine, which
 * fills missing velocities and pressure drops down the first-child path and then totals them.
 * Pressure drops come from loss coefficients picked by fitting part type and geometry, applied to
 * the velocity head in pascals and stored back in API units.
 */
#region Namespaces
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Geometry;
using Autodesk.Revit.DB.Electrical;
#endregion

using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public partial class SystemManager
    {
        /// <summary>
        /// Depth-first walk that adds e to elements and leaves and recurses into the elements
        /// reached through its piping or HVAC connectors. It returns false when e is vetoed by the
        /// validation handler, already visited, lacks the system classification parameter or has no
        /// connector manager, and a false return tells the caller not to attach the child. On the
        /// starting call (firstConnector true) it leaves through connectors lying strictly inside
        /// the curve and through the entry connector. On later calls it tries every connector, and
        /// the one leading back returns false because its owner is already visited.
        /// </summary>
        private bool BuildSystemTree(Connector connectorToGoFrom, SystemTreeElement e, List<ElementId> visited, List<SystemTreeElement> elements, Dictionary<ElementId, SystemTreeElement> leaves, bool firstConnector)
        {
            Element tempEl;
            System.ComponentModel.CancelEventArgs arg;
            // Subscribers can veto an element by setting Cancel; this runs before the visited
            // test, so a vetoed element is never marked visited and may be offered again from
            // another neighbour.
            if (ElementValidationHandler != null)
            {
                arg = new System.ComponentModel.CancelEventArgs(false);
                ElementValidationHandler(e, arg);
                if (arg.Cancel)
                    return false;
            }
            if (visited.Contains(e.Id))
            {
                return false;
            }
            else
            {
                // Elements without a system classification parameter stop the walk here, before
                // being marked visited.
                Parameter par = ParameterUtilsAc.GetParameter(
                        e.Element, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);

                if (par == null)
                    return false;

                ConnectorManager connectorManager = null;
                // Marked visited before any recursion, so loops in the network end when the walk
                // comes back to an element.
                visited.Add(e.Id);
                if (e.Element is MEPCurve)
                {
                    MEPCurve mEP = (MEPCurve)e.Element;
                    connectorManager = mEP.ConnectorManager;
                }
                if (e.Element is FamilyInstance)
                {
                    FamilyInstance fi = (FamilyInstance)e.Element;
                    connectorManager = fi.MEPModel.ConnectorManager;
                }
                // An element with neither an MEPCurve nor a FamilyInstance connector manager
                // returns false but stays in visited, so it is not tried again.
                if (connectorManager == null)
                    return false;

                // The first visit to this owner records its connector origins in
                // elementConnectors: the connector the walk arrived through as OUT, and every
                // other connector more than 0.001 away from it as IN. BuildLine and
                // GetConnectorsDirection read these flags later, so the walk direction fixed here
                // decides which way lines are rebuilt.
                if (!elementConnectors.ContainsKey(connectorToGoFrom.Owner.Id.IntegerValue) && connectorManager != null)
                {
                    elementConnectors.Add(connectorToGoFrom.Owner.Id.IntegerValue, new Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>());
                    elementConnectors[connectorToGoFrom.Owner.Id.IntegerValue].Add(connectorToGoFrom.Origin,SystemTypeEnumeration.ConnectorFlowDirection.OUT);
                    foreach (Connector conn in connectorManager.Connectors)
                    {
                        if (conn.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001)
                        {
                            if (elementConnectors.ContainsKey(connectorToGoFrom.Owner.Id.IntegerValue))
                            {
                                if (!elementConnectors[connectorToGoFrom.Owner.Id.IntegerValue].ContainsKey(conn.Origin))
                                {

                                    elementConnectors[connectorToGoFrom.Owner.Id.IntegerValue].Add(conn.Origin, SystemTypeEnumeration.ConnectorFlowDirection.IN);
                                }
                            }
                        }                       
                    }                   
                }

                // When present, the pressure-drop parameter seeds e.PressureDrop;
                // CalculateSupplyLine and CalculateReturnLine only compute a drop for elements
                // where it is still zero.
                tempEl = e.Element;
                var pressureDropParameter = ParameterUtilsAc.GetParameter(tempEl, SystemGlobalParameters.PressureDrop_ParameterName);
                if (pressureDropParameter != null)
                {
                    e.PressureDrop = pressureDropParameter.AsDouble();
                }

                // Every accepted element enters leaves and is removed again as soon as one child
                // is attached, so leaves ends up holding the elements with no children.
                elements.Add(e);
                leaves.Add(e.Id, e);

                // orderedOrigins stays null unless e is a curve with more than two connectors. In
                // that case it maps a running number 1, 2, ... to groups of inner connector
                // origins, ordered by distance along the curve from a reference end.
                Dictionary<int, List<XYZ>> orderedOrigins = null;
                if ((e.Element is MEPCurve) && connectorManager != null && connectorManager.Connectors.Size > 2)
                {

                    try
                    {
                        MEPCurve mEP = (MEPCurve)e.Element;
                        Curve c = (mEP.Location as LocationCurve).Curve;
                        double curveLenght = c.Length;
                        Dictionary<XYZ, double> originsWithDistanceToNearestOrigin = new Dictionary<XYZ, double>();
                        XYZ refOrigin = connectorToGoFrom.Origin;

                        // On the starting element the reference end becomes the connector lying at
                        // least a full curve length (within 0.0001) from the entry connector, so
                        // positions are measured from the far end. Otherwise they are measured
                        // from the connector the walk came in through.
                        if (firstConnector)
                        {
                            foreach (Connector conn in connectorManager.Connectors)
                            {
                                if ((curveLenght - conn.Origin.DistanceTo(connectorToGoFrom.Origin)) < 0.0001)
                                {
                                    refOrigin = conn.Origin;
                                }
                            }
                        }

                        // Each connector origin is projected onto the curve's line and kept only
                        // if the projection lies more than 0.001 from the reference end and closer
                        // than the curve length. This drops connectors at or beyond either end.
                        // Any exception in this block is swallowed by the empty catch, leaving
                        // orderedOrigins null or partly filled.
                        foreach (Connector conn in connectorManager.Connectors)
                        {
                            XYZ projectionPoint = ProjectionUtils.GetPointProjectedPerpendicular(c as Line, conn.Origin);
                            if (projectionPoint.DistanceTo(refOrigin) > 0.001 && projectionPoint.DistanceTo(refOrigin) < curveLenght)
                                originsWithDistanceToNearestOrigin.Add(conn.Origin, projectionPoint.DistanceTo(refOrigin));
                        }

                        if (originsWithDistanceToNearestOrigin!=null && originsWithDistanceToNearestOrigin.Count > 0)
                        {
                            // Sorting by distance fixes the numbering: for connectors at distances
                            // 2.0, 5.0 and 5.0, the first gets number 1 and the two at 5.0 share
                            // number 2.
                            originsWithDistanceToNearestOrigin = originsWithDistanceToNearestOrigin.OrderBy(k => k.Value).ToDictionary(k=>k.Key,kv=>kv.Value);
                            orderedOrigins = new Dictionary<int, List<XYZ>>();
                            List<XYZ> inserted = new List<XYZ>();
                            int index = 1;
                            foreach (KeyValuePair<XYZ, double> currentKV in originsWithDistanceToNearestOrigin)
                            {
                                if (!CheckIfIsInserted(currentKV.Key, inserted))
                                {
                                    List<XYZ> currentConnectors = new List<XYZ>();
                                    currentConnectors.Add(currentKV.Key);
                                    inserted.Add(currentKV.Key);
                                    // Gathers every not-yet-grouped origin whose distance matches
                                    // the current one within 0.0001, so connectors at the same
                                    // station along the curve share one number.
                                    foreach (KeyValuePair<XYZ, double> kv in originsWithDistanceToNearestOrigin)
                                    {
                                        if (!CheckIfIsInserted(kv.Key, currentConnectors) && !CheckIfIsInserted(kv.Key, inserted))
                                        {
                                            if (Math.Abs(currentKV.Value - kv.Value) < 0.0001)
                                            {
                                                currentConnectors.Add(kv.Key);
                                                inserted.Add(kv.Key);
                                            }
                                        }
                                    }
                                    orderedOrigins.Add(index, currentConnectors);
                                    index++;
                                }
                            }
                        }
                    }
                    catch { }

                    }

                // Only the starting element branches from connectors strictly inside its length.
                // For a family instance that length stays 0, so this loop adds nothing.
                if (firstConnector)
                {
                    double locationCurveLenght = 0.0;
                    if (e.Element is MEPCurve)
                    {
                        MEPCurve mEP = (MEPCurve)e.Element;
                        LocationCurve lc = (mEP.Location as LocationCurve);
                        locationCurveLenght = lc.Curve.Length;
                    }

                    foreach (Connector conn in connectorManager.Connectors)
                    {
                        if (firstConnector && conn.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001 && conn.Origin.DistanceTo(connectorToGoFrom.Origin) < locationCurveLenght)
                        {
                            if (conn.ConnectorType != ConnectorType.Reference && (conn.Domain == Domain.DomainPiping || conn.Domain == Domain.DomainHvac))
                            {
                                foreach (Connector cRef in conn.AllRefs)
                                {
                                    if (cRef.ConnectorType == ConnectorType.Reference)
                                        continue;

                                    SystemTreeElement child = new SystemTreeElement(cRef.Owner);
                                    // A child the recursive call rejects is dropped; an accepted
                                    // one gets its order number from orderedOrigins when the
                                    // parent had grouped inner connectors.
                                    if (BuildSystemTree(cRef, child, visited, elements, leaves, false))
                                    {
                                        if (orderedOrigins != null)
                                        {
                                            SetAdditionalInfoForTreeElement(conn, ref child, orderedOrigins);
                                        }
                                        e.AddChild(child);
                                        leaves.Remove(e.Id);
                                    }
                                }
                            }
                        }
                    }
                }

                // Main branching loop. On the starting element it handles only the connector at
                // the entry origin and breaks after the first such connector of piping or HVAC
                // domain. On later elements it follows every piping or HVAC connector, relying on
                // visited to skip the way back.
                foreach (Connector conn in connectorManager.Connectors)
                {
                    if (firstConnector && conn.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001)
                        continue;

                    if (conn.ConnectorType != ConnectorType.Reference && (conn.Domain == Domain.DomainPiping || conn.Domain == Domain.DomainHvac))
                    {
                        foreach (Connector cRef in conn.AllRefs)
                        {
                            if (cRef.ConnectorType == ConnectorType.Reference)
                                continue;

                            SystemTreeElement child = new SystemTreeElement(cRef.Owner);
                            if (BuildSystemTree(cRef, child, visited, elements, leaves, false))
                            {
                                if (orderedOrigins != null)
                                {
                                    SetAdditionalInfoForTreeElement(conn, ref child, orderedOrigins);
                                }                                
                                e.AddChild(child);
                                leaves.Remove(e.Id);
                            }
                        }
                        if (firstConnector)
                        {
                            break;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Looks up the connector's origin in the numbered origin groups. On a match within 0.001
        /// it flags the child as directly connected with that group's number; if several groups
        /// match the last one wins, and with no match the child is left unchanged. Exceptions are
        /// swallowed.
        /// </summary>
        public void SetAdditionalInfoForTreeElement(Connector  c, ref SystemTreeElement child, Dictionary<int,List<XYZ>> orderedOrigins)
        {
            try
            {
                foreach (KeyValuePair<int, List<XYZ>> kv in orderedOrigins)
                {
                    if (kv.Value != null)
                    {
                        foreach (XYZ pointsList in kv.Value)
                        {
                            if (pointsList.DistanceTo(c.Origin) < 0.001)
                            {
                                child.directConnectionToPipe = true;
                                child.orderNumber = kv.Key;
                            }
                        }
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Membership test by hash code: returns true if any listed point has the same GetHashCode
        /// value as origin, so points count as the same exactly when their hashes agree.
        /// </summary>
        private bool CheckIfIsInserted(XYZ origin, List<XYZ> alreadyInserted)
        {
            bool inserted = false;
            foreach (XYZ currentOrigin in alreadyInserted)
            {
                if (currentOrigin.GetHashCode() == origin.GetHashCode())
                {
                    inserted = true;
                }
            }
            return inserted;
        }

            /// <summary>
            /// For each tree element, rebuilds its downstream chain with BuildLine, runs
            /// CalculateSupplyLine on it without the stop rule, and copies the chain's total drop
            /// back onto the tree element. BuildSystemTree must have filled elementConnectors
            /// first, since BuildLine gives an empty chain for elements missing from it.
            /// </summary>
            public void SetLineDrop(List<SystemTreeElement> elements)
        {
            foreach(SystemTreeElement tempSystemTreeElement in elements)
            {
                SystemTreeElement tempSystemTree= BuildLine(tempSystemTreeElement.Element);
                // BuildLine only ever assigns ConnectorIn to the root it starts from, so this
                // proceeds when the element had a recorded IN connector in the piping or HVAC
                // domain.
                if (tempSystemTree.ConnectorIn != null || tempSystemTree.ConnectorOut != null)
                {
                    CalculateSupplyLine(tempSystemTree, false);

                    tempSystemTreeElement.TotalLineDrop = tempSystemTree.TotalLineDrop;
                }
                
            }
        }

        /// <summary>
        /// Starts a fresh visited list on every call, so separate lines can pass through the same
        /// elements.
        /// </summary>
        public SystemTreeElement BuildLine(Element eSystem)
        {
            List<ElementId> visited = new List<ElementId>();
            SystemTreeElement system = new SystemTreeElement(eSystem);
            BuildLine(system, visited);
            return system;
        }

        /// <summary>
        /// Rebuilds a chain downstream from e using the flags BuildSystemTree stored. From each of
        /// e's IN connectors it follows attached connectors flagged OUT on their own element, which
        /// are the connectors later elements were entered through, so the chain follows the tree's
        /// parent-to-child direction. Each reached element gets that joining connector as
        /// ConnectorOut, and as ConnectorIn its own IN connector (the last one found when there are
        /// several).
        /// </summary>
        private bool BuildLine(SystemTreeElement e, List<ElementId> visited)
        {
            if (visited.Contains(e.Id))
                return false;

            // Elements that BuildSystemTree never reached have no recorded flags, so the line
            // stops there.
            if (!elementConnectors.ContainsKey(e.Id.IntegerValue))
                return false;

            string systemName = ParameterUtilsAc.GetParameter(e.Element,
                BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM).AsString();

            if (systemName == null)
                return false;

            ConnectorManager connectorManager = null;

            visited.Add(e.Id);

            if (e.Element is MEPCurve)
            {
                MEPCurve mEP = (MEPCurve)e.Element;
                connectorManager = mEP.ConnectorManager;
            }

            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                connectorManager = fi.MEPModel.ConnectorManager;
            }


            if (connectorManager == null)
                return false;

            Parameter par = ParameterUtilsAc.GetParameter(e.Element, SystemGlobalParameters.PressureDrop_ParameterName);
            if (par != null)
            {
                e.PressureDrop = par.AsDouble();
            }

            // Pipes expose velocity through the pipe velocity parameter; when that is missing the
            // general velocity parameter is tried, and with neither the element keeps its current
            // velocity.
            Parameter parV = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (parV == null)
            {
                parV = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_VELOCITY);
            }
            if (parV != null)
            {
                e.Velocity = parV.AsDouble();
            }

            // Only connectors flagged IN lead onward; reference connectors, connectors with no
            // recorded origin and non piping/HVAC domains are skipped.
            foreach (Connector c in connectorManager.Connectors)
            {
                if (c.ConnectorType == ConnectorType.Reference)
                    continue;

                if (!ContainsOrigin(c, elementConnectors[c.Owner.Id.IntegerValue]))
                    continue;

                if (c.Domain != Domain.DomainPiping && c.Domain != Domain.DomainHvac)
                    continue;

                if (GetConnectorsDirection(c, elementConnectors[c.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.IN)
                {
                    if (GetConnectorsDirection(c, elementConnectors[c.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.IN)
                    {
                        e.ConnectorIn = c;
                    }
                    else
                    {
                        e.ConnectorOut = c;
                    }

                    foreach (Connector cRef in c.AllRefs)
                    {
                        if (cRef.ConnectorType == ConnectorType.Reference)
                            continue;

                        if (!elementConnectors.ContainsKey(cRef.Owner.Id.IntegerValue))
                            continue;

                        if (!ContainsOrigin(cRef, elementConnectors[cRef.Owner.Id.IntegerValue]))
                            continue;

                        if (cRef.Domain != Domain.DomainPiping && cRef.Domain != Domain.DomainHvac)
                            continue;

                        // Only a neighbour entered through this joint during BuildSystemTree
                        // carries an OUT flag on its side, so the walk moves toward children and
                        // not back toward the parent.
                        if (GetConnectorsDirection(cRef, elementConnectors[cRef.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.OUT)
                        {                            
                            SystemTreeElement stree = new SystemTreeElement(cRef.Owner);
                            if(GetConnectorsDirection(cRef, elementConnectors[cRef.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.OUT)
                            {
                                stree.ConnectorOut = cRef;
                            }
                            else
                            {
                                stree.ConnectorIn = cRef;
                            }                            
                            if(stree.ConnectorOut!=null)
                            {
                                if (BuildLine(stree, visited))
                                {
                                    e.AddChild(stree);
                                }
                            }
                            else if (stree.ConnectorIn != null)
                            {
                                if (BuildLine(stree, visited))
                                {
                                    e.AddChild(stree);
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when the connector's origin matches any recorded origin within 0.0001, whatever its
        /// flag.
        /// </summary>
        private bool ContainsOrigin(Connector c, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection> cElementConnectors)
        {
            SystemTypeEnumeration.ConnectorFlowDirection direction= GetConnectorsDirection(c, cElementConnectors);
            if(direction==SystemTypeEnumeration.ConnectorFlowDirection.NONE)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search over the recorded origins with a 0.0001 tolerance. Returns the first
        /// match's flag, or NONE when nothing matches.
        /// </summary>
        private SystemTypeEnumeration.ConnectorFlowDirection GetConnectorsDirection(Connector c, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection> cElementConnectors)
        {
            foreach (KeyValuePair<XYZ, SystemTypeEnumeration.ConnectorFlowDirection> kv in cElementConnectors)
            {
                if (kv.Key.DistanceTo(c.Origin) < 0.0001)
                {
                    return kv.Value; ;
                }
            }
            return SystemTypeEnumeration.ConnectorFlowDirection.NONE;
        }

        /// <summary>
        /// Walks the first-child path from te. A zero velocity is filled from te.Parent before
        /// descending, so values pass down the chain; a missing pressure drop is computed by system
        /// type. After recursing it totals the drops below te. Later children are never visited, so
        /// only the first branch of each element counts.
        /// </summary>
        public void CalculateSupplyLine(SystemTreeElement te, bool stop)
        {
            if (te.Velocity == 0 && te.Parent != null)
            {
                te.Velocity = te.Parent.Velocity;
            }

            if (te.PressureDrop == 0)
            {
                if (_systemTypeEnum == SystemTypeEnumeration.SystemType.Pipes)
                {
                    UpdatePressureDrop(te);
                }
                else if(_systemTypeEnum == SystemTypeEnumeration.SystemType.Ducts)
                {
                    UpdatePressureDropForDuctFitting(te);
                }
            }

            if (te.Childs.Count > 0)
            {
                CalculateSupplyLine(te.Childs[0], stop);
            }

            // Runs after the recursion, so every descendant on the path already has its own drop
            // when the total is summed.
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Same walk as CalculateSupplyLine, except a zero velocity is taken from below: from the
        /// first descendant on the first-child path with a non-zero velocity, or from the path's
        /// last element (still zero) when there is none.
        /// </summary>
        public void CalculateReturnLine(SystemTreeElement te, bool stop)
        {

            if (te.Velocity == 0)
            {
                SystemTreeElement ste = te;
               while (ste.Velocity == 0)
                {
                    if (ste.Childs.Count > 0)
                    {
                        ste = ste.Childs[0];
                        continue;
                    }
                    break;
                }
                te.Velocity = ste.Velocity;
            }

            if (te.PressureDrop == 0)
            {
                if (_systemTypeEnum == SystemTypeEnumeration.SystemType.Pipes)
                {
                    UpdatePressureDrop(te);
                }
                else if (_systemTypeEnum == SystemTypeEnumeration.SystemType.Ducts)
                {
                    UpdatePressureDropForDuctFitting(te);
                }
            }

            if (te.Childs.Count > 0)
            {
                CalculateReturnLine(te.Childs[0], stop);
            }

            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Sums PressureDrop of the descendants along the first-child path, excluding te itself.
        /// With stop true the sum ends before the first descendant that has the PressureDropB
        /// parameter. Example: the path te, a (2), b (3), c (4) gives 9; with stop and b carrying
        /// that parameter it gives 2.
        /// </summary>
        public void UpdateTotalLineDrop(SystemTreeElement te, bool stop)
        {
            SystemTreeElement current = te;
            double partialLineDrop = 0.0;
            while (current.Childs.Count > 0)
            {
                current = current.Childs[0];
                if (stop && (current.Element != null) && (ParameterUtilsAc.GetParameter(current.Element, SystemGlobalParameters.PressureDropB_ParameterName) != null))
                    break;
                partialLineDrop = partialLineDrop + current.PressureDrop;
            }
            te.TotalLineDrop = partialLineDrop;
        }

        /// <summary>
        /// Estimates a pipe fitting's pressure drop as a loss coefficient times the velocity head.
        /// Only mechanical fittings with both connectors set get a value. Elbows, transitions and
        /// tees get a coefficient; any other part type keeps 0 and so gets a drop of 0.
        /// </summary>
        public void UpdatePressureDrop(SystemTreeElement te)
        {
            FamilyInstance fi = te.Element as FamilyInstance;

            if (te.ConnectorIn == null || te.ConnectorOut == null)
                return;

            if (fi != null)
            {
                MechanicalFitting mf = fi.MEPModel as MechanicalFitting;

                PipingSystem ps = null;

                if (te.ConnectorIn != null)
                {
                    ps = te.ConnectorIn.MEPSystem as PipingSystem;
                }
                else
                {
                    ps = te.ConnectorOut.MEPSystem as PipingSystem;
                }

                if (mf != null)
                {
                    double coeff = 0.0;

                    if (mf.PartType == PartType.Elbow)
                    {
                        var center = ParameterUtilsAc.GetParameter(fi, SystemGlobalParameters.CenterRadius_ParameterName);
                        var nominal = ParameterUtilsAc.GetParameter(fi, SystemGlobalParameters.NominalDiameter_ParameterName);
                        if ((center != null) && nominal != null)
                        {
                            // Ten times nominal diameter over centre radius, truncated: 0.1 over
                            // 0.15 gives 6, so coefficient 1.0. A ratio of exactly 7 first gets
                            // 1.0 and is then overwritten with 0.35. Without either parameter the
                            // coefficient is 0.7.
                            int ratio = (int)((nominal.AsDouble() / center.AsDouble()) * 10);

                            if (ratio <= 7)
                                coeff = 1.0;
                            if ((ratio >= 7) && (ratio < 15))
                                coeff = 0.35;
                            if ((ratio >= 15) && (ratio < 25))
                                coeff = 0.2;
                            if (ratio >= 25)
                                coeff = 0.15;
                        }
                        else
                            coeff = 0.7;
                    }
                    // A transition whose outlet diameter is smaller than its inlet's gets 0.5,
                    // otherwise 1.
                    if (mf.PartType == PartType.Transition)
                    {
                        double diameterOut = GetDiameter(te.ConnectorOut);
                        double diameterIn = GetDiameter(te.ConnectorIn);
                        if (diameterOut < diameterIn)
                            coeff = 0.5;
                        else
                            coeff = 1;
                    }
                    // The tee coefficient depends on how many piping connectors Revit flags Out
                    // and In, and on the two chosen connectors' angles scaled by 100 and
                    // truncated: 0 for straight, 157 for a right angle (π/2 ≈ 1.5708 rad).
                    // Unlisted combinations leave the coefficient at 0, and the values differ by
                    // whether both centre radius and nominal diameter parameters exist.
                    if (mf.PartType == PartType.Tee)
                    {
                        int countIn2 = 0;
                        int countIn = 0;
                        int angleC0 = (int)(te.ConnectorIn.Angle * 100);
                        int angleC1 = (int)(te.ConnectorOut.Angle * 100);

                        var center = ParameterUtilsAc.GetParameter(fi, SystemGlobalParameters.CenterRadius_ParameterName);
                        var nominal = ParameterUtilsAc.GetParameter(fi, SystemGlobalParameters.NominalDiameter_ParameterName);

                        foreach (Connector c in mf.ConnectorManager.Connectors)
                        {
                            if (c.Domain == Domain.DomainPiping)
                            {
                                if (c.Direction == FlowDirectionType.Out)
                                    countIn2 += 1;
                                if (c.Direction == FlowDirectionType.In)
                                    countIn += 1;
                            }
                        }

                        if (center != null && nominal != null)
                        {
                            if (countIn == 1 && countIn2 == 2 && angleC0 == 0 && angleC1 == 157)
                                coeff = 1.9;
                            if (countIn == 2 && countIn2 == 1 && angleC0 == 157 && angleC1 == 0)
                                coeff = 0.4;
                            if (countIn == 1 && countIn2 == 2 && angleC0 == 0 && angleC1 == 0)
                                coeff = 0.3;
                            if (countIn == 2 && countIn2 == 1 && angleC0 == 0 && angleC1 == 0)
                                coeff = 0.2;

                        }
                        else
                        {
                            if (countIn == 1 && countIn2 == 2 && angleC0 == 0 && angleC1 == 157)
                                coeff = 1.3;
                            if (countIn == 2 && countIn2 == 1 && angleC0 == 157 && angleC1 == 0)
                                coeff = .9;
                            if (countIn == 1 && countIn2 == 2 && angleC0 == 0 && angleC1 == 0)
                                coeff = .3;
                            if (countIn == 2 && countIn2 == 1 && angleC0 == 0 && angleC1 == 0)
                                coeff = .6;
                            if (countIn == 2 && countIn2 == 1 && angleC0 == 0 && angleC1 == 157)
                                coeff = 3.0;
                            if (countIn == 1 && countIn2 == 2 && angleC0 == 157 && angleC1 == 0)
                                coeff = 1.5;
                        }

                    }

                    // Fluid density comes from the inlet connector's piping system and is
                    // converted to kg/m³; a missing system or parameter, or a failed conversion,
                    // leaves it at 0.
                    Parameter par = null;
                    if(ps!=null)
                    {
                        par = ParameterUtilsAc.GetParameter(ps, BuiltInParameter.RBS_PIPE_FLUID_DENSITY_PARAM);
                    }

                    double denisity = 0.0;

                    if (par != null && par.StorageType == StorageType.Double)
                    {
                        denisity = par.AsDouble();
                    }

                    try
                    {
                        denisity = UnitUtilities.UnitsFromApiConversionExtensionMethods.DUT_KILOGRAMS_PER_CUBIC_METER_FromApi(denisity);
                    }
                    catch
                    {
                        denisity = 0.0;
                    }

                    double pressureDropInPascal = 0.0;

                    double velocity = UnitUtilities.UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);
                    // With a piping system the drop is coefficient × v²/2 × density, e.g. 0.35 ×
                    // 2²/2 × 1000 = 700 Pa, and a density of 0 gives 0. Without one it uses the
                    // velocity head v²/(2 × 9.8) in metres times 9807, so 2 m/s gives about 2001 ×
                    // coefficient Pa.
                    if (ps != null)
                    {
                        pressureDropInPascal = coeff * (Math.Pow(velocity, 2) / 2) * denisity;
                    }
                    else
                    {
                        double g = 9.8;
                        pressureDropInPascal = coeff * (Math.Pow(velocity, 2) / (2 * g)) * 9807;
                    }

                    te.PressureDrop = UnitUtilities.UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(pressureDropInPascal);
                }
              }
        }
        
        /// <summary>
        /// Duct counterpart of UpdatePressureDrop: it sends mechanical fittings with both
        /// connectors set to the elbow, transition or tee calculation by part type. Each
        /// calculation is wrapped, so an exception is swallowed and the remaining part-type checks
        /// still run.
        /// </summary>
        public void UpdatePressureDropForDuctFitting(SystemTreeElement te)
        {
            FamilyInstance fi = te.Element as FamilyInstance;

            if (te.ConnectorIn == null || te.ConnectorOut == null)
                return;

            if (fi != null)
            {
                MechanicalFitting mf = fi.MEPModel as MechanicalFitting;

                if(mf!=null)
                {
                    PipingSystem ps;

                    if(te.ConnectorIn!=null)
                    {
                        ps = te.ConnectorIn.MEPSystem as PipingSystem;
                    }
                    else
                    {
                        ps = te.ConnectorOut.MEPSystem as PipingSystem;
                    }

                    // Gravity in m/s², used in the velocity head v²/(2g).
                    double g = 9.8;

                    if (mf.PartType == PartType.Elbow)
                    {
                        try
                        {
                            CalculatePreasureDropForElbow(te, g);
                        }
                        catch { }

                    }
                    if (mf.PartType == PartType.Transition)
                    {
                        try
                        {
                            CalculatePreasureDropForTransition(te, g);
                        }
                        catch { }

                    }
                    if (mf.PartType == PartType.Tee)
                    {
                        try
                        {
                            CalculatePreasureDropForTee(mf,te,te.ConnectorIn, te.ConnectorOut, g);
                        }
                        catch { }
                    }


                }
            }
        }

        /// <summary>
        /// r is the distance from the inlet to where the two connector axes cross. Parallel axes
        /// leave r at 0, and then no drop is assigned.
        /// </summary>
        private void CalculatePreasureDropForElbow(SystemTreeElement te, double g)
        {
            XYZ basisZConnectorIn = te.ConnectorIn.CoordinateSystem.BasisZ;
            XYZ basisZConnectorOut = te.ConnectorOut.CoordinateSystem.BasisZ;

            if (basisZConnectorIn != null && basisZConnectorOut != null)
            {
                XYZ ptCIn = te.ConnectorIn.CoordinateSystem.Origin + 5 * basisZConnectorIn;
                XYZ ptCOut = te.ConnectorOut.CoordinateSystem.Origin + 5 * -basisZConnectorOut;

                Line l1 = LineUtils.NewLineBound(ptCIn, te.ConnectorIn.CoordinateSystem.Origin);
                Line l2 = LineUtils.NewLineBound(ptCOut, te.ConnectorOut.CoordinateSystem.Origin);

                l1 = LineUtils.MakeLineUnbound(l1);
                l2 = LineUtils.MakeLineUnbound(l2);

                XYZ intersectionPoint = IntersectionUtils.GetLinesIntersectionPoint(l1, l2);

                double r = 0.0;
                if (intersectionPoint != null)
                {
                    r = intersectionPoint.DistanceTo(te.ConnectorIn.CoordinateSystem.Origin);
                }

                double re = GetDiameter(te.ConnectorIn);

                double ro = GetDiameter(te.ConnectorOut);

                // rc divides r by the outlet connector's GetDiameter value; zero, negative or NaN
                // (0/0) ends without a drop.
                double rc = r / ro;
                if (!(rc > 0))
                    return;
                // The coefficient falls with the square of rc and scales with the inlet connector
                // angle as a fraction of a right angle. Example: rc 1.5 and angle π/2 give kr =
                // 0.2758/2.25 ≈ 0.123; at 5 m/s the head 25/19.6 × 9807 ≈ 12509 Pa yields about
                // 1533 Pa.
                double kc = 0.2758 / Math.Pow(rc, 2);
                double kr = kc * te.ConnectorIn.Angle / (Math.PI / 2);
                double velocity = UnitUtilities.UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);

                double pressureDropInPascal = kr * (Math.Pow(velocity, 2) / (2 * g)) * 9807;
                te.PressureDrop = UnitUtilities.UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(pressureDropInPascal);

            }
        }

        /// <summary>
        /// Transition loss from the ratio of the velocity on the parent side to the velocity of the
        /// first child, with a taper angle taken from the diameter change over the connector
        /// distance. No drop is assigned unless both velocities are positive.
        /// </summary>
        private void CalculatePreasureDropForTransition(SystemTreeElement te, double g)
        {
            if (te.ConnectorIn != null && te.ConnectorOut != null)
            {
                // diameterOut holds the ConnectorIn diameter and diameterIn the ConnectorOut one;
                // only their absolute difference is used, so the order does not change alfa.
                double diameterOut = GetDiameter(te.ConnectorIn);
                double diameterIn = GetDiameter(te.ConnectorOut);
                // alfa stays π/2 when the diameters differ by 0.001 or less. Otherwise it is
                // atan(half the diameter difference / connector distance): 0.2 and 0.1 over 0.5
                // gives atan(0.1) ≈ 0.0997 rad.
                double alfa = Math.PI / 2;

                double curveLenght = te.ConnectorIn.Origin.DistanceTo(te.ConnectorOut.Origin);

                double diameterDiff = Math.Abs(diameterOut - diameterIn) / 2.0;
                if (diameterDiff > 0.001)
                {
                    alfa = Math.Atan(diameterDiff / curveLenght);
                }
                
                double coeff = 0.0;
                double velIn = 0.0;
                double velOut = 0.0;

                // velOut prefers the nearest parent's velocity and falls back to an element near
                // the inlet connector when that is below 0.0001.
                velOut = GetVelocityFromNearesParent(te);
                if (velOut < 0.0001)
                {
                    velOut = GetVelocityFromAnyNearestElementToInConnector(te.ConnectorIn);
                }
                if (te.Childs != null && te.Childs.Count > 0)
                {
                   velIn = GetVelocityFromNearesChild(te.Childs[0]);
                }

                if (velOut > 0.0 && velIn > 0.0)
                {
                    double ratio = velOut / velIn;

                    // The right-angle case uses 0.415·ln(ratio) − 0.0099, so ratio 2 gives about
                    // 0.278. Otherwise it is a quadratic in log10(ratio) minus a small angle term:
                    // ratio 2 and alfa 0.1 give about 0.155. A ratio within 0.001 of 1 overrides
                    // both with 1.0.
                    if (Math.Abs(alfa - (Math.PI / 2.0)) < 0.001)
                    {
                        coeff = 0.415 * Math.Log(ratio) - 0.0099;                        
                    }
                    else
                    {
                        coeff= -0.58038182760732 * Math.Pow(Math.Log10(ratio), 2) + 0.68996565826337 * Math.Log10(ratio) - 0.0002862281611 * alfa;

                    }
                    if (Math.Abs(ratio - 1) < .001)
                    {
                        coeff = 1.0;
                    }

                    // The head uses the element's own velocity, not velIn or velOut.
                    double velocity = UnitUtilities.UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);
                    double pressureDropInPascal = coeff * (Math.Pow(velocity, 2) / (2 * g)) * 9807;
                    te.PressureDrop = UnitUtilities.UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(pressureDropInPascal);
                }
            }

        }
    }
}
