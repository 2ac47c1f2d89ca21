/*
 * Reads Revit model data into DataTables for selection grids, and builds line-based family
 * instances along the walls that bound a room, broken where openings cross them. AddPlintus drives
 * the main path: GetRoomsWalls1 turns the room's boundary segments into Walls rows keyed by a
 * running agaId, and SetWallZ adds each wall's vertical extent. Each straight run of one wall is
 * then merged, cut by the openings that GetHostedObjectByLocationPoint and its helpers gather, and
 * passed as lines to AddPlintusesByLines, which places instances, fills their parameters and sets
 * the angles where pieces meet. The DataSet built by GetRoomsWalls1 is shared state: later steps
 * look up tables and columns by name and filter them through DataViews, so those names must stay
 * in step across methods. The other methods list families, elements, levels and view-owned
 * elements for display or filtering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses;
using BelveTra.Revit.Extentions.Common.StorageClasses;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.VB.PelreLiaSerialization;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils.CreateElementUtils;
using Autodesk.Revit.DB.Structure;
using Microsoft.VisualBasic.CompilerServices;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// Every member is static; the empty public constructor holds no state.
    /// </summary>
    internal class MyBid
    {
        public MyBid()
        {
        }

        /// <summary>
        /// Shows or hides all committed rows of the grid at once; the ref parameter is only read,
        /// so the caller's grid reference is not replaced.
        /// </summary>
        internal static void SetAllRowsVisibe(ref DataGridView dataGridView, bool visible)
        {
            foreach (DataGridViewRow r in (IEnumerable)dataGridView.Rows)
            {
                // The placeholder row for new entries is left alone, because the grid throws when
                // asked to hide an uncommitted new row.
                if (r.IsNewRow)
                {
                    continue;
                }

                r.Visible = visible;
            }
        }

        /// <summary>
        /// Returns one row per element in the active document that passes the category filter, with
        /// its integer id and name, in a table named after the category; the category filter lets
        /// both instances and type elements through.
        /// </summary>
        public static DataTable GetElements(UIApplication oApplication, Category oCategory)
        {
            ElementCategoryFilter filter = new ElementCategoryFilter(oCategory.Id);
            DataTable dt = new DataTable(oCategory.Name);
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name");

            // Collect the elements inside the doc 
            FilteredElementCollector collector = new FilteredElementCollector(oApplication.ActiveUIDocument.Document);
            var enumerator = collector.WherePasses(filter).GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current is Element)
                {
                    Element element = enumerator.Current;
                    // Ids are stored as IntegerValue, so callers must map them back from that
                    // integer form.
                    dt.Rows.Add(new object[] { element.Id.IntegerValue, element.Name });
                }
            }

            return dt;
        }

        /// <summary>
        /// Lists each type of each family in the active document that has a family category, one
        /// row per type; a non-null SelectedFamilySymbolsData removes the types its items reject.
        /// </summary>
        public static DataTable GetFamilies(UIApplication uiApp, FamilySymbolsData SelectedFamilySymbolsData = null)
        {
            DataTable dt = new DataTable("AvailableComponets");
            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("Family");
            dt.Columns.Add("Type");
            dt.Columns.Add("TypeMark");
            dt.Columns.Add("HostType");
            dt.Columns.Add("CategoryId", typeof(int));
            dt.Columns.Add("CategoryName");

            ElementClassFilter filter = new ElementClassFilter(typeof(Family));
            FilteredElementCollector collector = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);
            var enumerator = collector.WherePasses(filter).GetEnumerator();

            while (enumerator.MoveNext())
            {
                // An exception while reading a family stops its remaining types from being added,
                // and the loop moves on to the next family.
                try
                {
                    if (enumerator.Current is Family)
                    {
                        Family f = (Family)enumerator.Current;
                        if ((object)f.FamilyCategory != null)
                        {
                            var r = ElementInfoUtils.Symbols(f);
                            // Families with no types add no rows.
                            if (!CollectionUtils.IsNullOrEmptyIList(r))
                            {
                                foreach (FamilySymbol fs in r)
                                {
                                    DataRow row = dt.NewRow();
                                    // "Id" reaches the "ID" column because DataTable matches
                                    // column names without regard to case when there is no exact
                                    // match.
                                    row["Id"] = fs.Id.IntegerValue;
                                    row["Family"] = f.Name;
                                    row["Type"] = fs.Name;
                                    row["CategoryId"] = f.FamilyCategory.Id.IntegerValue;
                                    row["CategoryName"] = f.FamilyCategory.Name;

                                    // TypeMark stays DBNull when the type has no type mark
                                    // parameter or the parameter is not stored as text.
                                    Parameter param = fs.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
                                    if ((object)param != null)
                                    {
                                        if (param.StorageType == StorageType.String)
                                        {
                                            row["TypeMark"] = param.AsString();
                                        }
                                    };

                                    if (SelectedFamilySymbolsData != null)
                                    {
                                        try
                                        {

                                            // A type is kept only when no item rejects it, so an
                                            // empty Items list keeps every type. Example: with two
                                            // items where one returns false from
                                            // AllowFamilySymbol, the type is dropped.
                                            if (SelectedFamilySymbolsData.Items.Any(x => !x.AllowFamilySymbol(fs)) != true)
                                            {
                                                dt.Rows.Add(row);
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                                
                                            // If an item throws while checking the type, the type
                                            // is kept.
                                            dt.Rows.Add(row);
                                        }

                                    }
                                    else
                                    {
                                        dt.Rows.Add(row);
                                    }

                                }

                            }
                        };
                    };
                }
                catch (Exception exc)
                {
                }
            }

            // Only the default view is sorted; the rows stay in collection order, so consumers
            // must read through DefaultView to see them ordered by Family and then Type.
            dt.DefaultView.Sort = "Family, Type";


            return dt;
        }

        /// <summary>
        /// Builds the room's boundary data, turns each straight wall run into lines with gaps at
        /// openings, and places one oFamilySymbol instance per line through AddPlintusesByLines. A
        /// null room does nothing. plintusOffset is the height above the boundary line used in
        /// every Z test. trim moves both edges of each gap inward by that distance. oElementSet
        /// receives each created instance against the room.
        /// </summary>
        public static void AddPlintus(UIApplication uiApp, SpatialElement oRoom, FamilySymbol oFamilySymbol, double plintusOffset, double trim, InsertedElementData oElementSet, RuleParameterSet oRuleParameterSet = null)
        {

            if (oRoom != null)
            {
                // dsDisplyData receives only the RoomCurves table; all calculation tables go into
                // dsCalculation.
                DataSet dsDisplyData = new DataSet("Data");
                DataSet dsCalculation = new DataSet("Calculation");

                DataTable dtSelection = new DataTable("Selection");
                dtSelection.Columns.Add("Id");
                dtSelection.Columns.Add("ElementObject", typeof(Element));
                {
                    // The selection table holds the room element itself in ElementObject, and
                    // GetRoomsWalls1 casts that value to Room.
                    Element roomElement = CollectorUtils.GetElement(oRoom.Document, oRoom.Id.IntegerValue);
                    dtSelection.Rows.Add(new object[] { oRoom.Id.IntegerValue, roomElement });
                }
                {
                    // Fills dsCalculation with the Walls, HostedObjects, Doors, Windows,
                    // GenericModels and related tables for this single room; the method stops if
                    // that step returns false.
                    if (MyBid.GetRoomsWalls1(uiApp, ref dsDisplyData, ref dsCalculation, ref dtSelection, WallCalculationMetod.Room) == false) { return; }

                    #region CurtainWalls
                    if (oRuleParameterSet != null)
                    {
                        // The rule parameter is looked up by the string form of a fixed number;
                        // when it reads true, RoomWalls.GetCurtainWalls is given the Windows
                        // table, which the opening search reads later.
                        var getCurtainWalls = oRuleParameterSet.GetValueBoolean(Conversions.ToString(-1013367));
                        if (getCurtainWalls == true)
                        {
                            RoomWalls.GetCurtainWalls(uiApp, dsCalculation.Tables["Windows"]);
                        }
                    }
                    #endregion

                    #region Hosted Elements Data
                    // Must run after GetRoomsWalls1 because it works on the dataset that call
                    // built; GetHostedObjectByLocationPoint reads a NotHosted table from this
                    // dataset when one exists.
                    RoomWalls.SetNotHostedHolesData(uiApp, ref dsCalculation);
                    #endregion

                    #region SetWallZ
                    DataTable dtWalls = dsCalculation.Tables["Walls"];
                    // MinZ and MaxZ must be in place before the loop below, which compares the
                    // plinth height with them.
                    SetWallZ(uiApp, ref dtWalls);
                    #endregion

                    #region Начало выполнения
                    // Holds the finished lines for the whole room; the pieces from every run are
                    // placed together at the end.
                    List<Line> _lineList = new List<Line>();

                    #region Обработка одного помещения
                    // k is also advanced inside the body when following rows of the same wall are
                    // merged, so each Walls row is used at most once.
                    for (int k = 0; k <= dsCalculation.Tables["Walls"].Rows.Count - 1; k++)
                    {
                        DataRow r = dsCalculation.Tables["Walls"].Rows[k];

                        // Rows without WallId come from boundary segments that have no element,
                        // and they get no plinth.
                        if (r["WallId"] is DBNull)
                        {
                            continue;
                        }

                        // Only straight segments are handled; arc rows are skipped, and
                        // GetRoomsWalls1 writes no end points for them.
                        if (string.Compare(r["CurveType"].ToString(), "Autodesk.Revit.DB.Line") == 0)
                        {
                        }
                        else
                        {
                            continue;
                        }

                        #region Данные линии
                        List<object> hostedObjects = new List<object>();

                        // lp0 and lp1 start as this segment's end points; lp1 moves forward as
                        // later segments are merged into the run.
                        XYZ lp0 = new XYZ(Conversions.ToDouble((r["LineStartX"])), Conversions.ToDouble((r["LineStartY"])), Conversions.ToDouble((r["LineStartZ"])));
                        XYZ lp1 = new XYZ(Conversions.ToDouble((r["LineEndX"])), Conversions.ToDouble((r["LineEndY"])), Conversions.ToDouble((r["LineEndZ"])));
                        XYZ lvn = lp1 - lp0;
                        XYZ lvn2 = lvn.Normalize();
                        // Gathers the openings and cut lines of this segment's agaId into
                        // hostedObjects; each merged segment appends its own to the same list.
                        GetHostedObjectByLocationPoint(dsCalculation.Tables["HostedObjects"], Convert.ToInt32(r["agaId"]), Convert.ToInt32(r["WallId"]), ref hostedObjects, ref oRoom, plintusOffset, false);
                        #endregion

                        #region Поиск первого
                        // Merges the following rows while they belong to the same wall and either
                        // lie outside that wall's Z range at plinth height or run in the same
                        // direction. Example: rows (0,0)-(5,0) and (5,0)-(8,0) share direction
                        // (1,0,0) to within 0.001 on each axis, so lp1 becomes (8,0) and k skips
                        // the second row. A turn to (0,1,0) ends the merge.
                        while (true)
                        {
                            // Stops at the last row so that k+1 stays in range.
                            if (!(k < (dsCalculation.Tables["Walls"].Rows.Count - 1)))
                            {
                                break;
                            }

                            var rNext = dsCalculation.Tables["Walls"].Rows[k + 1];
                            if (rNext["WallId"] is DBNull || !(Convert.ToInt32(r["WallId"]) == Convert.ToInt32(rNext["WallId"])))
                            {
                                break;
                            }


                            XYZ _lp0 = new XYZ(Convert.ToDouble(rNext["LineStartX"]), Convert.ToDouble(rNext["LineStartY"]), Convert.ToDouble(rNext["LineStartZ"]));
                            XYZ _lp1 = new XYZ(Convert.ToDouble(rNext["LineEndX"]), Convert.ToDouble(rNext["LineEndY"]), Convert.ToDouble(rNext["LineEndZ"]));
                            XYZ _lvn0 = _lp1 - _lp0;
                            XYZ _lvn20 = _lvn0.Normalize();
                            // The next segment's start height plus the offset is tested against
                            // its wall's bounding box with a tolerance of 0.1.
                            var CalculatingPointZ = _lp0.Z + plintusOffset;
                            // MinZ and MaxZ are per wall, so when the plinth height misses the
                            // wall, every following segment of that wall is taken into the run,
                            // turns included, and lp1 jumps to its end.
                            if (CalculatingPointZ + 0.1 < Convert.ToDouble(rNext["MinZ"]) || CalculatingPointZ - 0.1 > Convert.ToDouble(rNext["MaxZ"]))
                            {
                                lp1 = _lp1;
                                k++;
                                GetHostedObjectByLocationPoint(dsCalculation.Tables["HostedObjects"], Convert.ToInt32(rNext["agaId"]), Convert.ToInt32(rNext["WallId"]), ref hostedObjects, ref oRoom, plintusOffset, false);
                                continue;
                            }
                            else if (Math.Abs(lvn2.X - _lvn20.X) < 0.001 && Math.Abs(lvn2.Y - _lvn20.Y) < 0.001 && Math.Abs(lvn2.Z - _lvn20.Z) < 0.001)
                            {
                                lp1 = _lp1;
                                k++;
                                GetHostedObjectByLocationPoint(dsCalculation.Tables["HostedObjects"], Convert.ToInt32(rNext["agaId"]), Convert.ToInt32(rNext["WallId"]), ref hostedObjects, ref oRoom, plintusOffset, false);
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        #endregion

                        #region Обработка данных
                        // With openings or cut lines the run is split into pieces around them;
                        // without any, it becomes one line when the plinth height fits the wall.
                        if (hostedObjects.Count > 0)
                        {
                            // Each row is one gap along the run: t1 is where the plinth stops, t2
                            // is where it resumes, and DistanceLp0 orders the gaps from the start
                            // of the run.
                            DataTable dtTemp = new DataTable();
                            dtTemp.Columns.Add("t1x", typeof(double));
                            dtTemp.Columns.Add("t1y", typeof(double));
                            dtTemp.Columns.Add("t1z", typeof(double));
                            dtTemp.Columns.Add("t2x", typeof(double));
                            dtTemp.Columns.Add("t2y", typeof(double));
                            dtTemp.Columns.Add("t2z", typeof(double));
                            dtTemp.Columns.Add("DistanceLp0", typeof(double));

                            // The direction is computed again because merging may have moved lp1.
                            lvn = lp1 - lp0;
                            lvn2 = lvn.Normalize();

                            Line rLine1 = LineUtils.NewLine(lp0, lp1, true);

                            // Hosted family instances and projected cut lines both become gap
                            // rows; objects of any other type are ignored.
                            foreach (var hostedObject in hostedObjects)
                            {
                                if (hostedObject is FamilyInstance)
                                {
                                    ProceedPlintus_FamilyInstance(ref dtTemp, (FamilyInstance)hostedObject, plintusOffset, ref rLine1, ref lvn2, ref lp0, trim);
                                }
                                else if (hostedObject is Line)
                                {
                                    Line tempLine = (Line)hostedObject;
                                    ProceedPlintus_Line(ref tempLine, lp0, ref dtTemp, lvn2, trim);
                                }
                            }

                            // Sorting the view puts the gaps in order along the run; the table
                            // rows themselves stay unsorted.
                            dtTemp.DefaultView.Sort = "DistanceLp0";

                            XYZ _lp1 = null;
                            XYZ _lp0 = null;
                            var _new_lp0 = lp0;
                            // Walks the gaps from the start of the run: each gap ends the current
                            // piece at t1 and starts the next piece at t2. Example: run
                            // (0,0)-(10,0) and a door centred at 4 with width 2 and trim 0.1 give
                            // a gap from 3.1 to 4.9, so the pieces are (0,0)-(3.1,0) and
                            // (4.9,0)-(10,0).
                            foreach (DataRowView rowView in dtTemp.DefaultView)
                            {
                                DataRow datarow = rowView.Row;
                                // Gap points take the start Z of the first row, so every piece of
                                // the run lies at boundary height; the offset is applied later
                                // through the instance parameter in SetParameters.
                                _lp1 = new XYZ(Conversions.ToDouble((datarow["t1x"])), Conversions.ToDouble((datarow["t1y"])), Conversions.ToDouble((r["LineStartZ"])));
                                // Pieces shorter than 0.001 are dropped, which covers a gap that
                                // starts exactly at the current point.
                                if (Math.Abs(_lp1.DistanceTo(_new_lp0)) > 0.001)
                                {
                                    XYZ vn = (_lp1 - _new_lp0).Normalize();
                                    double angle = lvn2.AngleTo(vn);
                                    // A piece is kept only when the gap start lies ahead along the
                                    // run; a gap that starts behind the current point, as with
                                    // overlapping gaps, adds no piece.
                                    if (angle < Math.PI / 2)
                                    {
                                        Line sLine1 = LineUtils.NewLine(_new_lp0, _lp1, true);
                                        _lineList.Add(sLine1);
                                    }
                                }
                                _lp0 = new XYZ(Conversions.ToDouble((datarow["t2x"])), Conversions.ToDouble((datarow["t2y"])), Conversions.ToDouble((r["LineStartZ"])));
                                // The next piece starts at this gap's end even when the piece
                                // before it was dropped.
                                _new_lp0 = _lp0;
                            }


                            // After the last gap, the tail from that gap's end to lp1 is added
                            // under the same length and direction tests.
                            lp0 = _new_lp0;
                            if (Math.Abs(lp1.DistanceTo(lp0)) > 0.001)
                            {
                                XYZ vn = (lp1 - lp0).Normalize();
                                double angle = lvn2.AngleTo(vn);
                                if (angle < Math.PI / 2)
                                {
                                    Line rLine2 = LineUtils.NewLine(lp0, lp1, true);
                                    _lineList.Add(rLine2);
                                }
                            }

                        }
                        else
                        {
                            // The whole run is kept only when lp0.Z plus the offset lies within
                            // the wall's MinZ and MaxZ, with a tolerance of 0.1. Example: MinZ 0,
                            // MaxZ 10, lp0.Z 0 and offset 0.05 give 0.15 ≥ 0 and -0.05 ≤ 10, so
                            // the run is kept.
                            Line rLine = LineUtils.NewLine(lp0, lp1, true);
                            var CalculatingPointZ = lp0.Z + plintusOffset;
                            if (CalculatingPointZ + 0.1 < Convert.ToDouble(r["MinZ"]) || CalculatingPointZ - 0.1 > Convert.ToDouble(r["MaxZ"]))
                            {
                                continue;
                            }
                            _lineList.Add(rLine);
                        }
                        #endregion
                    }

                    // Placing all lines in one call lets joint angles be matched between pieces
                    // from different runs.
                    AddPlintusesByLines(uiApp, _lineList, oRoom, oFamilySymbol, plintusOffset, oElementSet);

                    #endregion

                    #endregion

                }
            }

        }


        #region Обработка HostedObject
        /// <summary>
        /// Appends to hostedObjects everything that cuts the wall segment identified by agaId and
        /// iHostId. That covers qualified objects hosted by the wall, elements listed as not hosted
        /// in this room that lie close enough to the segment, and this room's openings hosted by
        /// other walls. Items found near the segment go in as Lines projected onto it by
        /// Check4HostedObject.
        /// </summary>
        public static void GetHostedObjectByLocationPoint(DataTable dtHostedObjects, int agaId, int iHostId, ref List<object> hostedObjects, ref SpatialElement room, double plintusOffset, bool allowNullHost)
        {

            DataView dtView1 = dtHostedObjects.DefaultView;
            // Both placeholders are replaced by integers, so the filter compares numbers; only
            // rows marked Qualified are read.
            string query = "[agaId] = {agaId} AND [HostId]={HostId} AND [Qualified]=TRUE";
            query = query.Replace("{agaId}", Convert.ToString(agaId));
            query = query.Replace("{HostId}", iHostId.ToString());
            // The table's DefaultView is shared, so its filter is cleared straight after reading.
            dtView1.RowFilter = query;
            foreach (DataRowView rowView in dtView1)
                hostedObjects.Add(rowView.Row["HostedElement"]);
            dtView1.RowFilter = "";

            #region Not Hosted

            if (dtHostedObjects.DataSet != null)
            {
                if (dtHostedObjects.DataSet.Tables.Contains("NotHosted"))
                {
                    var dt_NotHosted = dtHostedObjects.DataSet.Tables["NotHosted"];
                    // Only NotHosted rows of this room that have no host element are considered.
                    var NotHostedDataview = new System.Data.DataView(dt_NotHosted, "RoomId=" + room.Id.IntegerValue + " AND FamilyInstanceHostElement IS NULL", "", System.Data.DataViewRowState.CurrentRows);
                    if (NotHostedDataview.Count > 0)
                    {
                        if (dtHostedObjects.DataSet.Tables.Contains("Walls"))
                        {
                            var dt_Walls = dtHostedObjects.DataSet.Tables["Walls"];
                            // The not-hosted search runs only when exactly one Walls row carries
                            // this agaId.
                            var dW = new DataView(dt_Walls, "agaId=" + agaId, "", DataViewRowState.CurrentRows);
                            if (dW.Count == 1)
                            {
                                DataRow r_Wall = dW[0].Row;


                                Wall oWallMain = null;


                                Element wallElement = (Element)r_Wall["WallElement"];
                                if ((wallElement is Wall) == true)
                                {
                                    oWallMain = ((Wall)wallElement);
                                }
                                else
                                {
                                    // Returning here also skips the room-wide search at the end of
                                    // the method.
                                    return;
                                }

                                XYZ lp0 = new XYZ((System.Convert.ToDouble(r_Wall["LineStartX"])), Conversions.ToDouble((r_Wall["LineStartY"])), Conversions.ToDouble((r_Wall["LineStartZ"])));
                                XYZ lp1 = new XYZ((System.Convert.ToDouble(r_Wall["LineEndX"])), Conversions.ToDouble((r_Wall["LineEndY"])), Conversions.ToDouble((r_Wall["LineEndZ"])));


                                // The plinth height is the segment's start Z plus the offset.
                                var CalculatingPointZ = lp0.Z + plintusOffset;


                                foreach (DataRowView r in NotHostedDataview)
                                {
                                    var notHostedElement = (Element)r["FamilyInstanceElement"];

                                    // A not-hosted wall with a straight location line is tested
                                    // against the segment along that line.
                                    if ((notHostedElement is Wall) == true)
                                    {

                                        var oWallHosted = (Wall)notHostedElement;

                                        if ((oWallHosted.Location is LocationCurve) == true)
                                        {
                                            var lcWallHosted = (LocationCurve)oWallHosted.Location;

                                            if ((lcWallHosted.Curve is Line) == true)
                                            {
                                                var rLine = ((Line)lcWallHosted.Curve);
                                                Element hostedElement = oWallHosted;
                                                Check4HostedObject(ref hostedElement, ref oWallMain, ref room, rLine, ref r_Wall, ref hostedObjects, CalculatingPointZ);
                                                oWallHosted = (Wall)hostedElement;
                                            }
                                        }
                                    }
                                    else if ((notHostedElement is FamilyInstance) == true)
                                    {
                                        var oFamilyInstance = (FamilyInstance)notHostedElement;
                                        // A family instance needs a point location and a width
                                        // above 0.001; its width is laid out as a line through the
                                        // location point along HandOrientation. Example: point
                                        // (2,1,0), hand (1,0,0) and width 0.8 give the line
                                        // (2.4,1,0)-(1.6,1,0).
                                        if (oFamilyInstance.Location is Location && oFamilyInstance.HandOrientation is XYZ)
                                        {
                                            var HandOrientation = oFamilyInstance.HandOrientation.Normalize();

                                            if (oFamilyInstance.Location is LocationPoint)
                                            {
                                                var lp = ((LocationPoint)oFamilyInstance.Location);
                                                double Width = 0, Height = 0;
                                                RoomWalls.GetWidthAndHeight(oFamilyInstance, ref Width, ref Height);

                                                if (Width > 0.001)
                                                {
                                                    XYZ pp = lp.Point;
                                                    XYZ pp0 = pp + HandOrientation * Width / 2;
                                                    XYZ pp1 = pp + HandOrientation * Width / 2 * -1;
                                                    Line l1 = LineUtils.NewLineBound(pp0, pp1);

                                                    Element hostedElement = oFamilyInstance;
                                                    // WallWidthAddition lets instances lie up to 3
                                                    // beyond the main wall's width from the segment and
                                                    // still count.
                                                    Check4HostedObject(ref hostedElement, ref oWallMain, ref room, l1, ref r_Wall, ref hostedObjects, CalculatingPointZ, WallWidthAddition: 3);
                                                    oFamilyInstance = (FamilyInstance)hostedElement;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
            }

            #endregion

            DataSet dataSet = dtHostedObjects.DataSet;
            // Adds this room's openings whose host is a wall other than the one on this segment.
            GetHostedObjectByRoom(ref dataSet, agaId, plintusOffset, ref hostedObjects);

        }

        /// <summary>
        /// Projects an element's line onto the boundary segment in dr. When the element spans the
        /// plinth height and lies close enough, the covered part of the segment is added to
        /// hostedObjects as a Line that runs away from the segment start, so ProceedPlintus_Line
        /// can trim it inward.
        /// </summary>
        static void Check4HostedObject(ref Element oWallHosted, ref Wall oWallMain, ref SpatialElement room, Line oLine, ref DataRow dr, ref List<object> hostedObjects, double calculatingPointZ, double WallWidthAddition = 0)
        {
            var boundingBox = oWallHosted.get_BoundingBox(null);
            if (boundingBox != null)
            {
                // Only elements whose bounding box spans calculatingPointZ, with a tolerance of
                // 0.001, can cut the plinth.
                if (boundingBox.Min.Z - 0.001 < calculatingPointZ & boundingBox.Max.Z + 0.001 > calculatingPointZ)
                {

                    // Largest accepted distance between the element line and the segment. Example:
                    // a main wall width of 0.5 and an addition of 3 give 3.5.
                    var WallWidthTrim = oWallMain.Width + WallWidthAddition;

                    // Both lines are flattened to calculatingPointZ, so the projection measures
                    // only horizontal distance.
                    var p0 = new XYZ((System.Convert.ToDouble(dr["LineStartX"])), Conversions.ToDouble((dr["LineStartY"])), calculatingPointZ);
                    var p1 = new XYZ((System.Convert.ToDouble(dr["LineEndX"])), Conversions.ToDouble((dr["LineEndY"])), calculatingPointZ);

                    // mainLine is bounded, so projections are clamped to its ends; an element that
                    // lies past one end projects onto that end.
                    Line mainLine = LineUtils.NewLineBound(p0, p1);
                    var mainLineA = (mainLine.GetEndPoint(1) - mainLine.GetEndPoint(0)).Normalize();

                    var hostLinePrev = new XYZ(oLine.GetEndPoint(0).X, oLine.GetEndPoint(0).Y, calculatingPointZ);
                    var hostLineNext = new XYZ(oLine.GetEndPoint(1).X, oLine.GetEndPoint(1).Y, calculatingPointZ);

                    XYZ endLinePrev = mainLine.Project(hostLinePrev).XYZPoint;
                    XYZ endLineNext = mainLine.Project(hostLineNext).XYZPoint;

                    // Projections closer together than 0.001 mean the element crosses the segment
                    // square-on or lies wholly past one end, so it covers no length of the
                    // segment.
                    if (Math.Abs(endLinePrev.DistanceTo(endLineNext)) < 0.001) { return; }

                    // find0 and find1 mark which element ends lie within WallWidthTrim of their
                    // projections on the segment.
                    XYZ find0 = null;
                    XYZ find1 = null;


                    //Prev point
                    if (hostLinePrev.DistanceTo(endLinePrev) < WallWidthTrim)
                    {
                        find0 = endLinePrev;
                    }

                    if (hostLineNext.DistanceTo(endLineNext) < WallWidthTrim)
                    {
                        find1 = endLineNext;
                    }

                    //either a or b is not null
                    if (!(find0 is null) | !(find1 is null))
                    {

                        // If either end is close enough, the projected span is added, flipped when
                        // needed so it starts at the end nearer p0. Example: p0 at (0,0) with
                        // projections (6,0) and (4,0) gives the line (4,0)-(6,0).
                        Line newLine = null;

                        var old0StartPoint0Distance = p0.DistanceTo(endLinePrev);
                        var old0StartPoint1Distance = p0.DistanceTo(endLineNext);

                        if (old0StartPoint0Distance < old0StartPoint1Distance)
                        {
                            newLine = LineUtils.NewLineBound(endLinePrev, endLineNext);
                        }
                        else
                        {
                            newLine = LineUtils.NewLineBound(endLineNext, endLinePrev);
                        }

                        hostedObjects.Add(newLine);

                    }
                    else
                    {
                        //A
                        var hostLine = LineUtils.NewLineBound(hostLinePrev, hostLineNext);
                        // When neither end is close, the test is reversed: the projected points
                        // are projected back onto the element's own bounded line. This accepts an
                        // element whose ends lie far from the segment while its body passes near
                        // it.
                        var hostLineEndPoint0RealOld = hostLine.Project(endLinePrev).XYZPoint;
                        var hostLineEndPoint1RealOld = hostLine.Project(endLineNext).XYZPoint;

                        double prec = 0;
                        prec = hostLineEndPoint0RealOld.DistanceTo(endLinePrev);
                        var prec1 = hostLineEndPoint1RealOld.DistanceTo(endLineNext);
                        // Both back-projected distances must be under WallWidthTrim; the added
                        // line is still the projection on the segment, ordered from p0.
                        if (prec < WallWidthTrim & prec1 < WallWidthTrim)
                        {
                            prec = p0.DistanceTo(hostLineEndPoint0RealOld);
                            var old0EndPoint0Distance = p0.DistanceTo(hostLineEndPoint0RealOld);
                            var old0EndPoint1Distance = p0.DistanceTo(hostLineEndPoint1RealOld);
                            Line newLine = null;
                            if (old0EndPoint0Distance < old0EndPoint1Distance)
                            {
                                newLine = LineUtils.NewLineBound(endLinePrev, endLineNext);
                            }
                            else
                            {
                                newLine = LineUtils.NewLineBound(endLineNext, endLinePrev);
                            }

                            hostedObjects.Add(newLine);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check HostedObjects by room uid.
        /// </summary>
        static void GetHostedObjectByRoom(ref DataSet oDataSet, int agaId, double plintusOffset, ref List<object> hostedObjects)
        {
            // Finds the single Walls row for agaId and searches the Windows, Doors and
            // GenericModels tables for this room's openings hosted elsewhere; nothing is added
            // when that row is missing, repeated or not a Wall.
            if (oDataSet.Tables.Contains("Walls"))
            {
                var dt_Walls = oDataSet.Tables["Walls"];
                var dW = new System.Data.DataView(dt_Walls, "agaId=" + agaId.ToString(), "", System.Data.DataViewRowState.CurrentRows);
                if (dW.Count == 1)
                {
                    DataRow r_Wall = dW[0].Row;

                    Wall oWallMain = null;

                    Element wallElement = (Element)r_Wall["WallElement"];
                    if ((wallElement is Wall) == true)
                    {
                        oWallMain = (Wall)wallElement;
                    }
                    else
                    {
                        return;
                    }

                    XYZ lp0 = new XYZ((System.Convert.ToDouble(r_Wall["LineStartX"])), Conversions.ToDouble((r_Wall["LineStartY"])), Conversions.ToDouble((r_Wall["LineStartZ"])));
                    XYZ lp1 = new XYZ((System.Convert.ToDouble(r_Wall["LineEndX"])), Conversions.ToDouble((r_Wall["LineEndY"])), Conversions.ToDouble((r_Wall["LineEndZ"])));

                    // Uses the same plinth height as GetHostedObjectByLocationPoint: the segment's
                    // start Z plus the offset.
                    var CalculatingPointZ = lp0.Z + plintusOffset;


                    // The three tables are searched in turn with the same wall row and height.
                    var Windows = oDataSet.Tables["Windows"];
                    GetHostedObjectByRoom(ref Windows, ref r_Wall, oWallMain, ref hostedObjects, CalculatingPointZ);

                    var Doors = oDataSet.Tables["Doors"];
                    GetHostedObjectByRoom(ref Doors, ref r_Wall, oWallMain, ref hostedObjects, CalculatingPointZ);

                    var GenericModels = oDataSet.Tables["GenericModels"];
                    GetHostedObjectByRoom(ref GenericModels, ref r_Wall, oWallMain, ref hostedObjects, CalculatingPointZ);
                }
            }
        }

        /// <summary>
        /// Searches one opening table for instances that belong to the wall row's room but are
        /// hosted by an element other than this wall, and passes a line across each instance's
        /// width to Check4HostedObject. RoomElement is cast to Room for the width lookup, so the
        /// row must hold a Room.
        /// </summary>
        private static void GetHostedObjectByRoom(ref DataTable oDataTable, ref DataRow oDataRow, Wall oWallMain, ref List<object> hostedObjects, double calculatingPointZ)
        {
            SpatialElement room = (SpatialElement)oDataRow["RoomElement"];
            Wall wall = (Wall)oDataRow["WallElement"];
            string sRoomUid = room.UniqueId;
            int wallId = System.Convert.ToInt32(oDataRow["WallId"]);
            // A row matches when the room lies on either side of it or is its own room; the
            // UniqueId is compared as a quoted string and the wall id as a number. Example: uid
            // abc and wall 42 give (FromRoomUid='abc' OR ToRoomUid='abc' OR RoomUid='abc') AND
            // HostId<>42.
            string query = "(FromRoomUid='{Uid}' OR ToRoomUid='{Uid}' OR RoomUid='{Uid}') AND HostId<>{WallId}";
            query = query.Replace("{Uid}", sRoomUid);
            query = query.Replace("{WallId}", wallId.ToString());

            DataView dv = new DataView(oDataTable, query, "", DataViewRowState.CurrentRows);
            var WallWidthTrim = 0;
            if (dv.Count > 0)
            {
                foreach (DataRowView dr1 in dv)
                {
                    var element = (Element)dr1.Row["ElementObject"];
                    if (element is FamilyInstance)
                    {
                        var oFamilyInstance = (FamilyInstance)(object)element;
                        if (oFamilyInstance.Location is Location && oFamilyInstance.HandOrientation is XYZ)
                        {
                            var HandOrientation = oFamilyInstance.HandOrientation.Normalize();
                            if (oFamilyInstance.Location is LocationPoint lp)
                            {
                                double Width = 0;
                                double Height = 0;
                                double? extra = null;
                                // The width comes from RoomWalls.GetWidthAndHeightInWall, which
                                // also receives the wall, the room and the wall row.
                                RoomWalls.GetWidthAndHeightInWall(wall, oFamilyInstance, (Autodesk.Revit.DB.Architecture.Room)room, ref Width, ref Height, oDataRow, ref extra, 3);

                                // Instances with no positive width are skipped; the line through
                                // the point is built the same way as in
                                // GetHostedObjectByLocationPoint.
                                if (Width > 0.001)
                                {
                                    XYZ pp = lp.Point;
                                    XYZ pp0 = pp + HandOrientation * Width / 2;
                                    XYZ pp1 = pp + HandOrientation * Width / 2 * -1;
                                    Line l1 = LineUtils.NewLineBound(pp0, pp1);
                                    Element oWallHosted = oFamilyInstance;
                                    Check4HostedObject(ref oWallHosted, ref oWallMain, ref room, l1, ref oDataRow, ref hostedObjects, calculatingPointZ, WallWidthAddition: 3);
                                    oFamilyInstance = (FamilyInstance)oWallHosted;
                                }
                            }
                        }
                    }
                }
            }

        }
        #endregion

        #region Setting minz and maxz
        /// <summary>
        /// Добавляет столбцы MinZ и MaxZ и вписать соответствующие значения z в нижнюю и верхнюю ограничиющие плоскости
        /// </summary>
        public static void SetWallZ(UIApplication uiApp, ref DataTable dtWalls, Document linkedDocument = null)
        {
            // Adding a column whose name already exists throws, so each Walls table can pass
            // through here only once.
            var minZColumn = new DataColumn("MinZ", typeof(double));
            dtWalls.Columns.Add(minZColumn);
            var maxZColumn = new DataColumn("MaxZ", typeof(double));
            dtWalls.Columns.Add(maxZColumn);

            // Works on the rows MyDataSet.GetDistinct returns for WallId, so each wall's bounding
            // box is read once and then copied to all rows with that id.
            DataTable dtDistinct = MyDataSet.GetDistinct(dtWalls, "WallId", new string[] { "WallElement" });
            foreach (DataRow dr in dtDistinct.Rows)
            {
                if ((dr["WallId"] is DBNull))
                {
                    continue;
                }

                Element oWall = (Element)dr["WallElement"];
                // get_BoundingBox(null) gives the model bounding box; rows of a wall without one
                // keep DBNull in MinZ and MaxZ.
                BoundingBoxXYZ bb = oWall.get_BoundingBox(null);

                if (bb != null)
                {
                    // With a linked document, rows are also limited to those whose LinkedDocument
                    // column holds that document's hash code.
                    var drArr = new DataView(dtWalls
                                                , "WallId=" + Conversions.ToInteger(dr["WallId"])
                                                + (linkedDocument == null ? "" : " AND LinkedDocument = " + linkedDocument.GetHashCode())
                                                , "", DataViewRowState.CurrentRows);

                    foreach (DataRowView drv in drArr)
                    {
                        drv["MinZ"] = bb.Min.Z;
                        drv["MaxZ"] = bb.Max.Z;
                    }
                }
            }
        }
        #endregion

        #region AddPlintuses
        /// <summary>
        /// Creates one oFamilySymbol instance per line on the room's level and registers each in
        /// oElementSet, then sets parameters and the angles where pieces meet. Number runs 1, 2, 3
        /// in lineList order, so the order AddPlintus built sets the numbering.
        /// </summary>
        public static void AddPlintusesByLines(UIApplication uiApp, List<Line> lineList, SpatialElement oRoom, FamilySymbol oFamilySymbol, double plintusOffset, InsertedElementData oElementSet)
        {

            var number = oRoom.Number;
            var name = ((Element)oRoom).Name;
            var agaPlintusDataList = new List<agaPlintusData>();
            var lineCounter = 0;

            foreach (Line line in lineList)
            {
                lineCounter++;
                var f = CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, line, oFamilySymbol, LevelUtils.Level(oRoom), StructuralType.NonStructural);


                try
                {
                    // Regenerating after each creation brings the document up to date with the new
                    // instance before its parameters are written; failures are ignored.
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception exc)
                {
                }

                oElementSet.AddItem(oRoom, f);

                // Each piece starts with all four end angles at π/2, a square cut; joints found
                // below overwrite the matching ends.
                SetPlintusAnglesDefault(f);

                var agaPlintusData = new agaPlintusData();
                agaPlintusData.Line = line;
                agaPlintusData.FamilyInstance = f;
                agaPlintusData.Number = lineCounter;
                agaPlintusData.RoomNumber = number;
                agaPlintusData.RoomName = name;
                agaPlintusData.Offset = plintusOffset;
                agaPlintusDataList.Add(agaPlintusData);
            }

            try
            {
                // All instances are regenerated before the angle pass so that their data is
                // current.
                uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception exc)
            {
            }

            //  Set Angles Start

            foreach (var agaPlintusData in agaPlintusDataList)
            {
                SetParameters(agaPlintusData.FamilyInstance, ref agaPlintusData.Number, agaPlintusData.RoomNumber, agaPlintusData.RoomName, plintusOffset);
                var p0 = agaPlintusData.Line.GetEndPoint(0);
                // Finds the pieces whose end point lies within 0.01 of this piece's start, nearest
                // first: the piece that leads into this one at a joint.
                var intersections = agaPlintusDataList
                                      .Select(item => new { item, startPoint = item.Line.GetEndPoint(0) })
                                      .Select(c => new { c.item, c.startPoint, endPoint = c.item.Line.GetEndPoint(1) })
                                      .Select(c => new { c.item, c.startPoint, c.endPoint, distance = p0.DistanceTo(c.endPoint) })
                                      .Where(c => c.distance < 0.01)
                                      .OrderBy(c => c.distance)
                                      .Select(c => new { item = c.item, c.distance });

                // Angles are set only when exactly one piece ends there; with none or several, the
                // start keeps its square cut.
                if (intersections.Count() == 1)
                {
                    foreach (var intersection in intersections)
                    {
                        bool isLastElement = false;
                        SetPlintusAngles
                            (agaPlintusData.FamilyInstance
                            , intersection.item.FamilyInstance
                            , ref agaPlintusData.Line
                            , ref intersection.item.Line
                            , false
                            , ref isLastElement
                            );

                        // There is just one match, so the loop ends after it.
                        break;
                    }
                }
            }

            //  Set Angles End

            try
            {
                uiApp.ActiveUIDocument.Document.Regenerate();
            }
            catch (Exception exc)
            {
            }

        }

        /// <summary>
        /// Writes the offset, the running number and the room name and number when each parameter
        /// exists with the expected storage type; a missing parameter is skipped without error. The
        /// material is set only for a positive materialId, which the default of -1 rules out.
        /// </summary>
        private static void SetParameters(FamilyInstance oFamilyInstance, ref int nbr, string RoomNumber, string RoomName, double vzPlintusOffset, int materialId = -1)
        {
            Parameter param = null;

            // The offset goes into the built-in free host offset parameter, which lifts the
            // instance above its line.
            Parameter p = ((Element)oFamilyInstance).get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM); // "vz_Плинтус смещение"
            if ((object)p != null)
            {
                p.Set(vzPlintusOffset);
            };

            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "Number");
            if ((object)param != null && param.StorageType == StorageType.Integer)
            {
                param.Set(nbr);
            };

            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "RoomName");
            if ((object)param != null && param.StorageType == StorageType.String)
            {
                param.Set(RoomName);
            };

            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "RoomNumber");
            if ((object)param != null && param.StorageType == StorageType.String)
            {
                param.Set(RoomNumber);
            };

            try
            {
                // Any error while setting the material is swallowed and leaves the other
                // parameters as written.
                if (materialId > 0)
                {
                    param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "Wall Material");
                    if ((object)param != null && param.StorageType == StorageType.ElementId)
                    {
                        Element element = CollectorUtils.GetElement(((Element)oFamilyInstance).Document, materialId);
                        if ((object)element != null)
                        {
                            param.Set(element.Id);
                        }
                    };
                };
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Sets π/2, a straight cut, on all four ends; each one is set only when it exists as a
        /// double.
        /// </summary>
        private static void SetPlintusAnglesDefault(FamilyInstance oFamilyInstance)
        {
            Parameter param = null;

            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "StartLeft");
            if ((object)param != null && param.StorageType == StorageType.Double)
            {
                param.Set(Math.PI / 2);
            };

            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "StartRight");
            if ((object)param != null && param.StorageType == StorageType.Double)
            {
                param.Set(Math.PI / 2);
            };

            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "EndLeft");
            if ((object)param != null && param.StorageType == StorageType.Double)
            {
                param.Set(Math.PI / 2);
            };

            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "EndRight");
            if ((object)param != null && param.StorageType == StorageType.Double)
            {
                param.Set(Math.PI / 2);
            };

        }

        /// <summary>
        /// Splits the turn between this piece and the previous one into two angles that sum to π,
        /// and writes them to this piece's start and the previous piece's end. Returns at once when
        /// the previous line is null.
        /// </summary>
        private static void SetPlintusAngles(FamilyInstance oFamilyInstance, FamilyInstance oFamilyInstancePrev, ref Line oLine, ref Line oLinePev, bool CheckContinuos, ref bool isLastElement)
        {
            Parameter param = null;
            if ((object)oLinePev == null) { return; }

            // With CheckContinuos set, a previous piece that does not end on this line sets
            // isLastElement and writes nothing.
            if (CheckContinuos)
                if (Math.Abs(oLine.Distance(oLinePev.GetEndPoint(1))) > 0.001)
                {
                    isLastElement = true;
                    return;
                }

            #region CalculatingValues Default
            // Nothing is written unless this instance has StartLeft as a double; the other three
            // ends are then set when present.
            param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "StartLeft");
            if ((object)param != null && param.StorageType == StorageType.Double)
            {
                var p0 = oLine.GetEndPoint(1) - oLine.GetEndPoint(0);
                var p1 = oLinePev.GetEndPoint(0) - oLinePev.GetEndPoint(1);

                // Angle from this piece's direction to the reversed previous direction, measured
                // about -Z, from 0 to 2π. Example: previous along +X into the corner and this
                // along +Y give p0 (0,1,0) and p1 (-1,0,0), an angle of 3π/2, so Angle1 is π/4 and
                // Angle2 is 3π/4. A straight continuation gives π and both halves π/2.
                var angle = p0.Normalize().AngleOnPlaneTo(p1.Normalize(), new XYZ(0, 0, -1));
                double Angle1 = ((Math.PI * 2) - (angle)) / 2;
                double Angle2 = (angle) / 2;

                param.Set(Angle1);

                param = ParameterUtilsAc.GetParameter((Element)oFamilyInstance, "StartRight");
                if ((object)param != null && param.StorageType == StorageType.Double)
                {
                    param.Set(Angle2);
                };

                if ((object)oFamilyInstancePrev != null)
                {
                    param = ParameterUtilsAc.GetParameter((Element)oFamilyInstancePrev, "EndLeft");
                    if ((object)param != null && param.StorageType == StorageType.Double)
                    {
                        param.Set(Angle1);
                    };

                    param = ParameterUtilsAc.GetParameter((Element)oFamilyInstancePrev, "EndRight");
                    if ((object)param != null && param.StorageType == StorageType.Double)
                    {
                        param.Set(Angle2);
                    };
                }
            }
            #endregion
        }

        /// <summary>
        /// Adds one gap row for an opening whose vertical span holds the plinth height. The gap is
        /// centred on the projection of the opening's location point onto oLine and is as wide as
        /// the opening, less trim at each side.
        /// </summary>
        private static void ProceedPlintus_FamilyInstance(ref DataTable dt, FamilyInstance hostedObject, double plintusOffset, ref Line oLine, ref XYZ lvn, ref XYZ lp0, double trim)
        {

            Parameter param = null;

            if (hostedObject != null)
            {
                param = ((Element)hostedObject).get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM);
                if (param != null)
                {
                    if (param.StorageType == StorageType.Double)
                    {
                        // The span runs from 0.1 below the sill to the sill plus the height.
                        // Example: sill 3 and height 4 give 2.9 to 7, so a plinth at 0 passes
                        // under the window; a door with sill 0 gives -0.1 up to its height and
                        // cuts a plinth at 0.
                        var plintusOffsetMin = param.AsDouble() - 0.1;
                        double Width = 0;
                        double Height = 0;
                        RoomWalls.GetWidthAndHeight(hostedObject, ref Width, ref Height);
                        var plintusOffsetMax = plintusOffsetMin + Height + 0.1;
                        if (plintusOffset < plintusOffsetMax & plintusOffset > plintusOffsetMin)
                        {
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }

            // Instances with no sill height parameter skip the height test and always cut.
            if (hostedObject != null)
            {
                if (hostedObject.Location != null)
                {
                    if (hostedObject.Location is LocationPoint)
                    {
                        var lp = (LocationPoint)hostedObject.Location;
                        IntersectionResult pointProjected = oLine.Project(lp.Point);
                        if (pointProjected != null)
                        {
                            var p2 = pointProjected.XYZPoint;
                            if (p2 != null)
                            {
                                double Width = 0;
                                double Height = 0;
                                RoomWalls.GetWidthAndHeight(hostedObject, ref Width, ref Height);
                                double halfWidth = Width / 2;

                                // Example: a projection at 4 along the run, width 2 and trim 0.1
                                // put t1 at 3.1 and t2 at 4.9.
                                var p3 = p2 - lvn * halfWidth + lvn * trim;
                                var p4 = p2 + lvn * halfWidth - lvn * trim;

                                var dr = dt.NewRow();
                                dr["t1x"] = p3.X;
                                dr["t1y"] = p3.Y;
                                dr["t1z"] = p3.Z;
                                dr["t2x"] = p4.X;
                                dr["t2y"] = p4.Y;
                                dr["t2z"] = p4.Z;
                                // DistanceLp0 is measured to the gap start, which is how gaps are
                                // ordered along the run.
                                dr["DistanceLp0"] = lp0.DistanceTo(p3);
                                dt.Rows.Add(dr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a gap row for a cut line from Check4HostedObject, shortened by trim at each end
        /// along lvn; the line already runs in the lvn direction, so the shortening moves both ends
        /// inward.
        /// </summary>
        private static void ProceedPlintus_Line(ref Line line, XYZ lp0, ref DataTable dt, XYZ lvn, double trim)
        {
            var p11 = line.GetEndPoint(0) + lvn * trim;
            var p12 = line.GetEndPoint(1) - lvn * trim;

            var dr = dt.NewRow();
            dr["t1x"] = p11.X;
            dr["t1y"] = p11.Y;
            dr["t1z"] = p11.Z;
            dr["t2x"] = p12.X;
            dr["t2y"] = p12.Y;
            dr["t2z"] = p12.Z;
            dr["DistanceLp0"] = lp0.DistanceTo(p11);
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Нужен для выбора размещаемого семейства из имеющихся в проекте
        /// </summary>
        public static DataTable GetFamilySymbolsData(UIApplication uiApp)
        {
            #region dt
            // Same row layout as GetFamilies, but across every document returned by
            // DocumentUtils.GetAllDocuments, with the type in ElementObject and the combined
            // family and type name; there are no category columns and no filtering.
            DataTable dt = new DataTable("AvailableComponets");
            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("Family");
            dt.Columns.Add("Type");
            dt.Columns.Add("FamilyAndType");
            dt.Columns.Add("TypeMark");
            dt.Columns.Add("ElementObject");
            #endregion

            // Ids come from separate documents, so two rows can share the same Id value.
            List<Document> documents = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);
            foreach (Document oDocument in documents)
            {
                var fec = new ElementClassFilter(typeof(Family));
                var fel = new FilteredElementCollector(oDocument);

                var enumerator = fel.WherePasses(fec).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    try
                    {
                        if (enumerator.Current is Family)
                        {
                            Family f = (Family)enumerator.Current;
                            if ((object)f.FamilyCategory != null)
                            {
                                var r = ElementInfoUtils.Symbols(f);
                                if (!CollectionUtils.IsNullOrEmptyIList(r))
                                {
                                    foreach (FamilySymbol fs in r)
                                    {
                                        DataRow row = dt.NewRow();
                                        row["Id"] = fs.Id.IntegerValue;
                                        row["Family"] = f.Name;
                                        row["Type"] = fs.Name;
                                        row["ElementObject"] = fs;

                                        Parameter param = fs.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
                                        if ((object)param != null)
                                        {
                                            if (param.StorageType == StorageType.String)
                                            {
                                                row["TypeMark"] = param.AsString();
                                            }
                                        };

                                        // FamilyAndType stays DBNull when the parameter is missing
                                        // or not stored as text.
                                        param = fs.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM);
                                        if ((object)param != null)
                                        {
                                            if (param.StorageType == StorageType.String)
                                            {
                                                row["FamilyAndType"] = param.AsString();
                                            }
                                        };

                                        dt.Rows.Add(row);
                                    }

                                }
                            };
                        };
                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
            // As in GetFamilies, only the default view is sorted.
            dt.DefaultView.Sort = "Family, Type";
            return dt;
        }


        /// <summary>
        /// Выбирает элементы по заданному признаку (типу семейства)
        /// </summary>
        public static HashSet<ElementInfo> GetElements(UIApplication revitApplication, Type typeToSearch)
        {
            // Wraps each element of the given class from every document in an ElementInfo; no
            // filters are passed, but the private overload still drops elements in a room with no
            // area.
            HashSet<ElementInfo> result = new HashSet<ElementInfo>();

            List<Document> documents = DocumentUtils.GetAllDocuments(revitApplication.ActiveUIDocument.Document);
            foreach (Document document in documents)
            {
                var filter = new ElementClassFilter(typeToSearch);
                var collector = new FilteredElementCollector(document);
                // ToList reads the collector once per document before wrapping.
                var elements = collector.WherePasses(filter).ToElements().ToList();
                GetElements(document, elements, null, ref result, false, null);
            }

            return result;
        }

        /// <summary>
        /// Собирает элементы по фильтрам
        /// </summary>
        private static void GetElements(Document document, IEnumerable<Element> elements, List<ElementFilterInfo> dataFilters, ref HashSet<ElementInfo> result, bool modelOnly, List<Document> linkedDocuments)
        {
            foreach (Element element in elements)
            {
                try
                {
                    // An element whose ElementInfo cannot be built, or whose checks throw, is
                    // skipped.
                    ElementInfo elementInfo = new ElementInfo(element, true, linkedDocuments);
                    Room spatial = elementInfo.Room;
                    // Kept when it lies in no room or in a room with positive area, and when
                    // filters are absent or ElementFilter.MatchElement accepts it.
                    if (spatial == null || spatial.Area > 0)
                        if (dataFilters == null || dataFilters.Count == 0 || ElementFilter.MatchElement(elementInfo, dataFilters))
                            result.Add(elementInfo);
                }
                catch (Exception exception)
                {
                }
            }
        }

        /// <summary>
        /// Gets all levels for selected elements.
        /// </summary>
        /// <param name="filter"><c>ElementFilterInfo</c> used to filter elements.</param>
        /// <returns>IEnumerable of <c>Level</c></returns>
        public static IEnumerable<Level> GetLevels(ElementFilterInfo filter, IEnumerable<ElementInfo> elementSet)
        {
            // An element needs a level, taken from LevelObject or else from LevelUtils.Level; a
            // null filter keeps every element.
            var elementCollection = elementSet
                .Where(el => (filter == null || ElementFilter.MatchElement(el, filter)) && (el.LevelObject ?? LevelUtils.Level(el.Element)) != null);
            // Levels are de-duplicated with ElementComparer<Level>, and ToList runs the query once
            // here.
            var elementLevels = elementCollection.Select(el => el.LevelObject ?? LevelUtils.Level(el.Element)).Distinct(ElementComparer<Level>.Instance);
            return elementLevels.ToList();
        }
        #endregion

        #region Общие
        /// <summary>
        /// Записывает в таблицу UniqueId элементов, принадлежащих виду
        /// </summary>
        public static DataTable GetViewEelments(Autodesk.Revit.DB.View objView)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("UniqueId");
            // ElementOwnerViewFilter keeps the elements owned by the view, which are view-specific
            // elements, not everything visible in it.
            var enumerator = new FilteredElementCollector(objView.Document).WherePasses(new ElementOwnerViewFilter(objView.Id)).GetEnumerator();
            while (enumerator.MoveNext())
            {
                var element = enumerator.Current;
                dt.Rows.Add(new object[] { element.UniqueId });
            }
            return dt;
        }
        #endregion

        #region From Link Test
        /// <summary>
        /// Выбирает элементы по выбранным категориям
        /// </summary>
        public static HashSet<ElementInfoCS> GetElements(UIApplication oApplication, agaChoosedCategories categories)
        {
            // Gathers ElementInfoCS entries for the chosen categories, or for all non-type
            // elements when none are chosen, across every document DocumentUtils.GetAllDocuments
            // returns.
            HashSet<ElementInfoCS> result = new HashSet<ElementInfoCS>();
            List<Document> documents = DocumentUtils.GetAllDocuments(oApplication.ActiveUIDocument.Document);
            // The same document list is passed as linkedDocuments to every ElementInfoCS.
            List<Document> linkedDocuments = DocumentUtils.GetAllDocuments(oApplication.ActiveUIDocument.Document);


            Parameter param = null;
            foreach (Document document in documents)
            {
                // Each chosen category is resolved per document from its id as a BuiltInCategory;
                // a category that fails to resolve or collect in a document is skipped for that
                // document.
                if (categories.Categories.Count > 0)
                {
                    foreach (var ch in categories.Categories)
                    {
                        try
                        {
                            Category category = CategoryUtils.GetCategory(document, (BuiltInCategory)ch.Id);
                            var filter = new ElementCategoryFilter(category.Id);
                            var collector = new FilteredElementCollector(document);
                            var elements = collector.WherePasses(filter).WhereElementIsNotElementType().ToList();

                            GetElements(document, elements, ref result, linkedDocuments);
                        }
                        catch (Exception exception)
                        {
                        }
                    }
                }
                else
                {
                // With no categories chosen, every non-type element of the document is wrapped.
                var collector = new FilteredElementCollector(document);
                var elements = collector.WhereElementIsNotElementType();
                GetElements(document, elements, ref result, linkedDocuments);
                }
            }

            return result;
        }

        private static void GetElements(Document document, IEnumerable<Element> elements, ref HashSet<ElementInfoCS> result, List<Document> linkedDocuments)
        {

            // Timing and counts go only to the debug output.
            System.Diagnostics.Debug.WriteLine("Start - " + DateTime.Now.ToString());


            foreach (Element element in elements)
            {
                try
                {
                    // An element whose ElementInfoCS cannot be built is skipped.
                    var elementInfo = new ElementInfoCS(element, linkedDocuments, true, null, false);

                    result.Add(elementInfo);
                }
                catch (Exception exception)
                {
                }
            }

            System.Diagnostics.Debug.WriteLine("End - " + DateTime.Now.ToString());
            System.Diagnostics.Debug.WriteLine("elements - " + elements.Count().ToString());
            System.Diagnostics.Debug.WriteLine("result - " + result.Count.ToString());
        }


        /// <summary>
        /// For each room in dtSelection, turns each boundary segment into a Walls row and, when the
        /// segment has an element, into a RoomCurves row as well, both tagged with the same agaId
        /// from a counter that starts at 1. Door, window and generic model instances come from the
        /// active document, or from linkedDocument when one is given.
        /// </summary>
        public static bool GetRoomsWalls1(UIApplication uiApp, ref DataSet dsDisplyData, ref DataSet dsCalculation, ref DataTable dtSelection, WallCalculationMetod oWallCalculationMetod, Document linkedDocument = null)
        {
            int rowCounter = 1;

            Room room = null;


            #region DantyBase
            DataTable dtRooms = new DataTable("Rooms");

            DataTable dtWalls = RoomWalls.GetWallsDTStructure();
            DataTable dtDoors = RoomWalls.GetDoorsDTStructure();
            // Windows and GenericModels copy the door table's layout under their own names, so
            // GetHostedObjectByRoom can filter all three with the same query.
            DataTable dtWindows = dtDoors.Clone();
            dtWindows.TableName = "Windows";
            DataTable dtGenericModels = dtDoors.Clone();
            dtGenericModels.TableName = "GenericModels";
            DataTable dtHostedObjects = RoomWalls.GetHostedObjectsDTStructure();
            DataTable dtRoomCeilings = RoomWalls.GetRoomCeilingsDTStructure();

            // A DataSet throws when a table name it already holds is added, so each call needs
            // DataSets without these tables.
            dsCalculation.Tables.Add(dtRooms);
            dsCalculation.Tables.Add(dtWalls);
            dsCalculation.Tables.Add(dtHostedObjects);
            dsCalculation.Tables.Add(dtDoors);
            dsCalculation.Tables.Add(dtWindows);
            dsCalculation.Tables.Add(dtGenericModels);
            dsCalculation.Tables.Add(dtRoomCeilings);

            DataTable dtRoomCurves = new DataTable("RoomCurves");
            dtRoomCurves.Columns.Add("agaId", typeof(int));
            dtRoomCurves.Columns.Add("RoomId", typeof(int));
            dtRoomCurves.Columns.Add("RoomNumber");
            dtRoomCurves.Columns.Add("RoomUnboundedHeight", typeof(double));
            dtRoomCurves.Columns.Add("CurveType");
            dtRoomCurves.Columns.Add("ApproximateLength", typeof(double));
            dtRoomCurves.Columns.Add("Length", typeof(double));
            dtRoomCurves.Columns.Add("ElementType");
            dtRoomCurves.Columns.Add("WallId", typeof(int));
            dtRoomCurves.Columns.Add("WallTypeName");
            dtRoomCurves.Columns.Add("AreaBrutto", typeof(double));
            dtRoomCurves.Columns.Add("AreaNetto", typeof(double));

            dsDisplyData.Tables.Add(dtRoomCurves);


            // A linked document is passed on so that openings and ceilings are read from it rather
            // than from the active document.
            if (linkedDocument == null)
            {
                RoomWalls.GetFamilyInstances(uiApp, BuiltInCategory.OST_Doors, dtDoors);
                RoomWalls.GetFamilyInstances(uiApp, BuiltInCategory.OST_Windows, dtWindows);
                RoomWalls.GetFamilyInstances(uiApp, BuiltInCategory.OST_GenericModel, dtGenericModels);
                RoomWalls.GetRoomCeilings(uiApp, ref dtRoomCeilings);
            }
            else
            {
                RoomWalls.GetFamilyInstances(uiApp, BuiltInCategory.OST_Doors, dtDoors, linkedDocument);
                RoomWalls.GetFamilyInstances(uiApp, BuiltInCategory.OST_Windows, dtWindows, linkedDocument);
                RoomWalls.GetFamilyInstances(uiApp, BuiltInCategory.OST_GenericModel, dtGenericModels, linkedDocument);
                RoomWalls.GetRoomCeilings(uiApp, ref dtRoomCeilings, linkedDocument);
            }
            #endregion


            foreach (DataRow selectionRow in dtSelection.Rows)
            {
                // ElementObject must hold a Room; the cast throws otherwise.
                room = (Room)selectionRow["ElementObject"];
                // Boundary loops and their segments are read in order, and that order becomes the
                // row order of the Walls table.
                List<List<BoundarySegment>> boundarySegmentList = RoomWalls.GetBoundarySegmentArrayArray(room);


                #region Ddantybase
                foreach (IList<BoundarySegment> boundarySegmentArray in boundarySegmentList)
                {
                    foreach (BoundarySegment boundarySegment in boundarySegmentArray)
                    {
                        Element boundaryWall = CollectorUtils.GetElement(room.Document, boundarySegment.ElementId);



                        Curve boundaryCurve = boundarySegment.GetCurve();

                        if (boundaryWall != null)
                        {
                            if (boundaryWall is Element)
                            {

                                // Model line boundaries get no rows and do not advance the
                                // counter.
                                if (boundaryWall is ModelLine)
                                {
                                    continue;
                                }

                                DataRow drCruves = dtRoomCurves.NewRow();
                                DataRow drWall = dtWalls.NewRow();
                                drCruves["ElementType"] = boundaryWall.ToString();

                                drCruves["WallId"] = boundaryWall.Id.IntegerValue;
                                drWall["WallId"] = boundaryWall.Id.IntegerValue;
                                drWall["WallElement"] = boundaryWall;

                                // agaId links the display row and the calculation row of one
                                // segment and later ties hosted objects to it; rows of one wall
                                // follow boundary order, which AddPlintus relies on to merge them.
                                drCruves["agaId"] = rowCounter;
                                drWall["agaId"] = rowCounter;

                                if (boundaryWall is Wall)
                                {
                                    // Wall height is stored only when the wall has the user height
                                    // parameter as a double.
                                    Parameter p = boundaryWall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
                                    if (p != null)
                                    {
                                        if (p.StorageType == StorageType.Double)
                                        {
                                            drWall["WallHeight"] = p.AsDouble();
                                        }
                                    }

                                    var _Wall = (Autodesk.Revit.DB.Wall)boundaryWall;

                                    if (_Wall.WallType != null)
                                    {
                                        drWall["WallTypeId"] = _Wall.WallType.Id.IntegerValue;
                                        drWall["WallTypeElement"] = _Wall.WallType;
                                        drCruves["WallTypeName"] = _Wall.WallType.Name;
                                        drWall["WallTypeName"] = _Wall.WallType.Name;
                                    }

                                }

                                drCruves["RoomId"] = room.Id.IntegerValue;
                                drWall["RoomId"] = room.Id.IntegerValue;
                                drWall["RoomElement"] = room;

                                drCruves["RoomNumber"] = room.Number;






                                // Segments with no curve still get rows, but without coordinates
                                // or lengths.
                                if (boundaryCurve != null)
                                {
                                    drCruves["CurveType"] = boundaryCurve.ToString();
                                    drWall["CurveType"] = boundaryCurve.ToString();
                                    if (boundaryCurve is Line)
                                    {
                                        var boundaryLine = (Line)boundaryCurve;
                                        // Display columns pass through Document_Length_DUT_FromApi
                                        // and are rounded to 3 places; the Walls row keeps the
                                        // unconverted values.
                                        drCruves["ApproximateLength"] = Math.Round(boundaryLine.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document, -1), 3);
                                        drCruves["Length"] = Math.Round(boundaryLine.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document, -1), 3);
                                        drCruves["RoomUnboundedHeight"] = Math.Round(SpatialElementUtils.GetUnboundedHeight(room).Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document, -1), 3);

                                        drWall["Length"] = boundaryLine.Length;
                                        drWall["RoomUnboundedHeight"] = SpatialElementUtils.GetUnboundedHeight(room);
                                        if (boundaryWall is Wall)
                                        {
                                            var _Wall = (Autodesk.Revit.DB.Wall)boundaryWall;
                                            // Each opening table is matched against this segment
                                            // and wall, with rowCounter as the agaId the results
                                            // are tied to.
                                            RoomWalls.SetDistance2HostedObject(uiApp, dtHostedObjects, dtDoors, boundaryLine, _Wall, room, rowCounter);
                                            RoomWalls.SetDistance2HostedObject(uiApp, dtHostedObjects, dtWindows, boundaryLine, _Wall, room, rowCounter);
                                            RoomWalls.SetDistance2HostedObject(uiApp, dtHostedObjects, dtGenericModels, boundaryLine, _Wall, room, rowCounter);
                                        }

                                        // Only straight segments store end points; arc rows have
                                        // none, which is why AddPlintus skips non-line rows.
                                        drWall["LineStartX"] = boundaryLine.GetEndPoint(0).X;
                                        drWall["LineStartY"] = boundaryLine.GetEndPoint(0).Y;
                                        drWall["LineStartZ"] = boundaryLine.GetEndPoint(0).Z;
                                        drWall["LineEndX"] = boundaryLine.GetEndPoint(1).X;
                                        drWall["LineEndY"] = boundaryLine.GetEndPoint(1).Y;
                                        drWall["LineEndZ"] = boundaryLine.GetEndPoint(1).Z;
                                    }
                                    else if (boundaryCurve is Arc)
                                    {
                                        var boundaryarc = (Arc)boundaryCurve;
                                        drCruves["ApproximateLength"] = Math.Round(boundaryarc.ApproximateLength.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document, -1), 3);
                                        drCruves["Length"] = Math.Round(boundaryarc.Length.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document, -1), 3);
                                        drCruves["RoomUnboundedHeight"] = Math.Round(SpatialElementUtils.GetUnboundedHeight(room).Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document, -1), 3);

                                        drWall["Length"] = boundaryarc.Length;
                                        drWall["RoomUnboundedHeight"] = SpatialElementUtils.GetUnboundedHeight(room);
                                        if (boundaryWall is Wall)
                                        {
                                            var _Wall = (Autodesk.Revit.DB.Wall)boundaryWall;
                                            RoomWalls.SetDistance2HostedObject(uiApp, dtHostedObjects, dtDoors, boundaryarc, _Wall, room, rowCounter);
                                            RoomWalls.SetDistance2HostedObject(uiApp, dtHostedObjects, dtWindows, boundaryarc, _Wall, room, rowCounter);
                                            RoomWalls.SetDistance2HostedObject(uiApp, dtHostedObjects, dtGenericModels, boundaryarc, _Wall, room, rowCounter);
                                        }
                                    }
                                }

                                dtRoomCurves.Rows.Add(drCruves);
                                dtWalls.Rows.Add(drWall);
                                rowCounter++;
                            }
                        }
                        else
                        {
                            // Of the segments with no element, only straight ones are kept, as
                            // coordinate rows with no WallId; they advance the counter but get no
                            // RoomCurves row.
                            if (boundaryCurve != null)
                                if (boundaryCurve is Line)
                                {
                                    var boundaryLine = (Line)boundaryCurve;
                                    DataRow drWall = dtWalls.NewRow();
                                    drWall["CurveType"] = boundaryCurve.ToString();
                                    drWall["LineStartX"] = boundaryLine.GetEndPoint(0).X;
                                    drWall["LineStartY"] = boundaryLine.GetEndPoint(0).Y;
                                    drWall["LineStartZ"] = boundaryLine.GetEndPoint(0).Z;
                                    drWall["LineEndX"] = boundaryLine.GetEndPoint(1).X;
                                    drWall["LineEndY"] = boundaryLine.GetEndPoint(1).Y;
                                    drWall["LineEndZ"] = boundaryLine.GetEndPoint(1).Z;
                                    drWall["agaId"] = rowCounter;
                                    rowCounter++;
                                    dtWalls.Rows.Add(drWall);
                                }
                        }
                    }
                }
                #endregion

            }

            // Clears any filter left on the doors' default view so later readers see all rows.
            dtDoors.DefaultView.RowFilter = "";


            // Wall data is completed only after every selected room has been read.
            RoomWalls.SetWallData(uiApp, dtWalls, dtRoomCurves);


            dtHostedObjects.DefaultView.RowFilter = "";

            return true;
        }
        #endregion
    }
}
