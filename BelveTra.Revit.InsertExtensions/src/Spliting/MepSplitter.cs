/*
 * Cuts a straight MEP curve at the given points and joins neighbouring pieces with union fittings.
 * Afterwards it switches each union to the requested family type and reconnects surrounding
 * elements. Side elements attached along the curve are disconnected first, and split points at
 * their positions are dropped. Each cut runs in its own subtransaction, and then the shared
 * SmartDetailsTransaction is committed and restarted before type changes. The method returns the
 * unions that passed the connector check; a non-line curve or an error gives those gathered so
 * far.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.Utilities;
using static BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.DetailSettings;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.InsertExtensions.Spliting
{
    public class MepSplitter
    {
        private readonly Document _doc;
        private readonly FamilySymbol _unionSymbol;

        public MepSplitter(Document doc, FamilySymbol unionSymbol)
        {
            _doc = doc;
            _unionSymbol = unionSymbol;
        }
        public List<FamilyInstance> SplitAndInsertUnionFittingsBetween(MEPCurve mepElement, List<XYZ> splitPoints)
        {
            var unionFittings = new List<FamilyInstance>();
            try
            {
                var originalCurve = mepElement.GetLocationCurveCurve();
                // Arcs and other non-line curves return an empty list without changing the
                // document.
                if (!(originalCurve is Line))
                    return unionFittings;
                var startPoint = CurveUtils.GetEndPoint(originalCurve, 0);
                var endPoint = CurveUtils.GetEndPoint(originalCurve, 1);

                var vector = originalCurve.GetVectorOfCurve();
                var normal = vector.CrossProduct(XYZ.BasisZ).Normalize();

                // Sort split points along the curve
                splitPoints = splitPoints
                    .OrderBy(p => startPoint.DistanceTo(p))
                    .ToList();

                var connected = new List<Element>();
                var connectedSideElements = mepElement.GetMepCurvesSideElementsWithInCurveConnectorType();
                var hasConnectedSideElements = !connectedSideElements.IsNullOrEmptyIList();

                if (hasConnectedSideElements)
                {
                    // A point within 0.01 of a side element's origin is dropped, so no cut lands
                    // where a side connection sits.
                    splitPoints.RemoveAll(x => connectedSideElements.Any(c => x.IsTwoPointsEqualByDoubleComparison(c.OriginOnParentLocation, 0.01)));
                    foreach (var connectedSideElement in connectedSideElements)
                    {
                        connectedSideElement.Disconect();
                    }
                    // The original curve and every later piece are kept so Reconnect can search
                    // all of them for the side elements.
                    connected.Add(mepElement);
                }

                double offset = 0;
                var currentElement = (Element)mepElement;

                List<Element> newParts = new List<Element>();

                foreach (var sp in splitPoints)
                {
                    var splitPoint = sp + normal * offset;

                    // Regenerating before each cut makes the previous split's geometry current for
                    // SplitElement.
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    var transaction = SubTransactionUtilities.Start(_doc);

                    try
                    {
                        var newEl = currentElement.SplitElement(splitPoint);

                        if (currentElement != null && newEl != null && hasConnectedSideElements)
                        {
                            connected.Add(newEl);
                        }
                        // When nothing was split, the subtransaction is still committed and the
                        // loop continues with the same current element.
                        if (newEl == null)
                        {
                            SubTransactionUtilities.Commit(transaction);
                            continue;
                        }

                        newParts.Add(newEl);
                        DocumentRefreshUtils.RegenerateDocument(_doc);
                        // Get new connectors after splitting
                        var connectors = _doc.GetConnectorsAtPoint(splitPoint);
                        // A union is made only when exactly two connectors meet at the point; any
                        // other count leaves the pieces split but unjoined.
                        if (connectors != null && connectors.Count == 2)
                        {
                            // Create union fitting
                            var union = FittingUtils.NewUnionFitting(_doc, connectors[0], connectors[1], vector);

                            DocumentRefreshUtils.RegenerateDocument(_doc);
                            List<Connector> conns = null;
                            // If the check fails, the union is left out of the returned list.
                            if (!MepCurveUtils.CheckUnionConnectors(ref union, mepElement, ref conns))
                            {
                                DocumentRefreshUtils.RegenerateDocument(_doc);
                                union = null;
                            }
                            if (union != null)
                            {
                                ElementTransformUtils.MoveElement(_doc, union.Id, XYZ.Zero);
                                DocumentRefreshUtils.RegenerateDocument(_doc);
                                currentElement = newEl;
                                unionFittings.Add(union);
                            }
                            else
                            {
                                currentElement = newEl;
                            }
                        }
                        SubTransactionUtilities.Commit(transaction);
                    }
                    catch
                    {
                        // A failed cut rolls back only this point's subtransaction; the remaining
                        // points are still processed.
                        transaction.RollBack();
                    }
                }
                try
                {
                    // Commits the splits and unions before any type change; a failure here is
                    // ignored.
                    SmartDetailsTransaction.Commit();
                    SmartDetailsTransaction.Start();
                }
                catch { }
                for (int i = 0; i < unionFittings.Count; i++)
                {
                    var el = unionFittings[i];
                    // Only unions whose type differs are changed, and each change is committed
                    // separately.
                    if (el.Symbol.Id != _unionSymbol.Id)
                    {
                        ElementInfoUtils.ChangeTypeId(ref el, _unionSymbol.Id);
                        try
                        {
                            SmartDetailsTransaction.Commit();
                            SmartDetailsTransaction.Start();
                        }
                        catch { }
                    }
                }
                // Connects at the original end points, which were read before any cut.
                _doc.ConnectAtPoint(startPoint);
                _doc.ConnectAtPoint(endPoint);
                // Side elements are reattached only when some existed and were disconnected above.
                if (!connected.IsNullOrEmptyIList() && !connectedSideElements.IsNullOrEmptyIList())
                {
                    ConnectorConnectedToElementConnector.Reconnect(connectedSideElements, connected);
                }
            }
            catch { }

            // An exception anywhere above stops the work, and the unions collected up to that
            // point are returned.
            return unionFittings;
        }
    }
}
