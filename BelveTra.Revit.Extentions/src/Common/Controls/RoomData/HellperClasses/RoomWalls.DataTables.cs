/*
 * Collects Revit model data into System.Data.DataTable rows for room calculations. It records the
 * ceilings each room reaches, doors, windows and openings with their locations and adjacent rooms,
 * rooms found on either side of elements, direction vectors for room boundary segments, and the
 * nearest floor or roof faces below and above a room. The Get...DTStructure methods build empty
 * tables whose column names the fill methods write into, so a table must carry those columns
 * before it is passed in. GetFamilyInstances stores each element under ElementObject, which
 * CalculateNotHostedHolesData reads back. Boundary rows carry a running agaId counter passed by
 * reference, and SetWallData sorts and compares rows by it, so its results depend on the order in
 * which rows were numbered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    public partial class RoomWalls
    {
        /// <summary>
        /// Записать в ДатаТейбл перекрытия по кототорым проходят потолки для помещений
        /// </summary>
        public static void GetRoomCeilings(Autodesk.Revit.UI.UIApplication oApplication, ref System.Data.DataTable oDataTable, Autodesk.Revit.DB.Document linkedDocument = null)
        {
            // Fine detail level and computed references are requested so that each ceiling's solid
            // geometry is returned in full before its faces are triangulated.
            Autodesk.Revit.Creation.Application oCreationApp = oApplication.Application.Create;
            Autodesk.Revit.DB.Options oGeometryOptions = null;
            oGeometryOptions = oCreationApp.NewGeometryOptions();
            oGeometryOptions.ComputeReferences = true;
            oGeometryOptions.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;

            Autodesk.Revit.DB.ElementCategoryFilter oCategoryFilter = new Autodesk.Revit.DB.ElementCategoryFilter(Autodesk.Revit.DB.BuiltInCategory.OST_Ceilings);
            Autodesk.Revit.DB.Document oDocument = null;
            // Ceilings and the rooms they are tested against come from the same document: the
            // linked document when one is given, otherwise the active one.
            if (linkedDocument == null)
            {
                oDocument = oApplication.ActiveUIDocument.Document;
            }
            else
            {
                oDocument = linkedDocument;
            }
            Autodesk.Revit.DB.FilteredElementCollector oFEC = new Autodesk.Revit.DB.FilteredElementCollector(oDocument).WherePasses(oCategoryFilter);
            foreach (Autodesk.Revit.DB.Element oElement in oFEC)
            {
                // A new dictionary is created for each ceiling and keyed by room id, so each room
                // appears once per ceiling however many vertices fall inside it. For example, 12
                // vertices in room 501 and 3 in room 502 give exactly two rows for this ceiling.
                System.Collections.Generic.Dictionary<int, Autodesk.Revit.DB.Architecture.Room> oRooms = new System.Collections.Generic.Dictionary<int, Autodesk.Revit.DB.Architecture.Room>();
                Autodesk.Revit.DB.GeometryElement oGeometryElement = oElement.get_Geometry(oGeometryOptions);
                if (oGeometryElement != null)
                {
                    foreach (Autodesk.Revit.DB.GeometryObject oGeometryObject in oGeometryElement)
                    {
                        // Only Solid objects lying directly inside the geometry element are
                        // examined. Any other geometry object, including an instance that wraps
                        // nested solids, fails this test and is skipped.
                        if (oGeometryObject is Autodesk.Revit.DB.Solid)
                        {
                            Autodesk.Revit.DB.Solid oSolid = oGeometryObject as Autodesk.Revit.DB.Solid;
                            System.Collections.IEnumerator enumFace = oSolid.Faces.GetEnumerator();
                            while (enumFace.MoveNext())
                            {
                                Autodesk.Revit.DB.Face oFace = enumFace.Current as Autodesk.Revit.DB.Face;
                                // Each face is triangulated and every triangle vertex is tested
                                // for containment in a room. Vertices shared by neighbouring
                                // triangles are tested again, and the dictionary check absorbs the
                                // repeats. A face with zero triangles runs no iterations, because
                                // the bound NumTriangles - 1 is then -1.
                                Autodesk.Revit.DB.Mesh oMesh = oFace.Triangulate();
                                for (int meshIndex = 0; meshIndex <= oMesh.NumTriangles - 1; meshIndex++)
                                {
                                    Autodesk.Revit.DB.MeshTriangle oTriangle = oMesh.get_Triangle(meshIndex);
                                    for (int P = 0; P <= 2; P++)
                                    {
                                        Autodesk.Revit.DB.XYZ oPoint = oTriangle.get_Vertex(P);
                                        // GetRoomAtPoint returns null for points outside every
                                        // room, so only vertices that lie inside a room's volume
                                        // record that room.
                                        Autodesk.Revit.DB.Architecture.Room foundRoom = oDocument.GetRoomAtPoint(oPoint);
                                        if (foundRoom != null)
                                        {
                                            if (!oRooms.ContainsKey(foundRoom.Id.IntegerValue))
                                            {
                                                oRooms.Add(foundRoom.Id.IntegerValue, foundRoom);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Rows are written only after all geometry of the current ceiling has been
                // scanned. A ceiling with no vertex inside any room adds nothing to the table.
                foreach (System.Collections.Generic.KeyValuePair<int, Autodesk.Revit.DB.Architecture.Room> kvpoRoom in oRooms)
                {
                    System.Data.DataRow oRow = oDataTable.NewRow();
                    oRow["RoomId"] = kvpoRoom.Value.Id.IntegerValue;
                    oRow["RoomElement"] = kvpoRoom.Value;
                    oRow["CeilingId"] = oElement.Id.IntegerValue;
                    oRow["CeilingElement"] = oElement;
                    // CeilingOffset is filled only when the height-above-level parameter exists
                    // and stores a double, in Revit internal units. Otherwise that cell stays
                    // DBNull.
                    Autodesk.Revit.DB.Parameter oCSOParameter = ElementUtils.ParameterUtilsAc.GetParameter(oElement, Autodesk.Revit.DB.BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM);
                    if (oCSOParameter != null)
                    {
                        if (oCSOParameter.StorageType == Autodesk.Revit.DB.StorageType.Double)
                        {
                            oRow["CeilingOffset"] = oCSOParameter.AsDouble();
                        }
                    }
                    // The columns written here match GetRoomCeilingsDTStructure, so a table built
                    // by it accepts these rows.
                    oDataTable.Rows.Add(oRow);
                }
            }
        }
        /// <summary>
        /// Получить не хостируемые элементы в помещении (дверь или окно)
        /// </summary>  
        public static void CalculateNotHostedHolesData(UIApplication uiApp, ref System.Data.DataTable dtFamilyInstanceData, ref System.Data.DataTable dtNotHosted)
        {
            XYZ oFacingOrientation = null;
            // Each row's element is probed twice, first along its facing direction and then along
            // the reversed direction. The rooms found on each side are written to dtNotHosted with
            // FaceOriented set to true or false respectively.
            foreach (DataRow oRow in dtFamilyInstanceData.Rows)
            {
                // Any exception while handling one row is swallowed, so that row contributes
                // nothing and the loop continues with the next element.
                try
                {
                    // The reset on each row matters. An element that is neither a FamilyInstance
                    // nor a Wall would otherwise keep the previous row's direction and pass the
                    // null check below.
                    oFacingOrientation = null;
                    Element oElement = oRow["ElementObject"] as Element;
                    // Elements without a model bounding box (no view given) are skipped. The box
                    // is passed to CalculateNotHosted together with the probing direction.
                    BoundingBoxXYZ oBoundingBox = oElement.get_BoundingBox(null);
                    if (oBoundingBox != null)
                    {
                        if (oElement is FamilyInstance)
                        {
                            FamilyInstance oFamilyInstance = oElement as FamilyInstance;
                            oFacingOrientation = oFamilyInstance.FacingOrientation.Normalize();
                        }
                        else if (oElement is Wall)
                        {
                            Wall oWall = oElement as Wall;
                            oFacingOrientation = oWall.Orientation.Normalize();
                        }
                        // Only family instances and walls receive a direction; anything else is
                        // skipped here.
                        if (oFacingOrientation == null)
                        {
                            continue;
                        }
                        // A family instance needs at least two rooms on a side to be recorded,
                        // while a wall needs only one. For example, a door that yields a single
                        // room in the facing direction adds no rows for that direction.
                        System.Collections.Generic.Dictionary<int, AgaCheckPointRoom> oRooms = CalculateNotHosted(uiApp, oElement, oBoundingBox, oFacingOrientation);
                        if (oRooms.Count > 1 || (oElement is Wall && oRooms.Count > 0))
                        {
                            AddFoundElementDataRow(oRooms, oElement, ref dtNotHosted, true);
                        }
                        // Flipping the vector probes the opposite side with the same bounding box,
                        // and the rows from this pass are marked FaceOriented false.
                        oFacingOrientation = oFacingOrientation * -1;
                        oRooms = CalculateNotHosted(uiApp, oElement, oBoundingBox, oFacingOrientation);
                        if (oRooms.Count > 1 || (oElement is Wall && oRooms.Count > 0))
                        {
                            AddFoundElementDataRow(oRooms, oElement, ref dtNotHosted, false);
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        /// <summary>
        /// Добавить строку с найденом принадлежашим помещению элементом в датаТейбл
        /// </summary>  
        public static void AddFoundElementDataRow(System.Collections.Generic.Dictionary<int, AgaCheckPointRoom> oRooms, Element oElement, ref System.Data.DataTable dtNotHosted, bool FaceOriented)
        {
            // Writes one row per dictionary entry whose value and Room are both set; entries with
            // a null value or null room are dropped. The dictionary key itself is not stored,
            // since the room id is read from the Room.
            foreach (System.Collections.Generic.KeyValuePair<int, AgaCheckPointRoom> kvp in oRooms)
            {
                var oAgaCheckPointRoom = kvp.Value;
                if (oAgaCheckPointRoom != null)
                {
                    if (oAgaCheckPointRoom.Room != null)
                    {
                        System.Data.DataRow oRow = dtNotHosted.NewRow();
                        oRow["RoomId"] = oAgaCheckPointRoom.Room.Id.IntegerValue;
                        oRow["RoomElement"] = oAgaCheckPointRoom.Room;
                        oRow["FamilyInstanceId"] = oElement.Id.IntegerValue;
                        oRow["FamilyInstanceElement"] = oElement;
                        // Host columns are filled only for family instances that have a host.
                        // Walls and unhosted instances leave them DBNull.
                        if (oElement is FamilyInstance)
                        {
                            var hostedElement = oElement as FamilyInstance;
                            if (hostedElement.Host != null)
                            {
                                oRow["FamilyInstanceHostId"] = hostedElement.Host.Id.IntegerValue;
                                oRow["FamilyInstanceHostElement"] = hostedElement.Host;
                            }
                        }
                        oRow["FaceOriented"] = FaceOriented;
                        // The check point coordinates are copied only when a point was recorded;
                        // otherwise X, Y and Z stay DBNull.
                        if (oAgaCheckPointRoom.CheckPoint != null)
                        {
                            oRow["X"] = oAgaCheckPointRoom.CheckPoint.X;
                            oRow["Y"] = oAgaCheckPointRoom.CheckPoint.Y;
                            oRow["Z"] = oAgaCheckPointRoom.CheckPoint.Z;
                        }
                        dtNotHosted.Rows.Add(oRow);
                    }
                }
            }
        }
        /// <summary>
        /// Записать в ДатаТейбл семейства и проемы 
        /// </summary>
        public static void GetFamilyInstances(Autodesk.Revit.UI.UIApplication oApplication, Autodesk.Revit.DB.BuiltInCategory oCategory, System.Data.DataTable oDataTable, Autodesk.Revit.DB.Document linkedDocument = null)
        {
            // Collects every element of the given category, from the linked document if one is
            // supplied and otherwise from the active document. Two element classes are handled,
            // FamilyInstance and Opening, and elements of any other class produce no row.
            Autodesk.Revit.DB.ElementCategoryFilter oCategoryFilter = new Autodesk.Revit.DB.ElementCategoryFilter(oCategory);
            System.Collections.IEnumerator enumElements = null;
            if (linkedDocument == null)
            {
                Autodesk.Revit.DB.FilteredElementCollector oFEC = new Autodesk.Revit.DB.FilteredElementCollector(oApplication.ActiveUIDocument.Document);
                enumElements = oFEC.WherePasses(oCategoryFilter).GetEnumerator();
            }
            else
            {
                Autodesk.Revit.DB.FilteredElementCollector oFEC = new Autodesk.Revit.DB.FilteredElementCollector(linkedDocument);
                enumElements = oFEC.WherePasses(oCategoryFilter).GetEnumerator();
            }
            while (enumElements.MoveNext())
            {
                if (enumElements.Current is Autodesk.Revit.DB.FamilyInstance)
                {
                    var oFI = enumElements.Current as Autodesk.Revit.DB.FamilyInstance;
                    // Family instances whose location is missing or is not a single point, such as
                    // curve-driven instances, are skipped before any row is created.
                    if (oFI.Location == null) continue;
                    if (!(oFI.Location is Autodesk.Revit.DB.LocationPoint)) continue;

                    System.Data.DataRow oRow = oDataTable.NewRow();
                    oRow["Id"] = oFI.Id.IntegerValue;
                    oRow["ElementObject"] = oFI;
                    // Apart from Id and ElementObject, every column write is guarded by
                    // Columns.Contains, so the same method can fill a reduced table.
                    // GetDoorsDTStructure supplies all of these columns.
                    if (oDataTable.Columns.Contains("Location"))
                    {
                        Autodesk.Revit.DB.Location oElementLocation = null;
                        if (oFI.Location != null)
                        {
                            oElementLocation = oFI.Location;
                            oRow["Location"] = oElementLocation.ToString();
                            // The three coordinate columns are filled only when all three exist,
                            // never partially.
                            if (oDataTable.Columns.Contains("LocationPointX") && oDataTable.Columns.Contains("LocationPointY") && oDataTable.Columns.Contains("LocationPointZ"))
                            {
                                if (oElementLocation is Autodesk.Revit.DB.LocationPoint)
                                {
                                    var oLocationPoint = oElementLocation as Autodesk.Revit.DB.LocationPoint;
                                    oRow["LocationPointX"] = oLocationPoint.Point.X;
                                    oRow["LocationPointY"] = oLocationPoint.Point.Y;
                                    oRow["LocationPointZ"] = oLocationPoint.Point.Z;
                                }
                            }
                        }
                        else
                        {
                            Autodesk.Revit.DB.BoundingBoxXYZ oBoundingBox = oFI.get_BoundingBox(null);
                            if (oBoundingBox == null)
                            {
                                continue;
                            }
                            oRow["LocationPointX"] = oBoundingBox.Min.X;
                            oRow["LocationPointY"] = oBoundingBox.Min.Y;
                            oRow["LocationPointZ"] = oBoundingBox.Min.Z;
                        }
                    }
                    if (oDataTable.Columns.Contains("HostId"))
                    {
                        if (oFI.Host != null)
                        {
                            oRow["HostId"] = oFI.Host.Id.IntegerValue;
                        }
                    }
                    // The phase from PhaseUtils.GetPhase is used for all three room lookups. Each
                    // lookup has its own try block, so a failure leaves only that room column and
                    // its UniqueId column empty, and the row is still added.
                    Autodesk.Revit.DB.Phase qPhase = ElementUtils.PhaseUtils.GetPhase(oFI);
                    if (oDataTable.Columns.Contains("FromRoom"))
                    {
                        try
                        {
                            Autodesk.Revit.DB.Architecture.Room oFromRoom = oFI.get_FromRoom(qPhase);
                            if (oFromRoom != null)
                            {
                                oRow["FromRoom"] = oFromRoom;
                                oRow["FromRoomUid"] = oFromRoom.UniqueId;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (oDataTable.Columns.Contains("ToRoom"))
                    {
                        try
                        {
                            Autodesk.Revit.DB.Architecture.Room oToRoom = oFI.get_ToRoom(qPhase);
                            if (oToRoom != null)
                            {
                                oRow["ToRoom"] = oToRoom;
                                oRow["ToRoomUid"] = oToRoom.UniqueId;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (oDataTable.Columns.Contains("Room"))
                    {
                        try
                        {
                            Autodesk.Revit.DB.Architecture.Room oRoom = oFI.get_Room(qPhase);
                            if (oRoom != null)
                            {
                                oRow["Room"] = oRoom;
                                oRow["RoomUid"] = oRoom.UniqueId;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    oDataTable.Rows.Add(oRow);
                }
                else if (enumElements.Current is Autodesk.Revit.DB.Opening)
                {
                    var oOpening = enumElements.Current as Autodesk.Revit.DB.Opening;
                    // An opening row is built in the same way as a family instance row, but
                    // without room columns.
                    System.Data.DataRow oRow = oDataTable.NewRow();
                    oRow["Id"] = oOpening.Id.IntegerValue;
                    oRow["ElementObject"] = oOpening;
                    if (oDataTable.Columns.Contains("Location"))
                    {
                        // The location comes from LocationUtils.GetLocationPoint. When that yields
                        // null, a point from SystemOpeningUtilities is used instead, and if that
                        // is also null the opening is skipped and its unadded row is discarded.
                        // When the table has no Location column, neither lookup runs and the
                        // opening is added without coordinates.
                        Autodesk.Revit.DB.LocationPoint oLocationPointNativeFI = Geometry.LocationUtils.GetLocationPoint(oOpening);
                        if (oLocationPointNativeFI != null)
                        {
                            Autodesk.Revit.DB.Location oElementLocation = oOpening.Location;
                            oRow["Location"] = oElementLocation.ToString();
                            if (oDataTable.Columns.Contains("LocationPointX") && oDataTable.Columns.Contains("LocationPointY") && oDataTable.Columns.Contains("LocationPointZ"))
                            {
                                oRow["LocationPointX"] = oLocationPointNativeFI.Point.X;
                                oRow["LocationPointY"] = oLocationPointNativeFI.Point.Y;
                                oRow["LocationPointZ"] = oLocationPointNativeFI.Point.Z;
                            }
                        }
                        else
                        {
                            Autodesk.Revit.DB.XYZ oPointOnSOCL = ElementUtils.SystemOpeningUtils.SystemOpeningUtilities.GetLocationPoint(oOpening);
                            if (oPointOnSOCL == null)
                            {
                                continue;
                            }
                            // In this fallback the coordinates are written without a column check,
                            // so a table with a Location column must also have the three
                            // coordinate columns. The Location text column stays empty in this
                            // case.
                            oRow["LocationPointX"] = oPointOnSOCL.X;
                            oRow["LocationPointY"] = oPointOnSOCL.Y;
                            oRow["LocationPointZ"] = oPointOnSOCL.Z;
                        }
                    }
                    if (oDataTable.Columns.Contains("HostId"))
                    {
                        // HostId stays DBNull for openings without a host.
                        if (oOpening.Host != null)
                        {
                            oRow["HostId"] = oOpening.Host.Id.IntegerValue;
                        }
                    }
                    oDataTable.Rows.Add(oRow);
                }
            }
        }
        /// <summary>
        /// Задание вектора в котором стена охватывает контур помещения по часовой.
        /// </summary>
        public static void SetWallData(Autodesk.Revit.UI.UIApplication app, System.Data.DataTable dtRoomsWalls)
        {
            // Vector is added on demand so that tables built without it can be passed in. It holds
            // a unit XYZ for each row.
            if (!dtRoomsWalls.Columns.Contains("Vector"))
            {
                dtRoomsWalls.Columns.Add("Vector", typeof(Autodesk.Revit.DB.XYZ));
            }
            // First pass: rows without a wall, such as those added by
            // AddRoomsWallsRowEmptyElement, are visited in agaId order. Each one tries to inherit
            // the wall of the wall row that ends where it starts.
            System.Data.DataView dv = new System.Data.DataView(dtRoomsWalls, "WallId is null", "agaId", System.Data.DataViewRowState.CurrentRows);
            foreach (System.Data.DataRowView dvRow in dv)
            {
                System.Data.DataRow oRow = dvRow.Row;
                // The filter matches wall rows whose end point lies within 0.001 of this row's
                // start point on each axis, as an open interval. Coordinates are formatted with
                // the invariant culture so the DataView expression always sees a dot as the
                // decimal separator. For example, a start X of 12.5 yields (LineEndX - 12.5) >
                // (-0.001).
                string filterString = "WallId is not null AND (LineEndX - " + Convert.ToString(oRow["LineStartX"], CultureInfo.InvariantCulture) + ") > (-0.001)  " +
                    "AND (LineEndX - " + Convert.ToString(oRow["LineStartX"], CultureInfo.InvariantCulture) + ") < (0.001)  AND (LineEndY - " + Convert.ToString(oRow["LineStartY"], CultureInfo.InvariantCulture) + ") > (-0.001)  " +
                    "AND (LineEndY - " + Convert.ToString(oRow["LineStartY"], CultureInfo.InvariantCulture) + ") < (0.001)  AND (LineEndZ - " + Convert.ToString(oRow["LineStartZ"], CultureInfo.InvariantCulture) + ") > (-0.001)  " +
                    "AND (LineEndZ - " + Convert.ToString(oRow["LineStartZ"], CultureInfo.InvariantCulture) + ") < (0.001) ";
                System.Data.DataView dvRoomsWallsStart = new System.Data.DataView(dtRoomsWalls, filterString, "",
                    System.Data.DataViewRowState.CurrentRows);
                // Data is copied only when exactly one wall row matches and that row's CurveType
                // holds the string Autodesk.Revit.DB.Line. Zero or several matches, or a non-line
                // curve, leave the row unchanged.
                if (dvRoomsWallsStart.Count == 1)
                {
                    if (Equals(dvRoomsWallsStart[0]["CurveType"], "Autodesk.Revit.DB.Line"))
                    {

                        oRow["WallId"] = dvRoomsWallsStart[0]["WallId"];
                        oRow["WallElement"] = dvRoomsWallsStart[0]["WallElement"];
                        oRow["WallHeight"] = dvRoomsWallsStart[0]["WallHeight"];
                        oRow["RoomId"] = dvRoomsWallsStart[0]["RoomId"];
                        oRow["RoomElement"] = dvRoomsWallsStart[0]["RoomElement"];
                        int idd = (int)oRow["agaId"];
                        int idws = (int)dvRoomsWallsStart[0]["agaId"];
                        Autodesk.Revit.DB.XYZ osp = new Autodesk.Revit.DB.XYZ((double)dvRoomsWallsStart[0]["LineStartX"], (double)dvRoomsWallsStart[0]["LineStartY"], (double)dvRoomsWallsStart[0]["LineStartZ"]);
                        Autodesk.Revit.DB.XYZ oep = new Autodesk.Revit.DB.XYZ((double)dvRoomsWallsStart[0]["LineEndX"], (double)dvRoomsWallsStart[0]["LineEndY"], (double)dvRoomsWallsStart[0]["LineEndZ"]);

                        // The direction depends on which row was numbered first. Example: the
                        // matched row has agaId 7 and runs from (0,0,0) to (10,0,0), and this row
                        // has agaId 8, so 8 > 7 gives (1,0,0). With agaId 6 instead, the result is
                        // (-1,0,0). Equal ids set no vector.
                        if (idd > idws)
                        {
                            oRow["Vector"] = (oep - osp).Normalize();
                        }
                        else if (idd < idws)
                        {
                            oRow["Vector"] = (osp - oep).Normalize();
                        }
                    }
                }
            }
            // Second pass: distinct WallId and RoomId pairs are taken from rows whose boundary
            // element is a FamilyInstance. For each pair, all rows of that wall and room, of any
            // element type, are regrouped in agaId order.
            dv = new System.Data.DataView(dtRoomsWalls, "BoundarySegmentElementTypeName='Autodesk.Revit.DB.FamilyInstance' ", "agaId", System.Data.DataViewRowState.CurrentRows);
            System.Data.DataTable wfiTable = dv.ToTable(true, "WallId", "RoomId");
            foreach (System.Data.DataRow wfiRow in wfiTable.Rows)
            {
                System.Data.DataView dvWallFamilyInstanceGrouping = new System.Data.DataView(dtRoomsWalls, "WallId=" + wfiRow["WallId"].ToString() + " AND RoomId=" + wfiRow["RoomId"].ToString(), "agaId",
                   System.Data.DataViewRowState.CurrentRows);
                if (dvWallFamilyInstanceGrouping.Count > 0)
                {
                    int t = dvWallFamilyInstanceGrouping.Count;
                    // Only groups of three or four segments are processed; any other count is
                    // skipped.
                    if (t == 4 || t == 3)
                    {
                    }
                    else
                    {
                        continue;
                    }
                    // Each segment receives the unit direction of the next segment in agaId order.
                    // With four segments the last one wraps to the first, and with three it takes
                    // the previous segment reversed. Example with rows a, b, c, d: a gets b's
                    // direction, b gets c's, c gets d's and d gets a's. With rows a, b, c, row c
                    // gets b's direction taken from b's end to its start.
                    for (int i = 0; i <= dvWallFamilyInstanceGrouping.Count - 1; i++)
                    {
                        Autodesk.Revit.DB.Curve oCurse = dvWallFamilyInstanceGrouping[i]["BoundarySegmentCurve"] as Autodesk.Revit.DB.Curve;
                        Autodesk.Revit.DB.Curve oPervCurse = null;
                        if (i == dvWallFamilyInstanceGrouping.Count - 1)
                        {
                            if (t == 4)
                            {
                                oPervCurse = dvWallFamilyInstanceGrouping[0]["BoundarySegmentCurve"] as Autodesk.Revit.DB.Curve;
                            }
                            else if (t == 3)
                            {
                                oPervCurse = dvWallFamilyInstanceGrouping[i - 1]["BoundarySegmentCurve"] as Autodesk.Revit.DB.Curve;
                                oPervCurse = Geometry.LineUtils.NewLineBound(Geometry.CurveUtils.GetEndPoint(oPervCurse, 1), Geometry.CurveUtils.GetEndPoint(oPervCurse, 0));
                            }
                        }
                        else
                        {
                            oPervCurse = dvWallFamilyInstanceGrouping[i + 1]["BoundarySegmentCurve"] as Autodesk.Revit.DB.Curve;
                        }
                        // The vector is set only when both curves are lines. Any other curve
                        // leaves Vector unchanged for that row.
                        if ((oCurse is Autodesk.Revit.DB.Line) && (oPervCurse is Autodesk.Revit.DB.Line))
                        {
                            Autodesk.Revit.DB.Curve oLine = oPervCurse as Autodesk.Revit.DB.Line;
                            dvWallFamilyInstanceGrouping[i]["Vector"] = (Geometry.CurveUtils.GetEndPoint(oLine, 1) - Geometry.CurveUtils.GetEndPoint(oLine, 0)).Normalize();
                        }
                    }
                }
            }
            // AcceptChanges commits every added, edited or deleted row in the table. Afterwards
            // all remaining rows report Unchanged and their previous values are no longer kept.
            dtRoomsWalls.AcceptChanges();
        }
        /// <summary>
        /// Добавить стену в контур помещения с пустыми стенами,  
        /// т.к. стены на поэтажном плане не отображаются.
        /// </summary>
        private static void AddRoomsWallsRowEmptyElement(UIApplication uiApp, ref System.Data.DataTable dtRoomsWalls, ref System.Data.DataTable dtHostedObjects, ref System.Data.DataTable dtDoors, ref System.Data.DataTable dtWindows, ref System.Data.DataTable dtGenericModels, BoundarySegment oBoundarySegment, ref int agaId, ref Autodesk.Revit.DB.Architecture.Room oRoom)
        {
            // Appends one boundary row with no wall. This is the kind of row that SetWallData's
            // first pass later fills from neighbouring wall rows.
            System.Data.DataRow oRow = dtRoomsWalls.NewRow();
            // agaId is the shared running counter passed by reference. It is written before the
            // row is added and incremented afterwards, so consecutive calls yield consecutive ids,
            // which SetWallData uses for ordering and direction.
            oRow["agaId"] = agaId;
            // With a null segment, the row holds only agaId.
            if (oBoundarySegment != null)
            {
                oRow["RoomId"] = oRoom.Id.IntegerValue;
                oRow["RoomElement"] = oRoom;
                var oGeoCurve = oBoundarySegment.GetCurve();
                if (oGeoCurve != null)
                {
                    oRow["BoundarySegmentCurve"] = oGeoCurve;
                    // Lines and arcs both store their length, the room's unbounded height and
                    // their start and end points. Any other curve type keeps only the curve
                    // itself, and its coordinate cells stay DBNull.
                    if (oGeoCurve is Line)
                    {
                        var oLine = oGeoCurve as Line;
                        oRow["Length"] = oLine.Length;
                        oRow["RoomUnboundedHeight"] = oRoom.UnboundedHeight;
                        oRow["LineStartX"] = oLine.GetEndPoint(0).X;
                        oRow["LineStartY"] = oLine.GetEndPoint(0).Y;
                        oRow["LineStartZ"] = oLine.GetEndPoint(0).Z;
                        oRow["LineEndX"] = oLine.GetEndPoint(1).X;
                        oRow["LineEndY"] = oLine.GetEndPoint(1).Y;
                        oRow["LineEndZ"] = oLine.GetEndPoint(1).Z;
                    }
                    else if (oGeoCurve is Arc)
                    {
                        var oArc = oGeoCurve as Arc;
                        oRow["Length"] = oArc.Length;
                        oRow["RoomUnboundedHeight"] = oRoom.UnboundedHeight;
                        oRow["LineStartX"] = oArc.GetEndPoint(0).X;
                        oRow["LineStartY"] = oArc.GetEndPoint(0).Y;
                        oRow["LineStartZ"] = oArc.GetEndPoint(0).Z;
                        oRow["LineEndX"] = oArc.GetEndPoint(1).X;
                        oRow["LineEndY"] = oArc.GetEndPoint(1).Y;
                        oRow["LineEndZ"] = oArc.GetEndPoint(1).Z;
                    }
                }
            }
            dtRoomsWalls.Rows.Add(oRow);
            agaId = agaId + 1;
        }
        /// <summary>
        /// Получить структуру ДатаТейбл для элементов классов HostedObjects и RoomWalls.
        /// </summary>
        public static DataTable GetWallsDTStructure()
        {
            // Columns built without a type argument, such as WallTypeName, CurveType and Material,
            // are string columns. This table does not define BoundarySegmentCurve,
            // BoundarySegmentElementTypeName or Vector, which other methods here read or write.
            // Those columns must be added before the table is used there, although SetWallData
            // adds Vector itself.
            DataTable dtValue = new DataTable("Walls");
            dtValue.Columns.Add("agaId", typeof(Int32));
            dtValue.Columns.Add("RoomId", typeof(Int32));
            dtValue.Columns.Add("RoomElement", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("RoomUnboundedHeight", typeof(Double));
            dtValue.Columns.Add("WallId", typeof(Int32));
            dtValue.Columns.Add("WallElement", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("WallTypeId", typeof(Int32));
            dtValue.Columns.Add("WallTypeElement", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("WallTypeName");
            dtValue.Columns.Add("CurveType");
            dtValue.Columns.Add("WallHeight", typeof(Double));
            dtValue.Columns.Add("Length", typeof(Double));
            dtValue.Columns.Add("CalculatingHeigth", typeof(Double));
            dtValue.Columns.Add("CalculatingHeigthDisplay", typeof(Double));
            dtValue.Columns.Add("AreaBrutto", typeof(Double));
            dtValue.Columns.Add("AreaNetto", typeof(Double));
            dtValue.Columns.Add("AreaBruttoDisplay", typeof(Double));
            dtValue.Columns.Add("AreaNettoDisplay", typeof(Double));
            dtValue.Columns.Add("LineStartX", typeof(Double));
            dtValue.Columns.Add("LineStartY", typeof(Double));
            dtValue.Columns.Add("LineStartZ", typeof(Double));
            dtValue.Columns.Add("LineEndX", typeof(Double));
            dtValue.Columns.Add("LineEndY", typeof(Double));
            dtValue.Columns.Add("LineEndZ", typeof(Double));
            dtValue.Columns.Add("Material");
            dtValue.Columns.Add("BoundaryCurve", typeof(Autodesk.Revit.DB.Curve));
            return dtValue;
        }
        /// <summary>
        /// Получить структуру ДатаТейбл для элементов класса Hole.
        /// </summary>
        public static DataTable GetDoorsDTStructure()
        {
            // Matches every optional column that GetFamilyInstances checks for, so all location,
            // host and room cells can be filled. The Uid columns are strings that hold UniqueId
            // values.
            DataTable dtValue = new DataTable("Doors");
            dtValue.Columns.Add("Id", typeof(Int32));
            dtValue.Columns.Add("ElementObject", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("Location");
            dtValue.Columns.Add("LocationPointX", typeof(Double));
            dtValue.Columns.Add("LocationPointY", typeof(Double));
            dtValue.Columns.Add("LocationPointZ", typeof(Double));
            dtValue.Columns.Add("HostId", typeof(Int32));
            dtValue.Columns.Add("FromRoom", typeof(Autodesk.Revit.DB.Architecture.Room));
            dtValue.Columns.Add("ToRoom", typeof(Autodesk.Revit.DB.Architecture.Room));
            dtValue.Columns.Add("Room", typeof(Autodesk.Revit.DB.Architecture.Room));
            dtValue.Columns.Add("FromRoomUid");
            dtValue.Columns.Add("ToRoomUid");
            dtValue.Columns.Add("RoomUid");
            return dtValue;
        }
        /// <summary>
        /// Получить структуру ДатаТейбл для элементов класса HostedObjects.
        /// </summary>
        public static DataTable GetHostedObjectsDTStructure()
        {
            // Defines agaId plus paired id and element columns for host and hosted objects. Type
            // is a string column, and the remaining columns are typed.
            DataTable dtValue = new DataTable("HostedObjects");
            dtValue.Columns.Add("agaId", typeof(Int32));
            dtValue.Columns.Add("Type");
            dtValue.Columns.Add("HostId", typeof(Int32));
            dtValue.Columns.Add("HostElement", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("HostedId", typeof(Int32));
            dtValue.Columns.Add("HostedElement", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("Distance2Host", typeof(System.Double));
            dtValue.Columns.Add("Qualified", typeof(System.Boolean));
            dtValue.Columns.Add("QualifiedX", typeof(System.Double));
            dtValue.Columns.Add("QualifiedY", typeof(System.Double));
            dtValue.Columns.Add("QualifiedZ", typeof(System.Double));
            return dtValue;
        }
        /// <summary>
        /// Получить структуру ДатаТейбл для элементов класса RoomCeilings.
        /// </summary>
        public static DataTable GetRoomCeilingsDTStructure()
        {
            // Matches the five columns that GetRoomCeilings writes. CeilingOffset stays DBNull
            // when a ceiling lacks the offset parameter.
            DataTable dtValue = new DataTable("RoomCeilings");
            dtValue.Columns.Add("RoomId", typeof(Int32));
            dtValue.Columns.Add("RoomElement", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("CeilingId", typeof(Int32));
            dtValue.Columns.Add("CeilingElement", typeof(Autodesk.Revit.DB.Element));
            dtValue.Columns.Add("CeilingOffset", typeof(Double));
            return dtValue;
        }
        /// <summary>
        /// Добавить в расчетный дататейбл потолки и полы.
        /// </summary>
        private static void AddCeilingsAndFloors(UIApplication uiApp, Autodesk.Revit.DB.Architecture.Room room, ref System.Data.DataTable dtDisplyData, ref System.Data.DataTable dtRoomsWalls, ref int agaId)
        {
            // Finds the nearest face of a floor, roof or ceiling below and above the room's
            // location point along a vertical line. At most two faces are passed to
            // AddRoomsWallsRowFloor, and only the active document is searched.
            var originalRoomLocationPointPoint = Geometry.LocationUtils.GetLocationPointPoint(room);
            //нижнее перекрытие стоит считать по конструкции помещения, т.к. в некоторых проектах перекрытие больше помещения
            //из-за чего помещение считается за выходящее за границы контура.
            double roomLocationPointZ = originalRoomLocationPointPoint.Z + 0.001;
            // Each solid is intersected with the unbounded vertical line through the location
            // point. The +0.001 threshold above makes a hit exactly at the location point's height
            // count as below, for example a slab top at Z = 0 when the point is at Z = 0.
            Autodesk.Revit.DB.Line oline = Geometry.LineUtils.NewLineUnbound(originalRoomLocationPointPoint, Autodesk.Revit.DB.XYZ.BasisZ);
            // The search outline runs from 2 internal units (feet) below the point to 2 above the
            // room's unbounded height, with zero width in X and Y. Only elements whose bounding
            // boxes touch that vertical segment are collected. For a point at Z = 0 and a height
            // of 9, it runs from Z = -2 to Z = 11.
            Autodesk.Revit.DB.XYZ downPoint = new XYZ(originalRoomLocationPointPoint.X, originalRoomLocationPointPoint.Y, originalRoomLocationPointPoint.Z - 2);
            Autodesk.Revit.DB.XYZ upPoint = new XYZ(originalRoomLocationPointPoint.X, originalRoomLocationPointPoint.Y, originalRoomLocationPointPoint.Z + room.UnboundedHeight + 2);
            Autodesk.Revit.DB.Outline ol = new Outline(downPoint, upPoint);
            var oBoundingBoxIntersectsFilter = new Autodesk.Revit.DB.BoundingBoxIntersectsFilter(ol);

            FilteredElementCollector oFEC = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);
            oFEC.WherePasses(oBoundingBoxIntersectsFilter);
            ElementFace elementFaceFindTop = null;
            ElementFace elementFaceFindBottom = null;
            foreach (Element oElement in oFEC)
            {
                // Only roofs, floors and CeilingAndFloor elements are considered. Walls and other
                // elements caught by the box are ignored.
                if (oElement is RoofBase
                    || oElement is Floor
                    || oElement is CeilingAndFloor)
                {
                    // получить солиды перекрытия
                    var solids = Geometry.SolidUtilities.GetSolids(oElement, false);
                    // для каждого из солидов выполняем расчет точек пересечения
                    // с линией проходящей через центр помещения, сначлала ищем нижнее перекрытие
                    // затем ищем верхние
                    foreach (Solid oSolid in solids)
                    {
                        List<Autodesk.Revit.DB.Face> findFaces = null;
                        // список полученных точек пересечения с потолками и полами.
                        var findFloorCeilintPoints = Geometry.IntersectionUtils.FindIntersectionsMethod(oline, oSolid, out findFaces, uiApp.Application);
                        // Points and findFaces are read with the same index, so the intersection
                        // helper must return them in matching order.
                        for (int i = 0; i < findFloorCeilintPoints.Count; i++)
                        {
                            // Below the threshold the highest hit is kept, and above it the
                            // lowest, which gives the faces nearest the room. Example: hits at Z
                            // -0.5 and 0.0 both lie below 0.001, and 0.0 wins; hits at 9.0 and 9.8
                            // lie above, and 9.0 wins. Ties keep the first hit found.
                            if (findFloorCeilintPoints[i].Z < roomLocationPointZ)
                            {
                                if (elementFaceFindBottom == null)
                                {
                                    elementFaceFindBottom = new ElementFace(oElement, findFaces[i],
                                        GetMaterialName(oElement, findFaces[i] as PlanarFace)
                                        , findFloorCeilintPoints[i]);
                                }
                                else
                                {
                                    if (elementFaceFindBottom.pointOnFace.Z < findFloorCeilintPoints[i].Z)
                                    {
                                        elementFaceFindBottom = new ElementFace(oElement, findFaces[i],
                                            GetMaterialName(oElement, findFaces[i] as PlanarFace)
                                            , findFloorCeilintPoints[i]);
                                    }
                                }
                            }
                            else
                            {
                                if (elementFaceFindTop == null)
                                {
                                    elementFaceFindTop = new ElementFace(oElement, findFaces[i],
                                        GetMaterialName(oElement, findFaces[i] as PlanarFace)
                                        , findFloorCeilintPoints[i]);
                                }
                                else
                                {
                                    if (elementFaceFindTop.pointOnFace.Z > findFloorCeilintPoints[i].Z)
                                    {
                                        elementFaceFindTop = new ElementFace(oElement, findFaces[i],
                                            GetMaterialName(oElement, findFaces[i] as PlanarFace)
                                            , findFloorCeilintPoints[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The top face is added before the bottom one, and each is written through
            // AddRoomsWallsRowFloor with the shared agaId counter. When no face was found on a
            // side, nothing is written for that side.
            ElementFaceList oElementFaces = new ElementFaceList();
            if (elementFaceFindTop != null)
            {
                oElementFaces.Add(elementFaceFindTop);
            }
            if (elementFaceFindBottom != null)
            {
                oElementFaces.Add(elementFaceFindBottom);
            }
            foreach (ElementFace oElementFace in oElementFaces.ElementFaces)
            {
                AddRoomsWallsRowFloor(uiApp, oElementFace, ref dtDisplyData, ref dtRoomsWalls, ref agaId, ref room);
            }
        }
        /// <summary>
        /// Получить имя материала грани, определив, нижняя она или верхняя.
        /// </summary>
        private static string GetMaterialName(Element el,
            Autodesk.Revit.DB.PlanarFace pf)
        {
            // Returns an empty string for a non-planar face (the as-cast then gives null), when no
            // material is found, or on any exception.
            try
            {
                if (pf == null)
                    return "";
                string sMaterialName = "";
                Material material = null;
                var isbottomFace = false;
                // The flag is set when the normal lies within 90 degrees of +Z, meaning the face
                // points upward. A normal of (0,0,1) gives angle 0 and true, (0,0,-1) gives π and
                // false, and a vertical face at exactly π/2 gives false. The flag is then passed
                // to GetMaterialFromCompoundStructure.
                if (pf.FaceNormal.AngleTo(XYZ.BasisZ) < System.Math.PI / 2)
                {
                    isbottomFace = true;
                }
                material = ElementUtils.ElementInfoUtils.GetMaterialFromCompoundStructure(el, isbottomFace);

                if (material != null)
                {
                    sMaterialName = material.Name;
                }
                return sMaterialName;
            }
            catch (Exception)
            {
            }
            return "";
        }
        /// <summary>
        /// Получить нормаль, направленную наружу для пола и крыши
        /// </summary>
        private static XYZ GetNormal4VerticalFace(double roomLocationPoint, XYZ normal, XYZ origin)
        {
            // Origins below the given height are treated as floor faces, and the normal is flipped
            // if it lies more than 90 degrees from -Z, so the result never points upward. Origins
            // at or above that height are treated as roof faces and flipped toward +Z instead.
            // Example: an origin below with normal (0,0,1) is π from -Z, so it becomes (0,0,-1).
            // Horizontal normals, at exactly 90 degrees, are returned unchanged.
            XYZ oReturn = normal;
            if (origin.Z < roomLocationPoint)
            {
                // пол
                if (normal.AngleTo(XYZ.BasisZ * -1) > (System.Math.PI / 2))
                {
                    oReturn = normal * -1;
                }
            }
            else
            {
                // крыша
                if (normal.AngleTo(XYZ.BasisZ) > (System.Math.PI / 2))
                {
                    oReturn = normal * -1;
                }
            }
            return oReturn;
        }


    }
}
