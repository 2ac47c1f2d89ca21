/*
 * Pairs a curve connector with a family-instance connector that share a location, then acts on a
 * list of such pairs. AddConnectors builds the list one point at a time, SetDimentions copies the
 * curve's profile size onto the partner connector, and ConnectTo joins each pair. Every method
 * swallows exceptions, so failures leave the list or the model partly changed with no error
 * reported.
 */
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;

namespace BelveTra.MepUtils
{
    public class ConnectorsPair
    {
        /// <summary>
        /// When the owners are one curve and one family instance, AddConnectors stores the curve's
        /// connector here and the other in Connector2.
        /// </summary>
        public Connector Connector1;
        public Connector Connector2;

        public ConnectorsPair(Connector connector1, Connector connector2)
        {
            Connector1 = connector1;
            Connector2 = connector2;
        }

        /// <summary>
        /// Nothing is added when the list, curve or instance is null. A null connector throws on
        /// Origin, and the catch swallows it.
        /// </summary>
        public static void AddConnectors(ref List<ConnectorsPair> connectorsPair,
            MEPCurve mepCurve, FamilyInstance familyInstance, Connector connector)
        {
            try
            {
                if(connectorsPair == null || mepCurve == null || familyInstance == null)
                    return;

                var connectors = ConnectorUtils.GetConnectorsAtPoint(
                    new List<Element>() { mepCurve, familyInstance }, connector.Origin);

                // Zero, one or three matches at the point all leave the list unchanged, so only a
                // clean one-to-one joint produces a pair.
                if (connectors.Count != 2)
                    return;

                ConnectorsPair connectorsPair1 = null;
                
                // If the first match is not owned by a curve, the order is swapped so the
                // curve-side connector still comes first.
                if (connectors[0].Owner is MEPCurve)
                {
                    connectorsPair1 = new ConnectorsPair(connectors[0], connectors[1]);
                }
                else
                {
                    connectorsPair1 = new ConnectorsPair(connectors[1], connectors[0]);
                }

                if (connectorsPair1 != null)
                {
                    connectorsPair.Add(connectorsPair1);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A pair is resized only if its first connector belongs to a curve and both connectors
        /// have the same shape. Oval and rectangular profiles copy height and width, round profiles
        /// copy radius, and any other shape is left alone.
        /// </summary>
        public static void SetDimentions(List<ConnectorsPair> insertedConnectors)
        {
            try
            {
                foreach (var connectorsPair in insertedConnectors)
                {
                    // Each pair has its own catch. If setting Width throws after Height was set,
                    // the new height stays, and the loop moves on to the next pair.
                    try
                    {
                        if (connectorsPair.Connector1.Owner is MEPCurve)
                        {
                            if (connectorsPair.Connector1.Shape == connectorsPair.Connector2.Shape)
                            {
                                switch (connectorsPair.Connector1.Shape)
                                {
                                    case ConnectorProfileType.Oval:
                                        connectorsPair.Connector2.Height
                                            = connectorsPair.Connector1.Height;
                                        connectorsPair.Connector2.Width
                                            = connectorsPair.Connector1.Width;
                                        break;
                                    case ConnectorProfileType.Rectangular:
                                        connectorsPair.Connector2.Height
                                            = connectorsPair.Connector1.Height;
                                        connectorsPair.Connector2.Width
                                            = connectorsPair.Connector1.Width;
                                        break;
                                    case ConnectorProfileType.Round:
                                        connectorsPair.Connector2.Radius
                                            = connectorsPair.Connector1.Radius;
                                        break;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception) { }
        }

        public static void ConnectTo(List<ConnectorsPair> insertedConnectors)
        {
            try
            {
                foreach (var connectorsPair in insertedConnectors)
                {
                    // A failed connection is skipped, so later pairs are still connected.
                    try
                    {
                        connectorsPair.Connector1.ConnectTo(connectorsPair.Connector2);
                    }
                    catch { }
                }
            }
            catch (Exception) { }
        }
    }
}
