/*
 * Chooses where a walk along a range pipe should start, and builds a system tree from that point.
 * BuildLineTreeWithInvisiblePointsForRange projects the picked point onto the pipe axis.
 * GetConnectorToGoFromForRangePipe then picks a start connector: it classifies each end with
 * CheckConnector and, when needed, follows chained range pipes with MoveToLastRangePipeInLeave.
 * The root of the tree is either the junction fitting found there or an invisible point at the
 * connector. When a fitting is found, DefineJunctionTypeForFitting and CountRangesAndDistributions
 * count the ranges and distribution branches on it to label the junction as sided or centred.
 * Probe walks and the main walk share the firstPipeWithTapsId and elementsToOmmitForRangePipeLeave
 * fields, which are set before each walk and cleared after it. When neither end can be preferred,
 * a message box is shown and null is returned.
 */
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.Revit.UI;
using Ac = Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System.Windows.Forms;
using static BelveTra.Revit.Extentions.MEP.TreeWalkDirection;
using Autodesk.Revit.DB.Electrical;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.Attributes;

namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    /// <summary>
    /// Class for building complete series of system elements starting from selected element (left and right or top and down)
    /// </summary>
    public partial class SystemManager
    {
        /// <summary>
        /// Supply Tree
        /// </summary>
        private SystemTreeElement teSupply;
        /// <summary>
        /// Return Tree
        /// </summary>
        private SystemTreeElement teReturn;
        /// <summary>
        /// The supply elements
        /// </summary>
        private List<SystemTreeElement> elementsSupply;
        /// <summary>
        /// The return elements
        /// </summary>
        private List<SystemTreeElement> elementsReturn;
        /// <summary>
        /// Represents Revit
        /// </summary>
        private UIApplication _uiApp;
        /// <summary>
        ///  The Creation object, by which it is possible to create new entities in Revit
        /// </summary>
        private Autodesk.Revit.Creation.Application _appCreation;
        /// <summary>
        ///  An abstraction of Revit Application level. Applications level include New, Open, Close, document level events, and Revit options
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application _applicationServices;
        /// <summary>
        /// Represents user interface for a Revit document
        /// </summary>
        private UIDocument _uidoc;
        /// <summary>
        /// Supply system leaves
        /// </summary>
        private Dictionary<ElementId, SystemTreeElement> leavesSupply;
        /// <summary>
        /// Return system leaves
        /// </summary>
        private Dictionary<ElementId, SystemTreeElement> leavesReturn;

        #region Methods for range pipe
        /// <summary>
        /// Method for building tree with invisible points for range pipe
        /// </summary>
        /// <param name="eSystem">the element system to start from</param>
        /// <param name="r">the selected reference</param>
        /// <param name="junctionConnetion">the <see cref="RangeConnectionType"/> between range and pipe</param>
        /// <param name="junctionWasSet">boolean value indicating if junction was set through this method</param>
        /// <param name="startPointP">the start point from which to check (if reference is null)</param>
        /// <param name="direction">the tree walking direction</param>
        /// <returns></returns>
        public SystemTreeElement BuildLineTreeWithInvisiblePointsForRange(Element eSystem, Reference r, ref RangeConnectionType junctionConnetion, ref bool junctionWasSet, XYZ startPointP = null, Direction direction = Direction.Bidirectional)
        {
            // The result stays null and is returned as null when the element has no curve
            // location, has no connector manager, or no start connector could be chosen.
            SystemTreeElement stEl = null;
            // Direct cast: an element that is not an MEPCurve throws InvalidCastException here,
            // and this method does not catch it. Callers must pass a curve-based element such as a
            // pipe or duct.
            MEPCurve eSystemMEPCurve = (MEPCurve)eSystem;
            Curve locCurve = null;
            ConnectorManager connectorManager = eSystemMEPCurve.ConnectorManager;
            if (eSystemMEPCurve.Location != null && eSystemMEPCurve.Location is LocationCurve)
            {
                locCurve = (eSystemMEPCurve.Location as LocationCurve).Curve;
            }
            if (locCurve != null && connectorManager != null)
            {
                XYZ startPoint = null;
                // A reference wins over startPointP: when one is given, its GlobalPoint (the
                // picked point on the element) is used. startPointP is read only when the
                // reference is null.
                if (r == null)
                {
                    startPoint = startPointP;
                }
                else
                {
                    startPoint = r.GlobalPoint;
                }
                // Projecting onto the axis turns a pick anywhere on the pipe's surface into a
                // point on its centre line, so the nearest-end test compares positions along the
                // pipe. The curve is passed as a Line, so the range pipe is treated as a straight
                // segment.
                XYZ projPoint = BelveTra.Geometry.ProjectionUtils.GetPointProjectedPerpendicular(locCurve as Autodesk.Revit.DB.Line, startPoint);
                Element startFitting = null;
                Element startPipe = null;

                // startFitting and startPipe are filled by reference. A null connector means the
                // ends could not be resolved; in some of those cases the user has already been
                // shown a message.
                Connector connectorToGoFrom = GetConnectorToGoFromForRangePipe(locCurve, projPoint, connectorManager.Connectors, ref startFitting, ref startPipe);
                if (connectorToGoFrom != null)
                {
                    stEl = new SystemTreeElement(eSystem);

                    SystemTreeElement nextElement = null;
                    SystemTreeElement leaveElement = null;
                    List<ElementId> visited = new List<ElementId>();
                    
                    List<SystemTreeElement> leaves = new List<SystemTreeElement>();
                    SetSystemTypeEnumeration(eSystem);
                    // The root is the distribution fitting when one was found at the chosen end.
                    // Otherwise it is a synthetic invisible point that has no Revit element,
                    // placed at the connector origin and identified by a fresh Guid.
                    if (startFitting != null)
                    {
                        stEl = new SystemTreeElement(startFitting);
                    }
                    else
                    {
                        stEl = new SystemTreeElement();
                        stEl.InvisiblePoint = true;
                        stEl.invisiblePointId = Guid.NewGuid();
                        stEl.InvisiblePointLocation = connectorToGoFrom.Origin;
                        // The point list holds just the single connector origin, so the invisible
                        // root has one location both as a point and as a list.
                        stEl.InvisiblePointPoints = new List<XYZ>() { connectorToGoFrom.Origin };
                    }

                    
                    SystemTreeElement el = null;
                    // The first child is the range pipe that the connector search moved to, when
                    // it moved. Otherwise it is the selected element itself.
                    if (startPipe == null)
                    { 
                        el = new SystemTreeElement(eSystem);
                    }
                    else
                    {
                        el = new SystemTreeElement(startPipe);
                    }
                   
                    
                    SystemTreeElement leave = null;
                    bool stop2 = false;

                    // firstPipeWithTapsId holds the fitting's id while the tree is built, and it
                    // is cleared again after the main walk.
                    if (startFitting != null)
                    {
                        firstPipeWithTapsId = startFitting.Id;
                    }
                    if (startFitting != null)
                    {
                        // The fitting is marked visited before the walk, so the main walk does not
                        // re-enter it from the start pipe.
                        visited.Add(startFitting.Id);
                        // rangesCount starts at 1 because CountRangesAndDistributions skips the
                        // fitting connector that sits on connectorToGoFrom's origin. The range
                        // already in hand is therefore counted up front, and only the other
                        // connectors add to the counts.
                        int rangesCount = 1;
                        int distributionsCount = 0;
                        DefineJunctionTypeForFitting(startFitting, connectorToGoFrom, ref rangesCount, ref distributionsCount);
                        // Worked cases: 1 range with 0, 1 or 2 distributions gives Sided. 2 ranges
                        // with 1 distribution gives Centerd. 3 ranges with 3 distributions gives
                        // Centerd through the second rule. 3 ranges with 1 distribution matches
                        // neither rule, so junctionConnetion keeps the value the caller passed in.
                        if (rangesCount == 1 && (distributionsCount == 0 || distributionsCount == 1 || distributionsCount == 2))
                        {
                            junctionConnetion = RangeConnectionType.Sided;
                        }
                        else if ((rangesCount == 2 && distributionsCount == 1) || (rangesCount > 1 && rangesCount == distributionsCount))
                        {
                            junctionConnetion = RangeConnectionType.Centerd;
                        }
                        
                        // The flag is set whenever a start fitting exists, even when neither rule
                        // matched and the junction type was left as the caller gave it.
                        junctionWasSet = true;
                        // The junction type is also stored on the root. Its additional-info object
                        // is created only when missing, so existing info on the fitting's tree
                        // element is kept.
                        if (stEl.SystemTreeElementAdditionalInfo == null)
                        {
                            stEl.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                        }
                        stEl.SystemTreeElementAdditionalInfo.RangeConnectionType = junctionConnetion;
                    }

                    // The omit list is cleared so that ids left over from probe walks in
                    // CountRangesAndDistributions do not limit the main walk.
                    elementsToOmmitForRangePipeLeave = null;
                    // The leading false here contrasts with the true passed by the probe walks.
                    // The root gets children only when the walk reports success: the leave it
                    // produced if any, otherwise the first child element. On failure the root is
                    // returned without children.
                    if (BuildSystemTreeWithInvisiblePoints(false, ref stop2, connectorToGoFrom, el, visited, leaves, false, ref leave, false, null))
                    {
                        if (leave != null)
                        {
                            stEl.AddChild(leave);
                        }
                        else
                        {
                            stEl.AddChild(el);
                        }
                    }
                    // The field is cleared so later walks on this manager do not see this
                    // fitting's id.
                    firstPipeWithTapsId = null;
                }
            }
            return stEl;
        }
        /// <summary>
        /// Method for defining junction type for fitting (through counting)
        /// </summary>
        /// <param name="startFitting">the start fitting</param>
        /// <param name="connectorToGoFrom">the connector to start from</param>
        /// <param name="rangeCount">how much ranges we have found</param>
        /// <param name="distributionCount">how much distribution elements</param>
        private void DefineJunctionTypeForFitting(Element startFitting, Connector connectorToGoFrom, ref int rangeCount, ref int distributionCount)
        {
            // Any failure is swallowed, such as a start fitting that is not a FamilyInstance or
            // has no MEPModel. The counts then keep their initial values. With the caller's values
            // of 1 and 0 that classifies the junction as Sided.
            try
            {
                FamilyInstance familyInstance = startFitting as FamilyInstance;
                ConnectorManager connectorManager = familyInstance.MEPModel.ConnectorManager;
                if (connectorManager != null)
                {
                    // connectorToGoFrom is passed as the parent, so the fitting connector that
                    // coincides with it (the side facing the start pipe) is excluded from the
                    // count.
                    CountRangesAndDistributions(connectorToGoFrom, connectorManager.Connectors, ref rangeCount, ref distributionCount);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Method for counting ranges and distributions for element
        /// </summary>
        /// <param name="parentConnector">the parent connector</param>
        /// <param name="connectorSet">the connector set</param>
        /// <param name="rangeCount">how much ranges</param>
        /// <param name="distributionCount">how much distributions</param>
        private void CountRangesAndDistributions(Connector parentConnector, ConnectorSet connectorSet, ref int rangeCount, ref int distributionCount)
        {
            try
            {
                int freeConnector = 0;
                // Each fitting connector is examined independently. A single connector can add to
                // both counts if its references include both kinds of curve.
                foreach (Connector connector in connectorSet)
                {
                    if (!connector.IsConnected)
                    {
                        freeConnector++;
                    }
                    // Connectors within 0.0001 internal units of the parent connector are treated
                    // as the parent's own joint and skipped.
                    if (connector.Origin.DistanceTo(parentConnector.Origin) > 0.0001)
                    {
                        // This per-connector try keeps one failing connector from stopping the
                        // count of the others.
                        try
                        {
                            if (connector.AllRefs != null && connector.AllRefs.Size > 0)
                            {
                                foreach (Connector refConnector in connector.AllRefs)
                                {
                                    // A branch curve that is not a range pipe and is not the
                                    // parent's own element is probed with a throwaway walk to
                                    // learn whether it leads on as a distribution.
                                    if (refConnector.Owner != null && refConnector.Owner.Id != parentConnector.Owner.Id && refConnector.Owner is MEPCurve && !IsRangePipe(refConnector.Owner))
                                    {
                                        List<ElementId> visited = new List<ElementId>();
                                        List<SystemTreeElement> leaves = new List<SystemTreeElement>();
                                        SystemTreeElement el = new SystemTreeElement(refConnector.Owner);
                                        SystemTreeElement leave = null;
                                        // The shared omit list hands the probe walk three ids: the
                                        // parent's element, the branch curve, and the connector's
                                        // owner, which is the fitting.
                                        elementsToOmmitForRangePipeLeave = new List<int>() { parentConnector.Owner.Id.IntegerValue, refConnector.Owner.Id.IntegerValue, connector.Owner.Id.IntegerValue };
                                        bool stop2 = false;
                                        // The leading true marks this as a probe. The tree it
                                        // builds is discarded, and only the stop flag is read
                                        // afterwards.
                                        BuildSystemTreeWithInvisiblePoints(true, ref stop2, refConnector, el, visited, leaves, false, ref leave, false, null);
                                        // Both shared fields are reset after every probe, so the
                                        // next probe and the main walk start without leftovers.
                                        firstPipeWithTapsId = null;
                                        elementsToOmmitForRangePipeLeave = null;
                                        // For example, a tee whose third connector joins a branch
                                        // pipe that the probe stops on gives distributionCount 1.
                                        if (stop2)
                                        {
                                            distributionCount++;
                                        }
                                    }
                                    else if (refConnector.Owner != null && refConnector.Owner.Id != parentConnector.Owner.Id && refConnector.Owner is MEPCurve && IsRangePipe(refConnector.Owner))
                                    {
                                        // Range pipes on other connectors are counted without
                                        // being walked.
                                        rangeCount++;
                                    }

                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Method for getting connector to go from for non straight system pipe (including range pipe)
        /// </summary>
        /// <param name="locCurve">the pipe location curve (always straight)</param>
        /// <param name="startPoint">the start point</param>
        /// <param name="connectorSet">the connector set</param>
        /// <param name="startFitting">the start fitting</param>
        /// <param name="startPipe">the start pipe</param>
        /// <returns></returns>
        private Connector GetConnectorToGoFromForRangePipe(Curve locCurve, XYZ startPoint, ConnectorSet connectorSet, ref Element startFitting, ref Element startPipe)
        {
            // The result stays null unless a branch returns a connector. Any exception, including
            // an index error when fewer than two end connectors were collected, also ends in null.
            Connector resultConnector = null;
            try
            {
                List<Tuple<Connector, ConnectionStatus, Element>> mainEndingConnectors = new List<Tuple<Connector, ConnectionStatus, Element>>();
                // The end connector nearest the projected pick point becomes the first candidate,
                // so the end the user clicked closer to is examined first.
                Connector connectorToStart = GetNearestEndConnectorToPoint(startPoint, locCurve, connectorSet);
                List<Connector> passableConnectors = new List<Connector>();
                passableConnectors.Add(connectorToStart);
                // The other end connectors are added: those lying on a curve end point more than
                // 0.001 from the first. Taps along the pipe body are excluded because their
                // origins are not at either end. For a straight pipe the list is normally [near
                // end, far end].
                foreach (Connector connector in connectorSet)
                {
                    if (connector != null && connector.Origin.DistanceTo(connectorToStart.Origin) > 0.001 && (connector.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurve, 0)) < 0.0001 ||
                       connector.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurve, 1)) < 0.0001))
                    {
                        passableConnectors.Add(connector);
                    }
                }
                foreach (var connector in passableConnectors)
                {
                    ConnectionStatus connStatus = ConnectionStatus.Empty;
                    Element outStartFitting = null;
                    // visited is null here, so CheckConnector and its helpers get no visited list
                    // for this end-by-end check.
                    CheckConnector(connector, ref connStatus, ref outStartFitting, null);
                    // A distribution fitting at either end wins at once, and the near end is
                    // tested first. The fitting is reported through startFitting.
                    if (connStatus == ConnectionStatus.ConnectedToFittingWithDistribution)
                    {
                        startFitting = outStartFitting;
                        return connector;
                    }
                    mainEndingConnectors.Add(new Tuple<Connector, ConnectionStatus, Element>(connector, connStatus, outStartFitting));
                }
                // These index checks assume two ends. When both ends have the same status, whether
                // both open or both ending fittings, neither end is preferred, so the user is told
                // the range pipe was not recognised.
                if ((mainEndingConnectors[0].Item2 == ConnectionStatus.Empty && mainEndingConnectors[1].Item2 == ConnectionStatus.Empty) ||
                    (mainEndingConnectors[0].Item2 == ConnectionStatus.EndingFitting && mainEndingConnectors[1].Item2 == ConnectionStatus.EndingFitting))
                {
                    MessageBoxUtilities.ShowMessage("messageRangePipeNotRecognized", MessageBoxIcon.Asterisk);
                    return null;
                }
                // With one open end and an ending fitting at the other, the walk starts from the
                // open end. startPipe is the selected pipe itself, since both candidates are its
                // own connectors.
                if (mainEndingConnectors[1].Item2 == ConnectionStatus.Empty && mainEndingConnectors[0].Item2 == ConnectionStatus.EndingFitting)
                {
                    startPipe = mainEndingConnectors[1].Item1.Owner;
                    startFitting = mainEndingConnectors[1].Item3;
                    // Without a fitting, the first unconnected end connector of startPipe is
                    // returned. If none is unconnected, or the lookup throws, the recorded
                    // connector is returned instead.
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return mainEndingConnectors[1].Item1;
                }
                // Mirror of the case above, with the open end found first.
                if (mainEndingConnectors[0].Item2 == ConnectionStatus.Empty && mainEndingConnectors[1].Item2 == ConnectionStatus.EndingFitting)
                {
                    startPipe = mainEndingConnectors[0].Item1.Owner;
                    startFitting = mainEndingConnectors[0].Item3;
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return mainEndingConnectors[0].Item1;
                }
                bool hasClosingFitting = mainEndingConnectors[0].Item2 == ConnectionStatus.ConnectedToClosingFitting || mainEndingConnectors[1].Item2 == ConnectionStatus.ConnectedToClosingFitting;
                List<Tuple<ConnectionStatus, Connector, Element, Element>> movedToLast = new List<Tuple<ConnectionStatus, Connector, Element, Element>>();
                int counter = 0;
                // Each end is followed through fittings along chained range pipes to the last
                // range pipe reached. The status found there is compared in place of the immediate
                // neighbour's.
                foreach (Tuple<Connector, ConnectionStatus, Element> startingConnector in mainEndingConnectors)
                {
                    ConnectionStatus lastPipesConnectionStatus = ConnectionStatus.Empty;
                    Element lastFitting = null;
                    Element lastPipe = null;
                    bool stop = false;
                    Connector lastConnector = null;
                    // A fresh visited list per end keeps the two walks from blocking each other.
                    List<ElementId> visited = new List<ElementId>();
                    MoveToLastRangePipeInLeave(ref stop, true, visited, startingConnector.Item1, ref lastPipesConnectionStatus, ref lastFitting, ref lastConnector, ref lastPipe);
                    // A distribution found further along either chain wins at once, with the pipe,
                    // fitting and connector recorded by the walk.
                    if (stop && lastPipesConnectionStatus == ConnectionStatus.ConnectedToFittingWithDistribution)
                    {
                        startPipe = lastPipe;
                        startFitting = lastFitting;
                        return lastConnector;
                    }
                    // When the walk reached no other range pipe, the end's own element stands in
                    // as the last pipe.
                    if (lastPipe == null)
                    {
                        lastPipe = startingConnector.Item1.Owner;
                    }
                    // An end that was open from the start keeps its own connector, so the Empty
                    // side always has a connector to return.
                    if (lastPipesConnectionStatus == ConnectionStatus.Empty && lastConnector == null)
                    {
                        lastConnector = startingConnector.Item1;
                    }
                    movedToLast.Add(new Tuple<ConnectionStatus, Connector, Element, Element>(lastPipesConnectionStatus, lastConnector, lastPipe, lastFitting));
                    counter++;
                }
                // The pairs are tested in a fixed order: closing fitting, then fitting with range,
                // then ending fitting. In each pair the Empty side is chosen. Example: the near
                // chain ends open (Empty) and the far chain ends at a one-connector fitting
                // (ConnectedToClosingFitting), so the near chain's last pipe and connector are
                // used.
                if (movedToLast[0].Item1 == ConnectionStatus.Empty && movedToLast[1].Item1 == ConnectionStatus.ConnectedToClosingFitting)
                {
                    startPipe = movedToLast[0].Item3;
                    startFitting = movedToLast[0].Item4;
                    // As in the earlier branches, a pipe without a start fitting is re-entered
                    // through its first unconnected end connector when it has one.
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return movedToLast[0].Item2;
                }
                // Mirror of the pair above, with the chains swapped.
                if (movedToLast[1].Item1 == ConnectionStatus.Empty && movedToLast[0].Item1 == ConnectionStatus.ConnectedToClosingFitting)
                {
                    startPipe = movedToLast[1].Item3;
                    startFitting = movedToLast[1].Item4;
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return movedToLast[1].Item2;
                }
                // An open chain paired with a chain that reached a fitting leading on to another
                // range: the open chain is chosen.
                if (movedToLast[0].Item1 == ConnectionStatus.Empty && movedToLast[1].Item1 == ConnectionStatus.ConnectedToFittingWithRange)
                {
                    startPipe = movedToLast[0].Item3;
                    startFitting = movedToLast[0].Item4;
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return movedToLast[0].Item2;
                }
                // Mirror of the pair above.
                if (movedToLast[1].Item1 == ConnectionStatus.Empty && movedToLast[0].Item1 == ConnectionStatus.ConnectedToFittingWithRange)
                {
                    startPipe = movedToLast[1].Item3;
                    startFitting = movedToLast[1].Item4;
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return movedToLast[1].Item2;
                }
                // An open chain paired with a chain ending at an ending fitting: the open chain is
                // chosen.
                if (movedToLast[0].Item1 == ConnectionStatus.Empty && movedToLast[1].Item1 == ConnectionStatus.EndingFitting)
                {
                    startPipe = movedToLast[0].Item3;
                    startFitting = movedToLast[0].Item4;
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return movedToLast[0].Item2;
                }
                // Mirror of the pair above.
                if (movedToLast[1].Item1 == ConnectionStatus.Empty && movedToLast[0].Item1 == ConnectionStatus.EndingFitting)
                {
                    startPipe = movedToLast[1].Item3;
                    startFitting = movedToLast[1].Item4;
                    if (startFitting == null && startPipe != null)
                    {
                        try
                        {
                            MEPCurve mepCurve = (MEPCurve)startPipe;
                            ConnectorManager connectorManagerLocal = mepCurve.ConnectorManager;
                            Curve locCurveLocal = (mepCurve.Location as LocationCurve).Curve;
                            foreach (Connector connectorLocal in connectorManagerLocal.Connectors)
                            {
                                if ((connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 0)) < 0.0001 || connectorLocal.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurveLocal, 1)) < 0.0001)
                                    && !connectorLocal.IsConnected)
                                {
                                    return connectorLocal;
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    return movedToLast[1].Item2;
                }
                // Identical statuses at both chain ends give no preferred side, so the same
                // message is shown and null returned.
                if ((movedToLast[0].Item1 == ConnectionStatus.Empty && movedToLast[1].Item1 == ConnectionStatus.Empty) ||
                   (movedToLast[0].Item1 == ConnectionStatus.ConnectedToClosingFitting && movedToLast[1].Item1 == ConnectionStatus.ConnectedToClosingFitting) ||
                   (movedToLast[0].Item1 == ConnectionStatus.EndingFitting && movedToLast[1].Item1 == ConnectionStatus.EndingFitting))
                {
                    MessageBoxUtilities.ShowMessage("messageRangePipeNotRecognized", MessageBoxIcon.Asterisk);
                    return null;
                }
            }
            catch
            {
            }
            // Any other combination, such as both chains reaching fittings with ranges, reaches
            // this line and returns null without a message.
            return resultConnector;
        }
        /// <summary>
        /// Method for moving to last range pipe in leave
        /// </summary>
        /// <param name="stop">boolean value indicating if we need to stop walk</param>
        /// <param name="first">first run</param>
        /// <param name="visited">the visited elements</param>
        /// <param name="parentConnector">the parent connector</param>
        /// <param name="lastPipesConnectionStatus">connection status</param>
        /// <param name="lastFitting">the last fitting</param>
        /// <param name="lastConnector">the last connector</param>
        /// <param name="startPipe">the destination pipe</param>
        private void MoveToLastRangePipeInLeave(ref bool stop, bool first, List<ElementId> visited, Connector parentConnector, ref ConnectionStatus lastPipesConnectionStatus, ref Element lastFitting, ref Connector lastConnector, ref Element startPipe)
        {
            // Once any call sets stop, every pending call in the recursion returns without
            // scanning further.
            if (!stop)
            {
                // The visited check stops cycles in looped networks. The element is added before
                // its connectors are scanned, so paths back to it are skipped.
                if (visited.Contains(parentConnector.Owner.Id))
                {
                    return;
                }
                Curve locCurve = null;
                ConnectorManager connectorManager = null;
                visited.Add(parentConnector.Owner.Id);
                // Curves supply both connectors and a location curve, which is used for the end
                // filter below. Family instances such as fittings, valves and equipment supply
                // connectors through MEPModel. Other owners leave the manager null and contribute
                // nothing.
                if (parentConnector.Owner is MEPCurve)
                {
                    MEPCurve eSystemMEPCurve = (MEPCurve)parentConnector.Owner;
                    connectorManager = eSystemMEPCurve.ConnectorManager;
                    if (eSystemMEPCurve.Location != null && eSystemMEPCurve.Location is LocationCurve)
                    {
                        locCurve = (eSystemMEPCurve.Location as LocationCurve).Curve;
                    }
                }
                else if (parentConnector.Owner is FamilyInstance)
                {
                    FamilyInstance fi = (FamilyInstance)parentConnector.Owner;
                    connectorManager = fi.MEPModel.ConnectorManager;
                }
                if (connectorManager != null)
                {
                    foreach (Connector connector in connectorManager.Connectors)
                    {
                        // On the first call only the connector at the starting end is followed, so
                        // the walk leaves the selected pipe through the chosen end only.
                        if (first && connector.Origin.DistanceTo(parentConnector.Origin) > 0.0001)
                        {
                            //skipping connectors to other elements as well as parent connector
                            continue;
                        }
                        // On curves, connectors more than 0.001 from both ends are side taps. They
                        // are skipped, so branches tapped into a pipe's side are not followed.
                        if (locCurve != null && connector.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurve, 0)) > 0.001 &&
                            connector.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurve, 1)) > 0.001)
                        {
                            continue;
                        }
                        // This per-connector try lets a failing connector, for example one whose
                        // owner has no category, be skipped while the remaining connectors are
                        // still followed.
                        try
                        {
                            if (connector.AllRefs != null && connector.AllRefs.Size > 0)
                            {
                                foreach (Connector refConnector in connector.AllRefs)
                                {
                                    if (refConnector.Owner != null && !(refConnector.Owner is MEPCurve) && !(refConnector.Owner is FamilyInstance)) //we can move only to pipes, fittings, valves and equipment
                                    {
                                        continue;
                                    }
                                    if (refConnector.Owner != null && visited.Contains(refConnector.Owner.Id)) //already looking at the owner
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        if (refConnector.Owner != null && refConnector.Owner.Id != parentConnector.Owner.Id)
                                        {
                                            // Curves that are not range pipes are not entered, so
                                            // the walk stays on range pipes and the fittings
                                            // between them.
                                            if (refConnector.Owner is MEPCurve && !IsRangePipe(refConnector.Owner))
                                            {
                                                continue;
                                            }
                                            else if (refConnector.Owner is MEPCurve && IsRangePipe(refConnector.Owner))
                                            {
                                                // The latest range pipe reached is recorded as the
                                                // candidate start pipe.
                                                startPipe = refConnector.Owner;
                                            }
                                            if (refConnector.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting) //pipe fitting
                                            {
                                                ConnectionStatus localConnectionStatus = ConnectionStatus.Empty;
                                                Element startFitting = null;
                                                // The current element's connector is classified, not
                                                // the neighbour's. The shared visited list lets the
                                                // helpers avoid elements this walk has already
                                                // passed.
                                                CheckConnector(connector, ref localConnectionStatus, ref startFitting, visited);
                                                // These four statuses end the walk. Any other
                                                // status, such as a fitting leading on to another
                                                // range, falls through and the walk continues
                                                // through the fitting.
                                                if (localConnectionStatus == ConnectionStatus.ConnectedToFittingWithDistribution || localConnectionStatus == ConnectionStatus.Empty ||
                                                   localConnectionStatus == ConnectionStatus.ConnectedToClosingFitting || localConnectionStatus == ConnectionStatus.EndingFitting)
                                                {
                                                    stop = true;
                                                    // At a distribution fitting, the fitting and the
                                                    // current element's connector are recorded, so the
                                                    // caller starts at that joint.
                                                    if (localConnectionStatus == ConnectionStatus.ConnectedToFittingWithDistribution)
                                                    {
                                                        lastPipesConnectionStatus = localConnectionStatus;
                                                        lastFitting = startFitting;
                                                        lastConnector = connector;
                                                    }
                                                    else if (localConnectionStatus == ConnectionStatus.Empty || localConnectionStatus == ConnectionStatus.EndingFitting)
                                                    {
                                                        lastPipesConnectionStatus = localConnectionStatus;
                                                        if (refConnector.Owner != null && refConnector.Owner is FamilyInstance)
                                                        {
                                                            lastFitting = refConnector.Owner;
                                                        }
                                                        if (locCurve != null)
                                                        {
                                                            startPipe = parentConnector.Owner;
                                                        }
                                                        lastConnector = refConnector;
                                                    }
                                                    else if (localConnectionStatus == ConnectionStatus.ConnectedToClosingFitting)
                                                    {
                                                        lastPipesConnectionStatus = localConnectionStatus;
                                                    }
                                                    return;
                                                }
                                            }
                                            //if found nothing
                                            lastConnector = connector;
                                            // Recursion continues with first set to false, so
                                            // every end connector of the next element is
                                            // considered. lastConnector has already been updated
                                            // to the connector just crossed.
                                            MoveToLastRangePipeInLeave(ref stop, false, visited, refConnector, ref lastPipesConnectionStatus, ref lastFitting, ref lastConnector, ref startPipe);
                                        }

                                    }
                                }

                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Method for getting nearest end connector to point
        /// </summary>
        /// <param name="startPoint">the start point</param>
        /// <param name="locCurve">the pipe location curve</param>
        /// <param name="connectorSet">the connector set</param>
        /// <returns></returns>
        private Connector GetNearestEndConnectorToPoint(XYZ startPoint, Curve locCurve, ConnectorSet connectorSet)
        {
            // Example: for a pipe from (0,0,0) to (10,0,0) and a start point of (3,0,0), the end
            // connectors are 3 and 7 away, so the connector at the origin is returned.
            double distance = double.MaxValue;
            Connector result = null;
            foreach (Connector connector in connectorSet)
            {
                // Only connectors within 0.0001 of a curve end take part. Side taps are never
                // returned.
                if (connector.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurve, 0)) < 0.0001 || connector.Origin.DistanceTo(BelveTra.Geometry.CurveUtils.GetEndPoint(locCurve, 1)) < 0.0001)
                {
                    double dist = connector.Origin.DistanceTo(startPoint);
                    // The strict comparison keeps the first connector seen when two ends are
                    // equally far from the point.
                    if (dist < distance)
                    {
                        distance = dist;
                        result = connector;
                    }
                }
            }
            // This is null when no connector lies on a curve end, for instance when the connector
            // set is empty.
            return result;
        }
        /// <summary>
        /// Method for checking connector
        /// </summary>
        /// <param name="c">the connector to check</param>
        /// <param name="connectionStatus">the connection status</param>
        /// <param name="startFitting">the start fitting</param>
        /// <param name="visited">the visited</param>
        private void CheckConnector(Connector c, ref ConnectionStatus connectionStatus, ref Element startFitting, List<ElementId> visited)
        {
            // A null connector leaves connectionStatus and startFitting exactly as the caller set
            // them.
            if (c != null)
            {
                try
                {
                    // Only the first reference owned by a pipe fitting decides the status, because
                    // each fitting branch returns. References owned by c's own element are
                    // ignored.
                    if (c.IsConnected && c.AllRefs != null && c.AllRefs.Size > 0)
                    {
                        foreach (Connector refConnector in c.AllRefs)
                        {
                            if (refConnector.Owner != null && refConnector.Owner.Id != c.Owner.Id)
                            {
                                if (refConnector.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting) //pipe fitting
                                {
                                    FamilyInstance fi = refConnector.Owner as FamilyInstance;
                                    ConnectorManager connectorManager = fi.MEPModel.ConnectorManager;
                                    // A fitting with a single connector ends the run here.
                                    if (connectorManager.Connectors != null && connectorManager.Connectors.Size == 1)   //ending connection from this connector point of view
                                    {
                                        connectionStatus = ConnectionStatus.ConnectedToClosingFitting;
                                        return;
                                    }
                                    else if (connectorManager.Connectors != null && connectorManager.Connectors.Size == 2)  //mostlikely easy connection to other element
                                    {
                                        Element eStartFitting = null;
                                        CheckFittingForConnection(c, connectorManager.Connectors, ref connectionStatus, ref eStartFitting, visited);
                                        if (connectionStatus == ConnectionStatus.ConnectedToFittingWithDistribution)
                                        {
                                            startFitting = fi;
                                        }
                                        else
                                        {
                                            startFitting = eStartFitting;
                                        }
                                        return;
                                    }
                                    else if (connectorManager.Connectors != null && (connectorManager.Connectors.Size > 2))   //disrtibution
                                    {
                                        CheckIfGoesOnlyToRange(c, connectorManager.Connectors, ref connectionStatus, visited);
                                        startFitting = fi;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else if ((!c.IsConnected || (c.AllRefs == null || (c.AllRefs != null && c.AllRefs.Size == 0))))
                    {
                        connectionStatus = ConnectionStatus.Empty;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
