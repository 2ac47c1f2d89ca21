/*
 * Places new family instances next to existing windows, point-based elements and room perimeters
 * in the active Revit document, as part of a partial rule class. Each routine reads its settings
 * from a RuleParameterSet, chiefly "Elevation", which is converted to internal API units. It
 * creates the instances and records each source/new pair in an InsertedElementData set. Where a
 * ParameterChanger is built, parameters are passed from source to new element and
 * _relatedElementsParametersChanged is raised. Loops over _relatedElements1 or GetRows catch
 * exceptions per row, so one failing element does not stop the batch, and Document.Regenerate is
 * called between edits so later queries and flips see updated geometry.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using Microsoft.VisualBasic.CompilerServices;

using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using RuleParameters = BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {
        /// <summary>
        /// Places one instance of symbol at a window's location point, hosted on the same wall, and
        /// hands it back through familyInstance. Any failure, such as a missing host or a failed
        /// cast, ends the method silently, and on an early return familyInstance keeps whatever
        /// value the caller passed in.
        /// </summary>
        private void InsetUnderWindow2SpatialElement(UIApplication uiApp, FamilyInstance oWindows, FamilySymbol symbol, InsertedElementData oElementSet, RuleParameters.RuleParameterSet oRuleParameterSet, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(null)] ref FamilyInstance familyInstance)
        {
            try
            {
                Wall oLeadingElement = null;
                LocationPoint oLocationPoint = null;

                // A nested generic model has no wall host of its own. The wall is taken from the
                // host of its parent family instance, while the point still comes from the nested
                // element.
                if (oWindows.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    if (oWindows.SuperComponent != null)
                    {
                        FamilyInstance superFamilyInstance = (FamilyInstance)oWindows.SuperComponent;
                        if (superFamilyInstance != null)
                        {
                            oLeadingElement = (Wall)superFamilyInstance.Host;
                            oLocationPoint = (LocationPoint)oWindows.Location;
                        }
                    }
                }
                if (oWindows.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                {
                    oLeadingElement = (Wall)oWindows.Host;
                    oLocationPoint = (LocationPoint)oWindows.Location;
                }

                // Only these two categories fill both values. For any other category both stay
                // null and nothing is placed.
                if (oLeadingElement == null || oLocationPoint == null) return;

                bool inTwoRooms = false;
                List<SpatialElement> oSpatialElements = null;
                SpatialElement relatedSpatialElement = null;

                // The test runs along the wall's normalized orientation and uses the wall width. A
                // false result with exactly two spatial elements means the window lies between two
                // rooms; that case is still placed but is flipped differently below. Any other
                // count aborts.
                if (!HaveSingleSpatialElementOnLocationPoint(oWindows, oLeadingElement.Orientation.Normalize(), oLeadingElement.Width, ref relatedSpatialElement, ref oSpatialElements))
                {
                    if (oSpatialElements.Count == 2)
                        inTwoRooms = true; // elements are in two rooms
                    else
                    {
                        return;
                    }
                }

                // Created at the window's point, hosted by the same wall and on the window's
                // level.
                familyInstance = BelveTra.ElementUtils.CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, oLocationPoint.Point, symbol, oLeadingElement, BelveTra.ElementUtils.LevelUtils.Level(oWindows), StructuralType.NonStructural);
                try
                {
                    // Regenerates so the new instance has current geometry before its parameters
                    // are edited. Errors here are ignored.
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex)
                {
                }
                try
                {
                    // Sets the new instance's created phase to the window's phase. If the lookup
                    // or the Set throws, the instance keeps its default phase.
                    Phase phase = BelveTra.ElementUtils.PhaseUtils.GetPhase(oWindows);
                    familyInstance.get_Parameter(BuiltInParameter.PHASE_CREATED).Set(phase.Id);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex) { }


                // The pair is recorded before the sill height and orientation are set, so it stays
                // in the set even if a later step throws.
                oElementSet.AddItem(oWindows, familyInstance);

                Parameter prm = familyInstance.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM);
                if (prm != null)
                    if (prm.StorageType == StorageType.Double)
                    {
                        // "Elevation" defaults to 0 and is converted with Parameter_DUT_ToApi
                        // against prm itself before it is written as the sill height.
                        double value = oRuleParameterSet.GetValueDouble("Elevation", 0);
                        value = value.Parameter_DUT_ToApi(prm);
                        prm.Set(value);
                    }


                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex) { }


                #region По необходимости меняем направление семейства

                // Between two rooms the instance is always flipped in both facing and hand.
                // Otherwise NeedFlip4SpatialElement decides from the instance's facing direction
                // and the wall width.
                if (inTwoRooms)
                {
                    familyInstance.flipFacing();
                    familyInstance.flipHand();
                }
                else
                    if (NeedFlip4SpatialElement(familyInstance, familyInstance.FacingOrientation.Normalize(), oLeadingElement.Width))
                    {
                        familyInstance.flipFacing();
                        familyInstance.flipHand();
                    }

                #endregion

                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// For each point-based element in _relatedElements1 that belongs to the active document,
        /// inserts an instance through InsetElementsRoomLocationPoint at the configured elevation.
        /// It then passes parameters from the source element to that instance.
        /// </summary>
        public void InsetElementsRoomLocationPoint_new(UIApplication uiApp, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, string oHostType, RuleParameters.RuleParameterSet oRuleParameterSet)
        {
            ParameterChanger oParameterChanger = new ParameterChanger(_relatedElements1, true);
            // The elevation is converted once from document length units to API units, and the
            // same value is reused for every row.
            double elevationValue = oRuleParameterSet.GetValueDouble("Elevation", 0);
            double elevation = elevationValue.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);

            foreach (DataRow relatedRow in _relatedElements1.Rows)
            {
                try
                {
                    // The row's ElementObject column holds the Revit Element itself. A missing or
                    // wrong value throws, and the catch skips the row.
                    Element element = (Element)relatedRow["ElementObject"];

                    if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(_uiApp, element.Document))
                        continue;

                    if (element.Location == null)
                        continue;

                    Location oLocation = element.Location;
                    if (!(oLocation is LocationPoint)) continue;
                    FamilyInstance newFamilyInstance = InsetElementsRoomLocationPoint(uiApp, element, oFamilySymbol, oElementSet, oHostType, elevation);
                    // Only an instance that was actually created gets parameter changes and sets
                    // the flag.
                    if (!(oParameterChanger == null) && !(newFamilyInstance == null))
                    {
                        oParameterChanger.Change(element, newFamilyInstance, true);
                        _relatedElementsParametersChanged = true;
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Runs the same loop as InsetElementsRoomLocationPoint_new, with two differences. The
        /// document is regenerated after each insertion, and Change is called without checking
        /// newFamilyInstance for null. The flag is therefore set whenever Change does not throw.
        /// </summary>
        public void InsetElementsLocationPointWithRelatedParameters_new(UIApplication uiApp, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, string oHostType, RuleParameters.RuleParameterSet oRuleParameterSet)
        {
            double elevationValue = oRuleParameterSet.GetValueDouble("Elevation", 0);

            double elevation = elevationValue.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
            ParameterChanger oParameterChanger = new ParameterChanger(_relatedElements1, true);

            foreach (DataRow relatedRow in _relatedElements1.Rows)
            {
                try
                {
                    Element element = (Element)relatedRow["ElementObject"];

                    if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(_uiApp, element.Document))
                        continue;

                    if (element.Location == null) continue;

                    Location oLocation = element.Location;
                    if (!(oLocation is LocationPoint)) continue;

                    FamilyInstance newFamilyInstance = InsetElementsRoomLocationPoint(uiApp, element, oFamilySymbol, oElementSet, oHostType, elevation);
                    try { uiApp.ActiveUIDocument.Document.Regenerate(); }
                    catch (Exception ex) { }

                    oParameterChanger.Change(element, newFamilyInstance, true);
                    _relatedElementsParametersChanged = true;
                }
                catch (Exception ex) { }
            }
        }


        /// <summary>
        /// Tests a point delta behind the instance, against its facing direction, and flips the
        /// facing if that point lies in room. Example: location (10,0,0), facing (1,0,0) and delta
        /// 0.5 give the test point (9.5,0,0).
        /// </summary>
        private void FlipIfNeeded(FamilyInstance familyInstance, SpatialElement room, double delta)
        {
            XYZ locationPoint = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(familyInstance);
            XYZ pointBehind = locationPoint + familyInstance.FacingOrientation * delta * -1.0;
            Phase phase = BelveTra.ElementUtils.PhaseUtils.GetPhase(familyInstance);
            SpatialElement element_inverted = SpatialElementUtils.GetSpatialElementAtPoint(familyInstance.Document, phase, pointBehind, false);
            // If there is no spatial element behind the instance, or it is a different one, the
            // instance is left as it is.
            if (element_inverted == null) return;
            if (element_inverted.UniqueId == room.UniqueId) familyInstance.flipFacing();
        }

        /// <summary>
        /// Runs InsetElementsSplit into a separate set, then copies each related/inserted pair into
        /// oElementSet. A failing AddItem for one pair does not lose the others.
        /// </summary>
        private void InsetElementsLineWithSplit(UIApplication uiApp, RuleParameters.RuleParameterSet oRuleParameterSet, FamilySymbol oFamilySymbol, InsertedElementData oElementSet)
        {
            InsertedElementData oElementSetDouble = new InsertedElementData();
            InsetElementsSplit(uiApp, oRuleParameterSet, oFamilySymbol, oElementSetDouble);

            if (oElementSetDouble != null && oElementSetDouble.Items != null && oElementSetDouble.Items.Count > 0)
            {
                foreach (InsertedElementDataItem item in oElementSetDouble.Items)
                {
                    try
                    {
                        oElementSet.AddItem(item.RelatedElement, item.InsertedElement);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// For each row from GetRows, finds the room around the owner family instance and lays out
        /// instances along that room's boundary. The layout starts at the owner's host wall segment
        /// and goes round in _layoutDirection. Rows that fail any lookup are skipped.
        /// </summary>
        private void InsetElements2WallByRoomPerimeter(UIApplication uiApp, InsertedElementData oElementSet, FamilySymbol oFamilySymbol, double HorizontalOffset, double elevation, double offset, Justification _justification, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType hostType, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule _layoutRule, int number, double distance, LayoutDirection _layoutDirection)
        {
            ParameterChanger oParameterChanger = new ParameterChanger(_relatedElements1, true);

            List<DataRow> rows = null;
            try
            {
                // When the symbol belongs to a document that is not active, a message is shown and
                // nothing is inserted.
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

            for (int i = 0; i <= rows.Count - 1; i++)
            {
                try
                {
                    DataRow row = rows[i];
                    Element rowElement = GetElement(uiApp, row, false);
                    if (rowElement == null) continue;

                    // A row element that is not a FamilyInstance throws here, and the row is
                    // skipped.
                    FamilyInstance ownerElement = (FamilyInstance)rowElement;
                    XYZ locationPoint = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(ownerElement);
                    if (locationPoint == null) continue;

                    ElementInfoCS elementInfo = new ElementInfoCS(ownerElement, true);
                    if (elementInfo == null) continue;

                    SpatialElement spatial = ElementInfoCS.GetSpatialElement(elementInfo, false);
                    XYZ spatialPoint = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(spatial);
                    if (spatialPoint == null) continue;
                    if (elementInfo.HostElement == null) continue;

                    Wall hostWall = (Wall)elementInfo.HostElement;

                    List<BoundarySegment> boundarySegments = BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetBoundarySegments(spatial);

                    int boundarySegmentCount = boundarySegments.Count;
                    // Holds the index of the first boundary segment whose element is the host
                    // wall. If the wall does not bound the room, it stays -1 and the row is
                    // skipped.
                    int currentBoudarySegmentIndex = -1;
                    for (int j = 0; j <= boundarySegments.Count - 1; j++)
                    {
                        Element element = BelveTra.ElementUtils.CollectorUtils.GetElement(spatial.Document, boundarySegments[j].ElementId);
                        if (element.UniqueId == hostWall.UniqueId)
                        {
                            currentBoudarySegmentIndex = j;
                            break;
                        }
                    }

                    if (currentBoudarySegmentIndex < 0) continue;

                    List<BoundarySegment> boundarySegmentsSelected = new List<BoundarySegment>();
                    int startIndex = 0;
                    int endIndex = boundarySegments.Count - 1;

                    int direction = 1;
                    int directionCC = 1;

                    if (_layoutDirection == LayoutDirection.CounterClockwise) directionCC = -1;

                    // Builds the boundary list rotated so it starts at the host wall segment, with
                    // each segment once. Example with 4 segments and the host at index 2:
                    // clockwise gives 2,3,0,1, because j=2 makes 4, which wraps to 2-4+2=0.
                    // Counterclockwise gives 2,1,0,3, because j=3 makes -1, which wraps to
                    // 4+2-3=3.
                    for (int j = startIndex; j <= endIndex; j = checked(j + direction))
                    {
                        int segmentIndex = checked(currentBoudarySegmentIndex + j * directionCC);
                        if (segmentIndex >= boundarySegmentCount) segmentIndex = checked(currentBoudarySegmentIndex - boundarySegmentCount + j);
                        else if (segmentIndex < 0) segmentIndex = checked(boundarySegmentCount + currentBoudarySegmentIndex - j);

                        boundarySegmentsSelected.Add(boundarySegments[segmentIndex]);
                    }

                    if (boundarySegmentsSelected.Count == 0) continue;

                    int statingPoint = 0;
                    int endPoint = boundarySegmentsSelected.Count - 1;

                    // Only a straight host segment is handled, since the start point is computed
                    // on that line.
                    Curve curve = boundarySegmentsSelected[0].GetCurve();
                    if (!(curve is Line))
                        continue;

                    XYZ point = null;
                    XYZ pointRoom = null;

                    // GetStartEndPoints fills point and pointRoom from the justification, the
                    // direction and HorizontalOffset. When no point comes back, the row is
                    // skipped.
                    GetStartEndPoints(uiApp, _justification, _layoutDirection, ownerElement, (Line)curve, HorizontalOffset, ref point, ref pointRoom);

                    if (point == null)
                    {
                        continue;
                    }

                    locationPoint = point;
                    XYZ projectedPoint = BelveTra.Geometry.ProjectionUtils.GetPointProjected(curve, locationPoint);
                    // Offsets are negative distances from the owner's projected point to a segment
                    // end. Example: for a segment from (0,0,0) to (10,0,0) with a projection at
                    // (4,0,0), clockwise starts with offsetStart -4, offsetEnd 0 and Right
                    // justification. Counterclockwise starts with offsetStart 0, offsetEnd -6 and
                    // Left justification.
                    double offsetStart = BelveTra.Geometry.CurveUtils.GetEndPoint(curve, 0).DistanceTo(projectedPoint) * -1;
                    double offsetEnd = 0.0;
                    Justification _newjustification = Justification.Right;
                    if (_layoutDirection == LayoutDirection.CounterClockwise)
                    {
                        offsetStart = 0.0;
                        offsetEnd = BelveTra.Geometry.CurveUtils.GetEndPoint(curve, 1).DistanceTo(projectedPoint) * -1;
                        _newjustification = Justification.Left;
                    }
                    // Lays out every selected segment in order, host segment first. offsetStart
                    // and offsetEnd are passed by ref, so InsetElements2RoomLine may change them
                    // for the next segment. A failing segment is skipped without stopping the
                    // rest.
                    for (int j = statingPoint; j <= endPoint; j++)
                    {

                        try
                        {
                            InsetElements2RoomLine(uiApp, oElementSet, boundarySegmentsSelected[j], ref offsetStart, ref offsetEnd, distance, elevation, offset,
                               _newjustification,
                               _layoutDirection,
                               hostType, oFamilySymbol, spatial, ownerElement, ref oParameterChanger);
                        }
                        catch (Exception ex)
                        {
                        }
                    }





                    // Lays out the host segment a second time to close the loop. Clockwise now
                    // sets offsetEnd (-6 in the example) and counterclockwise sets offsetStart
                    // (-4). The other offset keeps the value the loop left.
                    if (_layoutDirection == LayoutDirection.Clockwise)
                    {

                        offsetEnd = BelveTra.Geometry.CurveUtils.GetEndPoint(curve, 1).DistanceTo(projectedPoint) * -1;

                    }
                    else
                        if (_layoutDirection == LayoutDirection.CounterClockwise)
                    {

                        offsetStart = BelveTra.Geometry.CurveUtils.GetEndPoint(curve, 0).DistanceTo(projectedPoint) * -1;

                    }

                    InsetElements2RoomLine(uiApp, oElementSet, boundarySegmentsSelected[0], ref offsetStart, ref offsetEnd, distance, elevation, offset,
                        _newjustification,
                        _layoutDirection,
                        hostType, oFamilySymbol, spatial, ownerElement, ref oParameterChanger);

                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Replaces the "Elevation" parameter's ValueDouble with its ValueString, parsed by the
        /// Visual Basic conversion and converted from document length units to API units. A missing
        /// parameter or an unparsable string leaves the value unchanged.
        /// </summary>
        private void SetValueDouble(ref RuleParameters.RuleParameterSet oRuleParameterSet)
        {
            try
            {
                RuleParameters.RuleParameter ruleParameter = oRuleParameterSet.GetRuleParameter("Elevation");
                ruleParameter.ValueDouble = Conversions.ToDouble(ruleParameter.ValueString).Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
            }
            catch (Exception ex)
            {
            }
        }

    }

}
