/*
 * Places a chosen family type next to existing wall-hosted family instances, one for each row from
 * GetRows, aligned to the boundary of the room or space that each source instance belongs to. For
 * each row the code finds the source's wall, its spatial element and the nearest boundary line. It
 * then shifts the insertion point along that line by justification and horizontal offset, and the
 * host type decides which placement helper creates the new instance. Sources that resolve only
 * through linked documents go through a second loop that reads linked-document information and
 * places instances only for Global hosting. After a placement the new instance gets a phase and an
 * offset parameter, is passed with its source to a ParameterChanger built on _relatedElements1,
 * and the source/new pair is added to oElementSet. The wall and face helpers open SubTransactions
 * on the active document, so callers must already be inside an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.ElementExtentions.StorageClasses;
using OrientationMode = BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection;
using HostingType = BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType;
using static BelveTra.Revit.Extentions.Calculate.Heating.RadiatorParameters;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {
        /// <summary>
        /// Walks the rows and places at most one instance per row, with each row in its own try so
        /// an exception drops only that row. When item is given, its RelatedElement replaces every
        /// row's element, and the loop ends after the first row that reaches the end of the body.
        /// boundaryLine and oFamilyInstance are left holding the values of the last row tried.
        /// documentsInfo is filled on first need and handed back so that later calls can reuse it.
        /// </summary>
        private void InsetElements2Wall(UIApplication uiApp, InsertedElementData oElementSet, FamilySymbol oFamilySymbol, double HorizontalOffset, 
            double elevation, double offset, Justification _justification, HostingType hostType, OrientationMode _layoutDirection,
            [Optional, DefaultParameterValue(null)] InserRadiatorData item, [Optional, DefaultParameterValue(null)] ref FamilyInstance oFamilyInstance, [Optional, DefaultParameterValue(null)] ref Line boundaryLine,
            [Optional, DefaultParameterValue(null)] ref List<ElementExtentions.DocumentInfo> documentsInfo)
        {
            List<DataRow> rows = null;
            // Built once per call and reused after every successful placement below.
            var parameterChanger = new ParameterChanger(_relatedElements1, true);
            XYZ normal = new XYZ(0, 0, 1);

            // mult changes the sign of HorizontalOffset for Right layout: width1 = 2 and
            // HorizontalOffset = 0.5 give a shift of 1 + 0.5 = 1.5 for Left and 1 - 0.5 = 0.5 for
            // Right.
            double mult = 1;
            if (_layoutDirection == OrientationMode.Right)
                mult = -1;

            try
            {
                // The family type must belong to the document open in the UI; if it does not, a
                // message is shown and nothing is placed.
                if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, oFamilySymbol.Document))
                {
                    UtilitiesVB.ShowMessage("message100");
                    return;
                }
                // A null row list ends the call quietly, and an exception in the guard or the
                // lookup does the same through the catch.
                rows = GetRows();
                if (rows == null)
                    return;
            }
            catch (Exception ex)
            {
                return;
            }

            for (int index = 0; index <= rows.Count - 1; index++)
            {
                try
                {
                    DataRow dataRow = rows[index];

                    // Given item, every row resolves to the same source element.
                    Element rvtElement = GetElement(uiApp, dataRow, false);
                    if (item != null)
                        rvtElement = item.RelatedElement;
                    if (rvtElement == null)
                    {
                        // A row whose element does not resolve this way is retried with
                        // GetElement's true flag for Global hosting only, and the result is handed
                        // to InsetElements2Wall4SpatialElement; other host types just skip the
                        // row.
                        if (hostType == HostingType.Global)
                        {
                            var relatedItem = new InserRadiatorData();
                            relatedItem.RelatedElement = GetElement(uiApp, dataRow, true);
                            if (relatedItem.RelatedElement != null)
                            {
                                // Linked-document information is read once and stored back through
                                // the ref parameter, so the remaining rows and the caller reuse
                                // it.
                                if (documentsInfo == null)
                                    documentsInfo = BelveTra.ElementExtentions.DocumentInfo.GetLinkedDocumentsInformation(oFamilySymbol.Document);
                                // A separate local line is passed so the nested search leaves this
                                // method's boundaryLine alone, while oFamilyInstance receives the
                                // nested result.
                                Line spatialBoundaryLine = null;
                                InsetElements2Wall4SpatialElement(uiApp, oElementSet, oFamilySymbol, HorizontalOffset, elevation, offset, _justification, hostType, _layoutDirection, relatedItem, ref oFamilyInstance, ref spatialBoundaryLine, documentsInfo);
                            }
                        }
                        continue;
                    }
                    // parent is wall
                    var familyInstance = (FamilyInstance)rvtElement;
                    if (familyInstance.Location == null)
                        continue;
                    var oElement = new ElementInfo(familyInstance, true, null, null);
                    if (oElement == null)
                        continue;
                    // ElementInfo supplies the level and host; a missing level or host skips the
                    // row, and a host that is not a Wall throws in the cast and ends in the row's
                    // catch.
                    if (oElement.LevelObject == null)
                        continue;
                    var wallHost = (Wall)oElement.HostElement;
                    if (wallHost == null)
                        continue;
                    var famLocation = (LocationPoint)familyInstance.Location;

                    // Without a room or space there is no boundary to align to, so the row is
                    // skipped.
                    var spatInstance = BelveTra.ElementExtentions.ElementInfoCS.GetSpatialElement(familyInstance, false);
                    if (spatInstance == null)
                        continue;
                    var roomPoint = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(spatInstance);
                    //get the point in the wall from the wall.orientation of the family
                    var wallPoint = famLocation.Point + (familyInstance.FacingOrientation.Normalize()) * (wallHost.Width + 0.1);

                    // wallPoint1 keeps the source's plan position but takes the spatial element's
                    // Z, so the boundary test below measures from the spatial element's height.
                    var wallPoint1 = new XYZ(famLocation.Point.X, famLocation.Point.Y, ((LocationPoint)spatInstance.Location).Point.Z);
                    // GetBoundaryCurves receives both the spatial element and wallHost; a null or
                    // empty result skips the row.
                    var boundaryCurves = BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetBoundaryCurves(spatInstance, wallHost);
                    if (boundaryCurves == null)
                        continue;
                    if (boundaryCurves.Count == 0)
                        continue;
                    boundaryLine = null;
                    // The first boundary line onto which the source point projects closer to
                    // wallPoint1 than the wall's width is kept. For example, with a 0.6 ft wall a
                    // projection 0.3 ft away is accepted and one 0.8 ft away is not.
                    foreach (Line _boundaryLine in boundaryCurves)
                    {
                        var projectedPoint = BelveTra.Geometry.ProjectionUtils.GetPointProjected((Curve)_boundaryLine, famLocation.Point);
                        double distanceToBoundary = wallPoint1.DistanceTo(projectedPoint);
                        if (distanceToBoundary < wallHost.Width)
                        {
                            boundaryLine = _boundaryLine;
                            break;
                        }
                    }
                    // boundaryLine is a ref parameter and is reset for each row, so a row whose
                    // own search finds nothing is skipped.
                    if (boundaryLine == null)
                        continue;

                    // A source narrower than 0.001 has no half-width to shift by, so it is treated
                    // as centred whatever justification was asked for.
                    var _justification1 = _justification;
                    double height = 0.0;
                    double width1 = 0.0;
                    // width1 and height are filled by reference; only width1 is used afterwards.
                    BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetWidthAndHeight(familyInstance, ref width1, ref height);
                    if (width1 < 0.001)
                        _justification1 = Justification.Center;

                    XYZ Vectorjustification = null;
                    XYZ Vectorjustification1 = null;
                    XYZ Vectorjustification2 = null;
                    XYZ insertionPoint = null;
                    // The direction runs from end 0 to end 1 of the boundary line. Left shifts
                    // along it, Right shifts against it, Center keeps wallPoint1, and any other
                    // Justification value skips the row.
                    Vectorjustification2 = new XYZ(BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 0).X, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 0).Y, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 0).Z);
                    insertionPoint = new XYZ(BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 1).X, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 1).Y, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 1).Z);
                    Vectorjustification = (insertionPoint - Vectorjustification2).Normalize();
                    switch (_justification1)
                    {
                        case Justification.Left:
                            Vectorjustification1 = Vectorjustification;
                            break;

                        case Justification.Right:
                            Vectorjustification1 = Vectorjustification * -1;
                            break;

                        case Justification.Center:
                            Vectorjustification1 = null;
                            break;

                        default:
                            continue;
                    }
                    // Example: ends at (0,0) and (10,0), width1 = 3, HorizontalOffset = 0.5, Left
                    // layout: Left justification gives wallPoint1 + 2.0 in +X, Right justification
                    // 2.0 in −X.
                    XYZ oInsertionPoint = null;
                    if (Vectorjustification1 != null)
                        oInsertionPoint = wallPoint1 + Vectorjustification1 * (width1 / 2 + HorizontalOffset * mult);
                    else
                    {
                        oInsertionPoint = wallPoint1;
                    }
                    if (oInsertionPoint == null)
                        continue;
                   
                    oFamilyInstance = null;
                    // Face and WallInside intersect a line through the point with wallHost, Global
                    // goes to InsetElementPoint, Direction builds a segment along the boundary,
                    // and any other host type falls through to InsetElementCeiling.
                    if (hostType == HostingType.Face)
                        InsetElementFace(uiApp, oFamilySymbol, wallHost, oInsertionPoint, spatInstance, elevation, boundaryLine, ref oFamilyInstance);
                    else
                    if (hostType == HostingType.WallInside)
                        InsetElementWall(uiApp, oFamilySymbol, wallHost, oInsertionPoint, roomPoint, elevation, boundaryLine, BelveTra.ElementUtils.LevelUtils.Level(familyInstance), ref oFamilyInstance, spatInstance);
                    else
                    if (hostType == HostingType.Global)
                        InsetElementPoint(uiApp, oFamilySymbol, oInsertionPoint, familyInstance, wallHost, spatInstance, boundaryLine, offset, elevation, ref oFamilyInstance);
                    else if (hostType == HostingType.Direction)
                    {
                        // Direction mode builds a segment centred on oInsertionPoint that reaches
                        // width1/2 + HorizontalOffset each way along the boundary direction; mult
                        // is not applied here.
                        var endXyz = oInsertionPoint + Vectorjustification * (width1 / 2 + HorizontalOffset);
                        var startXyz = oInsertionPoint + Vectorjustification * (width1 / 2 + HorizontalOffset) * -1;
                        // start begins on the + side, so direction points against
                        // Vectorjustification and angle1 is π for any segment with length. Left
                        // layout keeps that order, and Right layout swaps the ends. Example: line
                        // along +X, half-length 2 around (5,0): Left gives (7,0)→(3,0), Right
                        // gives (3,0)→(7,0).
                        XYZ start = endXyz;
                        XYZ end = startXyz;
                        var direction = (end - start).Normalize();
                        var angle1 = direction.AngleTo(Vectorjustification);
                        if (_layoutDirection == OrientationMode.Left)
                            if (Math.Abs(angle1 - Math.PI) < 0.001)
                            { }
                            else
                            {
                                start = startXyz;
                                end = endXyz;
                            }

                        if (_layoutDirection == OrientationMode.Right)
                            if (Math.Abs(angle1) < 0.001)
                            { }
                            else
                            {
                                start = startXyz;
                                end = endXyz;
                            }
                        
                        InsetElementLine(uiApp, oFamilySymbol, oInsertionPoint, start, end, familyInstance, wallHost, spatInstance,
                            boundaryLine, offset, elevation, ref oFamilyInstance);
                    }

                    else
                    {
                        bool result = true;

                        InsetElementCeiling(uiApp, oFamilySymbol,  oInsertionPoint, familyInstance, wallHost, spatInstance,
                            boundaryLine, offset, elevation, ref oFamilyInstance);
                    }
                    // oFamilyInstance is a ref parameter and is cleared before each placement, so
                    // a row whose placement fails adds nothing.
                    if (oFamilyInstance != null)
                    {
                        try
                        {
                            // The phase is read from the new instance and written to its Phase
                            // Created parameter; any failure is ignored so the remaining steps
                            // still run.
                            var _Phase = BelveTra.ElementUtils.PhaseUtils.GetPhase(oFamilyInstance);
                            oFamilyInstance.get_Parameter(BuiltInParameter.PHASE_CREATED).Set(_Phase.Id);
                        }
                        catch (Exception ex)
                        {
                        }
                        // The parameter name is "Offset " followed by the text
                        // TranslateHostTypesBased returns for the host type, and it receives the
                        // offset argument.
                        var paramName = "Offset " + FamilyInstanceHost.TranslateHostTypesBased(hostType);
                        BelveTra.ElementUtils.ParameterUtilsAc.SetParameterValue(oFamilyInstance, paramName, offset);
                        
                        // Source and new instance go to the ParameterChanger, and the shared flag
                        // records that related-element parameters were changed.
                        parameterChanger.Change(familyInstance, oFamilyInstance, true);
                        _relatedElementsParametersChanged = true;

                        try
                        {
                            // A failed regeneration is ignored, so the pair is still recorded.
                            uiApp.ActiveUIDocument.Document.Regenerate();
                        }
                        catch (Exception ex)
                        {
                        }
                        // Each pair is stored with the source first and the new instance second.
                        oElementSet.AddItem(familyInstance, oFamilyInstance);
                    }
                    // With a single given item there is nothing more to place once one row has
                    // been fully handled.
                    if (item != null)
                        break;
                }
                catch (Exception ex)
                {

                }
            }
        }

        //lets find the wall in the room and insert the element
        private void InsetElements2Wall4SpatialElement(UIApplication uiApp, InsertedElementData oElementSet, FamilySymbol oFamilySymbol, double HorizontalOffset, double elevation, double offset,
            Justification _justification, HostingType hostType, OrientationMode _layoutDirection,
            [Optional, DefaultParameterValue(null)] InserRadiatorData item, [Optional, DefaultParameterValue(null)] ref FamilyInstance oFamilyInstance, [Optional, DefaultParameterValue(null)] ref Line boundaryLine, List<ElementExtentions.DocumentInfo> documentsInfo = null)
        {
            // Works like InsetElements2Wall but for sources that may sit in linked documents, so
            // positions and spatial elements are resolved through documentsInfo.
            List<DataRow> rows = null;
            var parameterChanger = new ParameterChanger(_relatedElements1, true);
            XYZ normal = new XYZ(0, 0, 1);

            double mult = 1;
            if (_layoutDirection == OrientationMode.Right)
                mult = -1;

            try
            {
                // Same active-document guard and row lookup as the wall loop.
                if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, oFamilySymbol.Document))
                {
                    UtilitiesVB.ShowMessage("message100");
                    return;
                }
                rows = GetRows();
                if (rows == null)
                    return;
            }
            catch (Exception ex)
            {
                return;
            }

            for (int index = 0; index <= rows.Count - 1; index++)
            {
                try
                {
                    DataRow dataRow = rows[index];

                    // When this is called from InsetElements2Wall, item carries the linked
                    // element, so each row uses it and the loop ends after the first row that
                    // reaches the end of the body.
                    Element rvtElement = GetElement(uiApp, dataRow, false);
                    if (item != null)
                        rvtElement = item.RelatedElement;
                    if (rvtElement == null)
                        continue;
                    // parent is wall
                    var familyInstance = (FamilyInstance)rvtElement;
                    if (familyInstance.Location == null)
                        continue;
                    // ElementInfo receives documentsInfo here, whereas the wall loop passes null.
                    var oElement = new ElementInfo(familyInstance, true, null, documentsInfo);
                    if (oElement == null)
                        continue;
                    if (oElement.LevelObject == null)
                        continue;
                    Wall wallHost = null;
                    // The wall is the host of a window, or the host of the super-component when a
                    // generic model is nested in another family; for other categories wallHost
                    // stays null and its first use below throws into the row's catch.
                    if (familyInstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        wallHost = (Wall)familyInstance.Host;
                    else
                    if (familyInstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                    {
                        var superFamily = (FamilyInstance)familyInstance.SuperComponent;
                        wallHost = (Wall)superFamily.Host;
                    }
                    // The source position is read through documentsInfo rather than from Location.
                    var familyInstancePoint = BelveTra.ElementExtentions.DocumentInfo.GetLocationPointPoint(familyInstance, documentsInfo);
                    SpatialElement spatialElementInstance = null;
                    // The spatial element is found from the wall's normalized orientation and
                    // width and returned by reference; a row without one is skipped.
                    if (!HaveSpatialElementOnLocationPoint(familyInstance, wallHost.Orientation.Normalize(), wallHost.Width, dataRow, ref spatialElementInstance, documentsInfo))
                        continue;

                    var spatLocationPoint = (Autodesk.Revit.DB.LocationPoint)spatialElementInstance.Location;

                    var roomPoint = spatLocationPoint.Point;
                    //get the point in the wall from the wall.orientation of the family
                    var wallPoint = familyInstancePoint + (familyInstance.FacingOrientation.Normalize()) * (wallHost.Width + 0.1);

                    var wallPoint1 = new XYZ(familyInstancePoint.X, familyInstancePoint.Y, 
                        ((LocationPoint)spatialElementInstance.Location).Point.Z);
                    List<Curve> boundaryCurves = null;
                    // A source in the active document limits the boundary to wallHost as in the
                    // wall loop. A linked source's wall lives in another document, so the overload
                    // without a wall is used and the distance test below picks the line.
                    if (BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp.ActiveUIDocument.Document, familyInstance.Document))
                        boundaryCurves = BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetBoundaryCurves(spatialElementInstance, wallHost);
                    else
                    {
                        boundaryCurves = BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetBoundaryCurves(spatialElementInstance);
                    }
                    if (boundaryCurves == null)
                        continue;
                    if (boundaryCurves.Count == 0)
                        continue;
                    // Same proximity test as the wall loop, measured from the document-resolved
                    // source point.
                    foreach (Line _boundaryLine in boundaryCurves)
                    {
                        var projectedPoint = BelveTra.Geometry.ProjectionUtils.GetPointProjected((Curve)_boundaryLine, familyInstancePoint);
                        double distanceToBoundary = wallPoint1.DistanceTo(projectedPoint);
                        if (distanceToBoundary < wallHost.Width)
                        {
                            boundaryLine = _boundaryLine;
                            break;
                        }
                    }
                    if (boundaryLine == null)
                        continue;

                    // The justification and offset arithmetic matches InsetElements2Wall.
                    var _justification1 = _justification;
                    double height = 0.0;
                    double width1 = 0.0;
                    BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetWidthAndHeight(familyInstance, ref width1, ref height);
                    if (width1 < 0.001)
                        _justification1 = Justification.Center;

                    XYZ Vectorjustification = null;
                    XYZ Vectorjustification1 = null;
                    XYZ Vectorjustification2 = null;
                    XYZ insertionPoint = null;
                    Vectorjustification2 = new XYZ(BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 0).X, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 0).Y, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 0).Z);
                    insertionPoint = new XYZ(BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 1).X, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 1).Y, BelveTra.Geometry.CurveUtils.GetEndPoint(boundaryLine, 1).Z);
                    Vectorjustification = (insertionPoint - Vectorjustification2).Normalize();
                    switch (_justification1)
                    {
                        case Justification.Left:
                            Vectorjustification1 = Vectorjustification;
                            break;

                        case Justification.Right:
                            Vectorjustification1 = Vectorjustification * -1;
                            break;

                        case Justification.Center:
                            Vectorjustification1 = null;
                            break;

                        default:
                            continue;
                    }
                    XYZ oInsertionPoint = null;
                    if (Vectorjustification1 != null)
                        oInsertionPoint = wallPoint1 + Vectorjustification1 * (width1 / 2 + HorizontalOffset * mult);
                    else
                    {
                        oInsertionPoint = wallPoint1;
                    }
                    if (oInsertionPoint == null)
                        continue;

                    // Of the hosting types, only Global places anything here. oFamilyInstance is
                    // cleared first, so a row whose placement fails adds nothing.
                    oFamilyInstance = null;
                    if (hostType == HostingType.Face)
                    {
                    }
                    else
                    if (hostType == HostingType.Global)
                        InsetElementPoint2SpatialElement(uiApp, oFamilySymbol, oInsertionPoint, familyInstance, wallHost, spatialElementInstance, boundaryLine, offset, elevation, ref oFamilyInstance);

                    if (oFamilyInstance != null)
                    {
                        try
                        {
                            // The phase here is taken from the source instance, not the new one.
                            var _Phase = BelveTra.ElementUtils.PhaseUtils.GetPhase(familyInstance);
                            oFamilyInstance.get_Parameter(BuiltInParameter.PHASE_CREATED).Set(_Phase.Id);
                        }
                        catch (Exception ex)
                        {
                        }
                        var paramName = "Offset " + FamilyInstanceHost.TranslateHostTypesBased(hostType);
                        BelveTra.ElementUtils.ParameterUtilsAc.SetParameterValue(oFamilyInstance, paramName, offset);
                        // The ParameterChanger runs only when the new instance and the source
                        // share a document, so for linked sources the flag stays as it was.
                        if (BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(oFamilyInstance.Document, familyInstance.Document))
                        {
                            parameterChanger.Change(familyInstance, oFamilyInstance, true);
                            _relatedElementsParametersChanged = true;
                        }

                        try
                        {
                            uiApp.ActiveUIDocument.Document.Regenerate();
                        }
                        catch (Exception ex)
                        {
                        }
                        oElementSet.AddItem(familyInstance, oFamilyInstance);
                    }
                    // With a given item the loop stops after the first fully handled row.
                    if (item != null)
                        break;
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Hosts the new instance on the wall face that lies inside the given room. An unbound line
        /// through the raised point runs along wall.Orientation and is intersected with the wall.
        /// The first hit whose containing spatial element, looked up in the wall's phase, has the
        /// room's UniqueId supplies both the point and the face. With no such hit nothing is
        /// created and oFamilyInstance keeps the null the caller set.
        /// </summary>
        private void InsetElementFace(UIApplication uiApp, FamilySymbol oFamilySymbol, Wall wall, XYZ oInsertionPoint, SpatialElement room, double elevation, Line line, ref FamilyInstance oFamilyInstance)
        {
            Face targetFace = null;
            var endLine = BelveTra.Geometry.LineUtils.NewLineUnbound(new XYZ(oInsertionPoint.X, oInsertionPoint.Y, oInsertionPoint.Z + elevation), wall.Orientation);
            List<Face> faceList1 = null;
            List<XYZ> intersectionPoints = BelveTra.Geometry.IntersectionUtils.GetIntersections(endLine, wall, ref faceList1);
            var distance = double.MaxValue;
            for (int index3 = 0; index3 <= intersectionPoints.Count - 1; index3++)
            {
                // find if room contains the intersection
                var phase = BelveTra.ElementUtils.PhaseUtils.GetPhase(wall);
                // Points and faces are read at the same index, so the two lists from
                // GetIntersections are taken as parallel.
                SpatialElement roomIntersect = BelveTra.ElementUtils.SpatialElementUtils.GetSpatialElementAtPoint(uiApp.ActiveUIDocument.Document, phase, intersectionPoints[index3], false);
                if (roomIntersect != null)
                    if (roomIntersect.UniqueId == room.UniqueId)
                    {
                        oInsertionPoint = intersectionPoints[index3];
                        targetFace = faceList1[index3];
                        break;
                    }
            }
            if (targetFace != null)
            {
                // If the sub-transaction does not start, nothing is placed.
                var oSubTransaction = new SubTransaction(uiApp.ActiveUIDocument.Document);
                if (oSubTransaction.Start() == TransactionStatus.Started)
                {
                    try
                    {
                        // The overload taking point, face and symbol creates the instance.
                        // CheckIfInBoundery then receives the sub-transaction and the instance by
                        // reference along with the boundary line, and this method does not commit
                        // the sub-transaction itself.
                        oFamilyInstance = InsetElementFace(uiApp, oInsertionPoint,
                            targetFace, oFamilySymbol);
                        CheckIfInBoundery(uiApp, ref oSubTransaction,
                            ref oFamilyInstance, line);
                    }
                    catch
                    {
                        // On any failure the result is cleared and a still-running sub-transaction
                        // is rolled back and disposed. The exception then goes on to the caller's
                        // row catch.
                        oFamilyInstance = null;
                        if (oSubTransaction.GetStatus() == TransactionStatus.Started)
                            oSubTransaction.RollBack();
                        oSubTransaction.Dispose();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Hosts the new instance in the wall itself at the intersection nearest the room, using
        /// the same unbound line as the face variant. No intersection means no instance.
        /// </summary>
        private void InsetElementWall(UIApplication uiApp, FamilySymbol oFamilySymbol, Wall wall, XYZ oInsertionPoint, XYZ roomPoint, double elevation, 
            Line line, Level level, ref FamilyInstance familyInstance, SpatialElement spatialElement)
        {
            Face face1 = null;
            var endLine = BelveTra.Geometry.LineUtils.NewLineUnbound(new XYZ(oInsertionPoint.X, oInsertionPoint.Y, oInsertionPoint.Z + elevation), wall.Orientation);
            List<Face> faceList1 = null;
            List<XYZ> xyzList = BelveTra.Geometry.IntersectionUtils.GetIntersections(endLine, wall, ref faceList1);
            var distance = double.MaxValue;
            for (int index3 = 0; index3 <= xyzList.Count - 1; index3++)
            {
                // The hit closest to roomPoint wins: hits 2.0 and 2.5 ft from the room point pick
                // the 2.0 one, which lies on the room's side of the wall.
                double hitDistance = roomPoint.DistanceTo(xyzList[index3]);
                if (hitDistance < distance)
                {
                    distance = hitDistance;
                    oInsertionPoint = xyzList[index3];
                    face1 = faceList1[index3];
                }
            }
            if (face1 != null)
            {
                var oSubTransaction = new SubTransaction(uiApp.ActiveUIDocument.Document);
                if (oSubTransaction.Start() == TransactionStatus.Started)
                {
                    try
                    {
                    // Created as a non-structural instance hosted by the wall on the source's
                    // level.
                    familyInstance = BelveTra.ElementUtils.CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(
                        uiApp.ActiveUIDocument.Document, oInsertionPoint, oFamilySymbol, wall, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    try
                    {
                        // Regenerates first so that FacingOrientation reflects the placed instance
                        // before NeedFlip reads it.
                        uiApp.ActiveUIDocument.Document.Regenerate();
                    }
                    catch (Exception ex) { }
                    // NeedFlip judges from the facing direction, the wall width and the spatial
                    // element; when it returns true, facing and hand are flipped together.
                    if (NeedFlip(familyInstance, familyInstance.FacingOrientation.Normalize(),
                        wall.Width, spatialElement))
                    {
                        familyInstance.flipFacing();
                        familyInstance.flipHand();
                    }

                    try
                    {
                        // Regenerates again so that the boundary check sees the flipped geometry.
                        uiApp.ActiveUIDocument.Document.Regenerate();
                    }
                    catch (Exception ex) { }

                    // The sub-transaction and the instance pass to CheckIfInBoundery by reference,
                    // as in the face variant.
                    CheckIfInBoundery(uiApp, ref oSubTransaction,
                        ref familyInstance, line);
                    }
                    catch
                    {
                        // Same cleanup as the face variant: clear the result, roll back and
                        // dispose, then rethrow.
                        familyInstance = null;
                        if (oSubTransaction.GetStatus() == TransactionStatus.Started)
                            oSubTransaction.RollBack();
                        oSubTransaction.Dispose();
                        throw;
                    }
                }
            }
        }
    }
}
