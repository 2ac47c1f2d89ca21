/*
 * Inserts family instances for three insertion rules, working row by row through the inherited
 * `_relatedElements1` table or the rows from `GetRows`. The split routine handles each MEP curve
 * whose category matches the fitting's category. It computes points from the layout parameters and
 * splits the curve at each point inside its own SubTransaction. It then joins the two new ends
 * with a union fitting, switches that fitting to the requested symbol and records it. The skirting
 * routine passes each spatial element to `MyBid.AddPlintus` with converted elevation and offset.
 * The door routine places an instance beside each door on the room boundary line of its host wall,
 * then sets phase, sill height and facing. Each row has its own try/catch, so a failing row is
 * skipped and the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.MepUtils;
using BelveTra.Utilities;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses;

namespace BelveTra.Revit.Extentions.VB
{
  public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
  {
    /// <summary>
    /// Splits straight MEP curves into parts and inserts a union fitting of `oFamilySymbol` at each
    /// split, adding every fitting to `oElementSet` against the curve piece it was placed on.
    /// </summary>
    private void InsetElementsSplit(UIApplication uiApp, BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet oRuleParameterSet, FamilySymbol oFamilySymbol, BelveTra.ElementExtentions.StorageClasses.InsertedElementData oElementSet)
    {
      Document d = uiApp.ActiveUIDocument.Document;

      var oParameterChanger = new ParameterChanger(this._relatedElements1, true);
      double dOffset = oRuleParameterSet.GetValueDouble("Offset", 0d);
      double dElevation = oRuleParameterSet.GetValueDouble("Elevation", 0d);
      double dLayoutDirection = oRuleParameterSet.GetValueDouble("LayoutDirection", 0d);
      double dSEExtension = oRuleParameterSet.GetValueDouble("SEExtension", 0d);

      string sLayoutRule = oRuleParameterSet.GetValueString("LayoutRule");
      string sLayoutRuleValue = oRuleParameterSet.GetValueString("LayoutRuleValue");
      string sJustification = oRuleParameterSet.GetValueString("Justification");

      // LayoutRule and Justification arrive as strings holding integer enum values.
      // LayoutDirection is a double that is rounded, and the checked cast throws OverflowException
      // if it falls outside the int range.
      var oLayoutRule = (BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule)Conversions.ToInteger(sLayoutRule);
      var oJustification = (BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification)Conversions.ToInteger(sJustification);
      var oLayoutDirection = (BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection)checked((int)Math.Round(dLayoutDirection));

      // These defaults (0.0 minimum length, 0 parts, count mode off) are passed unchanged to
      // `GetPointsOnLineByRuleParameters` when the layout rule matches neither case below.
      object vLayoutValue_Min = 0.0d;
      object vLayoutValue_Num = 0;
      bool bLayoutValue_Num = false;
      // The method inserts nothing when SEExtension is above 0.0001, so everything below runs only
      // with an end extension at or near zero, or below zero.
      if (dSEExtension > 0.0001)
        return;
      switch (oLayoutRule)
      {
        case BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.MinPartLength:
          vLayoutValue_Min = Conversions.ToDouble(sLayoutRuleValue);
          break;
        case BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.NumberOfParts:
          vLayoutValue_Num = Conversions.ToInteger(sLayoutRuleValue);
          bLayoutValue_Num = true;
          break;
      }
      // Both copies take SEExtension, so the offset handed to `GetPointsOnLineByRuleParameters` is
      // the end extension. The rule's "Offset" value goes only into `dOffset_Api_`, which shifts
      // each split point sideways.
      double dOffset_ = dSEExtension;
      double dSEExtension__1 = dSEExtension;
      // Each length is converted from the document's length units to the API's internal length
      // units before any geometry is computed.
      double dOffset_Api = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dOffset_, uiApp.ActiveUIDocument.Document);
      double dSEExtension_Api = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dSEExtension__1, uiApp.ActiveUIDocument.Document);
      double dMinPartLenght_Api = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Conversions.ToDouble(vLayoutValue_Min), uiApp.ActiveUIDocument.Document);
      double dElevation_Api = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dElevation, uiApp.ActiveUIDocument.Document);
      double dOffset_Api_ = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dOffset, uiApp.ActiveUIDocument.Document);

      // Each row is expected to carry the element in its "ElementObject" column; a missing column
      // or a wrong type throws and the row is skipped by the outer catch.
      foreach (DataRow oRoomDataRow in _relatedElements1.Rows)
      {
        try
        {
          Element oMepFirst = (Element)oRoomDataRow["ElementObject"];
          bool bLinked = false;

          // `bLinked` becomes true only when the symbol's fitting category matches the curve's
          // category: duct fitting with duct, pipe fitting with pipe, cable tray fitting with
          // cable tray, conduit fitting with conduit. Every other pairing is skipped.
          if (oFamilySymbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctFitting)
          {
            if (oMepFirst.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves)
            {
              bLinked = true;
            }
          }
          if (oFamilySymbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
          {
            if (oMepFirst.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
            {
              bLinked = true;
            }
          }
          if (oFamilySymbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_CableTrayFitting)
          {
            if (oMepFirst.Category.Id.IntegerValue == (int)BuiltInCategory.OST_CableTray)
            {
              bLinked = true;
            }
          }
          if (oFamilySymbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
          {
            if (oMepFirst.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Conduit)
            {
              bLinked = true;
            }
          }

          if (!bLinked)
          {
            continue;
          }
          ElementInfo mepFirst = new ElementInfo(oMepFirst, true);
          mepFirst.SetLevelObjectByName();
          Level mep1_LevelObject = mepFirst.LevelObject;
          // The offset is read from RBS_OFFSET_PARAM first and falls back to
          // RBS_DUCT_OFFSET_PARAM; if both are null it stays 0.
          object offset_top = ParameterUtilsAc.GetParameterValue(oMepFirst, BuiltInParameter.RBS_OFFSET_PARAM);
          if (offset_top == null)
            offset_top = ParameterUtilsAc.GetParameterValue(oMepFirst, BuiltInParameter.RBS_DUCT_OFFSET_PARAM);
          double dOffsetTop = 0.0d;
          if (offset_top != null)
            dOffsetTop = Conversions.ToDouble(offset_top);
          // Curves that are not in the active document are skipped, since all splitting and
          // fitting calls work on `d`.
          if (!DocumentUtils.IsActiveUIDocument(uiApp, oMepFirst.Document))
          {
            continue;
          }

          if (oMepFirst.Location == null)
          {
            continue;
          }
          var oLocation = oMepFirst.Location;
          if (!(oLocation is LocationCurve))
          {
            continue;
          }

          // The recalculated location curve is cloned, and only straight lines go on; arcs and
          // other curve types are skipped.
          var oLine = LocationExtensionUtils.GetLocationCurveCurveRecalculated(oMepFirst).Clone();
          if (!(oLine is Line))
          {
            continue;
          }

          XYZ ptFirstLinePointOriginal = CurveUtils.GetEndPoint(oLine, 0);
          XYZ ptSecondLinePointOriginal = CurveUtils.GetEndPoint(oLine, 1);
          // `bX` is the unit direction from start to end. `bY` is X crossed with world Z, a
          // horizontal perpendicular; for example X=(1,0,0) gives (0,-1,0).
          XYZ bXNormalized = (CurveUtils.GetEndPoint(oLine, 1) - CurveUtils.GetEndPoint(oLine, 0)).Normalize();
          XYZ bYNormalized = bXNormalized.CrossProduct(new XYZ(0.0d, 0.0d, 1.0d)).Normalize();
          double dRemainderStart = 0d;
          double dRemainderEnd = 0d;
          // The remainders at both ends come back through ref; a null point list means this curve
          // gets no splits.
          List<XYZ> lstPoints = GetPointsOnLineByRuleParameters(oMepFirst, oLine, dOffset_Api, dSEExtension_Api, bLayoutValue_Num, Conversions.ToInteger(vLayoutValue_Num), dMinPartLenght_Api, oJustification, ref dRemainderStart, ref dRemainderEnd);
          if (lstPoints == null)
          {
            continue;
          }
          // Points are sorted by distance from the original start point. After each successful
          // split the loop sets `oMepFirst` to the piece returned by SplitElement, so the next
          // point is split on that piece.
          var lstPointsAngles = from p in lstPoints
                                select new { item = p, d = p.DistanceTo(ptFirstLinePointOriginal) };
          List<XYZ> lstSortedPoints = (from c in lstPointsAngles
                                       orderby c.d
                                       select c.item).ToList();
          List<Element> connectors = new List<Element>();
          // If the curve has side elements attached through in-curve connectors, three things
          // happen. Points within `dSEExtension_Api` of either end are dropped; with a zero
          // extension, only points exactly on an end are removed. Those connections are
          // disconnected. The original curve is added to `connectors` so it can be reconnected at
          // the end.
          List<ConnectorConnectedToElementConnector> lstConnection = MepCurveUtils.GetMepCurvesSideElementsWithInCurveConnectorType((MEPCurve)oMepFirst);
          if (CollectionUtils.IsNullOrEmptyIList(lstConnection) == false)
          {
            lstSortedPoints.RemoveAll(p => (p.DistanceTo(CurveUtils.GetEndPoint(oLine, 0)) <= dSEExtension_Api) || (p.DistanceTo(CurveUtils.GetEndPoint(oLine, 1)) <= dSEExtension_Api));
            foreach (var c in lstConnection)
              c.Disconect();
            connectors.Add(oMepFirst);
          }

          foreach (XYZ pt in lstSortedPoints)
          {
            // The split point is moved sideways along `bY` by the rule's Offset; with Offset 0 it
            // equals `pt`.
            XYZ ptNext = pt + bYNormalized * dOffset_Api_;

            // Split
            FamilyInstance newFamily = null;
            Element newMEPCurve = null;
            List<Connector> oConnectors = null;

            // The document is regenerated before each split so that connectors and geometry
            // reflect the previous split.
            DocumentRefreshUtils.RegenerateDocument(d);

            oConnectors = null;
            bool bCommit = true;
            // Each split runs in its own SubTransaction, so a failure rolls back only this point
            // and keeps the earlier splits.
            SubTransaction subTrans = new SubTransaction(d);
            subTrans.Start();
            try
            {
              // The new piece is tracked for reconnection only when side connections exist,
              // matching the list built above.
              newMEPCurve = LocationExtensionUtils.SplitElement(oMepFirst, ptNext);
              if ((oMepFirst is object) && (newMEPCurve is object) && (CollectionUtils.IsNullOrEmptyIList(lstConnection) == false))
                connectors.Add(newMEPCurve);

              DocumentRefreshUtils.RegenerateDocument(d);
              // A fitting is added only when exactly two connectors meet at the split point, which
              // are the two new curve ends; any other count leaves the split without a fitting.
              List<Connector> cons = ConnectorUtils.GetConnectorsAtPoint(d, ptNext);
              if (cons is object)
              {
                if (cons.Count == 2)
                {
                  newFamily = FittingUtils.NewUnionFitting(d, cons[0], cons[1], bXNormalized);

                  DocumentRefreshUtils.RegenerateDocument(d);
                  // When CheckUnionConnectors rejects the fitting, `newFamily` is cleared and
                  // `bCommit` is set to false, so the sub-transaction is not committed and nothing
                  // is recorded for this point.
                  bool verdict = MepCurveUtils.CheckUnionConnectors(ref newFamily, (MEPCurve)oMepFirst, ref oConnectors);

                  if (!verdict)
                  {
                    DocumentRefreshUtils.RegenerateDocument(uiApp);
                    newFamily = null;
                    bCommit = false;
                  }
                  else if (newFamily is object)
                  {
                    // The union fitting created by the API is switched to the symbol the rule
                    // asked for.
                    ElementInfoUtils.ChangeTypeId(ref newFamily, oFamilySymbol.Id);

                    ElementTransformUtils.MoveElement(d, newFamily.Id, XYZ.Zero);

                    DocumentRefreshUtils.RegenerateDocument(d);
                  }
                }
              }

              if (bCommit)
                subTrans.Commit();
            }
            catch (Exception)
            {
              // On any exception the sub-transaction is rolled back and the new piece is removed
              // from `connectors`, so Reconnect does not receive an element that no longer exists.
              subTrans.RollBack();
              newFamily = null;
              connectors.Remove(newMEPCurve);
            }

            DocumentRefreshUtils.RegenerateDocument(uiApp);
            if (newFamily is object)
            {
              DocumentRefreshUtils.RegenerateDocument(uiApp);
              // The fitting is recorded against the piece it was placed on, before `oMepFirst`
              // moves on to the new piece for the next point.
              var oItem = oElementSet.AddItem(oMepFirst, newFamily);
              oItem.Connectors = oConnectors;
              try
              {
                oMepFirst = newMEPCurve;
              }
              catch (Exception)
              {
              }

              // `ProceedConnect2Category` receives the fitting together with the original full
              // line rather than the current piece.
              ProceedConnect2Category(ref newFamily, oRuleParameterSet, oLine);
            }
          }

          // After all splits, the connectors lying at the curve's original end points are
          // connected again.
          ConnectorUtils.ConnectAtPoint(d, ptFirstLinePointOriginal);
          ConnectorUtils.ConnectAtPoint(d, ptSecondLinePointOriginal);

          // restore connectors
          if (CollectionUtils.IsNullOrEmptyIList(connectors) == false && CollectionUtils.IsNullOrEmptyIList(lstConnection) == false)
            ConnectorConnectedToElementConnector.Reconnect(lstConnection, connectors);
        }
        catch (Exception)
        {
        }
      }
    }
    /// <summary>
    /// Passes each spatial element row to `MyBid.AddPlintus`. Offset is negated first, so an Offset
    /// of 20 is sent as -20 after conversion. Rows are checked against the active document through
    /// the `_uiApp` field rather than the `uiApp` parameter.
    /// </summary>
    private void InsetElementsPlintus_new(UIApplication uiApp, BelveTra.ElementExtentions.StorageClasses.InsertedElementData oElementSet, FamilySymbol oFamilySymbol, BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet oRuleParameterSet)
    {
      double dElevation = oRuleParameterSet.GetValueDouble("Elevation", 0d);
      double dOffset = oRuleParameterSet.GetValueDouble("Offset", 0d) * -1;
      foreach (DataRow oRoomDataRow in _relatedElements1.Rows)
      {
        try
        {
          SpatialElement oSpatialElement = (SpatialElement)oRoomDataRow["ElementObject"];
          if (!DocumentUtils.IsActiveUIDocument(_uiApp, oSpatialElement.Document))
          {
            continue;
          }
          MyBid.AddPlintus(uiApp, oSpatialElement, oFamilySymbol, UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dElevation, uiApp.ActiveUIDocument.Document), UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dOffset, uiApp.ActiveUIDocument.Document), oElementSet, oRuleParameterSet);
        }
        catch (Exception)
        {
        }
      }
    }
    /// <summary>
    /// Places one instance of `oFamilySymbol` beside each door row, on the host wall inside the
    /// door's room or space.
    /// </summary>
    private void InsetElementsNearDoors_new(UIApplication uiApp, BelveTra.ElementExtentions.StorageClasses.InsertedElementData oElementSet, FamilySymbol oFamilySymbol, BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet oRuleParameterSet)
    {
      // The fixed 50 mm margin is used below to require extra room past the placement point along
      // the boundary line.
      double cMinMargin_Api = (UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(50.0d));
      List<DataRow> lstRows = null;
      try
      {
        // If the symbol does not belong to the active document, the user sees a message and no
        // rows are processed.
        if (!DocumentUtils.IsActiveUIDocument(uiApp, oFamilySymbol.Document))
        {
          UtilitiesVB.ShowMessage("message100");
          return;
        }
        lstRows = GetRows();
        if (lstRows is null)
          return;
      }
      catch (Exception)
      {
        return;
      }
      // `oCt` is the last index, so the loop includes it.
      int oCt = lstRows.Count - 1;
      for (int i = 0; i <= oCt; i++)
      {
        try
        {
          var oDataRow = lstRows[i];
          Element oElement = GetElement(uiApp, oDataRow, false);
          if (oElement is null)
          {
            continue;
          }
          // The cast throws for elements that are not family instances, and so does the Wall cast
          // for a non-wall host; the per-row catch skips these rows, and non-door categories are
          // skipped explicitly.
          FamilyInstance oFam = (FamilyInstance)oElement;
          if (oFam.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Doors)
          {
            continue;
          }
          var oWallHost = (Wall)oFam.Host;
          var oDoorPoint = LocationUtils.GetLocationPointPoint(oFam);
          var spatialElementInfo = new ElementInfoCS(oFam, true);
          // The door's room or space is looked up; doors with none are skipped.
          SpatialElement oSe = ElementInfoCS.GetSpatialElement(spatialElementInfo, false);
          if (oSe is null)
          {
            continue;
          }
          FamilyInstance oWindow = null;
          double dOffset = oRuleParameterSet.GetValueDouble("Offset", 0d);
          dOffset = (UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dOffset, uiApp.ActiveUIDocument.Document));
          double dMaxMargin_Api = 0.0d;
          double dWindowWidth_Api = 0.0d;
          // The door width is filled in through ref; half of it positions the new instance.
          RoomWalls.GetWidthAndHeight(oFam, ref dWindowWidth_Api, ref dMaxMargin_Api);

          XYZ bWindowDirection = null;
          XYZ normal2van = null;
          // The room boundary segment along the host wall is needed; without it the door is
          // skipped.
          Line baseLineOrig = RoomWalls.GetBoundaryLineFull(oSe, oWallHost);
          if (baseLineOrig is null)
            continue;
          var endPoint0 = new XYZ(CurveUtils.GetEndPoint(baseLineOrig, 0).X, CurveUtils.GetEndPoint(baseLineOrig, 0).Y, CurveUtils.GetEndPoint(baseLineOrig, 0).Z);
          var endPoint1 = new XYZ(CurveUtils.GetEndPoint(baseLineOrig, 1).X, CurveUtils.GetEndPoint(baseLineOrig, 1).Y, CurveUtils.GetEndPoint(baseLineOrig, 1).Z);
          bWindowDirection = (endPoint1 - endPoint0).Normalize();
          // The placement point is the door location moved along the reversed hand orientation by
          // half the door width plus Offset. For example, a width of 0.9 with an Offset of 0.1
          // places it 0.55 from the door point, in API units.
          normal2van = oFam.HandOrientation.Normalize() * -1.0d;
          var oWindowBeamPoint = oDoorPoint + normal2van * (dWindowWidth_Api / 2d + dOffset);
          // Placement happens only when the door point projected onto the boundary line lies
          // inside the spatial element; otherwise `oWindow` stays null and the door gets nothing.
          var pointProj = ProjectionUtils.GetPointProjected(baseLineOrig, oDoorPoint);

          var hostingBehavior = HostUtils.GetFamilyHostingBehavior(oFamilySymbol);
          if (SpatialElementUtils.IsPointInSpatialElement(oSe, pointProj, true))
          {
            // A point 50 mm beyond the placement point must still lie within the boundary line's
            // limits, or the door is skipped.
            var pointToCheckInside = oWindowBeamPoint + normal2van * cMinMargin_Api;
            if (PointUtils.IsPointInBoundLimits(pointToCheckInside, baseLineOrig))
            {
              // Face-hosted families go through `InsetElementFace` with the converted elevation;
              // any other family is created on the wall at the spatial element's level as
              // non-structural.
              if (hostingBehavior == FamilyHostingBehavior.Face)
              {
                double dElevation = oRuleParameterSet.GetValueDouble("Elevation", 0d);
                dElevation = (UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dElevation, uiApp.ActiveUIDocument.Document));
                InsetElementFace(uiApp, oFamilySymbol, oWallHost, oWindowBeamPoint, oSe, dElevation, baseLineOrig, ref oWindow);
              }
              else
              {
                oWindow = CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, oWindowBeamPoint, oFamilySymbol, oWallHost, LevelUtils.Level(oSe), Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
              }
              try
              {
                uiApp.ActiveUIDocument.Document.Regenerate();
              }
              catch (Exception)
              {
              }
            }
            else
            {
              continue;
            }
          }
          if (oWindow is object)
          {
            try
            {
              // The phase created is copied from the door; if the door has no phase or setting it
              // fails, the instance keeps its default phase.
              var oPhase = PhaseUtils.GetPhase(oFam);
              oWindow.get_Parameter(BuiltInParameter.PHASE_CREATED).Set(oPhase.Id);
            }
            catch (Exception)
            {
            }

            DocumentRefreshUtils.RegenerateDocument(uiApp);
            oElementSet.AddItem(oFam, oWindow);
            // For families that are not face-hosted, the sill height is set from Elevation,
            // converted with the parameter's own unit type, and only when it stores a double.
            if (hostingBehavior != FamilyHostingBehavior.Face)
            {
              var windowLevelOffset = oWindow.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM);
              if (windowLevelOffset is object)
              {
                if (windowLevelOffset.StorageType == StorageType.Double)
                {
                  double dElevation = oRuleParameterSet.GetValueDouble("Elevation", 0d);
                  dElevation = (UnitsToApiConversionExtensionMethods.Parameter_DUT_ToApi(dElevation, windowLevelOffset));
                  windowLevelOffset.Set(dElevation);
                }
              }
            }
            DocumentRefreshUtils.RegenerateDocument(uiApp);
            if (hostingBehavior == FamilyHostingBehavior.Wall)
            {
              FlipIfNeeded(oWindow, oSe, oWallHost.Width);
            }
            try
            {
              uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception)
            {
            }
            // The location is read again after any flip. A probe point one internal unit along the
            // facing direction must fall inside the room; otherwise both facing and hand are
            // flipped.
            oWindowBeamPoint = LocationUtils.GetLocationPointPoint(oWindow);
            var ptInWindow = oWindowBeamPoint + oWindow.FacingOrientation * 1.0d;
            if (!SpatialElementUtils.IsPointInSpatialElement(oSe, ptInWindow, true)) // Now flip it if facing the wrong way.
            {
              oWindow.flipFacing();
              oWindow.flipHand();
            }
            try
            {
              uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception)
            {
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
