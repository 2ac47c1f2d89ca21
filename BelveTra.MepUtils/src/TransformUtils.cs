/*
 * Turns a family instance so that its main connector direction lines up with the horizontal
 * direction of a related element's straight location line. The target direction is taken from the
 * largest collinear connector group, or from the facing orientation if none is found. The angle to
 * it is measured in the plane whose normal is the instance's cross product vector. The instance is
 * then rotated by that angle about an axis through its location point. Every failure is swallowed,
 * so the instance is simply left unrotated.
 */
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace BelveTra.MepUtils
{
    public class TransformUtils
    {
        public static void RotateFamilyInstanceAlongConnectors(ExternalCommandData commandData, Element relatedElement, FamilyInstance familyInstance)
        {
            try
            {
                // Only a straight line is handled; an arc or a missing location curve makes the
                // cast null and nothing is rotated.
                Line locCurve = relatedElement.GetLocationCurveCurve() as Line;
                if (locCurve != null)
                {
                    var fiLocPoint = familyInstance.GetLocationPointPoint();
                    var horizontalLine = locCurve.GetHorizontalLineFromStartPoint();
                    var horLineVect = horizontalLine.GetVectorOfCurve();
                    var crossProductFI = familyInstance.GetFamilyInstanceCrossProduct();

                    double angle = 0d;
                    bool newAngleChecked = false;
                    try
                    {
                        var connectorList = familyInstance.GetConnectorsCollinear();
                        // Orders the collinear connector groups so the one with the most
                        // connectors comes first; on a tie, the earlier group is kept.
                        var connectorListsBySize = connectorList.Select(item => new { item, count = item.Count }).OrderByDescending(c => c.count).Select(c => c.item);
                        var largestConnectorList = connectorListsBySize.FirstOrDefault();
                        if (largestConnectorList != null && largestConnectorList.Count > 0)
                        {
                            newAngleChecked = true;
                            // AngleOnPlaneTo gives the angle from the horizontal vector to the
                            // first connector's BasisZ, measured counterclockwise about
                            // crossProductFI, in the range 0 to 2π.
                            angle = horLineVect.AngleOnPlaneTo(largestConnectorList[0].CoordinateSystem.BasisZ, crossProductFI);
                        }
                    }
                    catch { }

                    // Used when no collinear group was found or the connector lookup threw.
                    if (!newAngleChecked)
                    {
                        angle = horLineVect.AngleOnPlaneTo(familyInstance.FacingOrientation, crossProductFI);
                    }

                    try
                    {
                        // Angles of 0.001 radian or less are treated as aligned; for example,
                        // 0.0005 causes no rotation.
                        if (Math.Abs(angle) > 0.001)
                        {
                            // The axis points along the negated normal, so rotating by the
                            // measured angle turns the measured direction back onto the horizontal
                            // line rather than further away.
                            var axis = LineUtils.NewLineUnbound(fiLocPoint, crossProductFI.Multiply(-1d));
                            // Rotates in the active UI document, not in familyInstance.Document,
                            // so both must be the same document.
                            TransformationUtils.RotateElement(commandData.Application.ActiveUIDocument.Document, familyInstance.Id, axis, angle, true);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
