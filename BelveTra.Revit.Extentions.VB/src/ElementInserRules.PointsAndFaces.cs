/*
 * Finds spatial elements on either side of an element's location point, reads elements from the
 * rows of the `_relatedElements1` table, and places family instances at location points or on
 * faces. It also turns face-hosted instances in quarter turns until an orientation check passes,
 * and spreads points along a curve by a fixed count or a fixed spacing. The table's
 * `ElementObject` column holds the related elements. `ProceedFaceFamilyInstance` records each
 * related/inserted pair in the caller's `InsertedElementData` and sets
 * `_relatedElementsParametersChanged` when parameters are rewritten. Most methods catch
 * exceptions, clear them through `ProjectData`, and return null or false. The document is
 * regenerated after each creation or change so that later reads see the new geometry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using CreateElementUtils = BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic.CompilerServices;
using Ac.Mui;
using Autodesk.Revit.DB.Structure;
using AcElementExtentions = BelveTra.Revit.Extentions;

namespace BelveTra.Revit.Extentions.VB;

public partial class ElementInserRules:AcElementExtentions.InsertElements.InsertElements.ElementInserRules
{

    /// <summary>
    /// Looks up spatial elements at `point + vector*delta` and at `point - vector*delta`. It
    /// returns true only when the negative-side lookup finds one and the positive-side lookup does
    /// not; finding one on both sides gives false. For example, point (10,0,0), vector (1,0,0) and
    /// delta 0.5 probe (10.5,0,0) and (9.5,0,0). An element whose location is not a `LocationPoint`
    /// fails the cast, and the catch turns that into false.
    /// </summary>
    private bool HaveSingleSpatialElementOnLocationPoint(Element element, XYZ vector, double delta, [Optional][DefaultParameterValue(null)] ref SpatialElement spatialElement, [Optional][DefaultParameterValue(null)] ref List<SpatialElement> roomsFound)
    {
        try
        {
            // The caller's list is replaced with a new one, so results are never appended to an
            // existing list.
            roomsFound = new List<SpatialElement>();
            var haveOffsetSpatialElement = false;
            var locationPoint = (LocationPoint)element.Location;
            var point = locationPoint.Point;
            var element1 = element.Document;
            var targetPoint = point + vector * delta;
            var phase = PhaseUtils.GetPhase(element);
            spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(element1, phase, targetPoint, true);
            if (spatialElement != null)
            {
                haveOffsetSpatialElement = true;
                var spatialElement2 = SpatialElementUtils.GetSpatialElementAtPoint(element1, phase, targetPoint, true);
                roomsFound.Add(spatialElement2);
            }

            // Reusing `spatialElement` here means that, on return, it holds the negative-side
            // result, which may be null even when the positive side found something.
            targetPoint = point + vector * delta * -1;
            spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(element1, phase, targetPoint, true);
            if (spatialElement != null)
            {
                var spatialElement2 = SpatialElementUtils.GetSpatialElementAtPoint(element1, phase, targetPoint, true);
                roomsFound.Add(spatialElement2);
                // Reaching this return requires the first probe to have found nothing, so
                // `roomsFound` holds exactly one entry.
                if (!haveOffsetSpatialElement)
                    return true;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }

        return false;
    }

    /// <summary>
    /// Resolves the element's own spatial element through `ElementInfoCS`, then probes both sides
    /// of the location point in that spatial element's document. Returns true when either probe
    /// lands in a spatial element whose `Number` equals the original one, which shows the element
    /// sits inside its own room or space within `delta` along `vector`.
    /// </summary>
    private bool HaveSpatialElementOnLocationPoint(Element element, XYZ vector, double delta, DataRow row, ref SpatialElement spatialElement, List<DocumentInfo> documentsInfo)
    {
        try
        {
            var targetSpatialElementNumber = "";
            var elementInfo = new ElementInfoCS(element, (List<Document>)null, true, documentsInfo, false);
            var sp = ElementInfoCS.GetSpatialElement(elementInfo, false);
            // Without a spatial element of its own, there is no number to match against, so no
            // probing is done.
            if (sp == null)
                return false;
            targetSpatialElementNumber = sp.Number;
            var locationPoint = DocumentInfo.GetLocationPointPoint(element, documentsInfo);
            var element1 = sp.Document;
            var targetPoint = locationPoint + vector * delta;
            var phase = PhaseUtils.GetPhase(element);
            spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(element1, phase, targetPoint, false);
            // `CompareString` with `textCompare` false does a binary comparison, so the numbers
            // must match exactly, including case.
            if (spatialElement != null)
                if (Operators.CompareString(spatialElement.Number, targetSpatialElementNumber, false) == 0)
                    return true;
            // The positive side is tried first and returns early on a match. Otherwise
            // `spatialElement` ends up holding the negative-side probe, whether or not it matched.
            targetPoint = locationPoint + vector * delta * -1;
            spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(element1, phase, targetPoint, false);
            if (spatialElement != null)
                if (Operators.CompareString(spatialElement.Number, targetSpatialElementNumber, false) == 0)
                    return true;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }

        return false;
    }
    
    /// <summary>
    /// Returns the `Element` stored in the row's `ElementObject` cell. DBNull, a non-`Element`
    /// value or a missing column gives null. Unless `includeLinked` is set, the element is returned
    /// only when its document is the active UI document, and that check uses the `_uiApp` field
    /// rather than the `uiApp` argument.
    /// </summary>
    private Element GetElement(UIApplication uiApp, DataRow row, bool includeLinked = false)
    {
        try
        {
            var elementObject = RuntimeHelpers.GetObjectValue(row["ElementObject"]);
            if (elementObject is DBNull)
                return null;
            if (elementObject is Element element)
            {
                if (includeLinked)
                    return element;
                return DocumentUtils.IsActiveUIDocument(_uiApp, element.Document) ? element : null;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
            return null;
        }

        return null;
    }
    
    /// <summary>
    /// Copies the rows of `_relatedElements1` into a list in table order, so callers can work on
    /// the rows without indexing the table.
    /// </summary>
    private List<DataRow> GetRows()
    {
        var rows = new List<DataRow>();
        // When the table has no rows, lastIndex is -1 and the loop does not run, so the list is empty.
        var lastIndex = checked(_relatedElements1.Rows.Count - 1);
        for (var i = 0; i <= lastIndex; i = checked(i + 1))
            rows.Add(_relatedElements1.Rows[i]);
        return rows;
    }

    /// <summary>
    /// Places one instance of `oFamilySymbol` at the element's X and Y, with Z set to the element's
    /// bottom elevation from `CalculateCoordinates`. It rotates the instance to match the element
    /// when that element is a `FamilyInstance`, records the pair in `oElementSet`, and writes
    /// `elevation` into the free host offset parameter. Any exception escaping the inner steps
    /// gives null.
    /// </summary>
    public FamilyInstance InsetElementsRoomLocationPoint(UIApplication uiApp, Element oElement, FamilySymbol oFamilySymbol,InsertedElementData oElementSet, string oHostType, double elevation)
    {
        try
        {
            XYZ locationPoint;
            // Only point-located elements are handled; curve-located or unlocated elements return
            // null before anything is created.
            if (oElement.Location is LocationPoint b && b != null)
                locationPoint = b.Point;
            else
                return null;

            FamilyInstance familyInstance = null;
            var calculateCoordinates = new CalculateCoordinates(uiApp, false);
            var elevation2 = calculateCoordinates.CalculateProjectElevation(oElement, null, CalculateCoordinates.ElevationPositionType.Bottom);
            var insertionPoint = new XYZ(locationPoint.X, locationPoint.Y, elevation2);
            var level = LevelUtils.Level(oElement);
            // The string is compared with the enum name `Face`, not with the localized label from
            // `TranslateHostTypeName`. Callers must therefore pass the enum name for the
            // face-hosted overload, which also takes `oElement` as host, to be used.
            if (Operators.CompareString(HostType.Face.ToString(), oHostType, false) == 0)
            {
                familyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, insertionPoint, oFamilySymbol, oElement, level, StructuralType.NonStructural);
                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }

                ParameterUtilsAc.SetParameterValue(familyInstance, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, true);
                ParameterUtilsAc.SetParameterValue(familyInstance, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, true);
            }
            else
            {
                familyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, insertionPoint, oFamilySymbol, level, StructuralType.NonStructural);
            }

            try
            {
                uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception ex3)
            {
                ProjectData.SetProjectError(ex3);
                ProjectData.ClearProjectError();
            }

            // When creation returned null, nothing is recorded and no offset is set, but the
            // method still regenerates and returns null.
            if (familyInstance != null)
            {
                if (oElement is FamilyInstance)
                    Rotate(uiApp, oElement, familyInstance);
                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex5)
                {
                    ProjectData.SetProjectError(ex5);
                    ProjectData.ClearProjectError();
                }

                oElementSet.AddItem(oElement, familyInstance);
                ParameterUtilsAc.SetParameterValue(familyInstance, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, elevation);
            }

            try
            {
                uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception ex7)
            {
                ProjectData.SetProjectError(ex7);
                ProjectData.ClearProjectError();
            }

            return familyInstance;
        }
        catch (Exception ex9)
        {
            ProjectData.SetProjectError(ex9);
            ProjectData.ClearProjectError();
            return null;
        }
    }

    /// <summary>
    /// Creates a face-based instance inside a `SubTransaction`, which Revit only allows within an
    /// open `Transaction`. On success it commits and returns the instance. On any exception it
    /// rolls back and returns null, so a failed placement leaves no partial changes.
    /// </summary>
    private FamilyInstance InsetElementFace(UIApplication uiApp, XYZ point, XYZ referenceDirection, Face face, FamilySymbol familySymbol)
    {
        FamilyInstance result;
        var subTransaction = new SubTransaction(uiApp.ActiveUIDocument.Document);
        try
        {
            _ = subTransaction.Start();
            var familyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, face, point, referenceDirection, familySymbol);
            try
            {
                uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }

            // Checking the status keeps `Commit` from being called on a subtransaction that is no
            // longer in the started state.
            if (subTransaction.GetStatus() == TransactionStatus.Started)
                subTransaction.Commit();
            result = familyInstance;
        }
        catch (Exception ex3)
        {
            ProjectData.SetProjectError(ex3);
            // If `Start` itself threw, the status is not `Started`, so no rollback is attempted
            // and the result is simply null.
            if (subTransaction.GetStatus() == TransactionStatus.Started)
                subTransaction.RollBack();
            result = null;
            ProjectData.ClearProjectError();
        }

        return result;
    }

    /// <summary>
    /// Places a face-based instance with a zero reference direction and no subtransaction.
    /// Exceptions from creation are not caught here and reach the caller; only the regenerate
    /// failure is swallowed.
    /// </summary>
    private FamilyInstance InsetElementFace(UIApplication uiApp, XYZ point, Face face, FamilySymbol familySymbol)
    {
        var referenceDirection = new XYZ(0, 0, 0);
        var familyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, face, point, referenceDirection, familySymbol);
        try
        {
            uiApp.ActiveUIDocument.Document.Regenerate();
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }

        return familyInstance;
    }

    /// <summary>
    /// Checks the instance with `Check4RotateZ1` and, while the check fails, rotates it 90 degrees
    /// (π/2 radians) about an unbound line through `point` along the face normal. Rotations run at
    /// most four times, which is a full turn, and the check is made up to five times. The loop
    /// stops at the first passing check.
    /// </summary>
    private void RotateZ1(UIApplication uiApp, ref FamilyInstance oFamilyInstance, Line oLine, XYZ point, PlanarFace oPlanarFace, Element relatedElement)
    {
        try
        {
            var turn = 1;
            checked
            {
                while (true)
                {
                    if (Check4RotateZ1(oFamilyInstance, relatedElement))
                        return;
                    // `turn` reaches 5 only after four rotations, so the instance ends back at its
                    // starting orientation when no quarter turn satisfied the check.
                    if (turn > 4)
                    {
                        break;
                    }

                    var normal = oPlanarFace.FaceNormal.Normalize();
                    var line = LineUtils.NewLineUnbound(point, normal);
                    Rotate(uiApp, oFamilyInstance, point, 1.5707963267948966, line);
                    turn++;
                }
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Decides whether an instance's facing direction suits the related element's slope; the angles
    /// are in radians. Facing must point upward (Z above 0.001). Facing straight up passes at once.
    /// Otherwise the angle between the facing direction and +Z is compared with the related
    /// element's angle to the horizontal plane, widened by the topography surface angle parameter
    /// when that parameter is non-zero.
    /// </summary>
    public bool Check4RotateZ1(FamilyInstance familyInstance, Element relatedElement)
    {
        if (familyInstance.FacingOrientation.Z > 0.001)
        {
            if (Math.Abs(familyInstance.FacingOrientation.Z - 1) < 0.001) return true;
            var parameterValueAsDoubleNotNullable = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(relatedElement, BuiltInParameter.TOPOGRAPHY_SURFACE_ANGLE_PARAM);
            // A non-zero surface angle turns the check into a range. For example, a plane angle of
            // 0.3, a parameter of 0.1 and a facing angle of 0.35 give 0.35 < 0.4, which passes.
            if (Math.Abs(parameterValueAsDoubleNotNullable) > 0.001)
            {
                var angleWithHorizontalPlain = AngleUtils.GetAngleWithHorizontalPlain(relatedElement);
                var angleToZ = familyInstance.FacingOrientation.AngleTo(new XYZ(0, 0, 1));
                var maxAngle = Math.Abs(angleWithHorizontalPlain) + Math.Abs(parameterValueAsDoubleNotNullable);
                if (Math.Abs(angleToZ) < maxAngle)
                    return true;
            }
            else
            {
                // With no surface angle, the facing angle must equal the plane angle to within
                // 0.001 radians.
                var angleWithHorizontalPlain = AngleUtils.GetAngleWithHorizontalPlain(relatedElement);
                if (Math.Abs(angleWithHorizontalPlain - familyInstance.FacingOrientation.AngleTo(new XYZ(0, 0, 1))) < 0.001)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps a host type to its localized label, with English text as the fallback for a missing
    /// resource. Members other than the six listed are shown by their enum name.
    /// </summary>
    internal static string TranslateHostTypeName(HostType oHostType)
    {
        checked
        {
            string result;
            switch (oHostType)
            {
                case HostType.LocationPoint:
                    result = Localization.GetString("labelLocationPoint", "Location Point");
                    break;
                case HostType.Line:
                    result = Localization.GetString("labelLine", "Line");
                    break;
                case HostType.Ceiling:
                    result = Localization.GetString("labelCeiling", "Ceiling");
                    break;
                case HostType.Wall:
                    result = Localization.GetString("labelWall", "Wall");
                    break;
                case HostType.Face:
                    result = Localization.GetString("labelFace", "Face");
                    break;
                case HostType.AreaPlan:
                    result = Localization.GetString("labelAreaPlan", "Area Plan");
                    break;
                default:
                    result = oHostType.ToString();
                    break;
            }

            return result;
        }
    }

    /// <summary>
    /// Reverses the label lookup by exact, case-sensitive comparison with each localized label. A
    /// string that matches no label, including an enum name produced by the default branch above,
    /// returns `default(HostType)`, the enum's zero value.
    /// </summary>
    internal static HostType TranslateHostTypeName(string hostTypeString)
    {
        HostType result = default;
        if (Operators.CompareString(hostTypeString, Localization.GetString("labelLocationPoint"), false) == 0)
            result = HostType.LocationPoint;
        else if (Operators.CompareString(hostTypeString, Localization.GetString("labelLine"), false) == 0)
            result = HostType.Line;
        else if (Operators.CompareString(hostTypeString, Localization.GetString("labelCeiling"), false) == 0)
            result = HostType.Ceiling;
        else if (Operators.CompareString(hostTypeString, Localization.GetString("labelWall"), false) == 0)
            result = HostType.Wall;
        else if (Operators.CompareString(hostTypeString, Localization.GetString("labelFace"), false) == 0)
            result = HostType.Face;
        else if (Operators.CompareString(hostTypeString, Localization.GetString("labelAreaPlan"), false) == 0) result = HostType.AreaPlan;

        return result;
    }

    /// <summary>
    /// Returns points on a curve between its end parameters, each widened by an extension.
    /// `fixNumber` splits the range into `number - 1` equal steps. Otherwise `distance` is stepped
    /// from the start (`S`), the end (`E`), both ends toward the middle (`SE`) or the middle
    /// outward (`C`). Any other justification gives an empty list, and an exception gives null.
    /// Each loop stops after 1000 points.
    /// </summary>
    private List<XYZ> GetPointsOnLine(Curve oCurve, double startExtention, double endExtention, bool fixNumber, int number, double distance, string justification)
    {
        try
        {
            var startParameter = oCurve.GetEndParameter(0);
            var endParameter = oCurve.GetEndParameter(1);
            // Extensions are added to the curve's raw end parameters, so they are in parameter
            // units and a negative start extension widens the range. If the extended end falls
            // before the start, length is still positive, but the "S" loop runs no iterations.
            var start = startParameter + startExtention;
            var end = endParameter + endExtention;
            var length = Math.Abs(end - start);
            double offset = 0;
            var list = new List<XYZ>();
            double parameter;
            checked
            {
                int pointCount;
                XYZ item;
                if (fixNumber)
                {
                    // For parameters 0 to 10 and `number` 5, the offset is 2.5 and the points fall
                    // at 0, 2.5, 5, 7.5 and 10. With `number` 1, the double division gives
                    // infinity (or NaN when the length is zero), so only the start point is
                    // produced.
                    offset = length / (number - 1);
                    parameter = start;
                    pointCount = 0;
                    // The 0.001 tolerance keeps the last point when accumulated floating-point
                    // error pushes it slightly past `end`.
                    while (parameter <= end + 0.001)
                    {
                        item = oCurve.Evaluate(parameter, false);
                        list.Add(item);
                        parameter += offset;
                        pointCount++;
                        // The counter is checked after adding, so the 1000th point is kept before
                        // the loop breaks. This bounds the loop when the offset is zero or points
                        // the wrong way.
                        if (pointCount > 999)
                            break;
                    }

                    return list;
                }

                offset = distance;
                if (Operators.CompareString(justification, "S", false) == 0)
                {
                    parameter = start;
                    var startCount = 0;
                    while (parameter <= end + 0.001)
                    {
                        item = oCurve.Evaluate(parameter, false);
                        list.Add(item);
                        parameter += offset;
                        startCount++;
                        if (startCount > 999)
                            break;
                    }
                }
                else if (Operators.CompareString(justification, "E", false) == 0)
                {
                    // Points are listed from the end back toward the start, so list order is the
                    // reverse of `S`.
                    parameter = end;
                    var endCount = 0;
                    while (parameter >= start - 0.001)
                    {
                        item = oCurve.Evaluate(parameter, false);
                        list.Add(item);
                        parameter -= offset;
                        endCount++;
                        if (endCount > 999)
                            break;
                    }
                }
                else if (Operators.CompareString(justification, "SE", false) == 0)
                {
                    // For 0 to 10 with distance 3, the first pass gives 0 and 3, and the second
                    // gives 10 and 7. Points within 0.001 of the middle are excluded from both
                    // passes.
                    var middle = start + length / 2.0;
                    parameter = start;
                    var firstHalfCount = 0;
                    while (parameter <= middle - 0.001)
                    {
                        item = oCurve.Evaluate(parameter, false);
                        list.Add(item);
                        parameter += offset;
                        firstHalfCount++;
                        if (firstHalfCount > 999)
                            break;
                    }

                    parameter = end;
                    var secondHalfCount = 0;
                    while (parameter >= middle + 0.001)
                    {
                        item = oCurve.Evaluate(parameter, false);
                        list.Add(item);
                        parameter -= offset;
                        secondHalfCount++;
                        if (secondHalfCount > 999)
                            break;
                    }
                }
                else if (Operators.CompareString(justification, "C", false) == 0)
                {
                    pointCount = 0;
                    // For 0 to 10 with distance 3, this yields 5 and 8, then the second loop adds
                    // 2. The middle point is listed first, then the upper side, then the lower
                    // side.
                    var middle = start + length / 2.0;
                    parameter = middle;
                    while (parameter <= end + 0.001)
                    {
                        item = oCurve.Evaluate(parameter, false);
                        list.Add(item);
                        parameter += offset;
                        pointCount++;
                        if (pointCount > 999)
                            break;
                    }

                    pointCount = 0;
                    // Starting one step below the middle keeps the middle point from being added
                    // twice.
                    parameter = middle - offset;
                    while (parameter >= start - 0.001)
                    {
                        item = oCurve.Evaluate(parameter, false);
                        list.Add(item);
                        parameter -= offset;
                        pointCount++;
                        if (pointCount > 999)
                            break;
                    }
                }

                return list;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
            return null;
        }
    }

    /// <summary>
    /// Inserts an instance for each related row whose element is in the active document and has a
    /// location. Point locations are used as they are; curve locations use the curve's midpoint.
    /// Each row is wrapped in its own try, so one failing row does not stop the rest. The one
    /// `ParameterChanger` is shared by every row.
    /// </summary>
    public void InsetElementsPointFace(UIApplication uiApp, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, bool top, bool rotateInsertedElements, bool rewriteParameters)
    {
        var oParameterChanger = new ParameterChanger(_relatedElements1);
        foreach (DataRow row in _relatedElements1.Rows)
            try
            {
                // A DBNull or non-`Element` cell throws on this cast and skips just this row
                // through the catch.
                var relatedElement = (Element)row["ElementObject"];
                if (!DocumentUtils.IsActiveUIDocument(uiApp, relatedElement.Document)) continue;
                if (relatedElement.Location == null) continue;
                XYZ point = null;
                var location = relatedElement.Location;
                FamilyInstance familyInstance;
                if (location is LocationPoint)
                {
                    var locationPoint = (LocationPoint)relatedElement.Location;
                    point = locationPoint.Point;
                }

                if (location is LocationCurve)
                {
                    var locationCurve = (LocationCurve)location;
                    point = CurveUtils.GetMiddlePointOfCurve(locationCurve.Curve);
                }

                // Locations that are neither a point nor a curve leave `point` null, so the row is
                // skipped.
                if (point == null) continue;
                Face selectedFace = null;
                familyInstance = InsetElementPointFace(uiApp, relatedElement, oFamilySymbol, point, top, ref selectedFace, null);
                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex3)
                {
                    ProjectData.SetProjectError(ex3);
                    ProjectData.ClearProjectError();
                }

                // The default angle of 0 is used here, so any rotation comes only from `Rotate`
                // matching the related element.
                ProceedFaceFamilyInstance(uiApp, ref relatedElement, ref familyInstance, ref oParameterChanger, oElementSet, rotateInsertedElements, rewriteParameters);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
    }

    /// <summary>
    /// Finishes a placed instance: records the pair, optionally rotates it by `angle`, optionally
    /// copies parameters through the shared changer, then sets the instance's level to the related
    /// element's level. A null instance skips all of this, but the document is still regenerated.
    /// </summary>
    private void ProceedFaceFamilyInstance(UIApplication uiApp, ref Element relatedElement, ref FamilyInstance oFamilyInstance, ref ParameterChanger oParameterChanger, InsertedElementData oElementSet, bool rotateInsertedElements, bool rewriteParameters,
        double angle = 0)
    {
        if (oFamilyInstance != null)
        {
            oElementSet.AddItem(relatedElement, oFamilyInstance);
            if (rotateInsertedElements)
                Rotate(uiApp, relatedElement, oFamilyInstance, angle);
            if (rewriteParameters)
            {
                oParameterChanger.Change(relatedElement, oFamilyInstance);
                // This flag tells code elsewhere in the class that related-element parameters were
                // rewritten during this run.
                _relatedElementsParametersChanged = true;
            }

            try
            {
                // A failure here is swallowed on its own, so recording, rotation and parameter
                // changes already done are kept even when the level cannot be set.
                var level = new ElementInfo(relatedElement, true).LevelObject;
                if (level != null)
                {
                    var id = level.Id;
                    ParameterUtilsAc.SetParameterValue(oFamilyInstance, BuiltInParameter.FAMILY_LEVEL_PARAM, id);
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        try
        {
            uiApp.ActiveUIDocument.Document.Regenerate();
        }
        catch (Exception ex3)
        {
            ProjectData.SetProjectError(ex3);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Picks the highest point when `top` is set and the lowest otherwise. The face at the same
    /// index is returned only for horizontal or vertical face geometry types; for other types the
    /// face stays null. An empty list, or a `faces` list shorter than `points`, leaves both outputs
    /// null.
    /// </summary>
    private void GetSelectedFaceData(List<XYZ> points, bool top, ElementGeometryType oElementGeometryType, ref List<Face> facesLocal, ref List<Face> faces, ref Face oSelectedFace, ref XYZ oSelectedPoint)
    {
        try
        {
            oSelectedFace = null;
            oSelectedPoint = null;
            // The starting sentinel is beaten by any finite Z, so the first point is always
            // selected.
            double selectedZ = double.MaxValue;
            if (top) selectedZ = double.MinValue;
            checked
            {
                var lastIndex = points.Count - 1;
                for (var i = 0; i <= lastIndex; i++)
                {
                    Face face = null;
                    if (oElementGeometryType == ElementGeometryType.HorizontalFace || oElementGeometryType == ElementGeometryType.VerticalFace) face = faces[i];
                    var z = points[i].Z;
                    if (top)
                    {
                        // Because of the 0.001 slack, near-ties go to the later point. For Z
                        // values 2.0, 5.0 and 4.9995, the third point is selected, since 4.9995 +
                        // 0.001 > 5.0.
                        if (z + 0.001 > selectedZ)
                        {
                            oSelectedFace = face;
                            selectedZ = z;
                            oSelectedPoint = points[i];
                        }
                    }
                    else if (z - 0.001 < selectedZ)
                    {
                        oSelectedFace = face;
                        selectedZ = z;
                        oSelectedPoint = points[i];
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            oSelectedFace = null;
            oSelectedPoint = null;
            ProjectData.ClearProjectError();
        }
    }
}
