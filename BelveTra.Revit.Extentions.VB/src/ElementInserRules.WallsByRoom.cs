/*
 * Places new family instances beside wall-hosted related elements, laying them out along the room
 * boundary line that runs past each element. InsetElements2Wall reads rows from GetRows and
 * resolves each one to a family instance that has a level, a host wall and a spatial element. It
 * picks the nearest boundary line and builds a placement line from the element's depth, the
 * horizontal offset, the justification and the layout direction. It divides that line with
 * GetPointsOnLine_new and passes each point to the insert routine for the chosen host type. Every
 * instance created then goes through SetParameterChanger, which sets its phase and offset, hands
 * it to the shared ParameterChanger, regenerates and records it. Exceptions are swallowed per row
 * and per point, so a failing element or point only skips itself.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {
        // Inserts elements next to related elements hosted in walls, along the room boundary.
        // 
        // Parameters:
        // uiApp - RevitUIApplication
        // oElementSet - Storage of related and inserted elements
        // oFamilySymbol - Inserted-element_FamilySymbol
        // HorizontalOffset - Horizontal distance between related and inserted elements
        // elevation - Elevation of inserted elements
        // offset - Offset of inserted elements
        // _justification - Inserted elements justification
        // hostType - Host type of inserted elements
        // _layoutRule - Layout rule (maximum or fixed spacing)
        // number - Number of Inserted element
        // distance - Value of fixed spacing
        // _layoutDirection - Layout direction
        private void InsetElements2Wall(Autodesk.Revit.UI.UIApplication uiApp, ref BelveTra.ElementExtentions.StorageClasses.InsertedElementData oElementSet, Autodesk.Revit.DB.FamilySymbol oFamilySymbol, double HorizontalOffset, double elevation, double offset, BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification _justification, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType hostType, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule _layoutRule, int number, double distance, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection _layoutDirection)
        {
            var dtRows = default(List<DataRow>);
            // A single ParameterChanger, built from _relatedElements1, is shared by every instance
            // inserted for all rows.
            var oParameterChanger = new ParameterChanger(_relatedElements1, true);
            var vertical_XYZ_n = new Autodesk.Revit.DB.XYZ(0.0d, 0.0d, 1.0d);
            double Offset_v = 1d;
            if ((_layoutDirection == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection.backward))
                Offset_v = -1d;
            try
            {
                // The family symbol must belong to the document of the active UI. Otherwise
                // "message100" is shown and nothing is inserted.
                if ((!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, oFamilySymbol.Document)))
                {
                    UtilitiesVB.ShowMessage("message100");
                    return;
                }

                // A null row list ends the method with nothing placed. Any exception in this setup
                // block also returns silently.
                dtRows = GetRows();
                if (dtRows is null)
                    return;
            }
            catch (Exception ex)
            {
                // The error is recorded and cleared at once, so the exception is swallowed and the
                // method simply ends.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                return;
            }

            // With zero rows UBound is -1, so the loop body never runs.
            int UBound = checked(dtRows.Count - 1);
            for (int rowcounter = 0, lastRowIndex = UBound; rowcounter <= lastRowIndex; rowcounter = checked(rowcounter + 1))
            {
                try
                {
                    var row = dtRows[rowcounter];
                    // Rows that don't resolve to an element are skipped.
                    var oElement = GetElement(uiApp, row, false);
                    if (oElement is null)
                    {
                        continue;
                    }

                    // This is a direct cast, so an element that is not a FamilyInstance throws
                    // here, and the row-level catch skips it.
                    var rEl = (Autodesk.Revit.DB.FamilyInstance)oElement;
                    if (rEl is null || rEl.Location is null)
                    {
                        continue;
                    }

                    var oEl = new BelveTra.ElementExtentions.ElementInfoCS(rEl, true);
                    if (oEl is null)
                    {
                        continue;
                    }

                    // The non-short-circuit | evaluates both sides. A missing level or a missing
                    // host element skips the row.
                    if (oEl.LevelObject is null | oEl.HostElement is null)
                    {
                        continue;
                    }

                    // A host that is not a Wall throws on this cast and the row is skipped. The
                    // wall's Width is used below as the tolerance for choosing a boundary line.
                    var hostWall = (Autodesk.Revit.DB.Wall)oEl.HostElement;
                    var wallLocation = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(rEl);
                    var sEl = BelveTra.ElementExtentions.ElementInfoCS.GetSpatialElement(oEl, false);
                    if (sEl is null)
                    {
                        continue;
                    }

                    var roomLocation = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(sEl);
                    var oInsElTmp = default(Autodesk.Revit.DB.FamilyInstance);
                    var pPoint = wallLocation + rEl.FacingOrientation.Normalize() * (hostWall.Width + 0.1d);
                    // elLocPoint1 keeps the element's plan X and Y but takes Z from the spatial
                    // element's location point. All layout points are derived from it and sit at
                    // that height.
                    var elLocPoint1 = new Autodesk.Revit.DB.XYZ(wallLocation.X, wallLocation.Y, ((Autodesk.Revit.DB.LocationPoint)sEl.Location).Point.Z);
                    var selectedCurve = default(Autodesk.Revit.DB.Line);
                    // A null or empty result for this spatial element and host wall skips the row.
                    var roomCrvs = BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetBoundaryCurves(sEl, hostWall);
                    if (roomCrvs is null)
                    {
                        continue;
                    }

                    if (roomCrvs.Count == 0)
                    {
                        continue;
                    }

                    {
                        // The first boundary line onto which the element location projects within
                        // one wall width of elLocPoint1 is taken, and the search stops there. For
                        // example, with Width 0.5 a projection 0.3 away is accepted. A boundary
                        // curve that is not a Line throws on the cast, which skips the row.
                        var curveEnumerator = roomCrvs.GetEnumerator();
                        while (curveEnumerator.MoveNext())
                        {
                            var oLine = (Autodesk.Revit.DB.Line)curveEnumerator.Current;
                            var ProjPnt = BelveTra.Geometry.ProjectionUtils.GetPointProjected(oLine, wallLocation);
                            double Distance = elLocPoint1.DistanceTo(ProjPnt);
                            if ((Distance < hostWall.Width))
                            {
                                selectedCurve = oLine;
                                break;
                            }
                        }
                    }

                    if (selectedCurve is null)
                    {
                        continue;
                    }

                    // These are local copies, so the single-element fallback below can override
                    // them for this row only, without affecting later rows.
                    var iHorzJust = _justification;
                    var iAlign = _layoutRule;
                    int elementCount = number;
                    double elDepth = 0d;
                    double elHeight = 0d;
                    // GetWidthAndHeight fills elDepth and elHeight by ref. Only elDepth feeds the
                    // layout.
                    BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses.RoomWalls.GetWidthAndHeight(rEl, ref elDepth, ref elHeight);
                    Autodesk.Revit.DB.XYZ p1, p2, pD;
                    p1 = null;
                    p2 = null;
                    p1 = new Autodesk.Revit.DB.XYZ(BelveTra.Geometry.CurveUtils.GetEndPoint(selectedCurve, 0).X, BelveTra.Geometry.CurveUtils.GetEndPoint(selectedCurve, 0).Y, BelveTra.Geometry.CurveUtils.GetEndPoint(selectedCurve, 0).Z);
                    p2 = new Autodesk.Revit.DB.XYZ(BelveTra.Geometry.CurveUtils.GetEndPoint(selectedCurve, 1).X, BelveTra.Geometry.CurveUtils.GetEndPoint(selectedCurve, 1).Y, BelveTra.Geometry.CurveUtils.GetEndPoint(selectedCurve, 1).Z);
                    // pD is the unit direction from end point 0 to end point 1 of the selected
                    // boundary line.
                    pD = (p2 - p1).Normalize();
                    var dPoint1 = pD;
                    var pDn = pD * -1d;
                    // Worked example: elDepth 2 and HorizontalOffset 1 give a half-span of 2. A
                    // then lies 2 along pD from elLocPoint1 and B lies 2 against it, so elspace
                    // below is 4.
                    var fmPoint1A = elLocPoint1 + dPoint1 * (elDepth / 2d + HorizontalOffset);
                    var fmPoint1B = elLocPoint1 + pDn * (elDepth / 2d + HorizontalOffset);
                    // A and B coincide only when elDepth/2 + HorizontalOffset is near zero. In
                    // that case one centred element with fixed spacing is forced.
                    if ((Math.Abs(fmPoint1A.DistanceTo(fmPoint1B)) < 0.001d))
                    {
                        iHorzJust = BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Center;
                        iAlign = BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.fixedSpacing;
                        elementCount = 1;
                    }

                    var Point = new Autodesk.Revit.DB.XYZ(fmPoint1A.X, fmPoint1A.Y, fmPoint1A.Z);
                    var Point2 = new Autodesk.Revit.DB.XYZ(fmPoint1B.X, fmPoint1B.Y, fmPoint1B.Z);
                    double elspace = Point.DistanceTo(Point2);
                    var Start = default(Autodesk.Revit.DB.XYZ);
                    var End = default(Autodesk.Revit.DB.XYZ);
                    // Left and Even start at A, Right starts at B, and Center starts at the
                    // midpoint of A–B (or at A when they coincide). Any other justification leaves
                    // Start null, and the row is skipped.
                    switch (iHorzJust)
                    {
                        case BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Left:
                        case BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Even:
                            {
                                Start = Point;
                                break;
                            }

                        case BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Right:
                            {
                                Start = Point2;
                                break;
                            }

                        case BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Center:
                            {
                                if ((Math.Abs(Point.DistanceTo(Point2)) < 0.001d))
                                    Start = Point;
                                else
                                {
                                    var tempLine = BelveTra.Geometry.LineUtils.NewLineBound(Point, Point2);
                                    Start = BelveTra.Geometry.CurveUtils.GetMiddlePointOfCurve(tempLine);
                                }

                                break;
                            }
                    }

                    if (Start is null)
                    {
                        continue;
                    }

                    // Forward reverses dPoint1, while backward keeps pD. With the example above,
                    // Left and forward give Start = elLocPoint1 + 2pD and End = Start − 4pD, which
                    // is B. Left and backward instead give End = elLocPoint1 + 6pD, past A.
                    if ((_layoutDirection == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection.forward))
                        dPoint1 = dPoint1 * -1d;
                    End = Start + dPoint1 * elspace;
                    // Even ignores the layout direction and always spans from A to B.
                    if ((iHorzJust == BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Even))
                    {
                        Start = Point;
                        End = Point2;
                    }

                    bool lastEmpt = false;
                    // Fixed spacing is the only rule that sets lastEmpt, which is passed on to
                    // GetPointsOnLine_new.
                    if ((iAlign == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.fixedSpacing))
                        lastEmpt = true;
                    Autodesk.Revit.DB.Line mainLine;
                    // When Start and End coincide, a 0.5-long line along dPoint1 is used instead,
                    // so the division gets a line of non-zero length.
                    if ((Start.DistanceTo(End) < 0.001d))
                        mainLine = BelveTra.Geometry.LineUtils.NewLineBound(Start, Start + dPoint1 * 0.5d);
                    else
                    {
                        mainLine = BelveTra.Geometry.LineUtils.NewLineBound(Start, End);
                    }

                    List<Autodesk.Revit.DB.XYZ> PointsOnLine = null;
                    double startExtension = 0d;
                    double endExtension = 0d;
                    var extensionOption = BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption.None;
                    // Even becomes Even for forward and Center for backward. Even with any other
                    // direction leaves PointsOnLine null and skips the row. Every other
                    // justification is divided as Left, because Start already reflects it. The
                    // offsets passed are zero, and the extension values are filled by ref.
                    if ((iHorzJust == BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Even))
                    {
                        if ((_layoutDirection == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection.forward))
                        {
                            PointsOnLine = GetPointsOnLine_new(mainLine, 0d, 0d, lastEmpt, elementCount, distance, BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Even, ref startExtension, ref endExtension, ref extensionOption);
                        }
                        else if ((_layoutDirection == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection.backward))
                        {
                            PointsOnLine = GetPointsOnLine_new(mainLine, 0d, 0d, lastEmpt, elementCount, distance, BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Center, ref startExtension, ref endExtension, ref extensionOption);
                        }
                    }
                    else
                    {
                        PointsOnLine = GetPointsOnLine_new(mainLine, 0d, 0d, lastEmpt, elementCount, distance, BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification.Left, ref startExtension, ref endExtension, ref extensionOption);
                    }

                    if (PointsOnLine is null)
                    {
                        continue;
                    }

                    // Each point on the line yields one insertion, except the first point for
                    // beams.
                    int UBound1 = checked(PointsOnLine.Count - 1);
                    for (int j = 0, lastPointIndex = UBound1; j <= lastPointIndex; j = checked(j + 1))
                    {
                        try
                        {
                            // Floor placement uses the spatial element, and wall placement uses
                            // roomLocation and the level of rEl. Point and ceiling placement also
                            // take offset. Any host type other than floor, wall, point or beam is
                            // placed by InsetElementCeiling. Each routine hands the new instance
                            // back through oInsElTmp.
                            if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.floor)
                                InsetElementFace(uiApp, oFamilySymbol, hostWall, PointsOnLine[j], sEl, elevation, selectedCurve, ref oInsElTmp);
                            else if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.wall)
                                InsetElementWall(uiApp, oFamilySymbol, hostWall, PointsOnLine[j], roomLocation, elevation, selectedCurve, BelveTra.ElementUtils.LevelUtils.Level(rEl), ref oInsElTmp, sEl);
                            else if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.point)
                                InsetElementPoint(uiApp, oFamilySymbol, PointsOnLine[j], rEl, hostWall, sEl, selectedCurve, offset, elevation, ref oInsElTmp);
                            else if (hostType == BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType.beam)
                            {
                                // Beams use consecutive points (j−1, j) as their ends, so N points
                                // give N−1 beams. The first point only opens the first beam.
                                if (j == 0)
                                {
                                    continue;
                                }

                                InsetElementLine(uiApp, oFamilySymbol, PointsOnLine[checked(j - 1)], PointsOnLine[j], rEl, hostWall, sEl, selectedCurve, offset, elevation, ref oInsElTmp);
                            }
                            else
                            {
                                const bool iBeamOrientation = true;
                                InsetElementCeiling(uiApp, oFamilySymbol, PointsOnLine[j], rEl, hostWall, sEl, selectedCurve, offset, elevation, ref oInsElTmp);
                            }

                            // Passes the new instance together with its source element rEl, so
                            // both are recorded as a pair in oElementSet.
                            SetParameterChanger(ref oInsElTmp, ref rEl, ref oElementSet, ref oParameterChanger, hostType, offset);
                        }
                        catch (Exception ex1)
                        {
                            // A failed insertion is swallowed, so the remaining points of the same
                            // row are still tried.
                            Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex1);
                            Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure in the row skips to the next row.
                    Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                    Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                }
            }
        }

        // Sets related parameters of inserted element
        // 
        // Parameters:
        // oFamilyInstance - Inserted element
        // relatedFamilyInstance - Related element
        // oElementSet - ElementSet
        // oParameterChanger - ParameterChanger object
        // hostType - Host type
        // offset - Elevation offset of inserted element
        private void SetParameterChanger(ref Autodesk.Revit.DB.FamilyInstance oFamilyInstance, ref Autodesk.Revit.DB.FamilyInstance relatedFamilyInstance, ref Autodesk.Revit.DB.ElementSet oElementSet, ref ParameterChanger oParameterChanger, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType hostType, double offset)
        {
            // A null inserted instance leaves everything unchanged. Any exception in the steps
            // below is swallowed, which ends processing of this instance.
            try
            {
                if (oFamilyInstance is object)
                {
                    try
                    {
                        // The inserted instance takes the created phase of its related instance. A
                        // failure here is ignored, so the offset and parameter steps still run.
                        var revitPhaseType = BelveTra.ElementUtils.PhaseUtils.GetPhase(relatedFamilyInstance);
                        oFamilyInstance.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.PHASE_CREATED).Set(revitPhaseType.Id);
                    }
                    catch (Exception ex)
                    {
                        Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                        Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                    }

                    // The parameter name is "Offset " followed by the text TranslateHostTypesBased
                    // returns for hostType, and it receives the offset value.
                    string hostTrans = FamilyInstanceHost.TranslateHostTypesBased(hostType);
                    string strParName = "Offset " + hostTrans;
                    BelveTra.ElementUtils.ParameterUtilsAc.SetParameterValue(oFamilyInstance, strParName, offset);
                    // Both instances go to the shared ParameterChanger with true as the last
                    // argument. The class-level _relatedElementsParametersChanged flag is then
                    // set.
                    oParameterChanger.Change(relatedFamilyInstance, oFamilyInstance, true);
                    _relatedElementsParametersChanged = true;
                    try
                    {
                        // Regenerating after the parameter changes lets the document reflect them
                        // before the instance is stored and the next one is placed. A regeneration
                        // failure is ignored.
                        oFamilyInstance.Document.Regenerate();
                    }
                    catch (Exception ex)
                    {
                        Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                        Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                    }

                    // Only the inserted instance is added to the ElementSet. Its related instance
                    // is not recorded with it.
                    oElementSet.Insert(oFamilyInstance);
                }
            }
            catch (Exception ex)
            {
                // Swallowing the error here means a failure before Insert leaves the instance
                // unrecorded.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
        }

        // Sets related parameters of inserted element
        // 
        // Parameters:
        // oFamilyInstance - Inserted element
        // relatedFamilyInstance - Related element
        // oElementSet - Storage of related and inserted elements
        // oParameterChanger - ParameterChanger object
        // hostType - Host type
        // offset - Elevation offset of inserted element
        private void SetParameterChanger(ref Autodesk.Revit.DB.FamilyInstance oFamilyInstance, ref Autodesk.Revit.DB.FamilyInstance relatedFamilyInstance, ref BelveTra.ElementExtentions.StorageClasses.InsertedElementData oElementSet, ref ParameterChanger oParameterChanger, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType hostType, double offset)
        {
            // The steps match the ElementSet overload above. Only the way the result is stored
            // differs.
            try
            {
                if (oFamilyInstance is object)
                {
                    try
                    {
                        // The inserted instance takes the related instance's created phase, and a
                        // failure here does not stop the remaining steps.
                        var revitPhaseType = BelveTra.ElementUtils.PhaseUtils.GetPhase(relatedFamilyInstance);
                        oFamilyInstance.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.PHASE_CREATED).Set(revitPhaseType.Id);
                    }
                    catch (Exception ex)
                    {
                        Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                        Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                    }

                    // The offset goes into the parameter named "Offset " plus the translated host
                    // type text.
                    string hostTrans = FamilyInstanceHost.TranslateHostTypesBased(hostType);
                    string strParName = "Offset " + hostTrans;
                    BelveTra.ElementUtils.ParameterUtilsAc.SetParameterValue(oFamilyInstance, strParName, offset);
                    // The shared ParameterChanger receives both instances, and the class-level
                    // change flag is set.
                    oParameterChanger.Change(relatedFamilyInstance, oFamilyInstance, true);
                    _relatedElementsParametersChanged = true;
                    try
                    {
                        // Regeneration failures are ignored, so the pair is still recorded.
                        oFamilyInstance.Document.Regenerate();
                    }
                    catch (Exception ex)
                    {
                        Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                        Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                    }

                    // InsetElements2Wall resolves to this overload, because its oElementSet is
                    // InsertedElementData. The related and inserted instances are stored together
                    // as a pair.
                    oElementSet.AddItem(relatedFamilyInstance, oFamilyInstance);
                }
            }
            catch (Exception ex)
            {
                // A failure before AddItem leaves the pair unrecorded, and the exception is
                // swallowed.
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
        }
    }
}
