/*
 * Relates doors, windows, openings and other family instances stored in DataTables to the walls
 * and boundary segments of a Revit room. The two SetDistance2HostedObject overloads filter an
 * instance table by host wall, measure each instance's distance to a boundary arc or line, and
 * append a row to a hosted-objects table with a Qualified flag. The width-and-height methods clip
 * an opening's vertical span to the wall, the room and an optional cap, and measure its width
 * along the wall axis held in a DataRow. Other helpers project a boundary segment onto a wall,
 * collect curtain walls and assemble a NotHosted table.
 */
using System;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SystemOpeningUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    public partial class RoomWalls
    {
        /// <summary>
        /// Appends one row to dtHostedObjects for every instance in dtFamilyInstances hosted by
        /// oWall, measured against the boundary arc oArc. The row's HostId is jointToWall's id when
        /// one is given, yet HostElement is always oWall. Qualified is written only when a test
        /// passes; otherwise it keeps the column's default. The instance table needs Id,
        /// ElementObject, HostId and LocationPointX/Y/Z columns, and the target table needs Type,
        /// agaId, HostId, HostElement, HostedId, HostedElement, Qualified and Distance2Host.
        /// </summary>
        public static void SetDistance2HostedObject(UIApplication uiApp, DataTable dtHostedObjects,
                                                                             DataTable dtFamilyInstances,
                                                                             Arc oArc,
                                                                             Wall oWall,
                                                                             Room oRoom,
                                                                             int agaId,
                                                                             Wall jointToWall = null
                                                                             )
        {
            // RowFilter is set on the table's shared DefaultView and is not reset afterwards, so
            // later readers of dtFamilyInstances.DefaultView see only this wall's instances until
            // someone clears it.
            DataView dvFamilyInstances = dtFamilyInstances.DefaultView;
            dvFamilyInstances.RowFilter = "HostId=" + oWall.Id.IntegerValue.ToString();

            foreach (DataRowView drvFamilyInstance in dvFamilyInstances)
            {
                // Coordinates go through ToString and double.Parse, so the columns may hold any
                // value whose text parses as a number; a DBNull cell gives an empty string and
                // double.Parse throws, which ends the loop with the rows added so far kept.
                XYZ point = new XYZ(double.Parse(drvFamilyInstance.Row["LocationPointX"].ToString()),
                                    double.Parse(drvFamilyInstance.Row["LocationPointY"].ToString()),
                                    double.Parse(drvFamilyInstance.Row["LocationPointZ"].ToString()));
                // Curve.Distance is the shortest 3D distance to the arc, so an instance well above
                // the boundary's elevation fails the first width test even when it sits on the
                // wall in plan.
                double distance = oArc.Distance(point);
                DataRow dr = dtHostedObjects.NewRow();
                dr["Type"] = dtFamilyInstances.TableName;
                dr["agaId"] = agaId;
                dr["HostId"] = jointToWall != null ? jointToWall.Id.IntegerValue : oWall.Id.IntegerValue;
                dr["HostElement"] = oWall;
                dr["HostedId"] = drvFamilyInstance.Row["Id"];
                dr["HostedElement"] = drvFamilyInstance.Row["ElementObject"];
                // First test: the raw 3D distance is below the wall thickness. Second test, tried
                // only if the first fails: the instance's Z lies from the arc start's Z up to 0.01
                // below that Z plus the room's unbounded height, and its distance once dropped to
                // that elevation is below the thickness. Example: width 0.5, instance 3 above the
                // boundary and 0.2 off it in plan, room height 9: 3D distance about 3.01 fails, Z
                // passes, flattened distance 0.2 passes.
                if (oWall.Width > distance)
                    dr["Qualified"] = true;
                else
                    if (point.Z >= oArc.GetEndPoint(0).Z && point.Z <= oArc.GetEndPoint(0).Z + oRoom.UnboundedHeight - 0.01)
                {
                    // Only X and Y are kept, so the distance is measured at the arc start's
                    // elevation; when this branch runs, this flattened value replaces the 3D one
                    // stored in Distance2Host.
                    XYZ newPoint = new XYZ(point.X, point.Y, oArc.GetEndPoint(0).Z); ;
                    distance = oArc.Distance(newPoint);
                    if (oWall.Width > distance)
                    {
                        dr["Qualified"] = true;
                        // The snapped position is written only on this second path and only when
                        // all three QualifiedX/Y/Z columns exist; a row qualified by the first
                        // test gets no snapped point.
                        if (dtHostedObjects.Columns.Contains("QualifiedX") && dtHostedObjects.Columns.Contains("QualifiedY") && dtHostedObjects.Columns.Contains("QualifiedZ"))
                        {
                            // Project takes the original point with its own Z, not newPoint, and
                            // returns the nearest point on the arc, so QualifiedZ comes from the
                            // arc rather than from the instance.
                            IntersectionResult intRes = oArc.Project(point);
                            if (intRes != null)
                            {
                                XYZ p = intRes.XYZPoint;
                                dr["QualifiedX"] = p.X;
                                dr["QualifiedY"] = p.Y;
                                dr["QualifiedZ"] = p.Z;
                            }
                        }
                    }
                }
                // Distance2Host is written for every instance, qualified or not, so near misses
                // stay in the table with their distances.
                dr["Distance2Host"] = distance;
                dtHostedObjects.Rows.Add(dr);
            }
        }
        /// <summary>
        /// Returns the part of room boundary segment oLine that faces the wall described by dr,
        /// projected onto that wall's centre line at height calculatingPointZ, or null. It proceeds
        /// only when oWallHosted's bounding box spans calculatingPointZ; dr must hold LineStartX/Y
        /// and LineEndX/Y as doubles. maxEndDistance, the wall width plus WallWidthAddition, is the
        /// furthest a room endpoint may lie from the centre line. The ref parameters are only read
        /// here.
        /// </summary>
        public static Line GetHostedObjectLine(ref Element oWallHosted, ref Wall oWallMain, ref Room room, Line oLine, ref DataRow dr, double calculatingPointZ, double WallWidthAddition = 0)
        {
            if (oWallHosted.get_BoundingBox(null) != null)
            {
                // The 0.001 slack widens the box slightly so a calculatingPointZ lying exactly on
                // its bottom or top face still passes.
                if (oWallHosted.get_BoundingBox(null).Min.Z - 0.001 < calculatingPointZ && oWallHosted.get_BoundingBox(null).Max.Z + 0.001 > calculatingPointZ)
                {
                    double maxEndDistance = oWallMain.Width + WallWidthAddition;
                    // The wall centre and the room segment are both flattened to
                    // calculatingPointZ, so every projection and distance below is measured in
                    // plan.
                    XYZ wallStart = new XYZ((double)dr["LineStartX"], (double)dr["LineStartY"], calculatingPointZ);
                    XYZ wallEnd = new XYZ((double)dr["LineEndX"], (double)dr["LineEndY"], calculatingPointZ);
                    var wallCenter = LineUtils.NewLineBound(wallStart, wallEnd);
                    XYZ roomStart = new XYZ(oLine.GetEndPoint(0).X, oLine.GetEndPoint(0).Y, calculatingPointZ);
                    XYZ roomEnd = new XYZ(oLine.GetEndPoint(1).X, oLine.GetEndPoint(1).Y, calculatingPointZ);
                    var roomStartProjected = ProjectionUtils.GetPointProjected(wallCenter, roomStart);
                    var roomEndProjected = ProjectionUtils.GetPointProjected(wallCenter, roomEnd);
                    //Если нормали пуктов комнаты к основной стене равны , то - return null
                    if (Math.Abs(roomStartProjected.DistanceTo(roomEndProjected)) < 0.001)
                    {
                        // A segment running straight away from the wall projects both ends onto
                        // one point and so covers no length of the wall.
                        return null;
                    }
                    XYZ notHostedObjectToWallProjectedStart = null;
                    XYZ notHostedObjectToWallProjectedEnd = null;
                    // An endpoint counts as near when it lies within maxEndDistance of its foot on
                    // the centre line; one near endpoint is enough for the projected segment to be
                    // returned.
                    if (roomStart.DistanceTo(roomStartProjected) < maxEndDistance)
                    {
                        notHostedObjectToWallProjectedStart = roomStartProjected;
                    }
                    if (roomEnd.DistanceTo(roomEndProjected) < maxEndDistance)
                    {
                        notHostedObjectToWallProjectedEnd = roomEndProjected;
                    }
                    if (notHostedObjectToWallProjectedStart != null || notHostedObjectToWallProjectedEnd != null)
                    {
                        Line projectedLine = null;
                        // Both projected ends are measured from wallStart so the result runs in
                        // the wall's own direction whichever way the room segment was drawn.
                        // Example: wall from (0,0) to (10,0), width 0.5, room segment from (8,0.2)
                        // to (2,0.2): the ends project 8 and 2 from wallStart, so the line goes
                        // from (2,0) to (8,0).
                        double distStart = wallStart.DistanceTo(roomStartProjected);
                        double distEnd = wallStart.DistanceTo(roomEndProjected);
                        if (distStart < distEnd)
                            projectedLine = LineUtils.NewLineBound(roomStartProjected, roomEndProjected);
                        else
                            projectedLine = LineUtils.NewLineBound(roomEndProjected, roomStartProjected);
                        return projectedLine;
                    }
                    // Reached only when neither endpoint is near, since the branch above returns
                    // otherwise. The wall-projected points are dropped back onto the room line,
                    // and the separation of each pair, not the endpoints' own distances, must be
                    // below maxEndDistance for a line to be returned.
                    if (notHostedObjectToWallProjectedStart == null && notHostedObjectToWallProjectedEnd == null)
                    {
                        Line roomLine = LineUtils.NewLineBound(roomStart, roomEnd);
                        var roomStartLineProjected = ProjectionUtils.GetPointProjected(roomLine, roomStartProjected);
                        var roomEndLineProjected = ProjectionUtils.GetPointProjected(roomLine, roomEndProjected);
                        var roomStartLineProjectedDistance2Projected = roomStartLineProjected.DistanceTo(roomStartProjected);
                        var roomEndLineProjectedDistance2Projected = roomEndLineProjected.DistanceTo(roomEndProjected);
                        if (roomStartLineProjectedDistance2Projected < maxEndDistance && roomEndLineProjectedDistance2Projected < maxEndDistance)
                        {
                            // Both back-projected points are measured from roomStart; when they
                            // are equally far the line joins the two wall-projected points,
                            // otherwise it runs from the back-projected end point to the
                            // wall-projected start point.
                            var distStart0 = roomStart.DistanceTo(roomStartLineProjected);
                            var distEnd0 = roomStart.DistanceTo(roomEndLineProjected);
                            Line newWallCenter = null;
                            if (Math.Abs(distStart0 - distEnd0) < 0.001)//Перепутаны начало и конец
                                newWallCenter = LineUtils.NewLineBound(roomStartProjected, roomEndProjected);
                            else
                                newWallCenter = LineUtils.NewLineBound(roomEndLineProjected, roomStartProjected);
                            return newWallCenter;
                        }
                    }
                }
            }
            // null covers every rejected case: no bounding box, a Z outside it, or a failed
            // distance test in the last branch.
            return null;
        }
        /// <summary>
        /// Computes how much of a family instance's opening lies in both the wall and the room,
        /// writing the results into Width and Height. Height is the overlap of the instance's
        /// vertical span with the wall's, clipped to the room and capped at the absolute Z
        /// HeightMax when set; Width is the instance width measured along the wall axis in dr, or 0
        /// when the instance does not sit in that wall. With oFamilyInstance null, Height covers
        /// the wall within the room and Width becomes 0.
        /// </summary>
        public static void GetWidthAndHeightInWall(Wall oWall, FamilyInstance oFamilyInstance, Room oRoom, ref double Width, ref double Height, DataRow dr, ref double? HeightMax, double WallWidthAddition = 0)
        {
            // Any exception is swallowed, leaving Width and Height at whatever values they held
            // when it was thrown, including those already written by BeamUtils.GetWidthAndHeight.
            try
            {
                double calculatingHeightMin = 0.0;
                double calculatingHeightMax = 0.0;

                //Стена - СТАРТ
                double wallBaseOffsetMilimeters = (double)ParameterUtilsAc.GetParameterValue(oWall, BuiltInParameter.WALL_BASE_OFFSET);
                double wallHeightMilimeters = (double)ParameterUtilsAc.GetParameterValue(oWall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);
                // The wall span runs from its level's elevation plus the base offset, up by the
                // user height parameter.
                double wallStartZ = LevelUtils.Level(oWall).Elevation + wallBaseOffsetMilimeters;
                double wallEndZ = wallStartZ + wallHeightMilimeters;
                //Стена - ФИНИШ

                //Комната - СТАРТ
                LocationPoint oPoint = oRoom.Location as LocationPoint;
                // The room span starts at the room's location point Z and extends by
                // UnboundedHeight; a room whose Location is not a LocationPoint leaves oPoint null
                // and the outer catch ends the method.
                double roomBaseZ = (double)oPoint.Point.Z;
                double roomEndZ = roomBaseZ + (double)oRoom.UnboundedHeight;
                //Комната - ФИНИШ

                //Высота отверстия - СТАРТ
                if (oFamilyInstance != null)
                {
                    // GetWidthAndHeight fills the nominal Width and Height; this Height only sets
                    // the top of the instance span and is overwritten below.
                    BeamUtils.GetWidthAndHeight(oFamilyInstance, ref Width, ref Height);

                    LocationPoint locationPoint = oFamilyInstance.Location as LocationPoint;
                    double openingZmin = locationPoint.Point.Z;
                    double openingZmax = openingZmin + Height;
                    // These two comparisons take the overlap of the wall span and the instance
                    // span. Example: wall from 0 to 10, instance from 7 with height 3: bottom 7,
                    // top the lower of 10 and 10, so 10.
                    if (wallStartZ >= openingZmin)
                        calculatingHeightMin = wallStartZ;
                    else
                        calculatingHeightMin = openingZmin;
                    if (wallEndZ >= openingZmax)
                        calculatingHeightMax = openingZmax;
                    else
                        calculatingHeightMax = wallEndZ;
                }
                else //Если опенинг не назначен, то считать объект в стене по высоте полностью стены 
                {
                    calculatingHeightMin = wallStartZ;
                    calculatingHeightMax = wallEndZ;
                }
                //Высота отверстия - ФИНИШ

                //Корректировка высоты заполняемого отверстия, если оно выходит за пределы помещения(комнаты)
                //Не меняется высота окна, если оно существует в стене, что бы не допустить ошибки вычисления высоты
                if (calculatingHeightMin <= roomBaseZ)
                    calculatingHeightMin = roomBaseZ;
                if (calculatingHeightMax >= roomEndZ)
                    calculatingHeightMax = roomEndZ;
                //Корректировка высоты END

                //Метод расчета окон в стене, высота окна не более заданной сверху величиной HeightMax
                if (HeightMax != null)
                    if (calculatingHeightMax >= HeightMax)
                        calculatingHeightMax = (double)HeightMax;

                // Continuing the example with a room from 0 to 9, the top clips to 9 and Height is
                // 2; a HeightMax of 8.5 would cap it to 1.5. Spans that do not overlap give a
                // negative difference, raised to 0 at the end.
                Height = calculatingHeightMax - calculatingHeightMin;
                Curve curveWall = LocationUtils.GetLocationCurveCurve(oWall);
                // Straight walls are handled here and arc walls below; with no instance or no
                // location curve the final else sets Width to 0.
                if (oFamilyInstance != null & curveWall != null && !(curveWall is Arc))//Расчет отверстия к оси стены
                {
                    XYZ newPoint = LocationUtils.GetLocationPointPoint(oFamilyInstance);
                    // With no location point on the instance, Width keeps the nominal value from
                    // GetWidthAndHeight.
                    if (newPoint != null)
                    {
                        XYZ openingNewPoint = new XYZ(newPoint.X, newPoint.Y, (double)dr["LineStartZ"]);
                        XYZ start = new XYZ((double)dr["LineStartX"], (double)dr["LineStartY"], (double)dr["LineStartZ"]);
                        XYZ end = new XYZ((double)dr["LineEndX"], (double)dr["LineEndY"], (double)dr["LineEndZ"]);
                        // The wall axis comes from dr, not from the wall's own curve. The instance
                        // counts only when its FacingOrientation is square to that axis within
                        // 0.001 radians, so it faces through the wall; one facing along the wall
                        // gets Width 0.
                        XYZ wallProtrusesNewOrientation = (end - start).Normalize();
                        //Сравнение ориентации отверстия по отношению к ориентации стены, чтобы определить параметр ширины
                        if ((Math.Abs(Math.PI / 2.0 - wallProtrusesNewOrientation.AngleTo(oFamilyInstance.FacingOrientation)) < 0.001))
                        {
                            Line wallLineBounded = LineUtils.NewLineBound(start, end);
                            Line wallCenterLine = LineUtils.NewLineUnbound(start, wallProtrusesNewOrientation);
                            XYZ openingNewPointProjected = ProjectionUtils.GetPointProjected(wallCenterLine, openingNewPoint);
                            // The instance point, dropped to the line start's Z, must lie within
                            // the wall width plus WallWidthAddition of the unbounded centre line.
                            if (openingNewPointProjected.DistanceTo(openingNewPoint) <= oWall.Width + WallWidthAddition)
                            {
                                // The nominal width is laid out half each way along the axis from
                                // the foot point, and both ends are projected onto the bounded
                                // wall line; their separation becomes Width. Example: a foot 4
                                // along the axis with nominal width 1 gives ends at 3.5 and 4.5
                                // before projection.
                                XYZ openingNewPointProjectedStart = openingNewPointProjected + wallProtrusesNewOrientation * Width / 2;
                                XYZ openingNewPointProjectedEnd = openingNewPointProjected + wallProtrusesNewOrientation * Width / 2 * -1;
                                XYZ wallLineBoundedProjectionStart = ProjectionUtils.GetPointProjected(wallLineBounded, openingNewPointProjectedStart);
                                XYZ wallLineBoundedProjectionEnd = ProjectionUtils.GetPointProjected(wallLineBounded, openingNewPointProjectedEnd);
                                Width = wallLineBoundedProjectionStart.DistanceTo(wallLineBoundedProjectionEnd);
                            }
                            else
                                Width = 0;
                        }
                        else
                            Width = 0;
                    }
                }
                else if (oFamilyInstance != null & curveWall != null && curveWall is Arc)
                {
                    //Если стена овалом
                    XYZ newPoint = LocationUtils.GetLocationPointPoint(oFamilyInstance);
                    if (newPoint != null)
                    {
                        // The arc is rebuilt through its two end points and its
                        // normalized-parameter midpoint, the midpoint dropped to LineStartZ,
                        // before projecting; only the distance test runs, and on success Width
                        // keeps its nominal value because no along-wall measurement is made.
                        Arc curve = (Arc)curveWall;
                        XYZ openingNewPointProjectedStart = new XYZ(newPoint.X, newPoint.Y, (double)dr["LineStartZ"]);
                        if (openingNewPointProjectedStart != null && curve != null)
                        {
                            try
                            {
                                XYZ openingNewPointProjectedEndCentr = new XYZ(curve.Evaluate(0.5, true).X, curve.Evaluate(0.5, true).Y, (double)dr["LineStartZ"]);
                                curve = CurveUtils.NewArc(curve.Evaluate(0.0, true), curve.Evaluate(1.0, true), openingNewPointProjectedEndCentr);
                                if (openingNewPointProjectedStart != null && curve != null)
                                {
                                    var intResult = curve.Project(openingNewPointProjectedStart);

                                    if (intResult != null && intResult.XYZPoint != null && intResult.XYZPoint.DistanceTo(openingNewPointProjectedStart) <= oWall.Width + WallWidthAddition)
                                    {

                                    }
                                    else
                                        Width = 0;
                                }
                            }
                            catch
                            {
                                // A failure while rebuilding or projecting the arc sets Width to 0
                                // here instead of reaching the outer catch.
                                Width = 0;
                            }
                        }
                        else
                            Width = 0;

                    }
                    else
                        Width = 0;


                }
                else
                {
                    Width = 0;
                }

                // Negative results, such as an instance span wholly above the room, are floored to
                // 0 so callers never receive a negative size.
                if (Height <= 0)
                    Height = 0;
                if (Width <= 0)
                    Width = 0;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Applies the height and width rules of GetWidthAndHeightInWall to a rectangular Opening
        /// element. Its position is the midpoint of BoundaryRect[0] and BoundaryRect[1], both taken
        /// at BoundaryRect[0]'s Z, and that Z is also the bottom of its vertical span. Unlike the
        /// family-instance variant there is no orientation check: on a straight wall only the
        /// distance to the centre line decides.
        /// </summary>
        public static void GetRectOpeningWidthAndHeightInWall(Wall oWall, Opening opening, Room oRoom, ref double Width, ref double Height, DataRow dr, ref double? HeightMax, double WallWidthAddition = 0)
        {
            try
            {
                double calculatingHeightMin = 0.0;
                double calculatingHeightMax = 0.0;

                //Стена - СТАРТ
                double wallBaseOffsetMilimeters = (double)ParameterUtilsAc.GetParameterValue(oWall, BuiltInParameter.WALL_BASE_OFFSET);
                double wallHeightMilimeters = (double)ParameterUtilsAc.GetParameterValue(oWall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);
                double wallStartZ = LevelUtils.Level(oWall).Elevation + wallBaseOffsetMilimeters;
                double wallEndZ = wallStartZ + wallHeightMilimeters;
                //Стена - ФИНИШ

                //Комната - СТАРТ
                LocationPoint oPoint = oRoom.Location as LocationPoint;
                double roomBaseZ = (double)oPoint.Point.Z;
                double roomEndZ = roomBaseZ + (double)oRoom.UnboundedHeight;
                //Комната - ФИНИШ

                XYZ openingPoint = null;
                //Высота отверстия - СТАРТ
                if (opening != null)
                {
                    XYZ point = opening.BoundaryRect[0];
                    XYZ point1 = new XYZ(opening.BoundaryRect[1].X, opening.BoundaryRect[1].Y, opening.BoundaryRect[0].Z);
                    // Replacing point1's Z puts the midpoint at BoundaryRect[0].Z, so openingZmin
                    // is that corner's Z rather than an average of the two.
                    openingPoint = PointUtils.GetMiddlePoint(point, point1);
                    // SystemOpeningUtilities fills the nominal Width and Height; Height sets the
                    // top of the span at openingZmin plus Height.
                    SystemOpeningUtilities.GetWidthAndHeight(opening, ref Width, ref Height);

                    double openingZmin = (double)openingPoint.Z;
                    double openingZmax = openingZmin + Height;
                    //Минимальный уровень для расчета отверстий в стене
                    if (wallStartZ >= openingZmin)
                        calculatingHeightMin = wallStartZ;
                    else
                        calculatingHeightMin = openingZmin;
                    //Максимальный уровень для расчета отверстий в стене
                    if (wallEndZ >= openingZmax)
                        calculatingHeightMax = openingZmax;
                    else
                        calculatingHeightMax = wallEndZ;
                }
                else //Если опенинг не назначен, то считать объект в стене по высоте полностью стены 
                {
                    calculatingHeightMin = wallStartZ;
                    calculatingHeightMax = wallEndZ;
                }
                //Высота отверстия - ФИНИШ

                //Корректировка высоты заполняемого отверстия, если оно выходит за пределы помещения(комнаты)
                //Не меняется высота окна, если оно существует в стене, что бы не допустить ошибки вычисления высоты
                if (calculatingHeightMin <= roomBaseZ)
                    calculatingHeightMin = roomBaseZ;
                if (calculatingHeightMax >= roomEndZ)
                    calculatingHeightMax = roomEndZ;
                //Корректировка высоты END

                //Метод расчета окон в стене, высота окна не более заданной сверху величиной HeightMax
                if (HeightMax != null)
                    if (calculatingHeightMax >= HeightMax)
                        calculatingHeightMax = (double)HeightMax;

                // Same overlap, room clipping and HeightMax cap as the family-instance variant,
                // floored to 0 at the end.
                Height = calculatingHeightMax - calculatingHeightMin;
                Curve curveWall = LocationUtils.GetLocationCurveCurve(oWall);
                if (opening != null & curveWall != null && !(curveWall is Arc))//Расчет отверстия к оси стены
                {
                    XYZ newPoint = openingPoint;
                    if (newPoint != null)
                    {
                        XYZ openingNewPoint = new XYZ(newPoint.X, newPoint.Y, (double)dr["LineStartZ"]);
                        XYZ start = new XYZ((double)dr["LineStartX"], (double)dr["LineStartY"], (double)dr["LineStartZ"]);
                        XYZ end = new XYZ((double)dr["LineEndX"], (double)dr["LineEndY"], (double)dr["LineEndZ"]);
                        XYZ wallProtrusesNewOrientation = (end - start).Normalize();
                        Line wallLineBounded = LineUtils.NewLineBound(start, end);
                        Line wallCenterLine = LineUtils.NewLineUnbound(start, wallProtrusesNewOrientation);
                        XYZ openingNewPointProjected = ProjectionUtils.GetPointProjected(wallCenterLine, openingNewPoint);
                        // Within reach, the nominal width is centred on the foot point and both
                        // ends are projected onto the bounded wall line to give Width; beyond
                        // reach Width is 0.
                        if (openingNewPointProjected.DistanceTo(openingNewPoint) <= oWall.Width + WallWidthAddition)
                        {
                            XYZ openingNewPointProjectedStart = openingNewPointProjected + wallProtrusesNewOrientation * Width / 2;
                            XYZ openingNewPointProjectedEnd = openingNewPointProjected + wallProtrusesNewOrientation * Width / 2 * -1;
                            XYZ wallLineBoundedProjectionStart = ProjectionUtils.GetPointProjected(wallLineBounded, openingNewPointProjectedStart);
                            XYZ wallLineBoundedProjectionEnd = ProjectionUtils.GetPointProjected(wallLineBounded, openingNewPointProjectedEnd);
                            Width = wallLineBoundedProjectionStart.DistanceTo(wallLineBoundedProjectionEnd);
                        }
                        else
                            Width = 0;


                    }

                }
                else if (opening != null & curveWall != null && curveWall is Arc)
                {
                    //Если стена овалом
                    XYZ newPoint = openingPoint;
                    if (newPoint != null)
                    {
                        Arc curve = (Arc)curveWall;
                        XYZ openingNewPointProjectedStart = new XYZ(newPoint.X, newPoint.Y, (double)dr["LineStartZ"]);
                        if (openingNewPointProjectedStart != null && curve != null)
                        {
                            try
                            {
                                XYZ openingNewPointProjectedEndCentr = new XYZ(curve.Evaluate(0.5, true).X, curve.Evaluate(0.5, true).Y, (double)dr["LineStartZ"]);
                                // As in the family-instance variant, the arc is rebuilt through
                                // its ends and midpoint, and only the distance test decides
                                // whether the nominal Width stays or becomes 0.
                                curve = CurveUtils.NewArc(curve.Evaluate(0.0, true), curve.Evaluate(1.0, true), openingNewPointProjectedEndCentr);
                                if (openingNewPointProjectedStart != null && curve != null)
                                {
                                    var intResult = curve.Project(openingNewPointProjectedStart);

                                    if (intResult != null && intResult.XYZPoint != null && intResult.XYZPoint.DistanceTo(openingNewPointProjectedStart) <= oWall.Width + WallWidthAddition)
                                    {

                                    }
                                    else
                                        Width = 0;
                                }
                            }
                            catch
                            {
                                Width = 0;
                            }
                        }
                        else
                            Width = 0;



                    }
                    else
                        Width = 0;


                }
                else
                {
                    Width = 0;
                }

                // Negative sizes are floored to 0, as in the family-instance variant.
                if (Height <= 0)
                    Height = 0;
                if (Width <= 0)
                    Width = 0;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Appends a row for each curtain wall in the active document, or in linkedDocument when
        /// one is given. Each row gets Id and ElementObject and, when the table has a column named
        /// Location, the midpoint of the wall's location line in LocationPointX/Y/Z.
        /// </summary>
        public static void GetCurtainWalls(UIApplication oApplication, DataTable oDataTable, Document linkedDocument = null)
        {
            ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_Walls);
            var enumerator = linkedDocument == null ? new FilteredElementCollector(oApplication.ActiveUIDocument.Document).WherePasses(filter).GetEnumerator() : new FilteredElementCollector(linkedDocument).WherePasses(filter).GetEnumerator();

            while (enumerator.MoveNext())
            {
                try
                {
                    // Elements of the walls category that are not Wall objects are skipped.
                    if (enumerator.Current is Wall)
                    {
                        Wall wall = enumerator.Current as Wall;
                        if (wall.WallType.Kind == WallKind.Curtain)
                        {
                            DataRow dr = oDataTable.NewRow();
                            dr["Id"] = wall.Id.IntegerValue;
                            dr["ElementObject"] = wall;
                            if (dr.Table.Columns.Contains("Location"))
                            {
                                // The midpoint needs a straight location line: for an arc wall l
                                // is null, the access throws, the catch skips the wall, and no row
                                // is added since Rows.Add is never reached. A wall from (0,0,0) to
                                // (6,2,0) gives (3,1,0).
                                var c = wall.Location as LocationCurve;
                                var l = c.Curve as Line;
                                var p = (l.GetEndPoint(0) + l.GetEndPoint(1)) / 2;
                                dr["LocationPointX"] = p.X;
                                dr["LocationPointY"] = p.Y;
                                dr["LocationPointZ"] = p.Z;
                            }
                            oDataTable.Rows.Add(dr);
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        /// <summary>
        /// Builds a NotHosted table, fills it from the Doors, Windows and GenericModels tables of
        /// dsCalculation in that order through CalculateNotHostedHolesData, and adds it to the data
        /// set. All three source tables must exist, and the data set must not already hold a table
        /// named NotHosted, because DataTableCollection.Add throws on a duplicate name.
        /// </summary>
        public static void SetNotHostedHolesData(UIApplication uiApp, ref DataSet dsCalculation)
        {
            // Each row links a room, a family instance and the instance's host, with a
            // FaceOriented flag and an X, Y, Z point.
            DataTable dtNH = new DataTable("NotHosted");
            dtNH.Columns.Add("RoomId", typeof(int));
            dtNH.Columns.Add("RoomElement", typeof(Element));
            dtNH.Columns.Add("FamilyInstanceId", typeof(int));
            dtNH.Columns.Add("FamilyInstanceElement", typeof(Element));
            dtNH.Columns.Add("FamilyInstanceHostId", typeof(int));
            dtNH.Columns.Add("FamilyInstanceHostElement", typeof(Element));
            dtNH.Columns.Add("FaceOriented", typeof(bool));
            dtNH.Columns.Add("X", typeof(double));
            dtNH.Columns.Add("Y", typeof(double));
            dtNH.Columns.Add("Z", typeof(double));
            // Clearing each default-view RowFilter removes any filter left there, such as the
            // HostId filter SetDistance2HostedObject sets on the instance table it receives,
            // before the tables are passed on.
            dsCalculation.Tables["Doors"].DefaultView.RowFilter = "";
            dsCalculation.Tables["Windows"].DefaultView.RowFilter = "";
            dsCalculation.Tables["GenericModels"].DefaultView.RowFilter = "";
            DataTable dtDoors = dsCalculation.Tables["Doors"];
            DataTable dtWindows = dsCalculation.Tables["Windows"];
            DataTable dtGenericModels = dsCalculation.Tables["GenericModels"];
            CalculateNotHostedHolesData(uiApp, ref dtDoors, ref dtNH);
            CalculateNotHostedHolesData(uiApp, ref dtWindows, ref dtNH);
            CalculateNotHostedHolesData(uiApp, ref dtGenericModels, ref dtNH);
            dsCalculation.Tables.Add(dtNH);
        }
        /// <summary>
        /// Line counterpart of the arc overload with the same columns and tests, except that any
        /// Opening element qualifies whatever its distance, and the location columns are unboxed
        /// directly, so they must hold doubles or the cast throws.
        /// </summary>
        public static void SetDistance2HostedObject(UIApplication uiApp, DataTable dtHostedObjects,
                                                                             DataTable dtFamilyInstances,
                                                                             Line oLine,
                                                                             Wall oWall,
                                                                             Room oRoom,
                                                                             int agaId,
                                                                             Wall jointToWall = null
                                                                             )
        {
            DataView dvFamilyInstances = dtFamilyInstances.DefaultView;
            dvFamilyInstances.RowFilter = "HostId=" + oWall.Id.IntegerValue.ToString();

            foreach (DataRowView drvFamilyInstance in dvFamilyInstances)
            {
                XYZ point = new XYZ((double)drvFamilyInstance.Row["LocationPointX"],
                                    (double)drvFamilyInstance.Row["LocationPointY"],
                                    (double)drvFamilyInstance.Row["LocationPointZ"]);
                // Line.Distance gives the shortest distance to the bound segment, so an instance
                // beyond either end is measured to that end.
                double distance = oLine.Distance(point);
                DataRow dr = dtHostedObjects.NewRow();
                dr["Type"] = dtFamilyInstances.TableName;
                dr["agaId"] = agaId;
                dr["HostId"] = jointToWall != null ? jointToWall.Id.IntegerValue : oWall.Id.IntegerValue;
                dr["HostElement"] = oWall;
                dr["HostedId"] = drvFamilyInstance.Row["Id"];
                Element dtHostedElement = drvFamilyInstance.Row["ElementObject"] as Element;
                dr["HostedElement"] = drvFamilyInstance.Row["ElementObject"];
                // Openings qualify on this first test; their Distance2Host keeps the 3D distance
                // and they get no QualifiedX/Y/Z.
                if (oWall.Width > distance || dtHostedElement is Opening)
                    dr["Qualified"] = true;
                else
                    if (point.Z >= oLine.GetEndPoint(0).Z && point.Z <= oLine.GetEndPoint(0).Z + oRoom.UnboundedHeight - 0.01)
                {
                    // Same flattening as the arc overload: inside the room's height band the
                    // instance is dropped to the line start's Z and tested again against the wall
                    // thickness.
                    XYZ newPoint = new XYZ(point.X, point.Y, oLine.GetEndPoint(0).Z); ;
                    distance = oLine.Distance(newPoint);
                    if (oWall.Width > distance)
                    {
                        dr["Qualified"] = true;
                        if (dtHostedObjects.Columns.Contains("QualifiedX") && dtHostedObjects.Columns.Contains("QualifiedY") && dtHostedObjects.Columns.Contains("QualifiedZ"))
                        {
                            // The snapped point is the projection of the unflattened point onto
                            // the boundary line, written only when all three columns exist.
                            IntersectionResult intRes = oLine.Project(point);
                            if (intRes != null)
                            {
                                XYZ p = intRes.XYZPoint;
                                dr["QualifiedX"] = p.X;
                                dr["QualifiedY"] = p.Y;
                                dr["QualifiedZ"] = p.Z;
                            }
                        }
                    }
                }
                // Written for every row, so unqualified instances keep their measured distance.
                dr["Distance2Host"] = distance;
                dtHostedObjects.Rows.Add(dr);
            }
        }
    }
}
