/*
 * Builds two parallel DataTables from a room's boundary segments, one row pair per segment. The
 * display table gets values passed through Document_Length_DUT_FromApi and rounded, and the raw
 * table gets internal API values, endpoints and the boundary curve. The pair is linked by a
 * running agaId that each Add method writes into both rows and then increments. Three builders
 * cover segments with no element, model-curve segments and wall segments; only the wall builder
 * also feeds hosted doors, windows and generic models through SetDistance2HostedObject, for the
 * wall itself and, recursively, for walls joined to it by geometry. Check4Gap reads the raw table
 * back to test a segment's two neighbours within its room.
 */
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

using BelveTra.Revit.UnitUtilities;
using BelveTra.Geometry;
using BelveTra.ElementExtentions;

using Document = Autodesk.Revit.DB.Document;


namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    public partial class RoomWalls
    {
        
        #region ====== GetWidthAndHeight =========
        
        /// <summary>
        /// აბრუნებს კედლის სისქეს და სიმაღლეს
        /// </summary>        
        public static void GetWidthAndHeight(Wall oWall, ref double Width, ref double Height)
        {
            // Width and Height are ref so the caller's values stay as they were when a parameter
            // is missing or not stored as Double; whatever is read is the raw AsDouble value, in
            // internal units.
            Parameter p_width = ParameterUtilsAc.GetParameter(oWall, BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
            Parameter p_height = ParameterUtilsAc.GetParameter(oWall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);

            if (p_width != null)
            {
                if (p_width.StorageType == StorageType.Double)
                {
                    Width = p_width.AsDouble();
                }
            }

            if (p_height != null)
            {
                if (p_height.StorageType == StorageType.Double)
                {
                    Height = p_height.AsDouble();
                }

            }
        }

        #endregion
        
        #region ======== Check4Gap ========

        /// <summary>
        /// Returns true when the segments just before and just after agaId in the same room carry
        /// the same WallId, for example a gap row with a wall segment on each side. With a room
        /// holding agaIds 10 to 13 and agaId 10, the previous neighbour wraps to 13 and the next is
        /// 11; if rows 13 and 11 both hold WallId 42 the result is true. Neighbours are looked up
        /// by agaId plus or minus one across the whole table, so this relies on a room's rows
        /// having consecutive agaIds.
        /// </summary>
        private static bool Check4Gap(DataTable dtRoomsWalls, int agaId)
        {
            try
            {
                // agaId must match exactly one row; zero or several matches end the check with
                // false.
                DataView dvRm = new DataView(dtRoomsWalls, "agaId=" + agaId.ToString(), "", DataViewRowState.CurrentRows);
                
                if (dvRm.Count == 1)
                {
                }
                else
                {
                    return false;
                }

                // RoomId is parsed from its string form; a row built from a null segment has
                // DBNull here, whose empty string makes int.Parse throw, and the catch turns that
                // into false.
                int pRoomId = int.Parse(dvRm[0]["RoomId"].ToString());

                // Sorting by agaId makes index 0 the room's smallest id and the last index its
                // largest, which sets the wrap-around bounds below.
                DataView dvRmWalls = new DataView(dtRoomsWalls, "RoomId=" + pRoomId.ToString(), "agaId", DataViewRowState.CurrentRows);

                int iCount = dvRmWalls.Count;

                if (iCount == 0)
                {
                    return false;
                }

                int MinAgaId = int.Parse(dvRmWalls[0]["agaId"].ToString());
                int MaxAgaId = int.Parse(dvRmWalls[iCount - 1]["agaId"].ToString());
                

                DataView dv2 = null;
                DataView dv3 = null;

                // The boundary is treated as a closed loop: stepping back from the room's first
                // row lands on its last row.
                if (!(((agaId - 1) < MinAgaId)))
                {
                    dv2 = new DataView(dtRoomsWalls, "agaId=" + (agaId - 1).ToString(), "", DataViewRowState.CurrentRows);
                }
                else
                {
                    dv2 = new DataView(dtRoomsWalls, "agaId=" + MaxAgaId.ToString(), "", DataViewRowState.CurrentRows);
                }
                
                // Stepping forward from the room's last row wraps to its first row.
                if (!(((agaId + 1) > MaxAgaId)))
                {
                    dv3 = new DataView(dtRoomsWalls, "agaId=" + (agaId + 1).ToString(), "", DataViewRowState.CurrentRows);
                }
                else
                {
                    dv3 = new DataView(dtRoomsWalls, "agaId=" + MinAgaId.ToString(), "", DataViewRowState.CurrentRows);
                }

                // Rows from empty segments leave WallId as DBNull, so an empty neighbour makes the
                // parse throw and the result is false. A neighbour view with no rows throws on the
                // index the same way. In a room with one row, both neighbours are that row itself.
                // In a room with two rows, both neighbours are the other row. Either way the
                // result is true whenever that row has a WallId.
                int isInd = int.Parse(dv2[0]["WallId"].ToString());
                int inInd = int.Parse(dv3[0]["WallId"].ToString());

                if (isInd == inInd)
                {
                    return true;
                }

                return false;

            }
            catch (Exception)
            {
                // Any lookup or parse failure is reported as no match rather than thrown to the
                // caller.
                return false;
            }
        }

        #endregion

        #region ======== AddRoomsWallsRowEmptyElement ========

        /// <summary>
        /// ემატება ცარიელი სეგმენტის შესაბამისი ხაზის მონაცემები
        /// </summary>        
        private static void AddRoomsWallsRowEmptyElement(UIApplication uiApp, ref DataTable dtDisplyData, ref DataTable dtRoomsWalls, ref DataTable dtHostedObjects, ref DataTable dtDoors, ref DataTable dtWindows, ref DataTable dtGenericModels, BoundarySegment oBoundarySegment, ref int agaId, ref Room oRoom)
        {
            // Rows are filled fully before they are added to their tables. Because no element is
            // resolved, ElementType, WallId and the wall-type columns stay DBNull, which is what
            // Check4Gap later meets on such rows.
            DataRow dr = dtDisplyData.NewRow();
            DataRow dr2 = dtRoomsWalls.NewRow();

            // agaId is the shared key that ties this display row to its raw row and orders the
            // segments of a room.
            dr["agaId"] = agaId;
            dr2["agaId"] = agaId;


            // With a null segment only agaId is written, but both rows are still added and the
            // counter still advances, so the sequence of ids stays unbroken.
            if (oBoundarySegment != null)
            {
                dr["RoomId"] = oRoom.Id.IntegerValue;
                dr["RoomElement"] = oRoom;
                dr2["RoomId"] = oRoom.Id.IntegerValue;
                dr2["RoomElement"] = oRoom;
                dr["RoomNumber"] = oRoom.Number;


                Curve curve = oBoundarySegment.GetCurve();

                if (curve != null)
                {
                    // CurveType holds the curve object's ToString text, used as a type label.
                    dr["CurveType"] = curve.ToString();

                    // Only Line and Arc curves get lengths and endpoints; any other curve kind
                    // leaves those columns DBNull while BoundaryCurve is still stored below.
                    if (curve is Line)
                    {
                        Line lineWall = curve as Line;

                        // The display row takes each length after Document_Length_DUT_FromApi on
                        // the active document, rounded to 3 decimals, while dr2 keeps the
                        // unconverted API value for later geometry work.
                        dr["ApproximateLength"] = Math.Round(lineWall.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["Length"] = Math.Round(lineWall.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["RoomUnboundedHeight"] = Math.Round(oRoom.UnboundedHeight.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                        dr2["Length"] = lineWall.Length;
                        dr2["RoomUnboundedHeight"] = oRoom.UnboundedHeight;

                        // Start and end coordinates come from CurveUtils.GetEndPoint with index 0
                        // and 1; each axis is stored in its own column.
                        dr2["LineStartX"] = CurveUtils.GetEndPoint(lineWall, 0).X;
                        dr2["LineStartY"] = CurveUtils.GetEndPoint(lineWall, 0).Y;
                        dr2["LineStartZ"] = CurveUtils.GetEndPoint(lineWall, 0).Z;

                        dr2["LineEndX"] = CurveUtils.GetEndPoint(lineWall, 1).X;
                        dr2["LineEndY"] = CurveUtils.GetEndPoint(lineWall, 1).Y;
                        dr2["LineEndZ"] = CurveUtils.GetEndPoint(lineWall, 1).Z;
                    }
                    else if (curve is Arc)
                    {
                        Arc arcWall = curve as Arc;

                        dr["ApproximateLength"] = Math.Round(arcWall.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["Length"] = Math.Round(arcWall.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["RoomUnboundedHeight"] = Math.Round(oRoom.UnboundedHeight.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                        dr2["Length"] = arcWall.Length;
                        dr2["RoomUnboundedHeight"] = oRoom.UnboundedHeight;

                        dr2["LineStartX"] = CurveUtils.GetEndPoint(arcWall, 0).X;
                        dr2["LineStartY"] = CurveUtils.GetEndPoint(arcWall, 0).Y;
                        dr2["LineStartZ"] = CurveUtils.GetEndPoint(arcWall, 0).Z;

                        dr2["LineEndX"] = CurveUtils.GetEndPoint(arcWall, 1).X;
                        dr2["LineEndY"] = CurveUtils.GetEndPoint(arcWall, 1).Y;
                        dr2["LineEndZ"] = CurveUtils.GetEndPoint(arcWall, 1).Z;
                    }

                    // The curve object itself is kept in the raw row so later steps can work on
                    // the exact segment geometry.
                    dr2["BoundaryCurve"] = curve;
                }
            }


            // The counter is incremented only after both rows are added, so the next segment gets
            // the next id.
            dtDisplyData.Rows.Add(dr);
            dtRoomsWalls.Rows.Add(dr2);

            agaId = agaId + 1;
        }
        
        #endregion
        
        #region ======== AddRoomsModelCurveRow ========

        /// <summary>
        /// ემატება RoomsModelCurve-ს შესაბამისი ხაზის მონაცემები
        /// </summary>        
        private static void AddRoomsModelCurveRow(UIApplication uiApp, ref DataTable dtDisplyData, ref DataTable dtRoomsWalls, ref DataTable dtHostedObjects, ref DataTable dtDoors, ref DataTable dtWindows, ref DataTable dtGenericModels, BoundarySegment oBoundarySegment, ref int agaId, ref Room oRoom)
        {
            // The segment must be non-null and resolve to a ModelCurve: its ElementId is used
            // before the null check further down, and modelCurve is dereferenced without a check.
            DataRow dr = dtDisplyData.NewRow();
            DataRow dr2 = dtRoomsWalls.NewRow();

            Element element = CollectorUtils.GetElement(oRoom.Document, oBoundarySegment.ElementId);
            ModelCurve modelCurve = element as ModelCurve;
            
            // ElementType stores the element's ToString text, which lets the display tell
            // model-curve rows from wall rows.
            dr["ElementType"] = element.ToString();
            dr["WallId"] = modelCurve.Id.IntegerValue;
            dr["WallElement"] = modelCurve;

            dr2["WallId"] = modelCurve.Id.IntegerValue;
            dr2["WallElement"] = modelCurve;
            
            // The wall height parameter is read from the model curve; WallHeight is written only
            // when it exists and is a Double, otherwise it stays DBNull.
            Parameter param_ = ParameterUtilsAc.GetParameter(modelCurve, BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            if (param_ != null)
            {
                if (param_.StorageType == StorageType.Double)
                {
                    dr2["WallHeight"] = param_.AsDouble();
                }
            }
            

            dr["agaId"] = agaId;
            dr2["agaId"] = agaId;


            // This check only guards the room and curve columns; the segment has already been
            // dereferenced above.
            if (oBoundarySegment != null)
            {
                dr["RoomId"] = oRoom.Id.IntegerValue;
                dr["RoomElement"] = oRoom;
                dr2["RoomId"] = oRoom.Id.IntegerValue;
                dr2["RoomElement"] = oRoom;
                dr["RoomNumber"] = oRoom.Number;
                
                Curve curve = oBoundarySegment.GetCurve();

                if (curve != null)
                {
                    dr["CurveType"] = curve.ToString();

                    if (curve is Line)
                    {
                        Line lineWall = curve as Line;

                        // Same split as for other rows: rounded, converted lengths for display and
                        // raw values in dr2.
                        dr["ApproximateLength"] = Math.Round(lineWall.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["Length"] = Math.Round(lineWall.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["RoomUnboundedHeight"] = Math.Round(oRoom.UnboundedHeight.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                        dr2["Length"] = lineWall.Length;
                        dr2["RoomUnboundedHeight"] = oRoom.UnboundedHeight;

                        // Endpoints are stored per axis so the raw table holds the segment
                        // geometry without needing the curve object.
                        dr2["LineStartX"] = CurveUtils.GetEndPoint(lineWall, 0).X;
                        dr2["LineStartY"] = CurveUtils.GetEndPoint(lineWall, 0).Y;
                        dr2["LineStartZ"] = CurveUtils.GetEndPoint(lineWall, 0).Z;

                        dr2["LineEndX"] = CurveUtils.GetEndPoint(lineWall, 1).X;
                        dr2["LineEndY"] = CurveUtils.GetEndPoint(lineWall, 1).Y;
                        dr2["LineEndZ"] = CurveUtils.GetEndPoint(lineWall, 1).Z;
                    }
                    else if (curve is Arc)
                    {
                        Arc arcWall = curve as Arc;

                        dr["ApproximateLength"] = Math.Round(arcWall.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["Length"] = Math.Round(arcWall.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["RoomUnboundedHeight"] = Math.Round(oRoom.UnboundedHeight.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                        dr2["Length"] = arcWall.Length;
                        dr2["RoomUnboundedHeight"] = oRoom.UnboundedHeight;

                        dr2["LineStartX"] = CurveUtils.GetEndPoint(arcWall, 0).X;
                        dr2["LineStartY"] = CurveUtils.GetEndPoint(arcWall, 0).Y;
                        dr2["LineStartZ"] = CurveUtils.GetEndPoint(arcWall, 0).Z;

                        dr2["LineEndX"] = CurveUtils.GetEndPoint(arcWall, 1).X;
                        dr2["LineEndY"] = CurveUtils.GetEndPoint(arcWall, 1).Y;
                        dr2["LineEndZ"] = CurveUtils.GetEndPoint(arcWall, 1).Z;
                    }

                    dr2["BoundaryCurve"] = curve;
                }
            }


            // Adding both rows and then incrementing keeps agaId aligned between the tables and
            // unique per segment.
            dtDisplyData.Rows.Add(dr);
            dtRoomsWalls.Rows.Add(dr2);

            agaId = agaId + 1;
        }
        #endregion
        
        #region ======== AddRoomsWallsRow ========

        /// <summary>
        /// ემატება კედლის შესაბამისი ხაზის მონაცემები
        /// </summary>        
        private static void AddRoomsWallsRow(UIApplication uiApp, ref DataTable dtDisplyData, ref DataTable dtRoomsWalls, ref DataTable dtHostedObjects, ref DataTable dtDoors, ref DataTable dtWindows, ref DataTable dtGenericModels, BoundarySegment oBoundarySegment, ref int agaId, ref Room oRoom)
        {
            // The segment must be non-null and resolve to a Wall, since the element is cast and
            // used without a null check before the segment check below.
            DataRow dr = dtDisplyData.NewRow();
            DataRow dr2 = dtRoomsWalls.NewRow();

            Element element = CollectorUtils.GetElement(oRoom.Document, oBoundarySegment.ElementId);
            Wall oWall = element as Wall;

            dr["ElementType"] = element.ToString();
            dr["WallId"] = oWall.Id.IntegerValue;
            dr["WallElement"] = oWall;

            dr2["WallId"] = oWall.Id.IntegerValue;
            dr2["WallElement"] = oWall;

            // WallHeight is stored only when the user height parameter exists as a Double, in
            // internal units.
            Parameter param_ = ParameterUtilsAc.GetParameter(oWall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            if (param_ != null)
            {
                if (param_.StorageType == StorageType.Double)
                {
                    dr2["WallHeight"] = param_.AsDouble();
                }
            }
            
            dr["agaId"] = agaId;
            dr2["agaId"] = agaId;

            // Type id, element and name are written only when the wall reports a type; otherwise
            // those columns stay DBNull.
            if (oWall.WallType != null)
            {
                dr2["WallTypeId"] = oWall.WallType.Id.IntegerValue;
                dr2["WallTypeElement"] = oWall.WallType;

                dr["WallTypeName"] = oWall.WallType.Name;
                dr["WallTypeElement"] = oWall.WallType;
                dr2["WallTypeName"] = oWall.WallType.Name;
            }
            

            // Room columns and geometry need the segment; the wall columns above are filled
            // regardless.
            if (oBoundarySegment != null)
            {
                dr["RoomId"] = oRoom.Id.IntegerValue;
                dr["RoomElement"] = oRoom;
                dr2["RoomId"] = oRoom.Id.IntegerValue;
                dr2["RoomElement"] = oRoom;
                dr["RoomNumber"] = oRoom.Number;


                Curve curve = oBoundarySegment.GetCurve();

                if (curve != null)
                {
                    dr["CurveType"] = curve.ToString();

                    if (curve is Line)
                    {
                        Line lineWall = curve as Line;

                        // Display values are converted and rounded to 3 decimals; dr2 below keeps
                        // the raw internal lengths.
                        dr["ApproximateLength"] = Math.Round(lineWall.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["Length"] = Math.Round(lineWall.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["RoomUnboundedHeight"] = Math.Round(oRoom.UnboundedHeight.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                        dr2["Length"] = lineWall.Length;
                        dr2["RoomUnboundedHeight"] = oRoom.UnboundedHeight;

                        
                        // Doors, windows and generic models are each passed with the same boundary
                        // line, wall, room and agaId, so hosted entries can be tied to this
                        // segment; null as the last argument marks the wall as the segment's own
                        // wall rather than a joined one.
                        SetDistance2HostedObject(uiApp, dtHostedObjects, dtDoors, lineWall, oWall, oRoom, agaId, null);
                        SetDistance2HostedObject(uiApp, dtHostedObjects, dtWindows, lineWall, oWall, oRoom, agaId, null);
                        SetDistance2HostedObject(uiApp, dtHostedObjects, dtGenericModels, lineWall, oWall, oRoom, agaId, null);

                        // Seeding the visited list with this wall's id keeps the joined-wall
                        // search from coming back to it.
                        List<int> checkedIds = new List<int>() { oWall.Id.IntegerValue };
                        // აქ სხვა კედლებიც შეგვიძლია შევამოწმოთ, რომლებიც არის ამ კედლის ჯგუფის ნაწილი
                        CheckForJoinedGeometryWalls(uiApp,dtHostedObjects, dtDoors, dtWindows, dtGenericModels, agaId, oRoom, oWall, lineWall, oWall, ref checkedIds);

                        dr2["LineStartX"] = CurveUtils.GetEndPoint(lineWall, 0).X;
                        dr2["LineStartY"] = CurveUtils.GetEndPoint(lineWall, 0).Y;
                        dr2["LineStartZ"] = CurveUtils.GetEndPoint(lineWall, 0).Z;

                        dr2["LineEndX"] = CurveUtils.GetEndPoint(lineWall, 1).X;
                        dr2["LineEndY"] = CurveUtils.GetEndPoint(lineWall, 1).Y;
                        dr2["LineEndZ"] = CurveUtils.GetEndPoint(lineWall, 1).Z;
                    }
                    else if (curve is Arc)
                    {
                        // The arc branch mirrors the line branch; passing an Arc selects the Arc
                        // overloads of the hosted-object and joined-wall calls.
                        Arc arcWall = curve as Arc;

                        dr["ApproximateLength"] = Math.Round(arcWall.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["Length"] = Math.Round(arcWall.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                        dr["RoomUnboundedHeight"] = Math.Round(oRoom.UnboundedHeight.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                        dr2["Length"] = arcWall.Length;
                        dr2["RoomUnboundedHeight"] = oRoom.UnboundedHeight;
                        
                        // Hosted objects are looked up against the arc curve instead of a line,
                        // with the same agaId link.
                        SetDistance2HostedObject(uiApp, dtHostedObjects, dtDoors, arcWall, oWall, oRoom, agaId, null);
                        SetDistance2HostedObject(uiApp, dtHostedObjects, dtWindows, arcWall, oWall, oRoom, agaId, null);
                        SetDistance2HostedObject(uiApp, dtHostedObjects, dtGenericModels, arcWall, oWall, oRoom, agaId, null);

                        // A fresh visited list per segment means a wall joined to several boundary
                        // walls is searched again for each of them.
                        List<int> checkedIds = new List<int>() { oWall.Id.IntegerValue };
                        // აქ სხვა კედლებიც შეგვიძლია შევამოწმოთ, რომლებიც არის ამ კედლის ჯგუფის ნაწილი
                        CheckForJoinedGeometryWalls(uiApp, dtHostedObjects, dtDoors, dtWindows, dtGenericModels, agaId, oRoom, oWall, arcWall, oWall, ref checkedIds);


                        dr2["LineStartX"] = CurveUtils.GetEndPoint(arcWall, 0).X;
                        dr2["LineStartY"] = CurveUtils.GetEndPoint(arcWall, 0).Y;
                        dr2["LineStartZ"] = CurveUtils.GetEndPoint(arcWall, 0).Z;

                        dr2["LineEndX"] = CurveUtils.GetEndPoint(arcWall, 1).X;
                        dr2["LineEndY"] = CurveUtils.GetEndPoint(arcWall, 1).Y;
                        dr2["LineEndZ"] = CurveUtils.GetEndPoint(arcWall, 1).Z;
                    }

                    // BoundaryCurve is written for any non-null curve, including kinds that got no
                    // lengths above.
                    dr2["BoundaryCurve"] = curve;
                }
            }


            // Both rows are added together and the counter advanced so the next segment's rows get
            // the next agaId.
            dtDisplyData.Rows.Add(dr);
            dtRoomsWalls.Rows.Add(dr2);

            agaId = agaId + 1;
        }
        #endregion

        #region ============== CheckForJoinedGeometryWalls ===============

        /// <summary>
        /// Checks all walls with joined geometry to find and add all host objects to dataTables
        /// </summary>
        private static void CheckForJoinedGeometryWalls(UIApplication uiApp, DataTable dtHostedObjects, DataTable dtDoors, DataTable dtWindows, DataTable dtGenericModels, int agaId, Room oRoom, Wall oWall, Line oLine, Wall originalWall, ref List<int> checkedIds)
        {
            // Depth-first walk over the geometry-join graph starting at oWall. Each joined element
            // that is a Wall and not yet visited is added to checkedIds before its hosted objects
            // are read and before recursing, so cycles end. Example: wall 1 is joined to 2, and 2
            // is joined to 1 and 3. Starting with {1}, the walk visits 2 ({1,2}); from 2 it skips
            // 1 and visits 3 ({1,2,3}). oLine, agaId and originalWall are passed down unchanged,
            // so everything found is attributed to the original boundary segment. Non-wall joined
            // elements are skipped and not walked through.
            try
            {
                // JoinGeometryUtils.GetJoinedElements მუშაობს კედლებისთვის, რომლებიც არის joined geometry-ით
                List<ElementId> joinedElements = JoinGeometryUtils.GetJoinedElements(uiApp.ActiveUIDocument.Document, oWall).ToList();

                // An empty join list ends this branch of the recursion.
                if (joinedElements != null && joinedElements.Count > 0)
                {
                    foreach (ElementId id in joinedElements)
                    {
                        try
                        {
                            // The element is skipped when it is the invalid id, the current wall,
                            // the starting wall or any wall already visited; the last test is what
                            // stops revisits across branches.
                            if (id != ElementId.InvalidElementId && id != oWall.Id && id != originalWall.Id && 
                                !checkedIds.Any(x => x == id.IntegerValue))
                            {
                                Element element = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, id);
                                Wall joinedWall = element as Wall;
                                
                                if (joinedWall != null)
                                {
                                    // Add to checked list to prevent infinite recursion
                                    checkedIds.Add(id.IntegerValue);

                                    // Add hosted objects from the joined wall
                                    SetDistance2HostedObject(uiApp, dtHostedObjects, dtDoors, oLine, joinedWall, oRoom, agaId, originalWall);
                                    // Windows and generic models go through the same call with the
                                    // joined wall as host and originalWall as the wall the segment
                                    // belongs to.
                                    SetDistance2HostedObject(uiApp, dtHostedObjects, dtWindows, oLine, joinedWall, oRoom, agaId, originalWall);
                                    SetDistance2HostedObject(uiApp, dtHostedObjects, dtGenericModels, oLine, joinedWall, oRoom, agaId, originalWall);

                                    // Recursively check walls joined to this one
                                    CheckForJoinedGeometryWalls(uiApp, dtHostedObjects, dtDoors, dtWindows, dtGenericModels, agaId, oRoom, joinedWall, oLine, originalWall, ref checkedIds);
                                }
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
                // If JoinGeometryUtils fails, continue without error
            }
        }

        /// <summary>
        /// Overload for Arc curves
        /// </summary>
        private static void CheckForJoinedGeometryWalls(UIApplication uiApp, DataTable dtHostedObjects, DataTable dtDoors, DataTable dtWindows, DataTable dtGenericModels, int agaId, Room oRoom, Wall oWall, Arc oArc, Wall originalWall, ref List<int> checkedIds)
        {
            // Same walk as the Line overload, with the arc carried unchanged to every
            // hosted-object call and recursive step. The inner try lets one failing joined id be
            // skipped without stopping the rest. The outer catch leaves the tables as they were
            // filled so far if reading the join list fails.
            try
            {
                // JoinGeometryUtils.GetJoinedElements მუშაობს კედლებისთვის, რომლებიც არის joined geometry-ით
                List<ElementId> joinedElements = JoinGeometryUtils.GetJoinedElements(uiApp.ActiveUIDocument.Document, oWall).ToList();

                // No joined elements ends the recursion at this wall.
                if (joinedElements != null && joinedElements.Count > 0)
                {
                    foreach (ElementId id in joinedElements)
                    {
                        try
                        {
                            // Visited ids live in the shared checkedIds list passed by ref, so a
                            // wall reached by two join paths is processed once.
                            if (id != ElementId.InvalidElementId && id != oWall.Id && id != originalWall.Id && 
                                !checkedIds.Any(x => x == id.IntegerValue))
                            {
                                Element element = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, id);
                                Wall joinedWall = element as Wall;
                                
                                if (joinedWall != null)
                                {
                                    // Add to checked list to prevent infinite recursion
                                    checkedIds.Add(id.IntegerValue);

                                    // Add hosted objects from the joined wall
                                    SetDistance2HostedObject(uiApp, dtHostedObjects, dtDoors, oArc, joinedWall, oRoom, agaId, originalWall);
                                    // Each joined wall's windows and generic models are linked to
                                    // the original segment through the same agaId and
                                    // originalWall.
                                    SetDistance2HostedObject(uiApp, dtHostedObjects, dtWindows, oArc, joinedWall, oRoom, agaId, originalWall);
                                    SetDistance2HostedObject(uiApp, dtHostedObjects, dtGenericModels, oArc, joinedWall, oRoom, agaId, originalWall);

                                    // Recursively check walls joined to this one
                                    CheckForJoinedGeometryWalls(uiApp, dtHostedObjects, dtDoors, dtWindows, dtGenericModels, agaId, oRoom, joinedWall, oArc, originalWall, ref checkedIds);
                                }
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
                // If JoinGeometryUtils fails, continue without error
            }
        }

        #endregion
    }
}
