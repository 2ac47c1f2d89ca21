/*
 * Helpers for Revit pipes, ducts and their connectors. They read a pipe type's available sizes
 * from its routing preference segments, and create pipes, ducts and placeholders, falling back to
 * a default system type when none is given. They also stretch, shorten or split pipe location
 * lines, connect pipes to family instances directly or through union and transition fittings, and
 * assemble tee and cross connections from placeholders. Geometry edits replace the element's
 * LocationCurve with a new bound Line, and several then regenerate so later connector queries see
 * the new positions. Most methods catch every exception and report failure as null, false or an
 * unchanged model.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using System;
using BelveTra.ElementUtils;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Ac.Mui;
using System.Data;

namespace BelveTra.MepUtils
{
    /// <summary>
    /// Holds no state; every member is static, so calls can be made in any order as long as the
    /// caller provides a document that can be modified where an edit is made.
    /// </summary>
    public static class MepCurveUtils
    {
        /// <summary>
        /// Turns the list from GetMepSizes into a two-column table for binding. The Value column
        /// holds the nominal diameter in API internal units as a string, and the Display column
        /// holds the converted text. Row order follows GetMepSizes, which is ascending by diameter.
        /// If GetMepSizes returns null, the foreach throws and the catch makes this method return
        /// null too.
        /// </summary>
        public static DataTable GetMepSizesData(PipeType pipeType)
        {
            try
            {
                List<MEPSize> sizes = GetMepSizes(pipeType);
                Document doc = pipeType.Document;

                DataTable table = new DataTable();
                table.Columns.Add("Value");
                table.Columns.Add("Display");
                foreach (MEPSize el in sizes)
                {
                    string displayValue = MyUnit.ConvertPipeSizeFromApiToVisibleStringValue(el.NominalDiameter, doc, true);
                    // ToString uses the current culture, so the decimal separator in Value can
                    // differ between machines; anything parsing it back must use the same culture.
                    table.Rows.Add(el.NominalDiameter.ToString(), displayValue);
                }
                return table;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Gathers sizes from every segment named by the pipe type's Segments routing rules and
        /// returns them sorted ascending by nominal diameter without duplicates. If a rule's part
        /// does not resolve to a Segment, GetSizes is called on null, the catch fires and the whole
        /// result is null rather than a partial list. With zero rules the loop never runs and an
        /// empty list is returned.
        /// </summary>
        public static List<MEPSize> GetMepSizes(PipeType pipeType)
        {
            try
            {
                // The SortedDictionary provides both ordering and de-duplication, and enumerating
                // it later yields sizes in ascending key order.
                SortedDictionary<double, MEPSize> sortedSizes = new SortedDictionary<double, MEPSize>();

                RoutingPreferenceManager preferenceManager = pipeType.RoutingPreferenceManager;
                int ruleCnt = preferenceManager.GetNumberOfRules(RoutingPreferenceRuleGroupType.Segments);
                for (int ruleIdx = 0; ruleIdx != ruleCnt; ++ruleIdx)
                {
                    RoutingPreferenceRule rule = preferenceManager.GetRule(RoutingPreferenceRuleGroupType.Segments, ruleIdx);

                    Segment pipeSegment = pipeType.Document.GetElement(rule.MEPPartId) as Segment;
                    ICollection<MEPSize> sizes = pipeSegment.GetSizes();

                    foreach (var sizeItem in sizes)
                    {
                        // Rounding to six decimals merges diameters that differ only by floating
                        // noise. For example, 0.0833333331 and 0.0833333336 both become 0.083333,
                        // so only the first one met is kept. Rules are visited in index order, so
                        // an earlier segment wins over a later one for the same diameter.
                        double diameterKey = Math.Round(sizeItem.NominalDiameter, 6);
                        if (!sortedSizes.ContainsKey(diameterKey))
                        {
                            sortedSizes.Add(diameterKey, sizeItem);
                        }
                    }
                }

                List<MEPSize> sizesCol = new List<MEPSize>();
                if (sortedSizes.Count > 0)
                {
                    foreach (KeyValuePair<double, MEPSize> kvp in sortedSizes)
                    {
                        sizesCol.Add(kvp.Value);
                    }
                }
                return sizesCol;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Replaces the pipe's location with a straight line from startPoint to endPoint, in that
        /// direction. It only acts when the current location curve is a Line, so a null pipe or a
        /// curved location is left unchanged. Exceptions are swallowed, so the caller cannot tell a
        /// failed stretch from a skipped one.
        /// </summary>
        public static void StrechPipe(Pipe pipe, XYZ startPoint, XYZ endPoint)
        {
            try
            {
                if (pipe is null)
                    return;
                Document doc = pipe.Document;

                // The cast serves only as a guard that the pipe is straight; the old line's
                // geometry is not reused.
                Line curLine = LocationUtils.GetLocationCurveCurve(pipe) as Line;
                if (curLine == null)
                    return;
                Line line = LineUtils.NewLineBound(startPoint, endPoint);
                LocationCurve locationCurve = LocationUtils.GetLocationCurve(pipe);
                locationCurve.Curve = line;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves whichever end of the pipe is nearer to point onto point and keeps the other end.
        /// For example, with p0 = (0,0,0), p1 = (10,0,0) and point = (-2,0,0), dist0 is 2 and dist1
        /// is 12. The first branch then builds point→p1, and the pipe grows to 12 long. The point
        /// need not lie on the pipe's axis, so the pipe can change direction.
        /// </summary>
        public static void StrechPipe(Pipe pipe, XYZ point)
        {
            try
            {
                if (pipe is null)
                    return;
                Pipe newPipe = null;
                Document doc = pipe.Document;

                Line curLine = LocationUtils.GetLocationCurveCurve(pipe) as Line;
                if (curLine == null)
                    return;
                XYZ p0 = CurveUtils.GetEndPoint(curLine, 0);
                XYZ p1 = CurveUtils.GetEndPoint(curLine, 1);

                double dist0 = point.DistanceTo(p0);
                double dist1 = point.DistanceTo(p1);

                Line line = null;

                LocationCurve locationCurve = LocationUtils.GetLocationCurve(pipe);
                // On a tie, where both ends are equally distant, the else branch runs and p1 is
                // the end that moves.
                if (dist1 > dist0)
                {
                    line = LineUtils.NewLineBound(point, p1);
                }
                else
                {
                    line = LineUtils.NewLineBound(p0, point);
                }

                locationCurve.Curve = line;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates a duct between two points. A null or invalid system type is replaced by
        /// LookupDefaultDuctSystemType. If that also yields InvalidElementId, meaning no usable
        /// duct system type was found, no duct is created and null is returned. Any exception from
        /// Duct.Create also gives null.
        /// </summary>
        public static Duct NewDuct(
            Document doc, ElementId systemTypeId,
            ElementId typeId,
            ElementId levelId,
            XYZ point0, XYZ point1)
        {
            try
            {
                if (systemTypeId is null || systemTypeId == ElementId.InvalidElementId)
                    systemTypeId = LookupDefaultDuctSystemType(doc);
                if (systemTypeId != ElementId.InvalidElementId)
                {
                    return Duct.Create(doc, systemTypeId, typeId, levelId, point0, point1);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Chooses a duct system type by preference: the first with SupplyHydronic classification,
        /// otherwise the first with SupplyAir, otherwise the first with a valid id. It returns
        /// InvalidElementId when the list is empty or any step throws.
        /// </summary>
        private static ElementId LookupDefaultDuctSystemType(
          Document doc)
        {
            ElementId systemTypeId = ElementId.InvalidElementId;
            try
            {
                List<MechanicalSystemType> systemTypes = CollectorUtils.GetElementTypesOfCategory(
            doc, BuiltInCategory.OST_DuctSystem)
            .Cast<MechanicalSystemType>().ToList();
                if (!CollectionUtils.IsNullOrEmptyIList(systemTypes))
                {
                    if (systemTypes.Any(x => x.SystemClassification == MEPSystemClassification.SupplyHydronic))
                    {
                        systemTypeId = systemTypes.Find(x => x.SystemClassification == MEPSystemClassification.SupplyHydronic).Id;
                    }
                    else if (systemTypes.Any(x => x.SystemClassification == MEPSystemClassification.SupplyAir))
                    {
                        systemTypeId = systemTypes.Find(x => x.SystemClassification == MEPSystemClassification.SupplyAir).Id;
                    }
                    else
                    {
                        // If no element has a valid id, Find returns null and reading Id throws.
                        // The catch then leaves systemTypeId as InvalidElementId.
                        systemTypeId = systemTypes.Find(x => x.Id != ElementId.InvalidElementId).Id;
                    }
                }
            }
            catch
            {
            }
            return systemTypeId;
        }

        /// <summary>
        /// Splits a straight pipe at a point lying on it and returns the new piece, which covers
        /// the part from the point to the p1 end. The original keeps p0 up to the point. For
        /// example, with p0 = (0,0,0), p1 = (10,0,0) and point = (4,0,0), the original becomes 0→4
        /// and the copy becomes 4→10. A point farther than 0.001 from the curve, within 0.001 of
        /// either end, or on a non-Line pipe gives null, and the pipe is left untouched.
        /// </summary>
        public static Pipe SplitPipe(Pipe pipe, XYZ point)
        {
            try
            {
                // It stays null whenever one of the guard conditions fails, and that null is what
                // the caller receives.
                Pipe newPipe = null;
                Document doc = pipe.Document;

                Curve curve = LocationUtils.GetLocationCurveCurve(pipe);

                XYZ p0 = CurveUtils.GetEndPoint(curve, 0);
                XYZ p1 = CurveUtils.GetEndPoint(curve, 1);
                XYZ pointProjected = ProjectionUtils.GetPointProjected(curve, point);

                // 0.001 is in Revit internal length units. The point must project onto itself,
                // meaning it lies on the pipe axis, before anything is changed.
                if (pointProjected.DistanceTo(point) < 0.001)
                {
                    if (pointProjected.DistanceTo(p0) > 0.001 && pointProjected.DistanceTo(p1) > 0.001)
                    {
                        Line line = LocationUtils.GetLocationCurveCurve(pipe) as Line;
                        LocationCurve locationCurve = LocationUtils.GetLocationCurve(pipe);
                        if (line != null)
                        {
                            Line shortenedLine = LineUtils.NewLineBound(p0, pointProjected);
                            locationCurve.Curve = shortenedLine;
                            // The shortened pipe is regenerated before it is copied, so the copy
                            // is made from the already shortened element.
                            doc.RegenerateWithRefreshActiveView();
                            // The copy is offset by the length of the shortened part along its
                            // direction, so it starts at the split point before its curve is reset
                            // explicitly. If the copy fails, the original gets its whole line back.
                            try
                            {
                                XYZ pointAdd = CurveUtils.GetEndPoint(shortenedLine, 1) - CurveUtils.GetEndPoint(shortenedLine, 0);
                                newPipe = ElementUtils.TransformationUtils.CopyElement(pipe, pointAdd) as Pipe;
                                if (newPipe != null)
                                {
                                    LocationCurve locationCurveNew = LocationUtils.GetLocationCurve(newPipe);
                                    Line lineNew = LineUtils.NewLineBound(pointProjected, p1);
                                    locationCurveNew.Curve = lineNew;
                                }
                                else
                                {
                                    locationCurve.Curve = line;
                                }
                            }
                            catch
                            {
                                if (newPipe != null) doc.Delete(newPipe.Id);
                                locationCurve.Curve = line;
                                // The rethrow reaches the outer catch, so after the rollback the
                                // caller gets null rather than an exception.
                                throw;
                            }
                            // A second regeneration applies the copy's new curve so that
                            // connectors on both pieces sit at their final positions before the
                            // caller uses them.
                            doc.RegenerateWithRefreshActiveView();
                        }
                    }
                }
                return newPipe;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Optionally disconnects the pipe first, passing the caller's points list by reference to
        /// ConnectorUtils.DisconnectElement, and then splits the pipe as in the two-argument
        /// overload. The disconnection happens before the split; if it throws, no split is
        /// attempted and null is returned.
        /// </summary>
        public static Pipe SplitPipe(Pipe pipe, XYZ point, bool disconect, ref List<XYZ> points)
        {
            try
            {
                if (disconect)
                {
                    ConnectorUtils.DisconnectElement(pipe, ref points);
                }
                return SplitPipe(pipe, point);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Creates a pipe between two points. It returns null when the points are equal according
        /// to the AreEqual extension, or when no system type can be found. A null or invalid
        /// systemTypeId is replaced by LookupDefaultPipingSystemType. Any exception from
        /// Pipe.Create also gives null.
        /// </summary>
        public static Pipe NewPipe(PipeType pipeType, XYZ point0, XYZ point1, ElementId levelId, ElementId systemTypeId)
        {
            try
            {
                if (!point0.AreEqual(point1))
                {
                    Document doc = pipeType.Document;
                    if (systemTypeId is null || systemTypeId == ElementId.InvalidElementId)
                        systemTypeId = LookupDefaultPipingSystemType(doc);
                    if (systemTypeId != ElementId.InvalidElementId)
                    {
                        return Pipe.Create(doc, systemTypeId, pipeType.Id, levelId, point0, point1);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Chooses a piping system type by preference: the first with SupplyHydronic
        /// classification, otherwise the first with Sanitary, otherwise the first with a valid id.
        /// It returns InvalidElementId when the list is empty or any step throws, including the
        /// case where Find returns null in the last branch.
        /// </summary>
        private static ElementId LookupDefaultPipingSystemType(
          Document doc)
        {
            ElementId systemTypeId = ElementId.InvalidElementId;
            try
            {
                List<PipingSystemType> systemTypes = CollectorUtils.GetElementTypesOfCategory(
            doc, BuiltInCategory.OST_PipingSystem)
            .Cast<PipingSystemType>().ToList();
                if (!CollectionUtils.IsNullOrEmptyIList(systemTypes))
                {
                    if (systemTypes.Any(x => x.SystemClassification == MEPSystemClassification.SupplyHydronic))
                    {
                        systemTypeId = systemTypes.Find(x => x.SystemClassification == MEPSystemClassification.SupplyHydronic).Id;
                    }
                    else if (systemTypes.Any(x => x.SystemClassification == MEPSystemClassification.Sanitary))
                    {
                        systemTypeId = systemTypes.Find(x => x.SystemClassification == MEPSystemClassification.Sanitary).Id;
                    }
                    else
                    {
                        systemTypeId = systemTypes.Find(x => x.Id != ElementId.InvalidElementId).Id;
                    }
                }
            }
            catch
            {
            }
            return systemTypeId;
        }

        /// <summary>
        /// Its parameter order differs from the other overload: levelId and systemTypeId come
        /// before the points. It creates the pipe through that overload, regenerates the document,
        /// and then writes diameter, in internal units, to the pipe diameter parameter. It returns
        /// null if creation failed or setting the diameter threw; in the second case the created
        /// pipe stays in the model.
        /// </summary>
        public static Pipe NewPipe(PipeType pipeType, ElementId levelId, ElementId systemTypeId, XYZ point0, XYZ point1, double diameter)
        {
            try
            {
                Document doc = pipeType.Document;
                Pipe pipe = NewPipe(pipeType, point0, point1, levelId, systemTypeId);
                if (pipe != null)
                {
                    doc.RegenerateDocument();
                    pipe.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diameter);
                    return pipe;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the MEPCurve that hosts an insulation or lining element. It gives null when the
        /// document is null, when the host id is null, when no element is found for it, when the
        /// host is not an MEPCurve, or on any exception.
        /// </summary>
        public static MEPCurve GetMepCurveElement(InsulationLiningBase element)
        {
            try
            {
                if (element.Document != null)
                {
                    if (element.HostElementId != null)
                    {
                        var elementHost = CollectorUtils.GetElement(element.Document, element.HostElementId);
                        if (elementHost != null)
                        {
                            if (elementHost is MEPCurve)
                            {
                                return elementHost as MEPCurve;
                            }
                            else return null;
                        }
                        else return null;
                    }
                    else return null;
                }
                else return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tries every pairing of family instance connectors with pipe connectors and directly
        /// connects each pair whose origins are within 0.001 of each other. Each pair is attempted
        /// inside its own try, so one failed ConnectTo does not stop the remaining pairs. Both ends
        /// of a pipe can be connected in one call if both coincide with instance connectors.
        /// </summary>
        public static void ConnectPipe(Pipe pipe, FamilyInstance familyInstance)
        {
            try
            {
                foreach (Connector cFamilyInstance in familyInstance.MEPModel.ConnectorManager.Connectors)
                {
                    if (cFamilyInstance != null)
                    {
                        foreach (Connector c in pipe.ConnectorManager.Connectors)
                        {
                            if (c != null)
                            {
                                try
                                {
                                    double dist = c.Origin.DistanceTo(cFamilyInstance.Origin);
                                    if (dist < 0.001)
                                    {
                                        c.ConnectTo(cFamilyInstance);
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the same coincident-connector matching as ConnectPipe but creates a union fitting
        /// for each matching pair instead of connecting directly. If any of the three arguments is
        /// null, nothing is done. Failures on a single pair are ignored, and the loop continues.
        /// </summary>
        public static void ConnectPipeWithTransitionTest(Pipe pipe, FamilyInstance familyInstance, Document doc)
        {
            if (pipe != null &&
                familyInstance != null &&
                doc != null)
            {
                try
                {
                    foreach (Connector cFamilyInstance in familyInstance.MEPModel.ConnectorManager.Connectors)
                    {
                        foreach (Connector c in pipe.ConnectorManager.Connectors)
                        {
                            if (c != null)
                            {
                                try
                                {
                                    double dist = c.Origin.DistanceTo(cFamilyInstance.Origin);
                                    if (dist < 0.001)
                                    {
                                        doc.Create.NewUnionFitting(c, cFamilyInstance);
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
        }

        /// <summary>
        /// For each pair of coincident connectors, with origins within 0.001, it compares their
        /// radii. If the radii match within 0.001, the connectors are linked directly, with
        /// pipeFirst choosing which side calls ConnectTo. Otherwise a transition fitting is created
        /// between them. For example, radii of 0.0417 and 0.0833 differ by 0.0416, which is above
        /// 0.001, so a transition fitting is inserted.
        /// </summary>
        public static void ConnectPipeWithTransition(Pipe pipe, FamilyInstance familyInstance, bool pipeFirst = true)
        {
            try
            {
                foreach (Connector cFamilyInstance in familyInstance.MEPModel.ConnectorManager.Connectors)
                {
                    if (cFamilyInstance != null)
                    {
                        foreach (Connector c in pipe.ConnectorManager.Connectors)
                        {
                            if (c != null)
                            {
                                try
                                {
                                    double dist = c.Origin.DistanceTo(cFamilyInstance.Origin);
                                    if (dist < 0.001)
                                    {
                                        double fittingRadius = ConnectorUtils.GetRadius(cFamilyInstance);
                                        double pipeRadius = ConnectorUtils.GetRadius(c);
                                        if (Math.Abs(fittingRadius - pipeRadius) < 0.001)
                                        {
                                            if (pipeFirst)
                                            {
                                                c.ConnectTo(cFamilyInstance);
                                            }
                                            else
                                            {
                                                cFamilyInstance.ConnectTo(c);
                                            }
                                        }
                                        else
                                        {
                                            pipe.Document.Create.NewTransitionFitting(c, cFamilyInstance);
                                        }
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the routing preference's preferred junction to a JunctionType. Tap gives Tap and
        /// Tee gives Tee; any other value, or any exception such as a null routing manager, falls
        /// through to Tee.
        /// </summary>
        public static JunctionType GetPreferredJunctionType(MEPCurveType mepCurveType)
        {
            try
            {
                switch (mepCurveType.RoutingPreferenceManager.PreferredJunctionType)
                {
                    case PreferredJunctionType.Tap:    return JunctionType.Tap;
                    case PreferredJunctionType.Tee:    return JunctionType.Tee;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return JunctionType.Tee;
        }

        /// <summary>
        /// Returns true only when every connector reports a bidirectional flow direction, also when
        /// there are none. Any exception gives false.
        /// </summary>
        public static bool IsBidirectional(
        MEPCurve mepCurve)
        {
            bool bidirectional = true; // hope for the best...
            try
            {

                ConnectorManager cmgr = mepCurve.ConnectorManager;

                // A null ConnectorManager skips the loop as well, so it also yields true.
                if (cmgr != null)
                {
                    foreach (Connector cnn in cmgr.Connectors)
                    {
                        if (FlowDirectionType.Bidirectional != cnn.Direction)
                        {
                            bidirectional = false;
                            break;
                        }
                    }
                }
                return bidirectional;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the transition part element that the pipe type's routing preferences choose for
        /// this pipe's diameter, and reports through isRound whether every pipe connector is round.
        /// If any connector is not round, isRound is false and null is returned before routing is
        /// consulted. A pipe with no connectors counts as round.
        /// </summary>
        public static Element GetTransition4RoundPipe(Pipe pipe, ref bool isRound)
        {
            try
            {
                isRound = false;

                var connectors = ConnectorUtils.GetConnectors(pipe);
                foreach (Connector connectorPipe in connectors)
                {
                    if (connectorPipe.Shape != ConnectorProfileType.Round)
                    {
                        isRound = false;
                        return null;
                    }
                }
                // isRound is set before the routing lookup, so if the lookup throws, the caller
                // sees isRound true with a null result.
                isRound = true;

                PipeType pipeType = pipe.GetObjectTypeAsElementType() as PipeType;
                RoutingPreferenceManager routeManager = pipeType.RoutingPreferenceManager;

                // The routing conditions carry only the pipe's diameter, read in internal units.
                // The Transitions rule group is queried with them to get the part id, which is
                // then resolved in the pipe type's document.
                RoutingConditions routingConditions = new RoutingConditions(RoutingPreferenceErrorLevel.None);
                double pipeDiameter = pipe.GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                routingConditions.AppendCondition(new RoutingCondition(pipeDiameter));
                ElementId transitionTypeId = routeManager.GetMEPPartId(RoutingPreferenceRuleGroupType.Transitions, routingConditions);
                return CollectorUtils.GetElement(pipeType.Document, transitionTypeId);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Checks whether the MEP curve and the family instance can be joined end to end. It
        /// returns true only when the curve has exactly two connectors, GetConnectorsCollinear2
        /// yields exactly two instance connectors, their Z axes are collinear within 0.001, and all
        /// four connectors share one profile shape. connsFI is overwritten with the instance
        /// connectors even when the result is false. Any exception gives false.
        /// </summary>
        public static bool CheckUnionConnectors(ref FamilyInstance familyInstance, MEPCurve mepCurve, ref List<Connector> connsFI)
        {
            try
            {
                List<Connector>  connsMEP = ConnectorUtils.GetConnectors(mepCurve);
                connsFI = ConnectorUtils.GetConnectorsCollinear2(familyInstance);

                if (connsMEP.Count() == 2 && connsFI.Count() == 2)
                {
                    bool isCollinearVectors = VectorUtils.IsCollinearVectors(
                        connsFI[0].CoordinateSystem.BasisZ,
                        connsFI[1].CoordinateSystem.BasisZ,
                        0.001);

                    if (!isCollinearVectors)
                        return false;

                    // The curve's first connector shape is the reference. Both the curve's second
                    // connector and each instance connector must match it.
                    ConnectorProfileType pt = connsMEP[0].Shape;
                    if (pt != connsMEP[1].Shape)
                        return false;
                    foreach (Connector conn in connsFI)
                    {
                        if (conn.Shape != pt)
                            return false;
                    }

                    return true;
                }
            }
            catch(Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Moves the end of a straight location curve that lies at point to toPoint, which must lie
        /// on the curve strictly between its ends, within 0.001. For example, with p0 = (0,0,0), p1
        /// = (10,0,0), point = (10,0,0) and toPoint = (7,0,0), point matches p1, so the new line is
        /// p0→(7,0,0) and the method returns true. If point is at neither end, toPoint is off the
        /// curve or at an end, or anything throws, the method returns false and nothing is changed.
        /// </summary>
        public static bool ShortenElement(Element element, XYZ point, XYZ toPoint)
        {
            try
            {
                Document doc = element.Document;

                LocationCurve locationCurve = LocationUtils.GetLocationCurve(element);

                Curve curve = LocationUtils.GetLocationCurveCurve(element);

                XYZ p0 = CurveUtils.GetEndPoint(curve, 0);
                XYZ p1 = CurveUtils.GetEndPoint(curve, 1);
                XYZ pointProjected = ProjectionUtils.GetPointProjected(curve, toPoint);

                if (pointProjected.DistanceTo(toPoint) < 0.001)
                {
                    if (pointProjected.DistanceTo(p0) > 0.001 && pointProjected.DistanceTo(p1) > 0.001)
                    {
                        Line line = null;
                        // p0 is tested first, so in the degenerate case where point is within
                        // 0.001 of both ends, the p0 end is the one moved.
                        if (p0.DistanceTo(point) < 0.001)
                        {
                            if (pointProjected.DistanceTo(p1) > 0.001)
                            {
                                line = LineUtils.NewLineBound(pointProjected, p1);
                            }
                        }
                        else 
                        if (p1.DistanceTo(point) < 0.001)
                        {
                            if (pointProjected.DistanceTo(p0) > 0.001)
                            {
                                line = LineUtils.NewLineBound(p0, pointProjected);
                            }
                        }
                        if (line != null)
                        {
                            locationCurve.Curve = line;

                            // Regenerating makes the shortened geometry and its connectors current
                            // before true is returned.
                            doc.RegenerateDocument();

                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads all connectors of the instance and applies the two-connector lookup below to them.
        /// It returns null on any exception.
        /// </summary>
        public static List<MEPCurve> GetPipesOnConnectorsOFMepInstanceEnds(FamilyInstance damper)
        {
            try
            {
                var connectors = ConnectorUtils.GetConnectors(damper);
                return GetPipesOnConnectorsOFMepInstanceEnds(damper, connectors);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Finds the curves attached to a two-connector instance, one per side. A side contributes
        /// a curve if its connector touches exactly one element and that element is an MEPCurve. It
        /// also contributes one if the element is a two-connector family instance whose far side
        /// touches exactly one MEPCurve. The result holds zero, one or two curves in connector
        /// order. A connectors list that is null or does not have exactly two items gives an empty
        /// list, while an exception gives null.
        /// </summary>
        public static List<MEPCurve> GetPipesOnConnectorsOFMepInstanceEnds(FamilyInstance damper, List<Connector> connectors)
        {
            try
            {
                List<MEPCurve> pipesMepCurves = new List<MEPCurve>();

                if (connectors != null && connectors.Count == 2)
                {
                    foreach (Connector conn in connectors)
                    {
                        var elementsConnectedOnConnectorOfFi = ConnectorUtils.GetConnectedElements(conn);

                        if (elementsConnectedOnConnectorOfFi != null && elementsConnectedOnConnectorOfFi.Count == 1)
                        {
                            if (elementsConnectedOnConnectorOfFi[0] is MEPCurve)
                            {
                                pipesMepCurves.Add(elementsConnectedOnConnectorOfFi[0] as MEPCurve);
                            }
                            else if (elementsConnectedOnConnectorOfFi[0] is FamilyInstance)
                            {
                                var fiConnectors = ConnectorUtils.GetConnectors(elementsConnectedOnConnectorOfFi[0]);
                                if (fiConnectors != null && fiConnectors.Count == 2)
                                {
                                    // The farthest connector is chosen from the neighbour's
                                    // connectors, and the instance itself is
                                    // excluded from what is found there.
                                    var connFarthest = ConnectorUtils.GetConnectorFarthest(fiConnectors, conn.Origin);
                                    if (connFarthest != null)
                                    {
                                        var elementsConnOnFi = ConnectorUtils.GetConnectedElements(connFarthest, new HashSet<string>() { damper.UniqueId });
                                        if (elementsConnOnFi != null && elementsConnOnFi.Count == 1 && elementsConnOnFi[0] is MEPCurve)
                                        {
                                            pipesMepCurves.Add(elementsConnOnFi[0] as MEPCurve);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return pipesMepCurves;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Connects three placeholders at a shared end with a tee. The collinear pair is placed
        /// first and the branch last in the list given to PlumbingUtils. If no pair is collinear,
        /// the list stays empty, both counts below are zero, and the method returns false. The
        /// shared point is searched at pipe1's start and then at pipe1's end.
        /// </summary>
        public static bool ConnectPipePlaceholdersAtTee(Pipe pipe1, Pipe pipe2, Pipe pipe3)
        {
            try
            {
                List<MEPCurve> sortedPipes = new List<MEPCurve>();
                if (LocationUtils.IsCollinearLocationCurveCurves(pipe1, pipe2))
                {
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe2);
                    sortedPipes.Add(pipe3);
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(pipe1, pipe3))
                {
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe3);
                    sortedPipes.Add(pipe2);
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(pipe2, pipe3))
                {
                    sortedPipes.Add(pipe2);
                    sortedPipes.Add(pipe3);
                    sortedPipes.Add(pipe1);
                }

                Element pipe = pipe1;
                var doc = pipe.Document;
                var curve0 = LocationUtils.GetLocationCurveCurve(pipe) as Line;
                XYZ point0 = CurveUtils.GetEndPoint(curve0, 0);
                // For each sorted pipe, it computes the smaller of the distances from point0 to
                // the pipe's two ends and keeps the pipe if that distance is under 0.001. The
                // chain of anonymous types wraps one layer per Select, six in all, so
                // c.c.c.c.c.c.item unwraps them back to the pipe. The query is lazy and runs when
                // Count() is called.
                var pipesAtPoint0 = sortedPipes.Select(item => new { item, curve = LocationUtils.GetLocationCurveCurve(item) as Line })
                    .Select(c => new { c, p0 = CurveUtils.GetEndPoint(c.curve, 0) })
                    .Select(c => new { c, p1 = CurveUtils.GetEndPoint(c.c.curve, 1) })
                    .Select(c => new { c, dist0 = point0.DistanceTo(c.c.p0) })
                    .Select(c => new { c, dist1 = point0.DistanceTo(c.c.p1) })
                    .Select(c => new { c, dist = (c.c.dist0 <= c.dist1) ? c.c.dist0 : c.dist1 })
                    .Where(c => c.dist < 0.001)
                    .Select(c => c.c.c.c.c.c.item);

                // All three must meet at pipe1's start. For example, with pipe1 (0,0,0)→(5,0,0),
                // pipe2 (5,0,0)→(10,0,0) and branch (5,0,0)→(5,4,0), only pipe1 touches (0,0,0),
                // so the count is 1 and the end point (5,0,0) is tried next, where the count is 3.
                if (pipesAtPoint0.Count() == 3)
                {
                    var connectorsCollinear = ConnectorUtils.GetConnectorsAtPoint(sortedPipes, point0);
                    return PlumbingUtils.ConnectPipePlaceholdersAtTee(
                        doc,
                        connectorsCollinear[0],
                        connectorsCollinear[1],
                        connectorsCollinear[2]);
                }
                else
                {
                    XYZ point1 = CurveUtils.GetEndPoint(curve0, 1);
                    var pipesAtPoint1 = sortedPipes.Select(item => new { item, curve = LocationUtils.GetLocationCurveCurve(item) as Line })
                    .Select(c => new { c, p0 = CurveUtils.GetEndPoint(c.curve, 0) })
                    .Select(c => new { c, p1 = CurveUtils.GetEndPoint(c.c.curve, 1) })
                    .Select(c => new { c, dist0 = point1.DistanceTo(c.c.p0) })
                    .Select(c => new { c, dist1 = point1.DistanceTo(c.c.p1) })
                    .Select(c => new { c, dist = (c.c.dist0 <= c.dist1) ? c.c.dist0 : c.dist1 })
                    .Where(c => c.dist < 0.001)
                    .Select(c => c.c.c.c.c.c.item);
                    if (pipesAtPoint1.Count() == 3)
                    {
                        var connectorsCollinear = ConnectorUtils.GetConnectorsAtPoint(sortedPipes, point1);
                        return PlumbingUtils.ConnectPipePlaceholdersAtTee(
                            doc,
                            connectorsCollinear[0],
                            connectorsCollinear[1],
                            connectorsCollinear[2]);
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Orders the three placeholders with the non-collinear pipe first, followed by the
        /// collinear pair. This order is the reverse of the tee method's. The element ids are then
        /// passed to PlumbingUtils. If no pair is collinear, indexing the empty list throws and the
        /// method returns false.
        /// </summary>
        public static bool ConnectPipePlaceholdersAtCross(Pipe pipe1, Pipe pipe2, Pipe pipe3)
        {
            try
            {
                var doc = pipe1.Document;
                List<MEPCurve> sortedPipes = new List<MEPCurve>();
                if (LocationUtils.IsCollinearLocationCurveCurves(pipe1, pipe2))
                {
                    sortedPipes.Add(pipe3);
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe2);
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(pipe1, pipe3))
                {
                    sortedPipes.Add(pipe2);
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe3);
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(pipe2, pipe3))
                {
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe2);
                    sortedPipes.Add(pipe3);
                }
                return PlumbingUtils.ConnectPipePlaceholdersAtCross(
                    doc,
                    sortedPipes[0].Id,
                    sortedPipes[1].Id,
                    sortedPipes[2].Id);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Passes the two placeholders' ids straight to PlumbingUtils without checking their
        /// geometry. Any exception gives false.
        /// </summary>
        public static bool ConnectPipePlaceholdersAtCross(Pipe pipe1, Pipe pipe2)
        {
            try
            {
                var doc = pipe1.Document;
                return PlumbingUtils.ConnectPipePlaceholdersAtCross(doc, pipe1.Id, pipe2.Id);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Builds a cross from four placeholders. Only pairs that include pipe1 are tested;
        /// sharedPoint receives the shared point, and both pairs' connectors at sharedPoint are passed
        /// with the collinear pair first.
        /// </summary>
        public static bool ConnectPipePlaceholdersAtCross(Pipe pipe1, Pipe pipe2, Pipe pipe3, Pipe pipe4)
        {
            try
            {
                // It is filled by whichever collinearity test succeeds first and is then used to
                // pick the connectors of all four pipes.
                XYZ sharedPoint = null;
                List<MEPCurve> sortedPipes = new List<MEPCurve>();
                List<MEPCurve> sortedPipes1 = new List<MEPCurve>();
                if (LocationUtils.IsCollinearLocationCurveCurves(pipe1, pipe2, ref sharedPoint))
                {
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe2);

                    sortedPipes1.Add(pipe3);
                    sortedPipes1.Add(pipe4);
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(pipe1, pipe3, ref sharedPoint))
                {
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe3);

                    sortedPipes1.Add(pipe2);
                    sortedPipes1.Add(pipe4);
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(pipe1, pipe4, ref sharedPoint))
                {
                    sortedPipes.Add(pipe1);
                    sortedPipes.Add(pipe4);

                    sortedPipes1.Add(pipe2);
                    sortedPipes1.Add(pipe3);
                }

                var connectors = ConnectorUtils.GetConnectorsAtPoint(sortedPipes, sharedPoint);
                var connectors1 = ConnectorUtils.GetConnectorsAtPoint(sortedPipes1, sharedPoint);

                var doc = pipe1.Document;
                // The collinear pair's two connectors go first, followed by the other pair's two.
                // Any exception in the selection or connection gives false.
                return PlumbingUtils.ConnectPipePlaceholdersAtCross(doc, connectors[0], connectors[1], connectors1[0], connectors1[1]);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Creates a placeholder from p1 to p2 that takes p's system type, pipe type and level,
        /// then copies p's nominal diameter onto it. This method has no try/catch, so any failure,
        /// including a failed creation, reaches the caller as an exception.
        /// </summary>
        public static Pipe CreatePlaceHolder(Pipe p, XYZ p1, XYZ p2)
        {
            var typeId = p.PipeType.Id;
            var levelId = p.GetLevel().Id;

            var point0 = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(p), 0);
            var pipePlaceHolder = CreatePlaceHolder(p.Document, MepSystemUtils.GetSystemTypeId(p), typeId, levelId, p1, p2);

            double dia = p.GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
            pipePlaceHolder.SetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, dia);

            return pipePlaceHolder;
        }

        /// <summary>
        /// Takes the system type and pipe type from p, but uses the caller's document and level
        /// rather than p's own.
        /// </summary>
        public static Pipe CreatePlaceHolder(Document document, Pipe p, ElementId levelId, XYZ firstPoint, XYZ secondPoint)
        {
            return CreatePlaceHolder(document, MepSystemUtils.GetSystemTypeId(p), p.PipeType.Id, levelId, firstPoint, secondPoint);
        }

        /// <summary>
        /// Thin wrapper over Pipe.CreatePlaceholder with no error handling, so exceptions propagate
        /// to the caller.
        /// </summary>
        public static Pipe CreatePlaceHolder(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ firstPoint, XYZ secondPoint)
        {
            return Pipe.CreatePlaceholder(document, systemTypeId, pipeTypeId, levelId, firstPoint, secondPoint);
        }

        /// <summary>
        /// Sorts one element into the pipe list or the family instance list. A Pipe is never a
        /// FamilyInstance, so at most one list grows, and other element types are ignored. No
        /// duplicate check is made, and both lists must already exist.
        /// </summary>
        public static void QualifyElement(Element element, ref List<FamilyInstance> fiList, ref List<Pipe> pipeList)
        {
            if (element is Pipe pipe)
            {
                pipeList.Add(pipe);
            }
            if (element is FamilyInstance familyInstance)
            {
                fiList.Add(familyInstance);
            }
        }

        /// <summary>
        /// Prompts the user to pick one element, limited by the filter to the pipe curves category.
        /// It returns the picked Pipe and, through nearestConnector, the connector nearest to the
        /// picked reference. On cancel it returns null and leaves nearestConnector unchanged. Any
        /// exception also gives null.
        /// </summary>
        public static Pipe GetBidirectionalPipe(
        Document document, ref Connector nearestConnector)
        {
            try
            {
                Pipe pipe = null;
                Reference instRef = null;
                bool cancelled = false;

                ElementUtils.SelectionFilter.ElementCategoryFilter elementFilter
                  = new ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves }, false, null);

                string statusPrompt = Localization.GetString("message056");
                cancelled = false;
                instRef = ElementUtils.SelectionUtils.PromptUserToSelectInModelReference(document, ObjectType.Element, elementFilter, statusPrompt, ref cancelled);
                if (cancelled)
                {
                    return null;
                }
                if (instRef != null)
                {
                    pipe = document.GetElement(instRef) as Pipe;
                }

                nearestConnector = ConnectorUtils.GetNearestConnector2ReferenceGlobalPoint(pipe, instRef);
                return pipe;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Does the same as GetBidirectionalPipe, except that the nearest connector is found from
        /// the reference's GlobalPoint. A null reference therefore throws there and ends in a null
        /// result.
        /// </summary>
        public static Pipe GetPipe(
        Document document, ref Connector nearestConnector)
        {
            try
            {
                Pipe pipe = null;
                Reference instRef = null;
                bool cancelled = false;

                ElementUtils.SelectionFilter.ElementCategoryFilter elementFilter
                  = new ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves }, false, null);

                string statusPrompt = Localization.GetString("message056");
                cancelled = false;
                instRef = ElementUtils.SelectionUtils.PromptUserToSelectInModelReference(document, ObjectType.Element, elementFilter, statusPrompt, ref cancelled);
                if (cancelled)
                {
                    return null;
                }
                if (instRef != null)
                {
                    pipe = document.GetElement(instRef) as Pipe;
                }

                nearestConnector = ConnectorUtils.GetConnectorNearest(pipe, instRef.GlobalPoint);
                return pipe;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Resolves the routing preference manager of the curve type and delegates to the overload
        /// below. It returns null when the manager is null or anything throws.
        /// </summary>
        public static Element GetRoutingPreferenceRuleGroupTypeElement(MEPCurveType mepCurveType, RoutingPreferenceRuleGroupType ruleGroupeType)
        {
            try
            {
                var routeManager = mepCurveType.RoutingPreferenceManager;
                if (routeManager != null)
                {
                    return GetRoutingPreferenceRuleGroupTypeElement(mepCurveType.Document, routeManager, ruleGroupeType);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the element for the first rule in the group, in index order, whose part id
        /// resolves to an element. Rules that are null, that throw, or whose id resolves to nothing
        /// are skipped. With no rules, or none that resolve, it returns null.
        /// </summary>
        public static Element GetRoutingPreferenceRuleGroupTypeElement(
            Document doc,
            RoutingPreferenceManager routeManager,
            RoutingPreferenceRuleGroupType ruleGroupeType)
        {
            Element element = null;
            try
            {
                int count = routeManager.GetNumberOfRules(ruleGroupeType);
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            RoutingPreferenceRule rule = routeManager.GetRule(ruleGroupeType, i);
                            if (rule != null)
                            {
                                element = CollectorUtils.GetElement(doc, rule.MEPPartId);
                                if (element != null)
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return element;
        }

        /// <summary>
        /// Lists, as an extension method, the elements attached to the curve through its used
        /// connectors of type Curve; connectors of other types, such as End, are dropped first.
        /// Each record holds the curve's connector and its origin, the connector it is joined to
        /// and that connector's element, and the origin projected onto the curve's location. An
        /// exception returns whatever was collected so far rather than null.
        /// </summary>
        public static List<ConnectorConnectedToElementConnector> GetMepCurvesSideElementsWithInCurveConnectorType(
            this MEPCurve mepCurve)
        {
            List<ConnectorConnectedToElementConnector> connectedSideElements = new List<ConnectorConnectedToElementConnector>();
            try
            {

                var connectorUsed = ConnectorUtils.GetUsedConnectors(mepCurve);
                if (!CollectionUtils.IsNullOrEmptyIList(connectorUsed))
                {
                    connectorUsed.RemoveAll(c => c.ConnectorType != ConnectorType.Curve);
                    if (!CollectionUtils.IsNullOrEmptyIList(connectorUsed))
                    {
                        Curve mepLocationCurveCurve = LocationUtils.GetLocationCurveCurve(mepCurve);
                        foreach (Connector connector in connectorUsed)
                        {
                            Connector childConn = null;
                            var connectedElement = ConnectorUtils.GetConnectedElement(connector, ref childConn);
                            if (connectedElement != null && childConn != null)
                            {
                                XYZ pointProjected = ProjectionUtils.GetPointProjected(mepLocationCurveCurve, connector.Origin);

                                connectedSideElements.Add(new ConnectorConnectedToElementConnector()
                                {
                                    Child = childConn,
                                    ChildElement = connectedElement,

                                    Parent = connector,
                                    Origin = connector.Origin,
                                    OriginOnParentLocation = pointProjected
                                });
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return connectedSideElements;
        }

        /// <summary>
        /// Starting from the fitting connector the caller arrived through, it returns the connector
        /// on the first MEPCurve attached to any other used connector of the fitting. It returns
        /// null when no other used connector leads to an MEPCurve. There is no try/catch, so
        /// exceptions propagate to the caller.
        /// </summary>
        public static Connector FindConnectedMepCurveInTransitionFitting(FamilyInstance fitting, Connector enterinfFittingToConnector)
        {
            Connector connector = null;

            var fittingConnectors = ConnectorUtils.GetUsedConnectors(fitting);
            if (!CollectionUtils.IsNullOrEmptyIList(fittingConnectors))
            {
                // Matching uses the connector Id alone, so the argument must be one of this
                // fitting's own connectors for the right one to be excluded.
                fittingConnectors.RemoveAll(c => c.Id == enterinfFittingToConnector.Id);

                List<Tuple<Connector, Element>> nonCurveConnections = new List<Tuple<Connector, Element>>();
                foreach (Connector c in fittingConnectors)
                {
                    Connector childConn = null;
                    var connectedElement = ConnectorUtils.GetConnectedElement(c, ref childConn);
                    if (childConn != null && connectedElement != null)
                    {
                        if (connectedElement is MEPCurve)
                        {
                            connector = childConn;
                            break;
                        }
                        else
                        {
                            nonCurveConnections.Add(new Tuple<Connector, Element>(childConn, connectedElement));
                        }
                    }
                }
            }

            return connector;
        }

        /// <summary>
        /// When diameterPriority is set and the pipe diameter parameter has a value, that value is
        /// returned as is, even if it is zero. Otherwise the method returns the largest of five
        /// diameter parameters that have values, or null unless that maximum is positive. For
        /// example, with an outer diameter of 0.0885 and a diameter of 0.0833, the result is
        /// 0.0885.
        /// </summary>
        public static double? GetPipeOuterDiameter(Element oElement, bool diameterPriority = false)
        {
            // Starting at double.MinValue lets the first present value win its comparison, even a
            // negative one. The final check then rejects anything not above zero.
            double outerDiameter = double.MinValue;
            if (diameterPriority)
            {
                double? DiaValue = oElement.GetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM) as double?;
                if (DiaValue.HasValue)
                {
                    return DiaValue;
                }
            }

            {
                // The as double? conversion yields null for a missing parameter and for any value
                // not boxed as a double, so such parameters are simply skipped.
                double? Value = oElement.GetParameterValue(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER) as double?;
                if ((Value.HasValue) && (Value > outerDiameter))
                {
                    outerDiameter = (double)Value;
                }
            }

            {
                double? Value = oElement.GetParameterValue(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM) as double?;
                if ((Value.HasValue) && (Value > outerDiameter))
                {
                    outerDiameter = (double)Value;
                }
            }
            {
                double? Value = oElement.GetParameterValue(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM) as double?;
                if ((Value.HasValue) && (Value > outerDiameter))
                {
                    outerDiameter = (double)Value;
                }
            }
            {
                double? Value = oElement.GetParameterValue(BuiltInParameter.RBS_REFERENCE_DIAMETER_PARAM) as double?;
                if ((Value.HasValue) && (Value > outerDiameter))
                {
                    outerDiameter = (double)Value;
                }
            }
            {
                double? Value = oElement.GetParameterValue(BuiltInParameter.RBS_PIPE_OUTER_DIAM_PARAM) as double?;
                if ((Value.HasValue) && (Value > outerDiameter))
                {
                    outerDiameter = (double)Value;
                }
            }
            if (outerDiameter > 0)
            {
                return outerDiameter;
            }
            return null;
        }

        /// <summary>
        /// Takes the larger of the two inner diameter parameters that have double values. It
        /// returns null when neither is present or the larger one is not positive.
        /// </summary>
        public static double? GetPipeInnerDiameter(Element oElement)
        {
            double innerDiameter = double.MinValue;

            {
                double? Value = oElement.GetParameterValue(BuiltInParameter.RBS_PIPE_INNER_DIAMETER) as double?;
                if ((Value.HasValue) && (Value > innerDiameter))
                {
                    innerDiameter = (double)Value;
                }
            }
            {
                double? Value = oElement.GetParameterValue(BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM) as double?;
                if ((Value.HasValue) && (Value > innerDiameter))
                {
                    innerDiameter = (double)Value;
                }
            }
            if (innerDiameter > 0)
            {
                return innerDiameter;
            }
            return null;
        }

        /// <summary>
        /// Unlike the diameter readers, this method has no null case and returns whatever double
        /// the not-nullable helper gives for the reference insulation thickness.
        /// </summary>
        public static double GetInsullationThickness(Element element)
        {
            return element.GetParameterValueAsDoubleNotNullable(BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS);
        }
    }

}
