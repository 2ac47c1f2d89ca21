using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.UnitUtilities;
using Microsoft.VisualBasic.CompilerServices;
using Justification = BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// The placement steps the other parts of the rules call: an element at a point, along a
    /// segment or on the ceiling beside an opening, the check that keeps a placement inside its
    /// boundary segment, the flip towards the room, and the point, hosted, group and room
    /// boundary rules.
    /// </summary>
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {
        /// <summary>A placed instance with the host, host line, point and face it was placed for.</summary>
        private class InsertedElementInfo
        {
            public readonly Element Inserted;
            public readonly Element Host;
            public readonly Curve Line;
            public readonly XYZ Point;
            public readonly PlanarFace Face;

            public InsertedElementInfo(Element inserted, Element host, Curve line, XYZ point, PlanarFace face)
            {
                Inserted = inserted;
                Host = host;
                Line = line;
                Point = point;
                Face = face;
            }
        }

        /// <summary>A beam with the line it is tested along.</summary>
        private class BeamData
        {
            public readonly FamilyInstance Beam;
            public readonly Curve Curve;

            public BeamData(FamilyInstance beam, Curve curve)
            {
                Beam = beam;
                Curve = curve;
            }
        }

        /// <summary>Host type names as the per-host parameters of the families spell them ("Offset Wall").</summary>
        private static class FamilyInstanceHost
        {
            public static string TranslateHostTypesBased(HostType hostType) => hostType.ToString();
        }

        /// <summary>
        /// Keeps the placement when the instance's point projects inside the boundary segment
        /// (the sub-transaction is committed); otherwise it is rolled back and the instance is
        /// forgotten.
        /// </summary>
        private void CheckIfInBoundery(UIApplication uiApp, ref SubTransaction subTransaction, ref FamilyInstance familyInstance, Line line)
        {
            bool inside = false;
            try
            {
                var point = LocationUtils.GetLocationPointPoint(familyInstance);
                inside = line == null || PointUtils.IsPointInBoundLimits(ProjectionUtils.GetPointProjected(line, point), line);
            }
            catch (Exception ex)
            {
            }
            if (subTransaction.GetStatus() != TransactionStatus.Started)
                return;
            if (inside)
                subTransaction.Commit();
            else
            {
                subTransaction.RollBack();
                familyInstance = null;
            }
        }

        /// <summary>
        /// True when the point a delta in front of the instance is not in the room (any room when
        /// none is given) and the point a delta behind it is.
        /// </summary>
        private static bool NeedFlip(FamilyInstance familyInstance, XYZ vector, double delta, SpatialElement room = null)
        {
            try
            {
                var point = LocationUtils.GetLocationPointPoint(familyInstance);
                var phase = PhaseUtils.GetPhase(familyInstance);
                bool InRoom(XYZ p)
                {
                    var found = SpatialElementUtils.GetSpatialElementAtPoint(familyInstance.Document, phase, p, true);
                    return found != null && (room == null || found.Id == room.Id);
                }
                return !InRoom(point + vector * delta) && InRoom(point - vector * delta);
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        private static bool NeedFlip4SpatialElement(FamilyInstance familyInstance, XYZ vector, double delta) =>
            BelveTra.Revit.Extentions.InsertElements.ByCategory.Rules.RulesMain.NeedFlip4SpatialElement(familyInstance, vector, delta);

        /// <summary>
        /// An element at the point on the room side of the wall, turned like the related instance,
        /// at the elevation (the same placement as beside an opening).
        /// </summary>
        private void InsetElementPoint(UIApplication uiApp, FamilySymbol oFamilySymbol, XYZ insertionPoint, FamilyInstance relatedFamilyInstance, Wall wall, SpatialElement room, Line line, double offset, double elevation, ref FamilyInstance oFamilyInstance)
        {
            InsetElementPoint2SpatialElement(uiApp, oFamilySymbol, insertionPoint, relatedFamilyInstance, wall, room, line, offset, elevation, ref oFamilyInstance);
        }

        /// <summary>
        /// A line-based element from start to end, moved the offset off the wall into the room, at
        /// the elevation above the room's level; kept only inside the boundary segment.
        /// </summary>
        private void InsetElementLine(UIApplication uiApp, FamilySymbol oFamilySymbol, XYZ start, XYZ end, FamilyInstance relatedFamilyInstance, Wall wall, SpatialElement room, Line line, double offset, double elevation, ref FamilyInstance oFamilyInstance)
        {
            var document = uiApp.ActiveUIDocument.Document;
            var side = RoomSide(wall, room, line, start, offset);
            if (side == null)
                return;
            var subTransaction = new SubTransaction(document);
            if (subTransaction.Start() != TransactionStatus.Started)
                return;
            var level = LevelUtils.Level(room);
            double z = (level?.Elevation ?? 0) + elevation;
            var p0 = new XYZ(start.X, start.Y, z) + side * offset;
            var p1 = new XYZ(end.X, end.Y, z) + side * offset;
            oFamilyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(document, Autodesk.Revit.DB.Line.CreateBound(p0, p1), oFamilySymbol, level, StructuralType.NonStructural);
            DocumentRefreshUtils.RegenerateDocument(document);
            if (oFamilyInstance == null || line == null)
            {
                subTransaction.Commit();
                return;
            }
            var middle = (p0 + p1) / 2;
            if (PointUtils.IsPointInBoundLimits(ProjectionUtils.GetPointProjected(line, middle), line))
                subTransaction.Commit();
            else
            {
                subTransaction.RollBack();
                oFamilyInstance = null;
            }
        }

        private void InsetElementLine(UIApplication uiApp, FamilySymbol oFamilySymbol, XYZ insertionPoint, XYZ start, XYZ end, FamilyInstance relatedFamilyInstance, Wall wall, SpatialElement room, Line line, double offset, double elevation, ref FamilyInstance oFamilyInstance)
        {
            InsetElementLine(uiApp, oFamilySymbol, start, end, relatedFamilyInstance, wall, room, line, offset, elevation, ref oFamilyInstance);
        }

        /// <summary>
        /// An element on the ceiling over the point moved the offset off the wall into the room
        /// (or at the elevation above the room's level when no ceiling is over it).
        /// </summary>
        private void InsetElementCeiling(UIApplication uiApp, FamilySymbol oFamilySymbol, XYZ insertionPoint, FamilyInstance relatedFamilyInstance, Wall wall, SpatialElement room, Line line, double offset, double elevation, ref FamilyInstance oFamilyInstance)
        {
            var side = RoomSide(wall, room, line, insertionPoint, offset);
            if (side == null)
                return;
            var level = LevelUtils.Level(room);
            var point = new XYZ(insertionPoint.X, insertionPoint.Y, (level?.Elevation ?? 0) + elevation) + side * offset;
            InsetElementCeiling(uiApp, oFamilySymbol, point, ref oFamilyInstance);
        }

        /// <summary>
        /// An element hosted on the lowest ceiling face above the point; with no ceiling above,
        /// an element at the point itself.
        /// </summary>
        private void InsetElementCeiling(UIApplication uiApp, FamilySymbol oFamilySymbol, XYZ point, ref FamilyInstance oFamilyInstance)
        {
            var document = uiApp.ActiveUIDocument.Document;
            var up = LineUtils.NewLineUnbound(point, XYZ.BasisZ);
            List<PointAndElement> hits = null;
            foreach (var ceiling in new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Ceilings).WhereElementIsNotElementType())
                PointAndElement.FindIntersectionsMethod(up, ceiling, ref hits, true);
            var hit = hits?.Where(h => h.Point.Z >= point.Z - 1e-9 && h.AdditionalData is Face).OrderBy(h => h.Point.Z).FirstOrDefault();
            if (hit != null)
                oFamilyInstance = InsetElementFace(uiApp, hit.Point, (Face)hit.AdditionalData, oFamilySymbol);
            else
                oFamilyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(document, point, oFamilySymbol, new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>()
                    .Where(l => l.Elevation <= point.Z + 1e-9).OrderByDescending(l => l.Elevation).FirstOrDefault(), StructuralType.NonStructural);
            DocumentRefreshUtils.RegenerateDocument(document);
        }

        /// <summary>The wall normal that points from the line into the room, or null when neither side is in it.</summary>
        private static XYZ RoomSide(Wall wall, SpatialElement room, Line line, XYZ point, double offset)
        {
            var projected = line != null ? ProjectionUtils.GetPointProjected(line, point) ?? point : point;
            double probe = Math.Max(Math.Abs(offset), 0.1);
            var phase = PhaseUtils.GetPhase(room);
            foreach (var normal in new[] { wall.Orientation.Normalize(), wall.Orientation.Normalize().Negate() })
            {
                var found = SpatialElementUtils.GetSpatialElementAtPoint(room.Document, phase, projected + normal * probe, false);
                if (found != null && found.Id == room.Id)
                    return normal;
            }
            return null;
        }

        /// <summary>
        /// The hosted rule: each related element gets one instance on its lower face, under the
        /// middle of its box.
        /// </summary>
        private void InsetElementsCeiling(UIApplication uiApp, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, RulesConfigurationItem rulesConfigurationItem)
        {
            var parameterChanger = new ParameterChanger(_relatedElements1, true);
            foreach (var row in GetRows())
            {
                try
                {
                    var element = GetElement(uiApp, row);
                    var box = element?.get_BoundingBox(null);
                    if (box == null)
                        continue;
                    Face face = null;
                    var familyInstance = InsetElementPointFace(uiApp, element, oFamilySymbol, (box.Min + box.Max) / 2, false, ref face);
                    if (familyInstance == null)
                        continue;
                    parameterChanger.Change(element, familyInstance, true);
                    oElementSet.AddItem(element, familyInstance);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>The group type placed once at the location point of each related element.</summary>
        private void InsetElementsLocationPoint(UIApplication uiApp, GroupType groupType, InsertedElementData oElementSet)
        {
            foreach (var row in GetRows())
            {
                var element = GetElement(uiApp, row);
                var point = element == null ? null : LocationUtils.GetLocationPointPoint(element);
                if (point == null)
                    continue;
                var group = uiApp.ActiveUIDocument.Document.Create.PlaceGroup(point, groupType);
                oElementSet.AddItem(element, group);
            }
        }

        /// <summary>
        /// The room boundary rules: from each related element hosted in a wall, elements are laid
        /// along the boundary of its room by the rule's distance, direction, elevation and offset.
        /// </summary>
        private void InsetElementsRoomBoundary_new(UIApplication uiApp, InsertedElementData oElementSet, FamilySymbol oFamilySymbol, RuleParameterSet oRuleParameterSet, string oHostType)
        {
            var document = uiApp.ActiveUIDocument.Document;
            var hostType = string.IsNullOrEmpty(oHostType) ? HostType.Global : TranslateHostTypeName(oHostType);
            double extension = oRuleParameterSet.GetValueDouble(RuleParameterName.SEExtension.ToString()).Document_Length_DUT_ToApi(document);
            double elevation = oRuleParameterSet.GetValueDouble(RuleParameterName.Elevation.ToString()).Document_Length_DUT_ToApi(document);
            double offset = oRuleParameterSet.GetValueDouble(RuleParameterName.Offset.ToString()).Document_Length_DUT_ToApi(document);
            double distance = oRuleParameterSet.GetValueDouble(RuleParameterName.LayoutRuleValue.ToString()).Document_Length_DUT_ToApi(document);
            var justification = (Justification)Conversions.ToInteger(oRuleParameterSet.GetValueString(RuleParameterName.Justification.ToString()) ?? "0");
            var layoutDirection = (LayoutDirection)Conversions.ToInteger(oRuleParameterSet.GetValueString(RuleParameterName.LayoutDirection.ToString()) ?? "0");
            InsetElements2WallByRoomPerimeter(uiApp, oElementSet, oFamilySymbol, extension, elevation, offset, justification, hostType, LayoutRule.FixedDistance, 0, distance, layoutDirection);
        }

        /// <summary>
        /// Lays elements along one boundary segment of the room, the distance apart, walked from
        /// end 1 to end 0 counter-clockwise. offsetStart and offsetEnd belong to the curve's ends 0
        /// and 1: a negative one trims that end; at the end the walk starts from, a positive one is
        /// what is left of the distance from the segment before. That rest is handed on at the end
        /// the next segment's walk starts from, so the spacing runs on around the room.
        /// </summary>
        private void InsetElements2RoomLine(UIApplication uiApp, InsertedElementData oElementSet, BoundarySegment boundarySegment, ref double offsetStart, ref double offsetEnd, double distance, double elevation, double offset,
            Justification justification, LayoutDirection layoutDirection, HostType hostType, FamilySymbol oFamilySymbol, SpatialElement room, FamilyInstance ownerElement, ref ParameterChanger parameterChanger)
        {
            var curve = boundarySegment.GetCurve() as Line;
            var wall = uiApp.ActiveUIDocument.Document.GetElement(boundarySegment.ElementId) as Wall;
            if (curve == null || wall == null || distance <= 0)
                return;
            bool reverse = layoutDirection == LayoutDirection.CounterClockwise;
            var start = CurveUtils.GetEndPoint(curve, reverse ? 1 : 0);
            var end = CurveUtils.GetEndPoint(curve, reverse ? 0 : 1);
            var direction = (end - start).Normalize();
            double length = start.DistanceTo(end) + Math.Min(reverse ? offsetStart : offsetEnd, 0);
            double position = Math.Abs(reverse ? offsetEnd : offsetStart);
            for (; position <= length + 1e-9; position += distance)
            {
                FamilyInstance familyInstance = null;
                InsetElementPoint2SpatialElement(uiApp, oFamilySymbol, start + direction * position, ownerElement, wall, room, curve, Math.Max(Math.Abs(offset), 0.1), elevation, ref familyInstance);
                if (familyInstance == null)
                    continue;
                parameterChanger.Change(ownerElement, familyInstance, true);
                oElementSet.AddItem(ownerElement, familyInstance);
            }
            offsetStart = reverse ? 0 : position - length;
            offsetEnd = reverse ? position - length : 0;
        }
    }
}
