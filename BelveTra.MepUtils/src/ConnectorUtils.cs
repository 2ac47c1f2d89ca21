/*
 * Static helpers for reading and editing Revit MEP connectors on pipes, ducts and other MEP curves
 * and on family instances that carry an MEPModel. Most lookups start at GetConnectors(Element),
 * which reads the element's ConnectorManager. Point searches run in two stages: the Document
 * overload of GetConnectorsAtPoint gathers nearby elements with a collector, and its List<Element>
 * overload keeps connectors whose origin is closer than 0.001. Connection queries read each
 * connector's AllRefs and drop references owned by the same element, compared by UniqueId. Most
 * connect, disconnect and resize helpers act only when exactly two connectors meet at a point, and
 * nearly every method catches all exceptions and returns null, false, 0, Invalid or nothing
 * instead of throwing.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System.Collections.Generic;
using System.Linq;

using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Geometry;


namespace BelveTra.MepUtils
{
    /// <summary>
    /// Every member is static and no state is shared between calls; some members are extension
    /// methods on Document, FamilyInstance and MEPCurve, so they can also be called as instance
    /// methods on those types.
    /// </summary>
    public static class ConnectorUtils
    {
        /// <summary>
        /// Получить все остальные коннекторы, находящиеся на той же точке где находится текущий коннектор.
        /// </summary>
        public static List<Connector> GetConnectorsAtOriginPoint(Connector connector)
        {
            try
            {
                List<Connector> res = new List<Connector>();
                // The search covers the whole document around the origin, so it also returns this
                // connector and any other connector of the same element at that point; the loop
                // below drops those.
                List<Connector> connectorsAtOriginPoint = ConnectorUtils.GetConnectorsAtPoint(connector.Owner.Document, connector.Origin);

                foreach (Connector item in connectorsAtOriginPoint)
                {
                    // Owners are compared by UniqueId, so every connector of the same element is
                    // skipped, not only the one passed in.
                    if (item.Owner.UniqueId == connector.Owner.UniqueId)
                        continue;

                    res.Add(item);
                }

                return res;
            }
            catch (Exception ex)
            {

            }
            // Any failure, including a null result from the point search, gives null rather than
            // an empty list, so callers that iterate the result directly will throw on it.
            return null;
        }

        /// <summary>
        /// Reads Origin inside a try block, so a connector whose origin cannot be read gives null
        /// instead of an exception; GetConnectors(List&lt;Element&gt;, FlowDirectionType, bool)
        /// relies on this to skip such connectors.
        /// </summary>
        public static XYZ GetConnectorOrigin(Connector connector)
        {
            try
            {
                return connector.Origin;
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Entry point for most other methods here. MEPCurves read their own ConnectorManager,
        /// family instances read it through MEPModel, and every other element type, a null element,
        /// an empty connector set or an exception all give null, never an empty list.
        /// </summary>
        public static List<Connector> GetConnectors(Element element)
        {
            try
            {
                if (element is MEPCurve)
                {
                    var mepCurve = element as MEPCurve;
                    // The MEPCurve branch does not test ConnectorManager for null; if it is null
                    // the exception is caught and the method returns null.
                    return GetConnectors(mepCurve.ConnectorManager.Connectors);
                }
                else if (element is FamilyInstance)
                {
                    var familyInstance = element as FamilyInstance;
                    // The null-conditional chain lets a family instance without an MEPModel or
                    // manager fall through to the final null.
                    if (familyInstance?.MEPModel?.ConnectorManager?.Connectors != null)
                    {
                        return GetConnectors(familyInstance.MEPModel.ConnectorManager.Connectors);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Same result as the FamilyInstance branch of GetConnectors(Element), but every link of
        /// the MEPModel chain is checked explicitly: a null element, missing model or manager, an
        /// empty set or an exception all give null, and otherwise the non-null connectors come back
        /// in set order.
        /// </summary>
        public static List<Connector> GetElementsMepConnectors(FamilyInstance element)
        {
            if (element != null)
            {
                try
                {
                    FamilyInstance fitting = element;
                    if (fitting != null)
                    {
                        if (fitting.MEPModel != null)
                            if (fitting.MEPModel.ConnectorManager != null)
                                if (fitting.MEPModel.ConnectorManager.Connectors != null)
                                {
                                    // An empty connector set gives null here rather than an empty
                                    // list, which matches GetConnectors(ConnectorSet).
                                    if (fitting.MEPModel.ConnectorManager.Connectors.Size > 0)
                                    {
                                        MEPModel mepModel = fitting.MEPModel;
                                        ConnectorManager connectorManager = mepModel.ConnectorManager;
                                        List<Connector> result = new List<Connector>();
                                        foreach (Connector connector in connectorManager.Connectors)
                                        {
                                            if (connector != null)
                                            {
                                                result.Add(connector);
                                            }
                                        }
                                        return result;
                                    }
                                }
                    }
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// MEPCurve counterpart of GetElementsMepConnectors: null for a null curve, a missing
        /// manager, an empty set or an exception, and otherwise the non-null connectors in set
        /// order.
        /// </summary>
        public static List<Connector> GetMEPCurveConnectors(MEPCurve element)
        {
            try
            {
                if (element != null)
                {
                    MEPCurve mepCurve = element;
                    if (mepCurve != null)
                    {
                        // All three conditions short-circuit left to right, so Size is read only
                        // after the manager and the set have been checked.
                        if (mepCurve.ConnectorManager != null &&
                            mepCurve.ConnectorManager.Connectors != null &&
                            mepCurve.ConnectorManager.Connectors.Size > 0)
                        {
                            ConnectorManager connectorManager = mepCurve.ConnectorManager;
                            List<Connector> result = new List<Connector>();
                            foreach (Connector connector in connectorManager.Connectors)
                            {
                                if (connector != null)
                                {
                                    result.Add (connector);
                                }
                            }
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Turns a ConnectorSet into a List, keeping set order. A null or empty set gives null, so
        /// an empty list can come back only if every item in the set is null.
        /// </summary>
        public static List<Connector> GetConnectors(ConnectorSet connectorSet)
        {
            if (connectorSet != null)
            {
                // Because Size is checked first, callers that test the result for null treat "no
                // connectors" and "no manager" the same way.
                if (connectorSet.Size > 0)
                {
                    try
                    {
                        List<Connector> connectors = new List<Connector>();
                        foreach (Connector item in connectorSet)
                        {
                            if (item != null)
                            {
                                connectors.Add(item);
                            }
                        }
                        return connectors;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Groups the instance's connectors by the direction of their BasisZ axes, using
        /// VectorUtils.IsCollinearVectors with tolerance 0.001. The first connector starts group
        /// one; each later connector joins the first existing group that has any member collinear
        /// with it, or else starts a new group. Example: for connectors A, B and C where only B is
        /// collinear with A, the result is [[A, B], [C]].
        /// </summary>
        public static List<List<Connector>> GetConnectorsCollinear(this FamilyInstance familyInstance)
        {
            try
            {
                List<List<Connector>> collinearCollection = new List<List<Connector>>();
                var allConnectors = ConnectorUtils.GetConnectors(familyInstance);
                // No connectors gives null, not an empty outer list, so callers must check for
                // null before counting groups.
                if (allConnectors == null || allConnectors.Count == 0)
                    return null;
                var firstConnectorList = new List<Connector>();
                // Seeding the first group before the loop is why the loop starts at index 1.
                firstConnectorList.Add(allConnectors[0]);
                collinearCollection.Add(firstConnectorList);
                for (int i = 1; i < allConnectors.Count; i++)
                {
                    bool addedToCollection = false;
                    var connector = allConnectors[i];

                    for (int j = 0; j < collinearCollection.Count; j++)
                    {
                        var subConnectorsList = collinearCollection[j];
                        foreach (var subConnector in subConnectorsList)
                        {
                            // A match against any single member is enough to join the group, so
                            // the groups are not checked for collinearity with every member.
                            if (VectorUtils.IsCollinearVectors(subConnector.CoordinateSystem.BasisZ, connector.CoordinateSystem.BasisZ, 0.001))
                            {
                                subConnectorsList.Add(connector);
                                addedToCollection = true;
                            }
                            // Stops scanning the current group once the connector has been placed,
                            // so each connector lands in only one group.
                            if (addedToCollection)
                                break;
                        }
                        if (addedToCollection)
                            break;
                    }
                    // Reached only when no existing group matched, so the number of groups equals
                    // the number of distinct directions found under this test.
                    if (!addedToCollection)
                    {
                        var newConnectionList = new List<Connector>();
                        newConnectionList.Add(connector);
                        collinearCollection.Add(newConnectionList);
                    }
                }
                return collinearCollection;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Collects, for every connector of the element, the elements found by the Connector
        /// overload with the same category. Duplicates are kept, so an element joined at two
        /// connectors appears twice. If the element has no connectors, GetConnectors returns null,
        /// the loop throws, and the result is null.
        /// </summary>
        public static List<Element> GetConnectedElements(Element element, BuiltInCategory? checkCategory = null)
        {
            try
            {
                List<Element> connectedElement = new List<Element>();
                var connectors = ConnectorUtils.GetConnectors(element);
                foreach (var connector in connectors)
                {
                    var connectedElements = ConnectorUtils.GetConnectedElements(connector, checkCategory);
                    // A null per-connector result is simply skipped, so a failure at one connector
                    // does not discard the others.
                    if (connectedElements != null && connectedElements.Count > 0)
                        foreach (var connectedElementItem in connectedElements)
                        {
                            if (connectedElementItem != null)
                                connectedElement.Add(connectedElementItem);
                        }
                }
                return connectedElement;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Combines two sources: the owners of the connector's AllRefs entries other than its own
        /// owner, and, only when checkCategory is given and the connector has no references at all,
        /// a spatial search at its origin. Without a category this is a pure AllRefs query.
        /// </summary>
        public static List<Element> GetConnectedElements(Connector conn, BuiltInCategory? checkCategory = null)
        {
            try
            {
                List<Element> connectedElement = new List<Element>();
                var owner = conn.Owner;

                // Because AllRefs is empty in this branch, the loop below adds nothing, so the
                // result is either the single spatial match or an empty list.
                if (checkCategory != null && conn.AllRefs.Size == 0)
                {
                    // Searches a 0.001 region around the origin, which lets a loose element of the
                    // requested category be found even though it is not logically connected.
                    var collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(owner.Document, conn.Origin, 0.001);

                    var bic = (BuiltInCategory)checkCategory;

                    var connectedElements = collector.OfCategory(bic).WhereElementIsNotElementType().ToList();
                    // A match is used only when it is unambiguous; zero candidates or two or more
                    // add nothing.
                    if (connectedElements.Count == 1)
                    {
                        connectedElement.Add(connectedElements[0]);
                    }
                }

                foreach (Connector connectorItem in conn.AllRefs)
                {
                    Element other = connectorItem.Owner;
                    // Only same-owner references are dropped, so any other owner reached through
                    // AllRefs is returned whatever its type.
                    if (owner.UniqueId != other.UniqueId)
                    {
                        connectedElement.Add(other);
                    }
                }
                return connectedElement;

            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Orders a two-connector fitting into key 0 and key 1 using its insertion point, which it
        /// reads from the instance's LocationPoint. For a connector, if the unit vector from its
        /// origin to the insertion point equals its BasisZ, that connector takes key 0. Example:
        /// insertion point (0,0,0), connector 0 at (-1,0,0) with BasisZ (1,0,0) gives vector
        /// (1,0,0), so connector 0 gets key 0 and connector 1 gets key 1. The list must hold at
        /// least two connectors; only indexes 0 and 1 are read.
        /// </summary>
        public static Dictionary<int, Connector> GetInOutConnector(Autodesk.Revit.DB.FamilyInstance fittingInstance, List<Autodesk.Revit.DB.Connector> fittingConnectors)
        {

            Dictionary<int, Connector> connectorsDictionary = new Dictionary<int, Connector>();
            try
            {
                // A fitting placed by a curve or other non-point location falls through and
                // returns null.
                if (fittingInstance.Location is LocationPoint)
                {
                    Autodesk.Revit.DB.XYZ insertionPoint = (fittingInstance.Location as LocationPoint).Point;

                    double distance1 = fittingConnectors[0].Origin.DistanceTo(insertionPoint);
                    double distance2 = fittingConnectors[1].Origin.DistanceTo(insertionPoint);

                    Autodesk.Revit.DB.XYZ vector = null;
                    Autodesk.Revit.DB.XYZ vector2 = null;

                    // The threshold keeps a connector sitting on the insertion point from being
                    // normalized as a zero-length vector; its vector stays null and the other
                    // connector decides.
                    if (distance1 > 0.0001)
                        vector = (insertionPoint - fittingConnectors[0].Origin).Normalize();
                    if (distance2 > 0.0001)
                        vector2 = (insertionPoint - fittingConnectors[1].Origin).Normalize();

                    if (vector != null) // фитинг на коннекторе 1
                    {
                        // IsAlmostEqualTo compares within Revit's own tolerance; a BasisZ pointing
                        // the opposite way counts as a mismatch, which swaps the keys.
                        if (vector.IsAlmostEqualTo(fittingConnectors[0].CoordinateSystem.BasisZ))
                        {
                            connectorsDictionary.Add(0, fittingConnectors[0]);
                            connectorsDictionary.Add(1, fittingConnectors[1]);
                        }
                        else
                        {
                            connectorsDictionary.Add(0, fittingConnectors[1]);
                            connectorsDictionary.Add(1, fittingConnectors[0]);
                        }
                        return connectorsDictionary;
                    }
                    else
                    {
                        // Used only when connector 0 lies on the insertion point. Here the test is
                        // made on connector 1, so a match gives connector 1 key 0.
                        if (vector2 != null)
                        {
                            if (vector2.IsAlmostEqualTo(fittingConnectors[1].CoordinateSystem.BasisZ))
                            {
                                connectorsDictionary.Add(0, fittingConnectors[1]);
                                connectorsDictionary.Add(1, fittingConnectors[0]);
                            }
                            else
                            {
                                connectorsDictionary.Add(0, fittingConnectors[0]);
                                connectorsDictionary.Add(1, fittingConnectors[1]);
                            }
                            // If both connectors lie within 0.0001 of the insertion point, neither
                            // branch returns and the method ends in null.
                            return connectorsDictionary;
                        }
                    }
                }
            }
            catch
            {
                // An index error from a list with fewer than two connectors, or any Revit
                // exception, also ends in null.
                return null;
            }
            return null;
        }

        /// <summary>
        /// Connects c to the first connector in fittingConnectors, in list order, whose origin lies
        /// within 0.005 of origin; despite the name, this is the first one in range, not the
        /// closest. Example: at distances 0.004 and 0.001, the 0.004 connector is chosen. The
        /// position of c itself is not used. This method has no try block, so exceptions from
        /// ConnectTo reach the caller.
        /// </summary>
        public static void ConnectConnectorToNearestFittingConnector(Connector c, XYZ origin, List<Connector> fittingConnectors)
        {
            if (fittingConnectors != null && fittingConnectors.Count > 0)
            {
                Connector connectorFitting = null;
                foreach (Connector fc in fittingConnectors)
                {
                    if (fc != null)
                    {
                        // Null list entries are skipped, so a list with gaps is accepted.
                        if (fc.Origin.DistanceTo(origin) <= 0.005)
                        {
                            connectorFitting = fc;
                            break;
                        }
                    }
                }
                // If no fitting connector is within 0.005, nothing is connected and nothing
                // signals it.
                if (connectorFitting != null)
                {
                    connectorFitting.ConnectTo(c);
                }
            }
        }

        /// <summary>
        /// Returns 0 when reading Radius throws, so callers cannot tell a failed read from a zero
        /// radius.
        /// </summary>
        public static double GetRadius(Connector connector)
        {
            try
            {
                return connector.Radius;
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        /// <summary>
        /// Gives an origin only for instances with exactly one connector; with none, with two or
        /// more, or without an MEPModel the result is null.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ GetConnectorOrigin(Autodesk.Revit.DB.FamilyInstance familyInstance)
        {
            try
            {
                if (familyInstance != null)
                {
                    if (familyInstance.MEPModel != null)
                    {

                        if (familyInstance.MEPModel.ConnectorManager != null)
                        {

                            if (familyInstance.MEPModel.ConnectorManager.Connectors != null)
                            {
                                // Size must be exactly 1, so the loop returns the first non-null
                                // connector, which is the only one.
                                if (familyInstance.MEPModel.ConnectorManager.Connectors.Size == 1)
                                {
                                    foreach (Autodesk.Revit.DB.Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                                    {
                                        if (connector != null)
                                        {
                                            return connector.Origin;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Same single-connector rule as GetConnectorOrigin(FamilyInstance), but it returns the
        /// connector's CoordinateSystem transform, whose BasisZ is the connector's direction.
        /// </summary>
        public static Autodesk.Revit.DB.Transform GetConnectorCoordinateSystem(Autodesk.Revit.DB.FamilyInstance familyInstance)
        {
            try
            {
                if (familyInstance != null)
                {
                    if (familyInstance.MEPModel != null)
                    {
                        if (familyInstance.MEPModel.ConnectorManager != null)
                        {
                            if (familyInstance.MEPModel.ConnectorManager.Connectors != null)
                            {
                                if (familyInstance.MEPModel.ConnectorManager.Connectors.Size == 1)
                                {
                                    foreach (Autodesk.Revit.DB.Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                                    {
                                        if (connector != null)
                                        {
                                            return connector.CoordinateSystem;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Keeps connectors of the given curves whose origin lies strictly less than 0.001 from
        /// point, in curve order. ConnectorManager is not null-checked, so one curve without a
        /// manager makes the whole call return null, whereas the List&lt;Element&gt; overload skips
        /// failing elements one at a time.
        /// </summary>
        public static List<Connector> GetConnectorsAtPoint(List<MEPCurve> mepCurves, Autodesk.Revit.DB.XYZ point)
        {
            try
            {
                List<Connector> resultConnectors = new List<Connector>();
                foreach (MEPCurve mepCurve in mepCurves)
                {
                    var connectors = ConnectorUtils.GetConnectors(mepCurve.ConnectorManager.Connectors);
                    if (connectors != null && connectors.Count > 0)
                    {
                        foreach (var connector in connectors)
                        {
                            if (connector != null)
                            {
                                double distance = connector.Origin.DistanceTo(point);
                                if (distance < 0.001)
                                {
                                    resultConnectors.Add(connector);
                                }
                            }
                        }
                    }
                }
                return resultConnectors;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Extension on Document. It works in two stages: a collector built around point with size
        /// 0.01 narrows the candidates to non-type elements, then the List&lt;Element&gt; overload
        /// applies the stricter 0.001 origin test. The result can hold several connectors from one
        /// element and always includes connectors of every element at the point.
        /// </summary>
        public static List<Connector> GetConnectorsAtPoint(this Document _document, XYZ point)
        {
            try
            {
                var collector = FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(_document, point, 0.01);
                var elementsInBox = collector.WhereElementIsNotElementType().ToList();
                return GetConnectorsAtPoint(elementsInBox, point);
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Each element gets its own try block, so an element whose connectors cannot be read is
        /// skipped without losing what was already found. MEPCurves are tried first, then family
        /// instances with an MEPModel; other element types contribute nothing.
        /// </summary>
        public static List<Connector> GetConnectorsAtPoint(List<Element> elements, Autodesk.Revit.DB.XYZ point)
        {
            try
            {
                List<Connector> connectorsAtPoint = new List<Connector>();
                foreach (var element in elements)
                {
                    try
                    {
                        var mepCurve = element as MEPCurve;
                        if (mepCurve != null && mepCurve.ConnectorManager != null && mepCurve.ConnectorManager.Connectors != null)
                        {
                            var connectors = ConnectorUtils.GetConnectors(mepCurve.ConnectorManager.Connectors);
                            if (connectors != null && connectors.Count > 0)
                            {
                                foreach (var connector in connectors)
                                {
                                    if (connector != null)
                                    {
                                        double distance = connector.Origin.DistanceTo(point);
                                        // The comparison is strict, so a connector exactly 0.001
                                        // away is excluded.
                                        if (distance < 0.001)
                                        {
                                            connectorsAtPoint.Add(connector);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            var familyInstance = element as FamilyInstance;
                            if (familyInstance != null && familyInstance.MEPModel != null && familyInstance.MEPModel.ConnectorManager != null && familyInstance.MEPModel.ConnectorManager.Connectors != null)
                            {
                                var connectors = ConnectorUtils.GetConnectors(familyInstance.MEPModel.ConnectorManager.Connectors);

                                if (connectors != null && connectors.Count > 0)
                                {
                                    foreach (var connector in connectors)
                                    {
                                        if (connector != null)
                                        {
                                            double distance = connector.Origin.DistanceTo(point);
                                            if (distance < 0.001)
                                            {
                                                connectorsAtPoint.Add(connector);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                return connectorsAtPoint;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Single-curve version of the same 0.001 origin test; a null curve or a missing manager
        /// makes it return null.
        /// </summary>
        public static List<Connector> GetConnectorsAtPoint(MEPCurve mepCurve, Autodesk.Revit.DB.XYZ point)
        {
            try
            {
                List<Connector> connectorsAtPoint = new List<Connector>();
                var connectors = ConnectorUtils.GetConnectors(mepCurve.ConnectorManager.Connectors);
                if (connectors != null && connectors.Count > 0)
                {
                    foreach (var connector in connectors)
                    {
                        if (connector != null)
                        {
                            double distance = connector.Origin.DistanceTo(point);
                            if (distance < 0.001)
                            {
                                connectorsAtPoint.Add(connector);
                            }
                        }
                    }
                }
                return connectorsAtPoint;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the connector only when the element has exactly one; none, two or more, or a
        /// failed lookup gives null.
        /// </summary>
        public static Connector GetConnectorSingle(Element element)
        {
            try
            {
                List<Connector> conns = GetConnectors(element);
                if (conns != null && conns.Count == 1)
                {
                    return conns[0];
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Direction axis of a single-connector instance, taken from GetConnectorCoordinateSystem;
        /// null under the same conditions as that method.
        /// </summary>
        public static XYZ GetConnectorCoordinateSystemBasisZ(Autodesk.Revit.DB.FamilyInstance familyInstance)
        {
            try
            {
                Autodesk.Revit.DB.Transform connectorCoordinateSystem = ConnectorUtils.GetConnectorCoordinateSystem(familyInstance);
                if (connectorCoordinateSystem != null)
                {
                    return connectorCoordinateSystem.BasisZ;
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Filters the Connector overload of GetConnectedElements, called without a category, down
        /// to family instances. If that call returns null, the loop throws and this method returns
        /// null as well.
        /// </summary>
        public static List<FamilyInstance> GetConnectedFamilyInstances(Connector conn)
        {
            try
            {
                List<FamilyInstance> connectedFamilyInstances = new List<FamilyInstance>();
                List<Element> connectedElements = GetConnectedElements(conn);
                foreach (var connectedElement in connectedElements)
                {
                    FamilyInstance fi = connectedElement as FamilyInstance;
                    if (fi != null)
                        connectedFamilyInstances.Add(fi);
                }
                return connectedFamilyInstances;
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// AllRefs query that also skips owners whose UniqueId is in excludeUIDs; a null set
        /// excludes nothing beyond the connector's own owner.
        /// </summary>
        public static List<Element> GetConnectedElements(Connector conn, HashSet<string> excludeUIDs)
        {
            try
            {
                List<Element> connectedElement = new List<Element>();
                Element owner = conn.Owner;
                foreach (Connector connectorItem in conn.AllRefs)
                {
                    Element other = connectorItem.Owner;
                    if (owner.UniqueId != other.UniqueId)
                    {
                        if (excludeUIDs == null || (excludeUIDs != null && !excludeUIDs.Contains(other.UniqueId)))
                        {
                            connectedElement.Add(other);
                        }
                    }
                }
                return connectedElement;

            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the first AllRefs owner, in enumeration order, that differs from the connector's
        /// owner, and writes the matching connector to connectedElementConnector. When nothing is
        /// found, or an exception occurs, the ref argument keeps whatever value the caller passed
        /// in and null is returned.
        /// </summary>
        public static Element GetConnectedElement(Connector conn, ref Connector connectedElementConnector)
        {
            try
            {
                if (conn.AllRefs != null)
                {
                    var owner = conn.Owner;
                    foreach (Connector connectorItem in conn.AllRefs)
                    {
                        Element other = connectorItem.Owner;
                        if (owner.UniqueId != other.UniqueId)
                        {
                            connectedElementConnector = connectorItem;
                            return other;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Unlike the overload with a category, this one never returns null: an empty list covers
        /// no connectors and failures. A call with a single Element argument binds to this
        /// overload, because C# prefers a candidate that needs no default parameter values. Each
        /// connector's search excludes the element itself by UniqueId; duplicates across connectors
        /// are kept.
        /// </summary>
        public static List<Element> GetConnectedElements(Element element)
        {
            List<Element> connectedElements = new List<Element>();
            try
            {
                var connectors = ConnectorUtils.GetConnectors(element);
                if (!CollectionUtils.IsNullOrEmptyIList(connectors))
                {
                    foreach (var connector in connectors)
                    {
                        // A new exclusion set is built for each connector, but it always holds
                        // only the element's own UniqueId.
                        List<Element> connectorConnectedElements = ConnectorUtils.GetConnectedElements(connector, new HashSet<string> { element.UniqueId });
                        if (!CollectionUtils.IsNullOrEmptyIList(connectorConnectedElements))
                        {
                            connectedElements.AddRange(connectorConnectedElements);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return connectedElements;
        }

        /// <summary>
        /// Extension on Document that connects the two connectors found at point and does nothing
        /// if there are fewer or more than two. It does not check whether they are already
        /// connected, and any exception, including a null search result, is swallowed.
        /// </summary>
        public static void ConnectAtPoint(this Document _document, XYZ point)
        {
            try
            {
                var connectors = GetConnectorsAtPoint(_document, point);
                if (connectors.Count == 2)
                {
                    connectors[0].ConnectTo(connectors[1]);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Collects connectors from elements that have a level according to
        /// LevelUtils.GetLevel(element, false), whose Direction equals direction and whose origin
        /// can be read. With onlyHorizontalConnectors, a connector is kept only when |BasisZ.Z| ≤
        /// 0.0001. Example: BasisZ (1,0,0) is kept and (0,0,1) is skipped. The list lives outside
        /// the try block, so a failure returns whatever was gathered before it.
        /// </summary>
        public static List<Connector> GetConnectors(List<Element> elements, FlowDirectionType direction, bool onlyHorizontalConnectors)
        {
            List<Connector> connectorsForConnect = new List<Connector>();
            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                try
                {
                    foreach (var element in elements)
                    {
                        if (element != null)
                        {
                            // Elements without a level are skipped entirely, even if their
                            // connectors match.
                            var level = LevelUtils.GetLevel(element, false);
                            if (level != null)
                            {
                                var connectors = GetConnectors(element);
                                if (connectors != null && connectors.Count > 0)
                                {
                                    foreach (var connector in connectors)
                                    {
                                        if (connector != null && connector.Direction == direction)
                                        {
                                            // GetConnectorOrigin returns null when Origin cannot
                                            // be read, so such connectors are skipped here.
                                            var point = GetConnectorOrigin(connector);
                                            if (point != null)
                                            {
                                                // The inner try block limits a failure reading
                                                // CoordinateSystem to this one connector.
                                                try
                                                {
                                                    var basisZ = connector.CoordinateSystem.BasisZ;
                                                    if (onlyHorizontalConnectors && Math.Abs(basisZ.Z) > 0.0001)
                                                        continue;
                                                    connectorsForConnect.Add(connector);
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            return connectorsForConnect;
        }

        /// <summary>
        /// Returns the first pair (conn1, conn2), in connector order, whose origins are more than
        /// 0.00001 apart and whose BasisZ axes pass VectorUtils.IsCollinearVectors at 0.001, so the
        /// list holds either zero or exactly two connectors. A null connector list makes it return
        /// null.
        /// </summary>
        public static List<Connector> GetConnectorsCollinear2(Element element)
        {
            try
            {
                List<Connector> connectors = new List<Connector>();

                var cons = ConnectorUtils.GetConnectors(element);

                foreach (var conn1 in cons)
                {
                    bool _found = false;
                    foreach (var conn2 in cons)
                    {
                        // The distance test stops a connector from pairing with itself, and with
                        // any other connector at the same origin.
                        if (conn1.Origin.DistanceTo(conn2.Origin) > 0.00001)
                        {
                            if (VectorUtils.IsCollinearVectors(conn1.CoordinateSystem.BasisZ, conn2.CoordinateSystem.BasisZ, 0.001))
                            {
                                connectors.Add(conn1);
                                connectors.Add(conn2);

                                _found = true;

                                break;
                            }
                        }
                    }
                    // Breaking the outer loop as well keeps the result to a single pair.
                    if (_found)
                        break;
                }
                return connectors;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the profile shared by all of the instance's connectors. Example: Round and Round
        /// give Round; Round and Rectangular give Invalid. No connectors, a null list or any
        /// exception also give Invalid.
        /// </summary>
        public static ConnectorProfileType GetShape(FamilyInstance mepInstance)
        {
            try
            {
                var conns = ConnectorUtils.GetConnectors(mepInstance);
                ConnectorProfileType? currentShape = null;
                foreach (var conn in conns)
                {
                    // The first connector fixes the reference shape; every later connector is
                    // compared with it.
                    if (currentShape == null)
                        currentShape = conn.Shape;
                    if (conn.Shape != currentShape)
                        return ConnectorProfileType.Invalid;
                }
                if (currentShape != null)
                    return (ConnectorProfileType)currentShape;
            }
            catch (Exception ex)
            {
            }
            return ConnectorProfileType.Invalid;
        }

        /// <summary>
        /// Extension on MEPCurve with the same rule as the FamilyInstance overload: the common
        /// connector profile, or Invalid for mixed shapes, no connectors or an error.
        /// </summary>
        public static ConnectorProfileType GetShape(this MEPCurve mepCurve)
        {
            try
            {
                var conns = ConnectorUtils.GetConnectors(mepCurve);
                ConnectorProfileType? currentShape = null;
                foreach (var conn in conns)
                {
                    if (currentShape == null)
                        currentShape = conn.Shape;
                    if (conn.Shape != currentShape)
                        return ConnectorProfileType.Invalid;
                }
                if (currentShape != null)
                    return (ConnectorProfileType)currentShape;
            }
            catch (Exception ex)
            {
            }
            return ConnectorProfileType.Invalid;
        }

        /// <summary>
        /// Reads the profile from the family definition rather than from a placed instance.
        /// EditFamily opens the family as its own document, its ConnectorElement shapes are
        /// compared with the same first-shape rule, and the result stays Invalid when there are no
        /// connector elements or on any error.
        /// </summary>
        public static ConnectorProfileType GetShape(FamilySymbol familySymbol)
        {
            var result = ConnectorProfileType.Invalid;
            Autodesk.Revit.DB.Document familyDocument = null;
            try
            {
                familyDocument = familySymbol.Document.EditFamily(familySymbol.Family);

                // Connector elements exist only inside the family document, which is why the
                // family has to be opened for editing first.
                var allConnectors = CollectorUtils.GetElementsOfCategory(familyDocument, BuiltInCategory.OST_ConnectorElem);
                if (allConnectors != null && allConnectors.Count > 0)
                {
                    ConnectorProfileType? currentShape = null;
                    foreach (var connectorElement in allConnectors)
                    {
                        ConnectorElement conElem = connectorElement as ConnectorElement;
                        if (conElem != null)
                        {
                            if (currentShape == null)
                                currentShape = conElem.Shape;
                            // Breaks on a mismatch and marks the shape as Invalid, so the
                            // following check reports Invalid.
                            if (conElem.Shape != currentShape)
                            {
                                currentShape = ConnectorProfileType.Invalid;
                                break;
                            }
                        }
                    }
                    if (currentShape != null)
                        result = (ConnectorProfileType)currentShape;
                }
            }
            catch (Exception ex)
            {
            }
            // Closing sits in its own try block after the first one, so the opened family document
            // is closed even if reading the connectors failed.
            try
            {
                if (familyDocument != null)
                {
                    // Close(false) discards the family document without saving, so nothing in the
                    // family is changed.
                    familyDocument.Close(false);
                }
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// Only MEPCurves are searched; any other element type gives null. It walks
        /// ConnectorManager.Connectors directly and keeps the connector with the smallest origin
        /// distance to point. An exception during the scan gives null.
        /// </summary>
        public static Connector GetNearestConnector2Point(Element element, XYZ point)
        {
            Connector mepNearestCon = null;

            if (element is MEPCurve)
            {
                try
                {
                    var connectorManager = (element as MEPCurve).ConnectorManager;

                    // Ties keep the earlier connector.
                    double smallestDistance = double.MaxValue;

                    if (connectorManager != null)
                    {
                        foreach (Connector connector in connectorManager.Connectors)
                        {
                            double d = connector.Origin.DistanceTo(point);
                            if (d < smallestDistance)
                            {
                                smallestDistance = d;
                                mepNearestCon = connector;
                            }
                        }
                    }
                }
                catch
                {
                    return null;
                }
            }

            return mepNearestCon;
        }

        /// <summary>
        /// Uses the reference's GlobalPoint as the point, so the same MEPCurve-only rule applies.
        /// </summary>
        public static Connector GetNearestConnector2ReferenceGlobalPoint(Element element,  Reference r)
        {
            return GetNearestConnector2Point(element, r.GlobalPoint);
        }

        /// <summary>
        /// Получает коннекторы элемента, вычисляет точку каждого коннектора. Если возле точки элемента есть еще элементы, то такие элемент отключается. В переменной с список точек сохраняются точки коннекторов выбранного элемента.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="points"></param>
        public static void DisconnectElement(Element element, ref List<XYZ> points)
        {
            // The pair list is local and thrown away, so callers get only the connector points.
            List<ConnectorsPair> connectedConnectors = new List<ConnectorsPair>();
            ConnectorUtils.DisconnectElement(element, ref points, ref connectedConnectors);
        }

        /// <summary>
        /// For each connector of the element, searches the document at its origin and acts only
        /// when exactly two connectors are found there. It disconnects those two, then appends a
        /// copy of the origin to points and the pair to conectedConnectors, so both lists grow in
        /// step. points must not be null; the pair list is created if it is.
        /// </summary>
        public static void DisconnectElement(Element element, ref List<XYZ> points, ref List<ConnectorsPair> conectedConnectors)
        {
            // Creating the list here lets callers pass null and still get the recorded pairs back
            // through the ref parameter.
            if (conectedConnectors == null)
            {
                conectedConnectors = new List<ConnectorsPair>();
            }
            try
            {
                var document = element.Document;

                var eConnectors = ConnectorUtils.GetConnectors(element);

                // If the element has no connectors, GetConnectors returns null, the loop throws,
                // and the outer catch leaves both lists unchanged.
                foreach (var eConnector in eConnectors)
                {
                    var connectors = ConnectorUtils.GetConnectorsAtPoint(document, eConnector.Origin);

                    if (connectors != null)
                    {
                        // With one connector (nothing attached) or three or more at the joint,
                        // nothing is disconnected at that point.
                        if (connectors.Count == 2)
                        {
                            try
                            {
                                connectors[0].DisconnectFrom(connectors[1]);
                                XYZ connectorOrigin = eConnector.Origin;
                                // A new XYZ is built from the coordinates, so the stored point
                                // does not refer back to the connector.
                                points.Add(new XYZ(connectorOrigin.X, connectorOrigin.Y, connectorOrigin.Z));
                                conectedConnectors.Add(new ConnectorsPair(connectors[0], connectors[1]));
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Метод получает все коннекторы. По точкам коннекторов получает все коннекторы, находящиеся в этих точках и все их отключает. Пустые коннекторы при этом не получаются. Итоговый список содержит коннекторы до отключения. В переменной с disconnectedConnectors хранятся коннекторы, которые были успешно отключены.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="disconnectedConnectors"></param>
        /// <returns></returns>
        public static List<Connector> DisconnectElement(ref Element element, ref List<ConnectorsPair> disconnectedConnectors)
        {
            try
            {
                disconnectedConnectors = new List<ConnectorsPair>();

                List<Connector> allConnectors = new List<Connector>();

                var eConnectors = ConnectorUtils.GetConnectors(element);

                // Each element connector is disconnected from every connector of another element
                // at its origin, not only from a single partner.
                foreach (var eConnector in eConnectors)
                {
                    // GetConnectorsAtOriginPoint already drops the element's own connectors; a
                    // null result from it makes the loop throw and the method return null.
                    var connectors = ConnectorUtils.GetConnectorsAtOriginPoint(eConnector);
                    foreach (var connector in connectors)
                    {
                        try
                        {
                            // Each disconnection has its own try block; a pair whose
                            // DisconnectFrom throws is neither recorded nor added to the returned
                            // list.
                            eConnector.DisconnectFrom(connector);
                            XYZ connectorOrigin = eConnector.Origin;
                            // Both connectors are appended for each success, so an element
                            // connector with several partners appears several times in the result.
                            allConnectors.Add(eConnector);
                            allConnectors.Add(connector);
                            disconnectedConnectors.Add(new ConnectorsPair(eConnector, connector));
                        }
                        catch { }
                    }
                }
                return allConnectors;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Reduces the result of GetConnectedElementsByPointConnectorElement to its non-null
        /// elements; an empty or null result gives null rather than an empty list.
        /// </summary>
        public static List<Element> GetElementsByPointConnectorElement(Element mepElement)
        {
            List<PointConnectorElement> result = ConnectorUtils.GetConnectedElementsByPointConnectorElement(mepElement);
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(result))
                    return result.Where(x => x.element != null).Select(x => x.element).ToList();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Never returns null. For each connected connector of the element, it records every
        /// AllRefs connector owned by a different element, as a PointConnectorElement holding that
        /// connector and its owner. Duplicates are kept when two connectors reach the same
        /// neighbour.
        /// </summary>
        public static List<PointConnectorElement> GetConnectedElementsByPointConnectorElement(Element mepElement)
        {
            List<PointConnectorElement> result = new List<PointConnectorElement>();
            try
            {
                List<Connector> mepElementConnectors = ConnectorUtils.GetConnectors(mepElement);
                if (mepElementConnectors != null)
                {
                    foreach (Connector mepElementConnector in mepElementConnectors)
                    {
                        if (mepElementConnector != null)
                        {
                            // Unconnected connectors are skipped before AllRefs is read.
                            if (mepElementConnector.IsConnected)
                            {
                                foreach (Connector mepAllConnRef in mepElementConnector.AllRefs)
                                {
                                    Element connectedMepElement = mepAllConnRef.Owner;
                                    if (mepElement.UniqueId != connectedMepElement.UniqueId)
                                    {
                                        // Insulation or lining whose HostElementId is this element
                                        // is skipped, so the element's own insulation is not
                                        // reported as a neighbour; insulation hosted by other
                                        // elements is still included.
                                        if (connectedMepElement is InsulationLiningBase)
                                        {
                                            var insulationElement = connectedMepElement as InsulationLiningBase;
                                            if (insulationElement != null)
                                            {
                                                if (insulationElement.HostElementId.IntegerValue == mepElement.Id.IntegerValue)
                                                    continue;
                                            }
                                        }
                                        result.Add(new PointConnectorElement(mepAllConnRef, connectedMepElement));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Like the AllRefs queries above, but it returns (conn, other connector) pairs instead of
        /// owners, which suits later DisconnectFrom calls; null on failure.
        /// </summary>
        public static List<ConnectorsPair> GetConnectedElementsConnectorsPairs(Connector conn)
        {
            try
            {
                var result = new List<ConnectorsPair>();
                var owner = conn.Owner;
                foreach (Connector connectorItem in conn.AllRefs)
                {
                    Element other = connectorItem.Owner;

                    if (owner.UniqueId != other.UniqueId)
                    {
                        result.Add(new ConnectorsPair(conn, connectorItem));
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Connects unless both connectors already report the link to each other; if either side
        /// does not report it, ConnectTo is called. Exceptions are swallowed, so the caller learns
        /// nothing about failure.
        /// </summary>
        public static void ConnectTo(Connector connector1, Connector connector2)
        {
            try
            {
                if (!connector1.IsConnectedTo(connector2) || !connector2.IsConnectedTo(connector1))
                {
                    connector1.ConnectTo(connector2);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reconnects an element at its connector origins. For each connector, the document search
        /// at its origin must find exactly two connectors, which are then joined through ConnectTo
        /// and both added to the result. Points with one or three or more connectors are skipped. A
        /// null connector list or search result makes the method return null.
        /// </summary>
        public static List<Connector> ConnectElement(ref Element el)
        {
            List<Connector> connectedConnectors = new List<Connector>();
            try
            {
                var _document = el.Document;

                List<Connector> cons = ConnectorUtils.GetConnectors(el);
                foreach (Connector c in cons)
                {
                    List<Connector> connectors = ConnectorUtils.GetConnectorsAtPoint(_document, c.Origin);
                    if (connectors.Count == 2)
                    {
                        ConnectorUtils.ConnectTo(connectors[0], connectors[1]);
                        connectedConnectors.Add(connectors[0]);
                        connectedConnectors.Add(connectors[1]);
                    }
                }

                return connectedConnectors;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Halves diameter and sets that radius on every connector whose radius differs from it by
        /// more than 0.001. Example: diameter 0.25 gives radius 0.125; a connector at 0.1245
        /// differs by 0.0005 and is left alone, while one at 0.1 is set to 0.125.
        /// </summary>
        public static void ChangeConnectorsRadiuses(double diameter, List<Connector> connectors)
        {
            try
            {
                if (connectors != null && connectors.Count > 0)
                {
                    var radius = diameter / 2;
                    foreach (var connector in connectors)
                    {
                        // Each connector has its own try block, so one whose Radius cannot be read
                        // or written is skipped while the rest are still resized.
                        try
                        {
                            if (Math.Abs(radius - connector.Radius) > 0.001)
                            {
                                connector.Radius = radius;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Nearest connector of one element; an element without connectors gives null because the
        /// list overload fails on null and returns null.
        /// </summary>
        public static Connector GetConnectorNearest(Element element, XYZ point)
        {
            try
            {
                List<Connector> conns = ConnectorUtils.GetConnectors(element);

                return GetConnectorNearest(conns, point);

            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// OrderBy is a stable sort, so among connectors at equal distance the earlier one in input
        /// order wins. An empty sequence gives null through FirstOrDefault; a null sequence gives
        /// null through the catch.
        /// </summary>
        public static Connector GetConnectorNearest(IEnumerable<Connector> conns, XYZ point)
        {
            try
            {
                var orderedConnectorDistanceList = conns.Select(item => new
                {
                    dist = point.DistanceTo(item.Origin),
                    item = item
                }).OrderBy(c => c.dist)
           .Select(c => c.item);
                return orderedConnectorDistanceList.FirstOrDefault();
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Farthest connector of one element, with the same null behaviour as
        /// GetConnectorNearest(Element, XYZ).
        /// </summary>
        public static Connector GetConnectorFarthest(Element element, Autodesk.Revit.DB.XYZ point)
        {
            try
            {
                List<Connector> conns = GetConnectors(element);

                return GetConnectorFarthest(conns, point);
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Takes the last item of the stable ascending order, so ties go to the later connector in
        /// input order. Example: distances [2, 5, 5] return the third connector.
        /// </summary>
        public static Connector GetConnectorFarthest(List<Connector> conns, Autodesk.Revit.DB.XYZ point)
        {
            try
            {
                var orderedConnectorDistanceList = conns.Select(item => new
                {
                    dist = point.DistanceTo(item.Origin),
                    item = item
                }).OrderBy(c => c.dist)
           .Select(c => c.item);
                return orderedConnectorDistanceList.LastOrDefault();
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Получение коннектора, ближайшего к точке
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Connector GetConnectorNearest(List<Element> elements, Autodesk.Revit.DB.XYZ point)
        {
            try
            {
                Connector result = null;
                foreach (var element in elements)
                {
                    var connector = GetConnectorNearest(element, point);
                    if (connector == null)
                        continue;
                    if (result == null)
                        result = connector;
                    else
                    {
                        if (point.DistanceTo(connector.Origin) < point.DistanceTo(result.Origin))
                        {
                            result = connector;
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// With notNullColection set, a missing connector list becomes an empty list, which lets
        /// the LINQ queries in GetConnectorSingle(List&lt;Element&gt;, ...) iterate every element
        /// without a null check.
        /// </summary>
        public static List<Connector> GetConnectors(Autodesk.Revit.DB.Element element, bool notNullColection)
        {
            List<Connector> conns = ConnectorUtils.GetConnectors(element);
            if (notNullColection)
            {
                if (conns == null)
                {
                    return new List<Connector>();
                }
            }
            return conns;
        }

        /// <summary>
        /// Picks one connector across all connectors of all elements: the farthest from point when
        /// mostDistant is set, otherwise the nearest. Both sorts are stable, so ties return the
        /// earliest connector in element-then-connector order. No connectors give null.
        /// </summary>
        public static Connector GetConnectorSingle(List<Element> elements, XYZ point, bool mostDistant)
        {
            try
            {
                if (mostDistant)
                {
                    var orderedConnectorDistanceList = (from element in elements
                                                        from connector in GetConnectors(element, notNullColection: true)
                                                        select new
                                                        {
                                                            connector = connector,
                                                            dist = point.DistanceTo(connector.Origin)
                                                        }).OrderByDescending(c => c.dist)
                                                        .Select(c => c.connector);
                    return orderedConnectorDistanceList.FirstOrDefault();
                }
                else
                {
                    var orderedConnectorDistanceList = (from element in elements
                                                        from connector in GetConnectors(element, notNullColection: true)
                                                        select new
                                                        {
                                                            connector = connector,
                                                            dist = point.DistanceTo(connector.Origin)
                                                        }).OrderBy(c => c.dist)
                                                        .Select(c => c.connector);
                    return orderedConnectorDistanceList.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a bound line from startPoint to endPoint. For each connector of the element that
        /// lies on that line within 0.001, it finds the connected elements, picks their connector
        /// nearest to this connector's origin, disconnects the two and records that connector's
        /// owner. If nothing is connected at such a connector, the nearest lookup yields null and
        /// the resulting exception makes the whole call return null, dropping earlier results.
        /// </summary>
        public static List<Element> DisconnectElements(Element element, Autodesk.Revit.DB.XYZ startPoint, Autodesk.Revit.DB.XYZ endPoint)
        {
            try
            {
                var connectedElements = new List<Element>();
                var doc = element.Document;
                var line = LineUtils.NewLineBound(startPoint, endPoint);
                var connectors = GetConnectors(element);
                foreach (var connector in connectors)
                {
                    if (CurveUtils.IsOnCurve(line, connector.Origin, 0.001))
                    {
                        var connectedElementsToConnector = GetConnectedElements(connector);
                        // The nearest connector is chosen from every connector of the connected
                        // elements, which selects the one at this joint when origins coincide.
                        var connectedConnector = GetConnectorNearest(connectedElementsToConnector, connector.Origin);
                        DisconnectFrom(connector, connectedConnector);
                        connectedElements.Add(connectedConnector.Owner);
                    }
                }
                return connectedElements;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Reads the two tessellated endpoints of the element's location line and ranks them by
        /// VectorUtils.GetDistanceByVector(startPoint, p, vector, -1), highest first. When the top
        /// value exceeds 0.001, it disconnects along the segment from startPoint to that endpoint;
        /// otherwise, or if the line does not give exactly two points, it returns null.
        /// </summary>
        public static List<Element> DisconnectElements(XYZ startPoint, XYZ vector, Element element)
        {
            try
            {
                var doc = element.Document;
                XYZ lineConPoint = null;
                var lineEndPoints = LocationUtils.GetPointsTessellatedOfLocationLine(element);
                if (lineEndPoints != null && lineEndPoints.Count == 2)
                {
                    var orderedPointsList = from p in lineEndPoints
                                            select new
                                            {
                                                dist = VectorUtils.GetDistanceByVector(startPoint, p, vector, -1d),
                                                item = p
                                            }
                                  into c
                                            orderby c.dist descending
                                            select new Tuple<double, XYZ>(c.dist, c.item);

                    var tuple = orderedPointsList.FirstOrDefault();
                    if (tuple != null)
                    {
                        // A top value of 0.001 or less is treated as no usable endpoint, and the
                        // method returns null.
                        if (tuple.Item1 > 0.001)
                        {
                            lineConPoint = tuple.Item2;
                            return DisconnectElements(element, startPoint, lineConPoint);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Reports success as a bool instead of throwing; false means DisconnectFrom threw.
        /// </summary>
        public static bool DisconnectFrom(Connector c, Connector c1)
        {
            try
            {
                c.DisconnectFrom(c1);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Lists AllRefs connectors owned by other elements. excludeType is compared by exact
        /// runtime type, so subclasses of it are not excluded, and a null excludeType excludes
        /// nothing.
        /// </summary>
        public static List<Connector> GetConnectedConnector(Connector connector, Type excludeType = null)
        {
            try
            {
                List<Connector> connectedElements = new List<Connector>();
                var owner = connector.Owner.UniqueId;
                foreach (Connector connectedConnector in connector.AllRefs)
                {
                    if (owner == connectedConnector.Owner.UniqueId)
                        continue;
                    if (connectedConnector.Owner.GetType() == excludeType)
                        continue;
                    connectedElements.Add(connectedConnector);
                }
                return connectedElements;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Flattens the connectors of all elements in element order, skipping elements without
        /// connectors; a null list or any failure gives null.
        /// </summary>
        public static List<Connector> GetConnectors(List<Element> elements)
        {
            try
            {
                List<Connector> connectors = new List<Connector>();
                foreach (var element in elements)
                {
                    var elementConns = GetConnectors(element);
                    if (elementConns != null && elementConns.Count > 0)
                    {
                        foreach (var conn in elementConns)
                        {
                            connectors.Add(conn);
                        }
                    }
                }
                return connectors;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Same two-connector rule as ConnectAtPoint, using the connector's own document and origin
        /// as the point.
        /// </summary>
        public static void ConnectAtConnectorOrigin(Connector connector)
        {
            try
            {
                var connectors = ConnectorUtils.GetConnectorsAtPoint(connector.Owner.Document, connector.Origin);

                if (connectors.Count == 2)
                {
                    connectors[0].ConnectTo(connectors[1]);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Needs exactly two connectors at the connector's origin: one owned by a Pipe and one
        /// owned by a FamilyInstance. If the two owners are of the same kind, one variable stays
        /// null and nothing happens. The instance connector is resized to the pipe radius first
        /// when they differ by more than 0.001. Example: pipe radius 0.05 and instance radius 0.04
        /// set the instance connector to 0.05, and then the pipe connects to it.
        /// </summary>
        public static void ConnectAtConnectorOriginWithPipeRadius(Connector connector)
        {
            try
            {
                var connectors = ConnectorUtils.GetConnectorsAtPoint(connector.Owner.Document, connector.Origin);

                if (connectors.Count == 2)
                {
                    Connector pipeConnector = null;
                    Connector hangetConnector = null;
                    foreach (var conn in connectors)
                    {
                        if (conn.Owner is Pipe)
                        {
                            pipeConnector = conn;
                        }
                        if (conn.Owner is FamilyInstance)
                        {
                            hangetConnector = conn;
                        }
                    }
                    if (pipeConnector != null && hangetConnector != null)
                    {
                        if (Math.Abs(pipeConnector.Radius - hangetConnector.Radius) > 0.001)
                        {
                            // Resizing before ConnectTo keeps both connectors the same size when
                            // they are joined.
                            hangetConnector.Radius = pipeConnector.Radius;
                        }
                        pipeConnector.ConnectTo(hangetConnector);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// With exactly two connectors at point, creates a transition fitting through
        /// FittingUtils.NewTransitionFitting and returns it, or null. When vector is given and
        /// connectors[0]'s BasisZ lies within 0.1 radians of it (AngleTo returns radians), the
        /// arguments are swapped so connectors[1] goes first.
        /// </summary>
        public static FamilyInstance ConnectAtPointWithTransition(Document _document, XYZ point, XYZ vector = null)
        {
            try
            {
                var connectors = GetConnectorsAtPoint(_document, point);
                if (connectors.Count == 2)
                {
                    if (vector != null)
                    {
                        // AngleTo never returns a negative value, so the Abs does not change the
                        // test; 0.1 radians is about 5.7 degrees.
                        if (Math.Abs(connectors[0].CoordinateSystem.BasisZ.AngleTo(vector)) < 0.1)
                            return FittingUtils.NewTransitionFitting(_document, connectors[1], connectors[0]);
                    }
                    return FittingUtils.NewTransitionFitting(_document, connectors[0], connectors[1]);
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Connects the two connectors at point only when connectors[0] has no connected connector
        /// on another element, not counting PipingSystem owners. Only connectors[0] is inspected. A
        /// null result from GetConnectedConnector also prevents the connection.
        /// </summary>
        public static void ConnectIfNotConnected(Document document, XYZ point)
        {
            try
            {
                var connectors = GetConnectorsAtPoint(document, point);
                if (connectors != null && connectors.Count == 2)
                {
                    // The PipingSystem exclusion means that membership in a piping system alone
                    // does not count as being connected.
                    var allConnectedConnectors = GetConnectedConnector(connectors[0], typeof(PipingSystem));
                    if (allConnectedConnectors != null && allConnectedConnectors.Count == 0)
                    {
                        ConnectTo(connectors[0], connectors[1]);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs the point-based ConnectIfNotConnected at every connector origin of the element. A
        /// connector whose origin cannot be read passes null on, which ends in no connection for
        /// that connector.
        /// </summary>
        public static void ConnectIfNotConnected(Element element)
        {
            try
            {
                var doc = element.Document;
                var connectors = ConnectorUtils.GetConnectors(element);
                foreach (var conn in connectors)
                {
                    var xyz = ConnectorUtils.GetConnectorOrigin(conn);

                    ConnectorUtils.ConnectIfNotConnected(doc, xyz);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Copies the size of connector onto every connector of mepElement with the same profile
        /// shape; the bool result of the worker is discarded.
        /// </summary>
        public static void SetDimentionsByMepCurveConnector(FamilyInstance mepElement, Connector connector)
        {
            try
            {
                List<Connector> connectors = ConnectorUtils.GetConnectors(mepElement);
                SetDimmensionsByMepCurveConnector(connector, connectors);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Round connectors get connector's Radius; Rectangular and Oval get its Height and Width;
        /// connectors of another shape are left alone. Returns true once any assignment has
        /// completed. The single try block stops the loop at the first exception but keeps a true
        /// already set. Example: item shapes Round, Round, Rectangular with a Round source of
        /// radius 0.1 set the first two to 0.1 and return true.
        /// </summary>
        public static bool SetDimmensionsByMepCurveConnector(Connector connector, List<Connector> connectors)
        {
            bool wereDiameterSet = false;
            try
            {
                if (connectors != null && connector != null)
                {
                    foreach (Connector connectorItem in connectors)
                    {
                        if (connectorItem.Shape == connector.Shape)
                        {
                            switch (connector.Shape)
                            {
                                case ConnectorProfileType.Invalid:
                                    break;
                                case ConnectorProfileType.Round:
                                    {
                                        connectorItem.Radius = connector.Radius;
                                        wereDiameterSet = true;
                                    }
                                    break;
                                case ConnectorProfileType.Rectangular:
                                case ConnectorProfileType.Oval:
                                    {
                                        connectorItem.Height = connector.Height;
                                        connectorItem.Width = connector.Width;
                                        wereDiameterSet = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return wereDiameterSet;
        }

        /// <summary>
        /// Returns true also when reading the connectors throws, so a failed check reads as equal.
        /// </summary>
        public static bool AreDimentionsEqualByMepCurveConnector(FamilyInstance mepElement, Connector connector)
        {
            try
            {
                List<Connector> connectors = ConnectorUtils.GetConnectors(mepElement);
                return AreDimentionsEqualByMepCurveConnector(connector, connectors);
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Without a try block, exceptions reach the caller; the FamilyInstance overload catches
        /// them. Only connectors with the same shape as connector are compared, using
        /// DoubleUtilities.IsDoublesEqual, so empty or null input and lists with no matching shape
        /// give true.
        /// </summary>
        public static bool AreDimentionsEqualByMepCurveConnector(Connector connector, List<Connector> connectors)
        {
            bool areDimensionsEqual = true;
            if (connectors != null && connector != null)
            {
                foreach (Connector connectorItem in connectors)
                {
                    if (connectorItem.Shape == connector.Shape)
                    {
                        switch (connector.Shape)
                        {
                            case ConnectorProfileType.Invalid:
                                break;
                            case ConnectorProfileType.Round:
                                {
                                    if (!DoubleUtilities.IsDoublesEqual(connectorItem.Radius, connector.Radius))
                                        areDimensionsEqual = false;
                                }
                                break;
                            case ConnectorProfileType.Rectangular:
                            case ConnectorProfileType.Oval:
                                {
                                    if (!DoubleUtilities.IsDoublesEqual(connectorItem.Height, connector.Height) || !DoubleUtilities.IsDoublesEqual(connectorItem.Width, connector.Width))
                                        areDimensionsEqual = false;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return areDimensionsEqual;
        }

        /// <summary>
        /// Получает наибольший коннектор из MepCurves.
        /// </summary>
        /// <param name="connectedMepCurves"></param>
        /// <returns></returns>
        public static Connector GetBiggestConnectorForSizeFromMepCurves(List<MEPCurve> connectedMepCurves)
        {
            Connector connectorForSize = null;
            if (connectedMepCurves != null)
            {
                var allConnectors = new List<Connector>();
                foreach (var mepCurve in connectedMepCurves)
                {
                    // MEPCurve binds to the GetConnectors(Element) overload, so curves without a
                    // manager or connectors just contribute nothing.
                    var mepCurveAllConnectors = ConnectorUtils.GetConnectors(mepCurve);
                    if (!CollectionUtils.IsNullOrEmptyIList(mepCurveAllConnectors))
                    {
                        allConnectors.AddRange(mepCurveAllConnectors);
                    }
                }
                if (allConnectors.Count > 0)
                {
                    // The largest area is chosen across every connector of every curve, not per
                    // curve.
                    connectorForSize = ConnectorUtils.GetBiggestConnectorByArea(allConnectors);
                }
            }
            return connectorForSize;
        }

        /// <summary>
        /// Получает наибольший коннектор из FamilyInstance
        /// </summary>
        /// <param name="connectedElements"></param>
        /// <returns></returns>
        public static Connector GetBiggestConnectorForSize(List<Element> connectedElements)
        {
            Connector connectorForSize = null;
            if (connectedElements != null)
            {
                var allConnectors = new List<Connector>();
                foreach (var mepElement in connectedElements)
                {
                    var conns = ConnectorUtils.GetConnectors(mepElement);
                    if (!CollectionUtils.IsNullOrEmptyIList(conns))
                    {
                        allConnectors.AddRange(conns);
                    }
                }
                if (allConnectors.Count > 0)
                {
                    connectorForSize = ConnectorUtils.GetBiggestConnectorByArea(allConnectors);
                }
            }
            return connectorForSize;
        }

        /// <summary>
        /// Linear scan keeping the first connector with the largest area; CheckIfIsBigger is
        /// strict, so a tie keeps the earlier connector. Shapes that GetConnectorArea scores 0
        /// cannot replace a sized connector.
        /// </summary>
        public static Connector GetBiggestConnectorByArea(List<Connector> allConnectors)
        {
            Connector connectorForSize = null;

            try
            {
                if (allConnectors != null && allConnectors.Count > 0)
                {
                    foreach (var connector in allConnectors)
                    {
                        if (connectorForSize == null)
                        {
                            connectorForSize = connector;
                        }
                        else
                        {
                            if (ConnectorUtils.CheckIfIsBigger(connector, connectorForSize))
                            {
                                connectorForSize = connector;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return connectorForSize;
        }

        /// <summary>
        /// False when either argument is null, when areas are equal, or on an error; true only for
        /// a strictly larger area.
        /// </summary>
        public static bool CheckIfIsBigger(Connector connector, Connector connectorToCheckWith)
        {
            bool isBigger = false;
            try
            {
                if (connector != null && connectorToCheckWith != null)
                {
                    double area = ConnectorUtils.GetConnectorArea(connector);
                    double areaToCheckWith = ConnectorUtils.GetConnectorArea(connectorToCheckWith);
                    if (area > areaToCheckWith)
                    {
                        isBigger = true;
                    }
                }
            }
            catch
            {

            }
            return isBigger;
        }

        /// <summary>
        /// Round uses π·r² and both Rectangular and Oval use Height × Width, so an oval counts as
        /// its bounding rectangle and ties with a rectangle of the same sides. Other shapes, a null
        /// connector, or a failed read give 0. Example: radius 0.1 gives about 0.0314; height 0.2
        /// and width 0.3 give 0.06.
        /// </summary>
        public static double GetConnectorArea(Connector connector)
        {
            double area = 0;
            try
            {
                if (connector != null)
                {
                    switch (connector.Shape)
                    {
                        case ConnectorProfileType.Round:
                            {
                                area = Math.PI * Math.Pow(connector.Radius, 2);
                            }
                            break;
                        case ConnectorProfileType.Rectangular:
                        case ConnectorProfileType.Oval:
                            {
                                area = connector.Height * connector.Width;
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
            catch
            {

            }
            return area;
        }

        /// <summary>
        /// Line between the two connectors of an MEPCurve or family instance; anything other than
        /// exactly two connectors gives null. A family instance without an MEPModel throws, which
        /// also ends in null.
        /// </summary>
        public static Line GetLineBetweenTwoConnector(Element element)
        {
            try
            {
                List<Connector> allConnectors = null;
                MEPCurve mepCurve = element as MEPCurve;
                if (mepCurve != null)
                {
                    allConnectors = ConnectorUtils.GetConnectors(mepCurve.ConnectorManager.Connectors);
                }
                FamilyInstance fi = element as FamilyInstance;
                if (fi != null)
                {
                    allConnectors = ConnectorUtils.GetConnectors(fi.MEPModel.ConnectorManager.Connectors);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(allConnectors))
                {
                    if (allConnectors.Count == 2)
                    {
                        return ConnectorUtils.GetLineBetweenTwoConnector(allConnectors);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// List wrapper for the two-connector overload; a null list or one that does not hold
        /// exactly two connectors gives null.
        /// </summary>
        public static Line GetLineBetweenTwoConnector(List<Connector> connectors)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(connectors))
                {
                    if (connectors.Count == 2)
                    {
                        return ConnectorUtils.GetLineBetweenTwoConnector(connectors[0], connectors[1]);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Получает линию соединяющую 2 коннектора, проходящие через оси коннекторов
        /// </summary>
        /// <param name="connector1"></param>
        /// <param name="connector2"></param>
        /// <returns></returns>
        public static Line GetLineBetweenTwoConnector(Connector connector1, Connector connector2)
        {
            try
            {
                if (connector1 != null && connector1.ConnectorType != ConnectorType.Reference && connector1.Origin != null)
                {
                    if (connector2 != null && connector2.ConnectorType != ConnectorType.Reference && connector2.Origin != null)
                    {
                        double distance = connector1.Origin.DistanceTo(connector2.Origin);
                        if (LineUtils.IsLineLengthValid(connector1.Owner.Document.Application, distance))
                            return LineUtils.NewLineBound(connector1.Origin, connector2.Origin);
                        else
                            return LineUtils.NewLineUnbound(connector1.Origin, connector1.CoordinateSystem.BasisZ);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Same element-type dispatch as GetConnectors(Element), but it returns the manager itself;
        /// null for other element types or an instance without an MEPModel.
        /// </summary>
        public static ConnectorManager GetConnectorManager(Element e)
        {
            try
            {
                if (e is MEPCurve)
                {
                    return (e as MEPCurve).ConnectorManager;
                }
                else if (e is FamilyInstance && (e as FamilyInstance).MEPModel != null)
                {
                    return (e as FamilyInstance).MEPModel.ConnectorManager;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Получает все коннекторы из ConnectorManager, которые будут подключены.
        /// </summary>
        /// <param name="mepElement"></param>
        /// <returns></returns>
        public static List<Connector> GetUsedConnectors(Element mepElement)
        {
            try
            {
                ConnectorManager cm = ConnectorUtils.GetConnectorManager(mepElement);
                if (cm != null)
                {
                    return GetUsedConnectors(cm);
                }
            }
            catch { }
            // Null when the element has no manager or the lookup throws.
            return null;
        }

        /// <summary>
        /// Private and without a try block, so any exception is caught by the public overload and
        /// becomes null.
        /// </summary>
        private static List<Connector> GetUsedConnectors(ConnectorManager connectorManager)
        {
            var connectors = GeneralUtils.ConvertToList(connectorManager.Connectors);
            var unusedConnectors = GeneralUtils.ConvertToList(connectorManager.UnusedConnectors);
            // Removes every connector whose Id matches an entry in UnusedConnectors, leaving the
            // connectors that the manager does not list as unused.
            connectors.RemoveAll(c => unusedConnectors.Any(uc => uc.Id == c.Id));
            return connectors;
        }
    }
}
