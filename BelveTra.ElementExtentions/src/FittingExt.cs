/*
 * Places a fitting family instance at MEP connectors, turns it to match the connector direction,
 * moves it onto the connector and connects it. InsertFittingConnectors handles one given
 * connector. The list overload walks elements and their connectors that match a flow direction.
 * Both follow the same sequence: place, rotate with RotateInsertedFitting, move with FittingUtils,
 * then connect with ConnectorUtils. Each sequence step sits in its own try, so a failed rotation
 * or move does not stop the steps after it. The ref results hold the latest fitting and connector.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Geometry;
using BelveTra.MepUtils;
using BelveTra.MepUtils.MepExtensionMethods;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelveTra;
using BelveTra.Global;
using BelveTra.ElementUtils;

namespace BelveTra.ElementExtentions
{
    public class FittingExt
    {
        /// <summary>
        /// Inserts a fitting at free connector of element and connect connector with free connector closest to it
        /// </summary>
        /// <param name="connectorSymbol">Fitting family symbol</param>
        /// <param name="onlyHorizontalConnectors">If true, only connectors with normals parallel to XY plane will be used</param>
        public static void InsertFittingConnectors(Connector mainConnector, FamilySymbol connectorSymbol, Document document, FlowDirectionType direction, FormExitCodes connectionType, bool onlyHorizontalConnectors, ref FamilyInstance fittingInstance, ref Connector connectedConnector, bool check2SpaceElement = false)
        {
            try
            {
                // The owner element supplies the facing orientation for the rotation, and the
                // connector supplies the insertion point and direction.
                Element owner = mainConnector.Owner;

                if (owner != null)
                {
                    Connector conn = mainConnector;
                   
                    if (conn != null)
                    {
                        XYZ origin = ConnectorUtils.GetConnectorOrigin(conn);

                        if (origin != null)
                        {
                            try
                            {
                                XYZ connectorZAxis = conn.CoordinateSystem.BasisZ;
                                // A connector with BasisZ (0,0,1) has |Z| = 1 > 0.0001 and is
                                // skipped when only horizontal connectors are wanted; (1,0,0) has
                                // Z = 0 and proceeds.
                                if (onlyHorizontalConnectors && Math.Abs(connectorZAxis.Z) > 0.0001)
                                { return; }

                                if (connectionType == FormExitCodes.CONNECTOR_TYPE_ROUND)
                                {
                                    connectorZAxis = -connectorZAxis;
                                }

                                // fittingInstance is assigned as soon as the fitting is placed, so
                                // the caller receives it even if rotating, moving or connecting
                                // fails afterwards.
                                fittingInstance = CreateFamilyInstanceUtils.NewFamilyInstance(document, origin, connectorSymbol);

                                // connectedConnector is set before the fitting is rotated and connected,
                                // so it holds the connector even when later steps fail.
                                connectedConnector = conn;

                                // The fitting's connectors are read once and shared by the rotate,
                                // move and connect steps.
                                List<Connector> fittingConnectors = ConnectorUtils.GetElementsMepConnectors(fittingInstance);
                                try
                                {
                                    // The rotation runs first. The move and the connection that
                                    // follow work on the rotated fitting's connectors.
                                    RotateInsertedFitting(document, owner, conn.CoordinateSystem.BasisZ, origin, fittingInstance,
                                        fittingConnectors, connectionType, check2SpaceElement);
                                }
                                catch
                                {
                                }


                                try
                                {
                                    FittingUtils.MoveInsertedFittingByOriginDistanceToConnector(document, conn, origin, fittingInstance, fittingConnectors);
                                }
                                catch
                                {
                                }

                                try
                                {
                                    // Joins conn to a connector of the placed fitting chosen by
                                    // ConnectorUtils from the origin and the fitting's connectors.
                                    ConnectorUtils.ConnectConnectorToNearestFittingConnector(conn, origin, fittingConnectors);
                                }
                                catch
                                {
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Convenience overload: the placed fitting and connector are discarded, and
        /// check2SpaceElement stays false.
        /// </summary>
        public static void InsertFittingConnectorsWithDirectionVectorOfConnector(
            List<Element> elements,
            FamilySymbol connectorSymbol,
            Document document,
            FlowDirectionType direction,
            FormExitCodes connectionType,
            bool onlyHorizontalConnectors
            )
        {
            FamilyInstance fittingInstance = null;
            Connector connectedConnector = null;
            InsertFittingConnectorsWithDirectionVectorOfConnector(elements, connectorSymbol, document, direction, connectionType, onlyHorizontalConnectors, ref fittingInstance, ref connectedConnector);
        }

        /// <summary>
        /// Inserts a fitting on every connector that matches direction on each element with a
        /// level. fittingInstance and connectedConnector end up holding only the last fitting placed.
        /// </summary>
        public static void InsertFittingConnectorsWithDirectionVectorOfConnector(
            List<Element> elements,
            FamilySymbol connectorSymbol,
            Document document,
            FlowDirectionType direction,
            FormExitCodes connectionType,
            bool onlyHorizontalConnectors,
            ref FamilyInstance fittingInstance,
            ref Connector connectedConnector,
            bool check2SpaceElement = false
            )
        {
            // A null or empty element list, or a null symbol, does nothing and leaves both ref
            // values untouched.
            if (elements != null && elements.Count > 0)
            {
                if(connectorSymbol!=null)
                {
                    // This try wraps the whole element loop. An exception outside a per-connector
                    // try, for example from GetLevel or GetConnectors, stops all remaining
                    // elements.
                    try
                    {
                        foreach (Element e in elements)
                        {
                            if (e != null)
                            {
                                // Elements without a level are skipped entirely.
                                Level level = e.GetLevel(false);
                                if (level != null)
                                {
                                    List<Connector> Conns = e.GetConnectors();
                                    if (Conns != null && Conns.Count > 0)
                                    {
                                        foreach (Connector conn in Conns)
                                        {
                                            if (conn != null)
                                            {
                                                // Only connectors whose flow direction equals
                                                // direction get a fitting. Each match places a new
                                                // fitting, so an element with two matching
                                                // connectors gets two fittings.
                                                if (conn.Direction == direction)
                                                {
                                                    XYZ origin = ConnectorUtils.GetConnectorOrigin(conn);
                                                    if (origin != null)
                                                    {
                                                        try
                                                        {
                                                            XYZ connectorZAxis = conn.CoordinateSystem.BasisZ;
                                                            // continue skips only this connector; the remaining
                                                            // connectors of the element are still processed.
                                                            if (onlyHorizontalConnectors && Math.Abs(connectorZAxis.Z) > 0.0001)
                                                            { continue; }

                                                            if (connectionType == FormExitCodes.CONNECTOR_TYPE_ROUND)
                                                            {
                                                                connectorZAxis = -connectorZAxis;
                                                            }

                                                            // Assigned per placed fitting, so after the loop
                                                            // this holds the last one placed.
                                                            fittingInstance = CreateFamilyInstanceUtils.NewFamilyInstance(document, origin, connectorSymbol);

                                                            connectedConnector = conn;

                                                            List<Connector> fittingConnectors = ConnectorUtils.GetElementsMepConnectors(fittingInstance);
                                                            try
                                                            {
                                                                RotateInsertedFitting(document, e, conn.CoordinateSystem.BasisZ, origin, fittingInstance,
                                                                    fittingConnectors, connectionType, check2SpaceElement);
                                                            }
                                                            catch
                                                            {
                                                            }


                                                            try
                                                            {
                                                                FittingUtils.MoveInsertedFittingByOriginDistanceToConnector(document, conn, origin, fittingInstance, fittingConnectors);
                                                            }
                                                            catch
                                                            {
                                                            }

                                                            try
                                                            {
                                                                ConnectorUtils.ConnectConnectorToNearestFittingConnector(conn, origin, fittingConnectors);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                        }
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

        /// <summary>
        /// Turns the placed fitting about axes through origin. zRot is the angle around Z from the
        /// owner's facing direction to the fitting's hand orientation. A connector with a vertical
        /// component gets a tilt about Y, then a spin by zRot about the connector direction. A
        /// horizontal connector gets one turn about Z from hand orientation to connector direction.
        /// Round connections add π to each angle used.
        /// </summary>
        private static void RotateInsertedFitting(Document document, Element e, XYZ insertionDirectionVector, XYZ origin, FamilyInstance fittingInstance, List<Connector> fittingConnectors, FormExitCodes connectionType, bool check2SpaceElement = false)
        {
            if (fittingConnectors != null && fittingConnectors.Count > 0)
            {
                if (e != null)
                {
                    // The in/out connectors are keyed by int. Key 1 is read only when the fitting
                    // has no hand orientation.
                    Dictionary<int, Connector> allFittingsInAndOut = ConnectorUtils.GetInOutConnector(fittingInstance, fittingConnectors);

                    // e must be a FamilyInstance; otherwise this line throws, and the caller's
                    // empty catch skips the rotation.
                    XYZ FacingOrientation = (e as FamilyInstance).FacingOrientation.Normalize();

                    // When requested and available, the vector from GetVector2SpaceElement
                    // replaces the facing direction as the reference for zRot.
                    if (check2SpaceElement)
                    {
                        FamilyInstance fi = e as FamilyInstance;
                        XYZ reverseVector = ElementInfoCS.GetVector2SpaceElement(fi, false);
                        if (reverseVector != null)
                        {
                            FacingOrientation = reverseVector;
                        }
                    }

                    double zRot = 0;
                    if (fittingInstance.HandOrientation != null)
                    {
                        // AngleOnPlaneTo gives a counterclockwise angle around the given normal in
                        // the range [0, 2π).
                        zRot = FacingOrientation.AngleOnPlaneTo(fittingInstance.HandOrientation, XYZ.BasisZ);
                    }
                    else
                    {
                        zRot = FacingOrientation.AngleOnPlaneTo(allFittingsInAndOut[1].CoordinateSystem.BasisZ, XYZ.BasisZ);
                    }

                    // The tilt test uses 0.001, while the horizontal filter in the callers uses
                    // 0.0001. A Z component of 0.0005 is therefore skipped when only horizontal
                    // connectors are wanted, yet is rotated here as horizontal when all connectors
                    // are taken.
                    if (Math.Abs(insertionDirectionVector.Z) > 0.001)
                    {
                        // The angle is signed around Y, from X to the connector direction, so a
                        // connector pointing straight up or straight down gets a different angle.
                        double YRot = XYZ.BasisX.AngleOnPlaneTo(insertionDirectionVector, XYZ.BasisY);
                        if (connectionType == FormExitCodes.CONNECTOR_TYPE_ROUND)
                        {
                            // Adding π turns the fitting half a turn, so a round connection faces
                            // the opposite way along the connector axis.
                            YRot += Math.PI;
                        }

                        XYZ yAxisDirection = XYZ.BasisY.Normalize();
                        // The axis is a bound line from origin along Y. Its length of 2 only needs
                        // to be non-zero, since the rotation depends on the axis line, not its
                        // length.
                        XYZ newP = origin + 2 * yAxisDirection;

                        Line axis = LineUtils.NewLineBound(origin, newP);
                        ElementTransformUtils.RotateElement(document, fittingInstance.Id, axis, YRot);

                        if (connectionType == FormExitCodes.CONNECTOR_TYPE_ROUND)
                        {
                            zRot += Math.PI;
                        }

                        // The second rotation spins the tilted fitting about the connector's own
                        // direction by zRot.
                        XYZ ConnInOrientation = insertionDirectionVector;
                        newP = origin + 2 * ConnInOrientation;
                        axis = LineUtils.NewLineBound(origin, newP);
                        ElementTransformUtils.RotateElement(document, fittingInstance.Id, axis, zRot);
                    }
                    else
                    {
                        // Example: hand orientation (1,0,0) and connector direction (0,1,0) give
                        // π/2, and a round connection makes that 3π/2 about the vertical axis
                        // through origin.
                        double handRotation = fittingInstance.HandOrientation.AngleOnPlaneTo(insertionDirectionVector, XYZ.BasisZ);
                        XYZ zAxisDirection = new XYZ(0, 0, 1).Normalize();
                        XYZ axisEnd = origin + 2 * zAxisDirection;
                        Line Axis = LineUtils.NewLineBound(origin, axisEnd);
                        if (connectionType == FormExitCodes.CONNECTOR_TYPE_ROUND)
                        {
                            handRotation += Math.PI;
                        }
                        ElementTransformUtils.RotateElement(document, fittingInstance.Id, Axis, handRotation);
                    }
                }
            }
        }
    }
}
