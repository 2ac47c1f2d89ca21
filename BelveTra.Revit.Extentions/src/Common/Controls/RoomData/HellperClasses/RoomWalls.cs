/*
 * Builds Revit room boundary data as DataTables inside a DataSet named "Calculation". For each
 * room it walks the boundary segments and writes one row per segment into the walls table, with
 * the bounding element, the curve, the length and the line endpoints. It also collects doors,
 * windows, generic models, hosted objects and ceilings into sibling tables. The first
 * GetRoomsWalls overload only gathers segment rows. The second also fills a "RoomCurves" display
 * table, calculates areas and heights, copies those values to the display table by agaId, and can
 * merge runs of collinear segments. A running agaId counter is passed by ref through the row
 * helpers and is the key that pairs wall rows with display rows.
 */
using Ac.Mui;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using System.Windows.Forms;
using BelveTra.Geometry;
using System.Linq;
using System;
using BelveTra.Revit.UnitUtilities;
using System.Data;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    public partial class RoomWalls
    {
        /// <summary>
        /// Returns a new "Calculation" data set built from the given rooms. roomList is passed by
        /// ref but is only iterated here.
        /// </summary>
        public static System.Data.DataSet GetRoomsWalls(UIApplication uiApp, ref List<Room> roomList)
        {

            // Room areas depend on the room boundary location setting. When it is not Finish, the
            // user is asked whether to go on, and answering No returns null, so callers must
            // handle a null data set.
            if (AreaVolumeSettingsUtils.GetSpatialElementBoundaryLocation(uiApp.ActiveUIDocument.Document, SpatialElementType.Room) != SpatialElementBoundaryLocation.Finish)
            {
                DialogResult result = MessageBox.Show(Localization.GetString("messageRoomAreaComputation"), Localization.GetString("globalCaptionValue"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (result == DialogResult.No)
                {
                    return null;
                }
            }



            // agaId is a 1-based running key shared by every room. It goes up by one per added row
            // and is passed by ref to the helpers, so numbering continues across rooms and helper
            // calls.
            int agaId = 1;


            System.Data.DataSet dsCalculation = new System.Data.DataSet("Calculation");

            System.Data.DataTable oDataTable = new System.Data.DataTable("Rooms");
            System.Data.DataTable oDataTableWalls = RoomWalls.GetWallsDTStructure();
            System.Data.DataTable oDataTableDoors = RoomWalls.GetDoorsDTStructure();
            // Clone copies the doors schema without its rows. Each clone gets its own TableName
            // because a DataSet refuses two tables with the same name.
            System.Data.DataTable oDataTableWindow = oDataTableDoors.Clone();
            oDataTableWindow.TableName = "Windows";
            System.Data.DataTable oDataTableGenericModels = oDataTableDoors.Clone();
            oDataTableGenericModels.TableName = "GenericModels";
            System.Data.DataTable oDataTableHostedObjects = RoomWalls.GetHostedObjectsDTStructure();
            System.Data.DataTable oDataTableRoomCeilings = RoomWalls.GetRoomCeilingsDTStructure();

            // The tables are still empty here; the order of these adds sets their order in the
            // data set.
            dsCalculation.Tables.Add(oDataTable);
            dsCalculation.Tables.Add(oDataTableWalls);
            dsCalculation.Tables.Add(oDataTableHostedObjects);
            dsCalculation.Tables.Add(oDataTableDoors);
            dsCalculation.Tables.Add(oDataTableWindow);
            dsCalculation.Tables.Add(oDataTableGenericModels);
            dsCalculation.Tables.Add(oDataTableRoomCeilings);

            // These columns are added only when the schema from GetWallsDTStructure lacks them,
            // which avoids a duplicate-column exception. The curve column stores the Revit Curve
            // object itself, not a string.
            if (!oDataTableWalls.Columns.Contains("BoundarySegmentCurve"))
            {
                oDataTableWalls.Columns.Add("BoundarySegmentCurve", typeof(Curve));
            }

            if (!oDataTableWalls.Columns.Contains("BoundarySegmentElementTypeName"))
            {
                oDataTableWalls.Columns.Add("BoundarySegmentElementTypeName");
            }

            foreach (Room oRoom in roomList)
            {
                // Rooms for which the helper returns null are skipped and consume no agaId.
                List<List<BoundarySegment>> boundarySegmentList = GetBoundarySegmentArrayArray(oRoom);

                if (boundarySegmentList == null)
                {
                    continue;
                }


                // Every segment of every inner list is processed in list order, so agaId values
                // follow the order in which the boundary segments are returned.
                foreach (List<BoundarySegment> boundarySegments in boundarySegmentList)
                {
                    foreach (BoundarySegment rvtSegment in boundarySegments)
                    {
                        // A null segment adds no wall row here; it is handed to
                        // AddRoomsWallsRowEmptyElement together with the shared agaId.
                        if (rvtSegment != null)
                        {
                            // The bounding element can be of any kind here, not only a Wall; the
                            // second overload handles Wall and ModelCurve separately. A segment
                            // whose element resolves to null adds no row and uses no agaId.
                            Element cmd = CollectorUtils.GetElement(oRoom.Document, rvtSegment.ElementId);

                            if (cmd != null)
                            {
                                DataRow dr = oDataTableWalls.NewRow();

                                Element oWall = cmd;

                                dr["WallId"] = oWall.Id.IntegerValue;
                                dr["WallElement"] = oWall;
                                dr["BoundarySegmentElementTypeName"] = oWall.ToString();
                                dr["agaId"] = agaId;
                                dr["RoomId"] = oRoom.Id.IntegerValue;
                                dr["RoomElement"] = oRoom;

                                // Length and RoomUnboundedHeight are set only for Line and Arc
                                // curves. Only lines store endpoint coordinates (index 0 is the
                                // start, 1 the end), so rows for arcs or other curves keep DBNull
                                // endpoints. For example, a line from (0,0,0) to (5,0,0) gives
                                // Length 5 and LineEndX 5, in Revit internal units.
                                Curve boundaryRvtCoureve = rvtSegment.GetCurve();

                                if (boundaryRvtCoureve != null)
                                {
                                    dr["CurveType"] = boundaryRvtCoureve.ToString();
                                    dr["BoundarySegmentCurve"] = boundaryRvtCoureve;
                                    if (boundaryRvtCoureve is Line)
                                    {
                                        Line line = boundaryRvtCoureve as Line;
                                        dr["Length"] = line.Length;
                                        dr["RoomUnboundedHeight"] = oRoom.UnboundedHeight;
                                        dr["LineStartX"] = CurveUtils.GetEndPoint(line, 0).X;
                                        dr["LineStartY"] = CurveUtils.GetEndPoint(line, 0).Y;
                                        dr["LineStartZ"] = CurveUtils.GetEndPoint(line, 0).Z;
                                        dr["LineEndX"] = CurveUtils.GetEndPoint(line, 1).X;
                                        dr["LineEndY"] = CurveUtils.GetEndPoint(line, 1).Y;
                                        dr["LineEndZ"] = CurveUtils.GetEndPoint(line, 1).Z;
                                    }
                                    else if (boundaryRvtCoureve is Arc)
                                    {
                                        Arc arc = boundaryRvtCoureve as Arc;
                                        dr["Length"] = arc.Length;
                                        dr["RoomUnboundedHeight"] = oRoom.UnboundedHeight;
                                    }
                                }

                                oDataTableWalls.Rows.Add(dr);


                                // The counter advances only after a row has actually been added to
                                // the table.
                                agaId += 1;
                            }
                        }
                        else
                        {
                            Room oRoom1 = oRoom;
                            AddRoomsWallsRowEmptyElement(uiApp, ref oDataTableWalls, ref oDataTableHostedObjects, ref oDataTableDoors, ref oDataTableWindow, ref oDataTableGenericModels, rvtSegment, ref agaId, ref oRoom1);
                        }
                    }

                }

            }

            // Runs once over the finished walls table, after every room has been processed; this
            // overload does no area or height calculation.
            SetWallData(uiApp, oDataTableWalls);


            // An empty RowFilter makes each DefaultView show all rows again, whatever filter was
            // set on it during processing.
            oDataTableDoors.DefaultView.RowFilter = "";
            oDataTableHostedObjects.DefaultView.RowFilter = "";


            return dsCalculation;


        }

        /// <summary>
        /// Adds a "RoomCurves" table to dsDisplyData and builds the calculation tables for the Room
        /// objects in dtSelection. Returns false before touching any data set when the check is on
        /// and the boundary setting is not Finish; otherwise returns true. dsDisplyData must be
        /// non-null. Any dsCalculation value passed in is replaced at once by a new local data set.
        /// </summary>
        public static bool GetRoomsWalls(UIApplication uiApp, ref System.Data.DataSet dsDisplyData, ref System.Data.DataTable dtSelection, WallCalculationMetod oWallCalculationMetod, bool analyseRooms = false, bool consolidateWalls = true, System.Data.DataSet dsCalculation = null, bool checkVolumeCalculationSetting = true)
        {

            // Unlike the first overload, this one never prompts. Passing
            // checkVolumeCalculationSetting as false skips the boundary-setting test entirely.
            if (checkVolumeCalculationSetting)
            {
                if (AreaVolumeSettingsUtils.GetSpatialElementBoundaryLocation(uiApp.ActiveUIDocument.Document, SpatialElementType.Room) != SpatialElementBoundaryLocation.Finish)
                {
                    return false;
                }
            }



            int agaId = 1;
            Room room = null;


            dsCalculation = new System.Data.DataSet("Calculation");

            System.Data.DataTable oDataTable = new System.Data.DataTable("Rooms");
            System.Data.DataTable oDataTableWalls = RoomWalls.GetWallsDTStructure();
            System.Data.DataTable oDataTableDoors = RoomWalls.GetDoorsDTStructure();
            System.Data.DataTable oDataTableWindow = oDataTableDoors.Clone();
            oDataTableWindow.TableName = "Windows";
            System.Data.DataTable oDataTableGenericModels = oDataTableDoors.Clone();
            oDataTableGenericModels.TableName = "GenericModels";
            System.Data.DataTable oDataTableHostedObjects = RoomWalls.GetHostedObjectsDTStructure();
            System.Data.DataTable oDataTableRoomCeilings = RoomWalls.GetRoomCeilingsDTStructure();

            dsCalculation.Tables.Add(oDataTable);
            dsCalculation.Tables.Add(oDataTableWalls);
            dsCalculation.Tables.Add(oDataTableHostedObjects);
            dsCalculation.Tables.Add(oDataTableDoors);
            dsCalculation.Tables.Add(oDataTableWindow);
            dsCalculation.Tables.Add(oDataTableGenericModels);
            dsCalculation.Tables.Add(oDataTableRoomCeilings);


            // Each RoomCurves row is the display counterpart of a row in the calculation tables
            // and carries the same agaId. UpdateAllDoubleRows later uses agaId as the key to pair
            // walls columns with these columns.
            System.Data.DataTable oDataTableDsDisplyDataRoomCurves = new System.Data.DataTable("RoomCurves");

            oDataTableDsDisplyDataRoomCurves.Columns.Add("agaId", typeof(int));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("RoomId", typeof(int));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("RoomElement", typeof(Element));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("RoomNumber");
            oDataTableDsDisplyDataRoomCurves.Columns.Add("RoomUnboundedHeight", typeof(double));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("CurveType");
            oDataTableDsDisplyDataRoomCurves.Columns.Add("ApproximateLength", typeof(double));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("Length", typeof(double));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("CalculatingHeigth", typeof(double));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("ElementType");
            oDataTableDsDisplyDataRoomCurves.Columns.Add("WallId", typeof(int));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("WallElement", typeof(Element));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("WallTypeName");
            oDataTableDsDisplyDataRoomCurves.Columns.Add("WallTypeElement", typeof(Element));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("AreaBrutto", typeof(double));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("AreaNetto", typeof(double));
            oDataTableDsDisplyDataRoomCurves.Columns.Add("Material");

            // Adding throws if dsDisplyData already holds a table named RoomCurves, so one display
            // data set can be filled only once.
            dsDisplyData.Tables.Add(oDataTableDsDisplyDataRoomCurves);


            // Openings are collected for the whole model before the room loop, because these
            // tables are passed to every row helper.
            GetFamilyInstances(uiApp, BuiltInCategory.OST_Doors, oDataTableDoors);
            GetFamilyInstances(uiApp, BuiltInCategory.OST_Windows, oDataTableWindow);
            GetFamilyInstances(uiApp, BuiltInCategory.OST_GenericModel, oDataTableGenericModels);

            // Rectangular wall openings also go into the generic-models table. Any exception from
            // these two calls is swallowed, and processing continues without those openings.
            try
            {
                GetFamilyInstances(uiApp, BuiltInCategory.OST_ArcWallRectOpening, oDataTableGenericModels);
                GetFamilyInstances(uiApp, BuiltInCategory.OST_SWallRectOpening, oDataTableGenericModels);
            }
            catch
            {
            }

            GetRoomCeilings(uiApp, ref oDataTableRoomCeilings);

            // Only when analyseRooms is false are the settings in "_RoomDataCompact.xml" read.
            // Curtain walls are added to the windows table only when that file gives a non-null
            // object whose CurtainWallAsWindow is true.
            if (!analyseRooms)
            {
                RoomsData roomsData = RoomsData.init(true, "_RoomDataCompact.xml");

                if (roomsData != null)
                {
                    if (roomsData.GetPropertyValue("CurtainWallAsWindow"))
                    {
                        GetCurtainWalls(uiApp, oDataTableWindow);
                    }
                }
            }

            // Unhosted holes go into the calculation data set before any room is walked.
            SetNotHostedHolesData(uiApp, ref dsCalculation);

            // This document list is used only by CalculateArea, after every room has been
            // processed.
            List<Document> documents = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);

            // Each selection row must hold a Room in ElementObject, because the as-cast yields
            // null for any other object. Rooms with an area below 0.001 are skipped, and so are
            // rooms whose document is not the active one.
            foreach (DataRow dataRow in dtSelection.Rows)
            {
                room = dataRow["ElementObject"] as Room;

                if (room.Area < 0.001)
                {
                    continue;
                }

                if (!DocumentUtils.IsActiveUIDocument(uiApp, room.Document))
                {
                    continue;
                }

                // Segment routing: Wall elements go to AddRoomsWallsRow, and ModelCurve elements
                // go to AddRoomsModelCurveRow only when analyseRooms is set. Other resolved
                // elements add nothing, and null segments go to the empty-element helper. The
                // single & evaluates both operands but gives the same result as &&.
                List<List<BoundarySegment>> boundarySegmentList = GetBoundarySegmentArrayArray(room);

                foreach (List<BoundarySegment> boundarySegments in boundarySegmentList)
                {
                    foreach (BoundarySegment rvtSegment in boundarySegments)
                    {
                        if (rvtSegment != null)
                        {
                            Element cmd = CollectorUtils.GetElement(room.Document, rvtSegment.ElementId);

                            if (cmd != null)
                            {
                                if (cmd is Wall)
                                {
                                    AddRoomsWallsRow(uiApp, ref oDataTableDsDisplyDataRoomCurves, ref oDataTableWalls, ref oDataTableHostedObjects, ref oDataTableDoors, ref oDataTableWindow, ref oDataTableGenericModels, rvtSegment, ref agaId, ref room);
                                }
                                else if (analyseRooms & cmd is ModelCurve)
                                {
                                    AddRoomsModelCurveRow(uiApp, ref oDataTableDsDisplyDataRoomCurves, ref oDataTableWalls, ref oDataTableHostedObjects, ref oDataTableDoors, ref oDataTableWindow, ref oDataTableGenericModels, rvtSegment, ref agaId, ref room);
                                }
                            }
                        }
                        else
                        {
                            AddRoomsWallsRowEmptyElement(uiApp, ref oDataTableDsDisplyDataRoomCurves, ref oDataTableWalls, ref oDataTableHostedObjects, ref oDataTableDoors, ref oDataTableWindow, ref oDataTableGenericModels, rvtSegment, ref agaId, ref room);
                        }
                    }
                }


                // Ceilings and floors of this room are appended after its boundary rows and
                // continue the same agaId numbering.
                AddCeilingsAndFloors(uiApp, room, ref oDataTableDsDisplyDataRoomCurves, ref oDataTableWalls, ref agaId);

            }



            oDataTableDoors.DefaultView.RowFilter = "";

            // Unlike the first overload, the display table is passed to SetWallData as well.
            SetWallData(uiApp, oDataTableWalls, oDataTableDsDisplyDataRoomCurves);

            // The order matters. Areas and heights are filled in the calculation tables first,
            // then copied to the display rows by agaId, and only then are rows merged. Merging
            // earlier would find DBNull areas, and its null checks would skip summing them.
            CalculateArea(documents, uiApp.ActiveUIDocument.Document, ref dsCalculation, oWallCalculationMetod);
            // Fills CalculatingHeigthDisplay on the walls table from CalculatingHeigth.
            CalculateHeigth(uiApp.ActiveUIDocument.Document, ref oDataTableWalls);

            // The final -1 argument is passed unchanged to all four calls.
            DataSetUtilities.UpdateAllDoubleRows(ref oDataTableWalls, ref oDataTableDsDisplyDataRoomCurves, "agaId", "AreaBruttoDisplay", "AreaBrutto", -1);
            DataSetUtilities.UpdateAllDoubleRows(ref oDataTableWalls, ref oDataTableDsDisplyDataRoomCurves, "agaId", "AreaNettoDisplay", "AreaNetto", -1);
            DataSetUtilities.UpdateAllDoubleRows(ref oDataTableWalls, ref oDataTableDsDisplyDataRoomCurves, "agaId", "CalculatingHeigthDisplay", "CalculatingHeigth", -1);
            DataSetUtilities.UpdateAllDoubleRows(ref oDataTableWalls, ref oDataTableDsDisplyDataRoomCurves, "agaId", "Material", "Material", -1);



            oDataTableHostedObjects.DefaultView.RowFilter = "";


            // consolidateWalls defaults to true, so merging of collinear segments runs unless the
            // caller turns it off.
            if (consolidateWalls)
            {
                ConsolidateWallLengthsByVector(ref oDataTableWalls, ref oDataTableDsDisplyDataRoomCurves);
            }

            return true;
        }

        /// <summary>
        /// Extrudes the loops built from movedLines upward by distance, then collects the elements
        /// whose geometry intersects that extrusion. Each element solid is subtracted from the
        /// extrusion, and each face of the result is checked against roomClosedShellSolid. A face
        /// counts as touching the room shell when a line along its normal, through a point inside
        /// the face, meets the shell within 0.001 of that point.
        /// </summary>
        private static void GetElements_NotWorking(Room room, ref ElementFaceList es, List<List<Curve>> movedLines, double distance, Solid roomClosedShellSolid)
        {


            Document doc = room.Document;

            List<CurveLoop> curveLoops = CurveArrayUtils.GetCurveLoopListMax(movedLines);

            Autodesk.Revit.DB.Solid solidExtrusion = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, new XYZ(0, 0, 1), distance);

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> filteredElements = collector.WherePasses(new ElementIntersectsSolidFilter(solidExtrusion)).ToList();

            foreach (Element wall in filteredElements)
            {
                // The double negation reduces to the element being a RoofBase or a Floor, or being
                // a CeilingAndFloor; any other element is ignored.
                if (!(!(wall is RoofBase) && !(wall is Floor)) || wall is CeilingAndFloor)
                {
                    List<Solid> solidWalls = SolidUtilities.GetSolids(wall, false);

                    foreach (Solid solidWall in solidWalls)
                    {

                        bool contains = false;

                        // Difference gives the extrusion minus the element solid, so the faces
                        // examined belong to the part of the extrusion outside the element.
                        Solid unionSolid = BooleanOperationsUtils.ExecuteBooleanOperation(solidExtrusion, solidWall, BooleanOperationsType.Difference);

                        List<Face> faces = FaceUtils.GetFacesAll(unionSolid);

                        foreach (Face face in faces)
                        {
                            try
                            {
                                CurveArray curveArray = FaceUtils.GetCurveArray(doc, face);

                                List<XYZ> pointsAll = CurveArrayUtils.GetPointsAll(curveArray);

                                XYZ firstPoint = pointsAll[0];

                                // Finds the face boundary point farthest from the first point. For
                                // a rectangle with corners (0,0), (4,0), (4,2) and (0,2), taking
                                // (0,0) first gives (4,2) at distance √20, and the midpoint of
                                // that line is the centre (2,1).
                                var secondPoint = pointsAll.Select(item => new
                                {
                                    item,
                                    dist = firstPoint.DistanceTo(item)
                                }).OrderByDescending(a => a.dist).Select(a => new { dist = a.dist, item = a.item }).FirstOrDefault();

                                Line line = LineUtils.NewLineBound(firstPoint, secondPoint.item);

                                XYZ middlePoint = line.GetMiddlePointOfCurve();

                                PlanarFace planarFace = face as PlanarFace;

                                if (planarFace == null)
                                {
                                    continue;
                                }

                                // A normal at 90° to Z belongs to a vertical face, so only
                                // non-vertical planar faces go on. A horizontal face with normal
                                // (0,0,1) has angle 0 and is kept.
                                if (Math.Abs(planarFace.FaceNormal.AngleTo(XYZ.BasisZ) - Math.PI / 2.0) < 0.01)
                                {
                                    continue;
                                }

                                Line unBoundline = LineUtils.NewLineUnbound(middlePoint, planarFace.FaceNormal);

                                List<Face> faceIntersection = null;

                                // The intersections are sorted by distance from the midpoint. If
                                // the nearest one is within 0.001, the midpoint lies on the room
                                // shell.
                                List<XYZ> intersectionsPoints = unBoundline.FindIntersectionsMethod(roomClosedShellSolid, out faceIntersection, doc.Application);

                                var points1 = intersectionsPoints.Select(item => new
                                {
                                    item,
                                    dist = middlePoint.DistanceTo(item)
                                }).OrderBy(a => a.dist).Select(a => new { dist = a.dist, item = a.item });

                                if (points1.Count() > 0)
                                {
                                    if (points1.First().dist < 0.001)
                                    {
                                        contains = true;
                                    }
                                }

                            }
                            catch
                            {
                                string aa = "";
                            }

                        }

                        if (!contains)
                        {
                            string aa = "";
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Walks the walls rows in table order and merges each line row with the rows that directly
        /// follow it. A following row is merged only when it has the same unit direction (each
        /// component within 0.001), the same RoomId and the same WallId. Lengths, and areas where
        /// present, are summed into the first row and its display row. For example, (0,0)-(2,0) and
        /// (2,0)-(5,0) on one wall become a single row of length 5 ending at (5,0,0).
        /// </summary>
        private static void ConsolidateWallLengthsByVector(ref System.Data.DataTable dtRoomsWalls, ref System.Data.DataTable dtDisplyData)
        {
            List<int> agaIdList = new List<int>();

            // Adding throws if the table already has a "Delete" column, so this method can run
            // only once per table.
            dtRoomsWalls.Columns.Add("Delete", typeof(bool));


            for (int i = 0; i <= dtRoomsWalls.Rows.Count - 1; i++)
            {

                DataRow row = dtRoomsWalls.Rows[i];

                // Rows without a start point, such as arcs, are never merged. When one sits
                // between two collinear lines, the break at the else branch stops the chain there.
                if (!(row["LineStartX"] is System.DBNull) && !(row["LineStartY"] is System.DBNull) && !(row["LineStartZ"] is System.DBNull))
                {
                    XYZ currentLineStartPoint = new XYZ(double.Parse(row["LineStartX"].ToString()), double.Parse(row["LineStartY"].ToString()), double.Parse(row["LineStartZ"].ToString()));
                    XYZ currentLineEndPoint = new XYZ(double.Parse(row["LineEndX"].ToString()), double.Parse(row["LineEndY"].ToString()), double.Parse(row["LineEndZ"].ToString()));

                    // Directions are compared as unit vectors, so two segments running in opposite
                    // directions along the same line do not merge.
                    XYZ currentVector = currentLineEndPoint - currentLineStartPoint;
                    currentVector = currentVector.Normalize();


                    // Each merged wall row needs a display row with the same agaId, because
                    // indexing [0] on an empty view throws.
                    DataView oDataViewRoomData = new DataView(dtDisplyData, "agaId=" + row["agaId"]?.ToString(), "", DataViewRowState.CurrentRows);


                    while (i < dtRoomsWalls.Rows.Count - 1)
                    {

                        DataRow rowNext = dtRoomsWalls.Rows[i + 1];

                        if (!(rowNext["LineStartX"] is System.DBNull) && !(rowNext["LineStartY"] is System.DBNull) && !(rowNext["LineStartZ"] is System.DBNull))
                        {
                            XYZ nextLineStartPoint = new XYZ(double.Parse(rowNext["LineStartX"].ToString()), double.Parse(rowNext["LineStartY"].ToString()), double.Parse(rowNext["LineStartZ"].ToString()));
                            XYZ nextLineEndPoint = new XYZ(double.Parse(rowNext["LineEndX"].ToString()), double.Parse(rowNext["LineEndY"].ToString()), double.Parse(rowNext["LineEndZ"].ToString()));

                            XYZ nextVector = nextLineEndPoint - nextLineStartPoint;
                            nextVector = nextVector.Normalize();

                            if (!(Math.Abs(currentVector.X - nextVector.X) < 0.001 && Math.Abs(currentVector.Y - nextVector.Y) < 0.001 && Math.Abs(currentVector.Z - nextVector.Z) < 0.001))
                            {
                                break;
                            }

                            DataView nextDataViewRoomData = new DataView(dtDisplyData, "agaId=" + rowNext["agaId"]?.ToString(), "", DataViewRowState.CurrentRows);
                            DataView nextDataViewWalls = new DataView(dtRoomsWalls, "agaId=" + rowNext["agaId"]?.ToString(), "", DataViewRowState.CurrentRows);

                            // Segments with matching direction still end the chain when they
                            // belong to a different room or wall.
                            if (!Equals(row["RoomId"], rowNext["RoomId"])
                                || !Equals(row["WallId"], rowNext["WallId"]))
                            {
                                break;
                            }

                            oDataViewRoomData[0]["Length"] = Convert.ToDouble(oDataViewRoomData[0]["Length"]) + Convert.ToDouble(nextDataViewRoomData[0]["Length"]);
                            row["Length"] = Convert.ToDouble(row["Length"]) + Convert.ToDouble(nextDataViewWalls[0]["Length"]);

                            // Areas are summed, in both tables, only when both display rows hold a
                            // value; the single | checks both operands.
                            if (!(oDataViewRoomData[0]["AreaBrutto"] is System.DBNull | nextDataViewRoomData[0]["AreaBrutto"] is System.DBNull))
                            {
                                oDataViewRoomData[0]["AreaBrutto"] = Convert.ToDouble(oDataViewRoomData[0]["AreaBrutto"]) + Convert.ToDouble(nextDataViewRoomData[0]["AreaBrutto"]);
                                row["AreaBrutto"] = Convert.ToDouble(row["AreaBrutto"]) + Convert.ToDouble(nextDataViewWalls[0]["AreaBrutto"]);
                            }

                            if (!(oDataViewRoomData[0]["AreaNetto"] is System.DBNull | nextDataViewRoomData[0]["AreaNetto"] is System.DBNull))
                            {
                                oDataViewRoomData[0]["AreaNetto"] = Convert.ToDouble(oDataViewRoomData[0]["AreaNetto"]) + Convert.ToDouble(nextDataViewRoomData[0]["AreaNetto"]);
                                row["AreaNetto"] = Convert.ToDouble(row["AreaNetto"]) + Convert.ToDouble(nextDataViewWalls[0]["AreaNetto"]);
                            }


                            // The merged row keeps its own start point and takes the absorbed
                            // row's end point, so its direction stays the same.
                            row["LineEndX"] = nextDataViewWalls[0]["LineEndX"];
                            row["LineEndY"] = nextDataViewWalls[0]["LineEndY"];
                            row["LineEndZ"] = nextDataViewWalls[0]["LineEndZ"];

                            // Absorbed display rows are deleted at once. Their wall rows are only
                            // recorded and deleted after the loop, which keeps row positions
                            // stable while i indexes dtRoomsWalls.Rows.
                            nextDataViewRoomData[0].Row.Delete();
                            agaIdList.Add(int.Parse(nextDataViewWalls[0]["agaId"].ToString()));

                            // Advancing i also makes the outer loop skip the absorbed row, so a
                            // merged chain is never picked up again as a new start.
                            i++;


                        }
                        else
                        {
                            break;
                        }




                    }
                }
            }

            foreach (int agaId in agaIdList)
            {
                DataView view = new DataView(dtRoomsWalls, "agaId=" + agaId.ToString(), "", DataViewRowState.CurrentRows);

                // A wall row is deleted only when exactly one current row still has that agaId.
                if (view.Count == 1)
                {
                    view[0].Delete();
                }
            }

        }

        /// <summary>
        /// Converts each CalculatingHeigth from Revit internal units into the document's display
        /// length units and stores it in CalculatingHeigthDisplay. Rows where CalculatingHeigth is
        /// DBNull are left unchanged.
        /// </summary>
        private static void CalculateHeigth(Document doc, ref System.Data.DataTable oDataTable)
        {
            foreach (DataRow row in oDataTable.Rows)
            {
                if (row["CalculatingHeigth"] is System.DBNull)
                {
                    continue;
                }


                row["CalculatingHeigthDisplay"] = Convert.ToDouble(row["CalculatingHeigth"]).Document_Length_DUT_FromApi(doc);

            }


        }
    }
}
