namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.Forms
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Microsoft.VisualBasic;
    using BelveTra.ElementExtentions;
    using BelveTra.Revit.Extentions.Utilities;
    using BelveTra.Utilities;
    using Ac.Mui;

    using BidInterface = BelveTra.Revit.Extentions.BidInterface.BidInterface;
    
    using BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses;
    using BelveTra.Revit.Extentions.Common.Forms;
    using BelveTra.ElementUtils;
    using System.Collections.Generic;

    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class FormShowRoomsData : System.Windows.Forms.Form
    {
        public FormShowRoomsData()
        {
            //Dieser Aufruf ist für den Windows Form-Designer erforderlich.
            InitializeComponent();
            try
            {
                if (buttonDrawTable != null)
                    buttonDrawTable.Visible = false;
            }
            catch
            { }

            Load += fShowRoomsData_Load;
        }
        public bool RepeatRoomDataValuesForAllRows = false;
        public bool initTransaction4Modless = false;
        public FormShowRoomsData(DataTable oDataTable, DataTable dtSelection, UIApplication uiApp)
            : this()
        {
            FormProgressThread.Finish();

            _uiApp = uiApp;

            _data = oDataTable;
            _data.DefaultView.RowFilter = "ElementType = 'Autodesk.Revit.DB.Wall'";
            string sWallIds = "";
            foreach (DataRow drRoom in dtSelection.Rows)
            {
                sWallIds = sWallIds + ", " + drRoom["Id"].ToString();
            }
            sWallIds = sWallIds.Substring(1);
            DataView dv = _data.DefaultView;
            dv.RowFilter = dv.RowFilter + " AND RoomId in (" + sWallIds + ")";

            dgData.DataSource = _data;

            dgData.Columns["RoomId"].Visible = false;
            dgData.Columns["CurveType"].Visible = false;
            dgData.Columns["ApproximateLength"].Visible = false;
            dgData.Columns["ElementType"].Visible = false;
            dgData.Columns["WallId"].Visible = false;
        }
        public FormShowRoomsData(DataTable oDataTable, DataTable dtSelection, UIApplication uiApp, string regime)
            : this()
        {
            FormProgressThread.Finish();

            _uiApp = uiApp;
            _app = uiApp;
            _data = oDataTable;
            _selection = dtSelection;
            _regime = regime;
            if (regime == "OneLineLength")
                initOneLineLength();
            if (regime == "MultipleSegmentData")
                initMultipleSegmentData();
        }
        private DataTable _data = null;
        private DataTable _selection = null;
        private string _regime = null;
        private UIApplication _app = null;

        private UIApplication _uiApp = null;

        private RoomsData _roomData = null;

        #region Init data
        #region Create data source table
        private DataTable createDataSourceTable()
        {
            DataTable dtDataSource = new DataTable("DataSource");
            dtDataSource.Columns.Add("RoomId", typeof(int));
            dtDataSource.Columns.Add("RoomLevel");
            dtDataSource.Columns.Add("RoomDepartment");
            dtDataSource.Columns.Add("RoomName");
            dtDataSource.Columns.Add("RoomArea", typeof(double));
            dtDataSource.Columns.Add("RoomVolume", typeof(double));
            dtDataSource.Columns.Add("RoomNumber");
            dtDataSource.Columns.Add("RoomUnboundedHeight", typeof(double));
            dtDataSource.Columns.Add("AreaBrutto", typeof(double));
            dtDataSource.Columns.Add("AreaNetto", typeof(double));
            dtDataSource.Columns.Add("Perimeter", typeof(double));
            dtDataSource.Columns.Add("Material");
            dtDataSource.Columns.Add("WallId", typeof(int));
            dtDataSource.Columns.Add("SegmentType");
            return dtDataSource;
        }
        #endregion
        #region groupDataNone
        /// <summary>
        /// Groups Room wall data, and add room data to datasource table
        /// </summary>
        private void groupDataNone()
        {
            DataView dv = _data.DefaultView;
            double dAreaBrutto = 0;
            double dAreaNetto = 0;
            double dPerimeter = 0;

            if (!_selection.Columns.Contains("RoomArea"))
                _selection.Columns.Add("RoomArea", typeof(double));
            if (!_selection.Columns.Contains("RoomVolume"))
                _selection.Columns.Add("RoomVolume", typeof(double));
            if (!_selection.Columns.Contains("AreaBrutto"))
                _selection.Columns.Add("AreaBrutto", typeof(double));
            if (!_selection.Columns.Contains("AreaNetto"))
                _selection.Columns.Add("AreaNetto", typeof(double));
            if (!_selection.Columns.Contains("Perimeter"))
                _selection.Columns.Add("Perimeter", typeof(double));
            if (!_selection.Columns.Contains("RoomDepartment"))
                _selection.Columns.Add("RoomDepartment");
            if (!_selection.Columns.Contains("RoomName"))
                _selection.Columns.Add("RoomName");
            if (!_selection.Columns.Contains("RoomLevel"))
                _selection.Columns.Add("RoomLevel");
            foreach (DataRow drRoom in _selection.Rows)
            {
                dv.RowFilter = "RoomId=" + drRoom["Id"].ToString();
                foreach (DataRowView drv in dv)
                {
                    dAreaBrutto = dAreaBrutto + DataSetUtilities.GetValueDouble(drv, "AreaBrutto");
                    Element e = drv["WallElement"] as Element;
                    if (e != null && !(e is Ceiling) && !(e is Floor))
                    {
                        dAreaNetto = dAreaNetto + DataSetUtilities.GetValueDouble(drv, "AreaNetto");
                    }
                    else
                    {
                        try
                        {
                            if (e is Ceiling && string.IsNullOrWhiteSpace(ceilingCategoryName))
                                ceilingCategoryName = e.Category.Name;
                            if (e is Floor && string.IsNullOrWhiteSpace(floorCategoryName))
                                floorCategoryName = e.Category.Name;
                        }
                        catch { }
                    }
                    dPerimeter = dPerimeter + DataSetUtilities.GetValueDouble(drv, "Length");
                }
                drRoom["AreaBrutto"] = dAreaBrutto;
                drRoom["AreaNetto"] = dAreaNetto;
                drRoom["Perimeter"] = dPerimeter;
                dAreaBrutto = 0;
                dAreaNetto = 0;
                dPerimeter = 0;
            }
            dv.RowFilter = "";

            DataTable dtDataSource = createDataSourceTable();

            var allDocuments = DocumentUtils.GetAllDocuments(_app.ActiveUIDocument.Document);
            foreach (DataRow drRoom in _selection.Rows)
            {
                RoomsDataUtil.SetDataRowWithRoomData(allDocuments, drRoom["ElementObject"] as Element, drRoom,
                            new string[] { "RoomDepartment", "RoomName", "RoomLevel", "RoomArea", "RoomVolume" });

                dv.RowFilter = "RoomId=" + drRoom["Id"].ToString();
                if (dv.Count > 0)
                {
                    string previosCategory = "";
                    DataRow drInsert = dtDataSource.NewRow();
                    drInsert["RoomId"] = dv[0]["RoomId"];
                    drInsert["RoomNumber"] = dv[0]["RoomNumber"];
                    drInsert["RoomUnboundedHeight"] = dv[0]["RoomUnboundedHeight"];
                    drInsert["AreaBrutto"] = Math.Round(double.Parse(drRoom["AreaBrutto"].ToString()), 3);
                    drInsert["AreaNetto"] = Math.Round(double.Parse(drRoom["AreaNetto"].ToString()), 3);
                    drInsert["Perimeter"] = Math.Round(double.Parse(drRoom["Perimeter"].ToString()), 3);
                    drInsert["RoomDepartment"] = drRoom["RoomDepartment"];
                    drInsert["RoomName"] = drRoom["RoomName"];
                    drInsert["RoomLevel"] = drRoom["RoomLevel"];
                    drInsert["RoomArea"] = Math.Round(double.Parse(drRoom["RoomArea"].ToString()), 3);
                    drInsert["RoomVolume"] = Math.Round(double.Parse(drRoom["RoomVolume"].ToString()), 3);
                    dtDataSource.Rows.Add(drInsert);
                    int i = 0;
                    for (int j = 0; j <= dv.Count - 1; j++)
                    {
                        DataRow dr = dtDataSource.NewRow();
                        if (RepeatRoomDataValuesForAllRows)
                        {
                            dr["RoomId"] = dv[0]["RoomId"];
                            dr["RoomNumber"] = dv[0]["RoomNumber"];
                            dr["RoomDepartment"] = drRoom["RoomDepartment"];
                            dr["RoomName"] = drRoom["RoomName"];
                            dr["RoomLevel"] = drRoom["RoomLevel"];
                            dr["RoomArea"] = Math.Round(double.Parse(drRoom["RoomArea"].ToString()), 3);
                            dr["RoomVolume"] = Math.Round(double.Parse(drRoom["RoomVolume"].ToString()), 3);
                            dr["RoomUnboundedHeight"] = dv[0]["RoomUnboundedHeight"];
                        }
                        dr["Perimeter"] = Math.Round(DataSetUtilities.GetValueDouble(dv[j], "Length"), 3);
                        dr["RoomUnboundedHeight"] = Math.Round(DataSetUtilities.GetValueDouble(dv[j], "CalculatingHeigth"), 3);
                        dr["AreaBrutto"] = Math.Round(DataSetUtilities.GetValueDouble(dv[j], "AreaBrutto"), 3);
                        dr["AreaNetto"] = Math.Round(DataSetUtilities.GetValueDouble(dv[j], "AreaNetto"), 3);
                        dr["Material"] = dv[j]["Material"];
                        dr["WallId"] = dv[j]["WallId"];
                        if (RepeatRoomDataValuesForAllRows)
                        {
                            dr["RoomNumber"] = dv[0]["RoomNumber"];
                        }
                        else
                        {
                            i = i + 1;
                            dr["RoomNumber"] = i;
                        }
                        SetSegmentType(ref dr, dv[j], ref previosCategory);
                        dtDataSource.Rows.Add(dr);
                    }
                    dtDataSource.Rows.Add();
                }
            }
            dgData.DataSource = dtDataSource;
            for (int i = 0; i <= dgData.Columns.Count - 1; i++)
            {
                dgData.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            dv.RowFilter = "";
            if (_roomData != null)
            {
                _roomData.SetDatagrid(ref dgData);
            }
            try
            {
                dgData.Columns["SegmentType"].HeaderText = Localization.GetString("labelRoomWallSegmentType");
            }
            catch { }
        }
        private void SetSegmentType(ref DataRow drInsert, DataRowView dataRowView, ref string previosCategory)
        {
            try
            {
                Element element = dataRowView["WallElement"] as Element;
                if (element != null)
                {
                    if (element.Category != null)
                    {
                        drInsert["SegmentType"] = element.Category.Name;
                        previosCategory = element.Category.Name;
                    }
                }
                else
                {
                    drInsert["SegmentType"] = previosCategory;
                }
            }
            catch (Exception) { }
        }

        #endregion
        /// <summary>
        /// Groups data by the grouping fields of the room data configuration
        /// </summary>
        #region private void groupDataByGroupingFields()
        string ceilingCategoryName = string.Empty;
        string floorCategoryName = string.Empty;

        private void groupDataByGroupingFields()
        {
            DataSet myDataSet = new DataSet();

            DataTable dtRoomWallData = _data.Copy();
            dtRoomWallData.TableName = "Data";
            
            foreach (DataRow drRoom in dtRoomWallData.Rows)
            {
                if (drRoom["AreaBrutto"] is DBNull)
                {
                    drRoom["AreaBrutto"] = drRoom["AreaNetto"];
                }
            }

            #region Collect Data
            dtRoomWallData.Columns.Add("RoomLevel");
            dtRoomWallData.Columns.Add("RoomDepartment");
            dtRoomWallData.Columns.Add("RoomName");
            dtRoomWallData.Columns.Add("RoomArea", typeof(double));
            dtRoomWallData.Columns.Add("RoomVolume", typeof(double));
            dtRoomWallData.AcceptChanges();
            foreach (DataRow drRoom in dtRoomWallData.Rows)
            {
                drRoom["RoomArea"] = 0.0;
                drRoom["RoomVolume"] = 0.0;
            }
            #endregion
            dtRoomWallData.AcceptChanges();

            var allDocuments = DocumentUtils.GetAllDocuments(_app.ActiveUIDocument.Document);
            RoomsDataUtil.SetDataTableWithRoomData(allDocuments, ref dtRoomWallData, "RoomElement",
                new string[] { "RoomDepartment", "RoomName", "RoomLevel" });

            #region Prepare grouping fields
            string strFieldSortString = _roomData.GetGroupingFieldsSortString();
            List<string> lsMoreRoomWallDataFields = new List<string>();
            string[] parRBV = _roomData.GetGroupingFieldsNames(lsMoreRoomWallDataFields);

            dtRoomWallData.DefaultView.Sort = strFieldSortString;
            DataTable dtRoomData = dtRoomWallData.DefaultView.ToTable(true, parRBV);
            dtRoomData.TableName = "RoomData";


            lsMoreRoomWallDataFields.Add("Material");
            DataTable dtMaterial = dtRoomWallData.DefaultView.ToTable(true, lsMoreRoomWallDataFields.ToArray());
            dtMaterial.TableName = "GroupedData";


            myDataSet.Tables.Add(dtRoomWallData);
            myDataSet.Tables.Add(dtMaterial);
            myDataSet.Tables.Add(dtRoomData);
            #endregion

            
            int previousRoomId = -1;
            foreach (DataRow drRoom in dtRoomWallData.Rows)
            {
                if (Convert.ToInt32(drRoom["RoomId"]) != previousRoomId)
                {
                    RoomsDataUtil.SetDataRowWithRoomData(allDocuments, drRoom["RoomElement"] as Element,
                        drRoom,
                        new string[] { "RoomArea", "RoomVolume" });
                    previousRoomId = int.Parse(drRoom["RoomId"].ToString());
                }
            }

            #region GroupedData and Data relations and expressions
            List<DataColumn> dcConnectMaterial1 = new List<DataColumn>();
            foreach (string field in lsMoreRoomWallDataFields)
            {
                dcConnectMaterial1.Add(dtMaterial.Columns[field]);
            }
            DataColumn[] dc1 = dcConnectMaterial1.ToArray();

            List<DataColumn> dcConnectMaterial2 = new List<DataColumn>();
            foreach (string field in lsMoreRoomWallDataFields)
            {
                dcConnectMaterial2.Add(dtRoomWallData.Columns[field]);
            }
            DataColumn[] dc2 = dcConnectMaterial2.ToArray();

            DataRelation myDataRelation1 = new DataRelation("rel", dc1, dc2);
            myDataSet.Relations.Add(myDataRelation1);

            dtMaterial.Columns.Add("AreaBrutto", typeof(double), "Sum(Child.[AreaBrutto])");
            dtMaterial.Columns.Add("AreaNetto", typeof(double), "Sum(Child.[AreaNetto])");
            #endregion

            #region RoomsData and GroupedData relations and expressions
            List<DataColumn> dcConnectRBV1 = new List<DataColumn>();
            foreach (string field in parRBV)
            {
                dcConnectRBV1.Add(dtRoomData.Columns[field]);
            }
            DataColumn[] dc11 = dcConnectRBV1.ToArray();

            List<DataColumn> dcConnectRBV2 = new List<DataColumn>();
            foreach (string field in parRBV)
            {
                dcConnectRBV2.Add(dtRoomWallData.Columns[field]);
            }
            DataColumn[] dc12 = dcConnectRBV2.ToArray();

            DataRelation myDataRelation11 = new DataRelation("rel1", dc11, dc12);

            myDataSet.Relations.Add(myDataRelation11);

            dtRoomData.Columns.Add("AreaBrutto", typeof(double), "Sum(Child.[AreaBrutto])");
            dtRoomData.Columns.Add("AreaNetto", typeof(double), "Sum(Child.[AreaNetto])");
            dtRoomData.Columns.Add("Perimeter", typeof(double), "Sum(Child.[Length])");
            dtRoomData.Columns.Add("RoomArea", typeof(double), "Sum(Child.[RoomArea])");
            dtRoomData.Columns.Add("RoomVolume", typeof(double), "Sum(Child.[RoomVolume])");
            #endregion

            #region Create return DataTable and fill it
            DataTable dtDataSource = createDataSourceTable();
            DataView dv = dtMaterial.DefaultView;
            foreach (DataRowView drv in dtRoomData.DefaultView)
            {
                DataRow drGroupBy = drv.Row;
                string strFilter = _roomData.GetRowFilter(drGroupBy);
                DataView dvMaterial = new DataView(dtMaterial, strFilter, "Material",
                       DataViewRowState.CurrentRows);
                if (dvMaterial.Count > 0)
                {
                    DataRow drInsert = dtDataSource.NewRow();
                    drInsert["AreaBrutto"] = Math.Round(double.Parse(drGroupBy["AreaBrutto"].ToString()), 3);
                    drInsert["AreaNetto"] = Math.Round(double.Parse(drGroupBy["AreaNetto"].ToString()), 3);
                    drInsert["Perimeter"] = Math.Round(double.Parse(drGroupBy["Perimeter"].ToString()), 3);
                    drInsert["RoomArea"] = Math.Round(double.Parse(drGroupBy["RoomArea"].ToString()), 3);
                    drInsert["RoomVolume"] = Math.Round(double.Parse(drGroupBy["RoomVolume"].ToString()), 3);

                    foreach (string fld in parRBV)
                    {
                        drInsert[fld] = drGroupBy[fld];
                    }
                    dtDataSource.Rows.Add(drInsert);
                    int i = 0;
                    for (int j = 0; j <= dvMaterial.Count - 1; j++)
                    {
                        DataRow dr = dtDataSource.NewRow();
                        if (RepeatRoomDataValuesForAllRows)
                        {
                            dr["RoomArea"] = Math.Round(double.Parse(drGroupBy["RoomArea"].ToString()), 3);
                            dr["RoomVolume"] = Math.Round(double.Parse(drGroupBy["RoomVolume"].ToString()), 3);

                            foreach (string fld in parRBV)
                            {
                                dr[fld] = drGroupBy[fld];
                            }
                        }
                        dr["AreaBrutto"] = Math.Round(double.Parse(dvMaterial[j]["AreaBrutto"].ToString()), 3);
                        dr["AreaNetto"] = Math.Round(double.Parse(dvMaterial[j]["AreaNetto"].ToString()), 3);
                        dr["Material"] = dvMaterial[j]["Material"];
                        if (RepeatRoomDataValuesForAllRows)
                        {
                            dr["RoomNumber"] = drGroupBy["RoomNumber"];
                        }
                        else
                        {
                            i = i + 1;
                            dr["RoomNumber"] = i;
                        }
                        dtDataSource.Rows.Add(dr);
                    }
                    dtDataSource.Rows.Add();
                }
            }
            #endregion

            dgData.DataSource = dtDataSource;
            for (int i = 0; i <= dgData.Columns.Count - 1; i++)
            {
                dgData.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            dv.RowFilter = "";

            if (_roomData != null)
            {
                _roomData.SetDatagrid(ref dgData);
            }
        }

        #endregion
        private void initMultipleSegmentDataCompact()
        {
            _roomData = RoomsData.GetRoomDataConfigurationCompact();
            
            if (_roomData.IsGroupingFieldChecked("None"))
            {
                groupDataNone();
            }
            else
            {
                groupDataByGroupingFields();
            }

            DataGridViewRow lastRow = null;
            for (int rowIndex = 0; rowIndex <= dgData.Rows.Count - 1; rowIndex++)
            {
                DataGridViewRow dgvRow = dgData.Rows[rowIndex];
                int id = 0;
                try
                {
                    if (RepeatRoomDataValuesForAllRows)
                    {
                        if (!(dgvRow.Cells["Material"].Value == DBNull.Value || dgvRow.Cells["Material"].Value == null))
                        {
                            if (lastRow != null && (lastRow.Cells["Material"].Value == DBNull.Value || lastRow.Cells["Material"].Value == null))
                            {
                                DataGridViewCellStyle dgvStyle = lastRow.DefaultCellStyle;
                                dgvStyle.Font = new Font(dgData.Font, FontStyle.Bold);
                                lastRow.DefaultCellStyle = dgvStyle;
                            }
                        }
                    }
                    else
                    {
                        if (Information.IsNumeric(dgvRow.Cells["RoomNumber"].Value))
                        {
                            id = Convert.ToInt32(dgvRow.Cells["RoomNumber"].Value);
                            if (id == 1)
                            {
                                if (lastRow != null)
                                {
                                    DataGridViewCellStyle dgvStyle = lastRow.DefaultCellStyle;
                                    dgvStyle.Font = new Font(dgData.Font, FontStyle.Bold);
                                    lastRow.DefaultCellStyle = dgvStyle;
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
                lastRow = dgvRow;
            }

            if (!string.IsNullOrWhiteSpace(ceilingCategoryName) || !string.IsNullOrWhiteSpace(floorCategoryName))
            {
                for (int rowIndex = 0; rowIndex <= dgData.Rows.Count - 1; rowIndex++)
                {
                    try
                    {
                        string segmentType = dgData.Rows[rowIndex].Cells["SegmentType"].Value.ToString();
                        if (!string.IsNullOrWhiteSpace(segmentType))
                        {
                            if (segmentType == ceilingCategoryName || segmentType == floorCategoryName)
                            {
                                DataGridViewCellStyle dgvStyle = lastRow.DefaultCellStyle;
                                dgvStyle.Font = new Font(dgData.Font, FontStyle.Bold);
                                dgData.Rows[rowIndex].Cells["AreaNetto"].Style = dgvStyle;
                            }
                        }
                    }
                    catch { }
                }
            }
            dgData.Refresh();
        }

        private void initMultipleSegmentData()
        {
            _roomData = RoomsDataUtil.GetRoomDataConfiguration();
            
            DataView dv = _data.DefaultView;
            double dAreaBrutto = 0;
            double dAreaNetto = 0;
            double dPerimeter = 0;
            _selection.Columns.Add("AreaBrutto", typeof(double));
            _selection.Columns.Add("AreaNetto", typeof(double));
            _selection.Columns.Add("Perimeter", typeof(double));

            foreach (DataRow drRoom in _selection.Rows)
            {
                dv.RowFilter = "RoomId=" + drRoom["Id"].ToString();
                foreach (DataRowView drv in dv)
                {
                    dAreaBrutto = dAreaBrutto + DataSetUtilities.GetValueDouble(drv, "AreaBrutto");
                    dAreaNetto = dAreaNetto + Convert.ToDouble(drv.Row["AreaNetto"]);
                    dPerimeter = dPerimeter + DataSetUtilities.GetValueDouble(drv, "Length");
                }
                drRoom["AreaBrutto"] = dAreaBrutto;
                drRoom["AreaNetto"] = dAreaNetto;
                drRoom["Perimeter"] = dPerimeter;
                dAreaBrutto = 0;
                dAreaNetto = 0;
                dPerimeter = 0;
            }
            dv.RowFilter = "";

            DataTable dtDataSource;
            dtDataSource = new DataTable("DataSource");
            dtDataSource.Columns.Add("RoomId", typeof(int));
            dtDataSource.Columns.Add("RoomNumber");
            dtDataSource.Columns.Add("RoomUnboundedHeight", typeof(double));
            dtDataSource.Columns.Add("AreaBrutto", typeof(double));
            dtDataSource.Columns.Add("AreaNetto", typeof(double));
            dtDataSource.Columns.Add("Perimeter", typeof(double));
            dtDataSource.Columns.Add("Number", typeof(int));
            dtDataSource.Columns.Add("Length", typeof(double));
            dtDataSource.Columns.Add("CalculatingHeigth", typeof(double));
            dtDataSource.Columns.Add("AreaBruttoS", typeof(double));
            dtDataSource.Columns.Add("AreaNettoS", typeof(double));
            dtDataSource.Columns.Add("Material");
            dtDataSource.Columns.Add("WallId", typeof(int));
            foreach (DataRow drRoom in _selection.Rows)
            {
                dv.RowFilter = "RoomId=" + drRoom["Id"].ToString();
                if (dv.Count > 0)
                {
                    DataRow drInsert = dtDataSource.NewRow();
                    drInsert["RoomId"] = dv[0]["RoomId"];
                    drInsert["RoomNumber"] = dv[0]["RoomNumber"];
                    drInsert["RoomUnboundedHeight"] = dv[0]["RoomUnboundedHeight"];
                    drInsert["AreaBrutto"] = Math.Round(double.Parse(drRoom["AreaBrutto"].ToString()), 3);
                    drInsert["AreaNetto"] = Math.Round(double.Parse(drRoom["AreaNetto"].ToString()), 3);
                    drInsert["Perimeter"] = Math.Round(double.Parse(drRoom["Perimeter"].ToString()), 3);
                    dtDataSource.Rows.Add(drInsert);
                    int i = 0;
                    for (int j = 0; j <= dv.Count - 1; j++)
                    {
                        DataRow dr = dtDataSource.NewRow();
                        dr["Length"] = Math.Round(DataSetUtilities.GetValueDouble(dv[j], "Length"), 3);
                        dr["CalculatingHeigth"] = Math.Round(DataSetUtilities.GetValueDouble(dv[j], "CalculatingHeigth"), 3);
                        dr["AreaBruttoS"] = Math.Round(DataSetUtilities.GetValueDouble(dv[j], "AreaBrutto"), 3);
                        dr["AreaNettoS"] = Math.Round(double.Parse(dv[j]["AreaNetto"].ToString()), 3);
                        dr["Material"] = dv[j]["Material"];
                        dr["WallId"] = dv[j]["WallId"];
                        i = i + 1;
                        dr["Number"] = i;
                        dtDataSource.Rows.Add(dr);
                    }
                }
            }       
            dgData.DataSource = dtDataSource;
            for (int i = 0; i <= dgData.Columns.Count - 1; i++)
            {
                dgData.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            dv.RowFilter = "";
            if (_roomData != null)
            {
                _roomData.SetDatagrid(ref dgData);
            }
        }

        private void initOneLineLength()
        {
            DataTable dtData = new DataTable("DataSource");
            DataView dv = _data.DefaultView;
            int iMaxNumberOfWallsInRoom = 0;
            double dAreaBrutto = 0;
            double dAreaNetto = 0;
            _selection.Columns.Add("AreaBrutto", typeof(double));
            _selection.Columns.Add("AreaNetto", typeof(double));
            foreach (DataRow drRoom in _selection.Rows)
            {
                dv.RowFilter = "RoomId=" + drRoom["Id"].ToString();
                if (dv.Count > iMaxNumberOfWallsInRoom)
                    iMaxNumberOfWallsInRoom = dv.Count;
                foreach (DataRowView drv in dv)
                {
                    dAreaBrutto = dAreaBrutto + DataSetUtilities.GetValueDouble(drv, "AreaBrutto");
                    dAreaNetto = dAreaNetto + Convert.ToDouble(drv.Row["AreaNetto"]);
                }
                drRoom["AreaBrutto"] = dAreaBrutto;
                drRoom["AreaNetto"] = dAreaNetto;
                dAreaBrutto = 0;
                dAreaNetto = 0;
            }
            dv.RowFilter = "";
            dtData.Columns.Add("RoomId", typeof(int));
            dtData.Columns.Add("RoomNumber");
            dtData.Columns.Add("RoomUnboundedHeight", typeof(double));
            dtData.Columns.Add("AreaBrutto", typeof(double));
            dtData.Columns.Add("AreaNetto", typeof(double));
            dtData.Columns.Add("Perimeter", typeof(double));
            for (int i = 0; i <= iMaxNumberOfWallsInRoom - 1; i++)
            {
                dtData.Columns.Add("Length" + (i + 1).ToString(), typeof(double));
                dtData.Columns.Add("CalculatingHeigth" + (i + 1).ToString(), typeof(double));
                dtData.Columns.Add("AreaBrutto" + (i + 1).ToString(), typeof(double));
                dtData.Columns.Add("AreaNetto" + (i + 1).ToString(), typeof(double));
                dtData.Columns.Add("Material" + (i + 1).ToString());
                dtData.Columns.Add("WallId" + (i + 1).ToString(), typeof(int));
            }
            foreach (DataRow drRoom in _selection.Rows)
            {
                dv.RowFilter = "RoomId=" + drRoom["Id"].ToString();
                if (dv.Count > 0)
                {
                    double p = 0;
                    DataRow drInsert = dtData.NewRow();
                    drInsert["RoomId"] = dv[0]["RoomId"];
                    drInsert["RoomNumber"] = dv[0]["RoomNumber"];
                    drInsert["RoomUnboundedHeight"] = dv[0]["RoomUnboundedHeight"];
                    for (int i = 0; i <= dv.Count - 1; i++)
                    {
                        drInsert["Length" + (i + 1).ToString()] = Math.Round(DataSetUtilities.GetValueDouble(dv[i], "Length"), 3);
                        drInsert["CalculatingHeigth" + (i + 1).ToString()] = Math.Round(DataSetUtilities.GetValueDouble(dv[i], "CalculatingHeigth"), 3);
                        drInsert["AreaBrutto" + (i + 1).ToString()] = Math.Round(DataSetUtilities.GetValueDouble(dv[i], "AreaBrutto"), 3);
                        drInsert["AreaNetto" + (i + 1).ToString()] = Math.Round(double.Parse(dv[i]["AreaNetto"].ToString()), 3);
                        drInsert["Material" + (i + 1).ToString()] = dv[i]["Material"];
                        drInsert["WallId" + (i + 1).ToString()] = dv[i]["WallId"];
                        p = p + double.Parse(drInsert["Length" + (i + 1).ToString()].ToString());
                    }
                    drInsert["AreaBrutto"] = Math.Round(double.Parse(drRoom["AreaBrutto"].ToString()), 3);
                    drInsert["AreaNetto"] = Math.Round(double.Parse(drRoom["AreaNetto"].ToString()), 3);
                    drInsert["Perimeter"] = Math.Round(p, 3);
                    dtData.Rows.Add(drInsert);
                }
            }
            dv.RowFilter = "";
            dgData.DataSource = dtData;
            dgData.Columns["RoomId"].Visible = false;
        }
        #endregion

        #region Events
        private void gClose_Click(System.Object sender, System.EventArgs e)
        {
            Close();
        }

        private void btExport2Excel_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                BelveTra.Revit.Extentions.Export.Excel.ExportToExcel(dgData);
            }
            catch (System.IO.IOException)
            {
                FormProgressThread.Finish();
                string[] param = new string[] { "ExportedData" };
                string msg = Localization.GetString("messageCloseFile");
                for (int i = 0; i <= param.Length - 1; i++)
                {
                    msg = msg.Replace("{" + i.ToString() + "}", param[i]);
                }
                MessageBox.Show(msg, Localization.GetString("globalCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void btConfigure_Click(System.Object sender, System.EventArgs e)
        {
            if (_regime == "MultipleSegmentDataCompact")
            {
                string strTitle = Localization.GetString("menuItemShowRoomsData") + " - " + Localization.GetString("buttonConfigure");
                var fConfigRoomDataCompact = new FormConfigRoomDataCompact(_roomData, strTitle);
                fConfigRoomDataCompact.ShowDialog();
                initMultipleSegmentDataCompact();

            }
            else
            {
                if (_roomData != null)
                {
                    string strTitle = Localization.GetString("menuItemShowRoomsData") + " - " + Localization.GetString("buttonConfigure");
                    var fConfigRoomData = new FormConfigRoomData(_roomData, strTitle);
                    fConfigRoomData.ShowDialog();
                    _roomData = fConfigRoomData.RoomData;
                    _roomData.SetDatagrid(ref dgData);
                }
            }
        }

        private void fShowRoomsData_Load(object sender, System.EventArgs e)
        {
            if (this._regime == "MultipleSegmentDataCompact")
            {
                initMultipleSegmentDataCompact();
            }

            MyGUI.SetFormLocationByMouse(this);

            SetMultilanguage();
        }
        private void miCopyToClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            if (dgData.SelectedCells.Count > 0)
            {
                Clipboard.SetDataObject(dgData.GetClipboardContent());
            }
        }
        #endregion
        private void SetMultilanguage()
        {
            Localization.SetControlsText(this);
            lbElements.Text = Localization.GetString("labelElements");
            Text = Localization.GetString("menuItemShowRoomsData");
            miCopyToClipboard.Text = Localization.GetString("menuItemCopyToClipboard");
        }

        private void btDrawTable_Click(object sender, EventArgs e)
        {
            Close();
            BidInterface.DrawTable(dgData, _uiApp, initTransaction4Modless);
        }

        // Diese Form überschreibt den Löschvorgang, um die Komponentenliste zu bereinigen.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private System.ComponentModel.IContainer components;

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lbElements = new System.Windows.Forms.Label();
            this.dgData = new System.Windows.Forms.DataGridView();
            this.cmData = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miCopyToClipboard = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonConfigure = new System.Windows.Forms.Button();
            this.buttonExport2Excel = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonDrawTable = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgData)).BeginInit();
            this.cmData.SuspendLayout();
            this.TableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // lbElements
            //
            this.lbElements.AutoSize = true;
            this.lbElements.Location = new System.Drawing.Point(12, 7);
            this.lbElements.Name = "lbElements";
            this.lbElements.Size = new System.Drawing.Size(50, 13);
            this.lbElements.TabIndex = 3;
            this.lbElements.Text = "Elements";
            //
            // dgData
            //
            this.dgData.AllowUserToAddRows = false;
            this.dgData.AllowUserToDeleteRows = false;
            this.dgData.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgData.ContextMenuStrip = this.cmData;
            this.dgData.Location = new System.Drawing.Point(12, 25);
            this.dgData.Name = "dgData";
            this.dgData.ReadOnly = true;
            this.dgData.Size = new System.Drawing.Size(624, 229);
            this.dgData.TabIndex = 2;
            //
            // cmData
            //
            this.cmData.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.miCopyToClipboard });
            this.cmData.Name = "cmData";
            this.cmData.Size = new System.Drawing.Size(178, 26);
            //
            // miCopyToClipboard
            //
            this.miCopyToClipboard.Name = "miCopyToClipboard";
            this.miCopyToClipboard.Size = new System.Drawing.Size(177, 22);
            this.miCopyToClipboard.Text = "miCopyToClipboard";
            this.miCopyToClipboard.Click += new System.EventHandler(this.miCopyToClipboard_Click);
            //
            // buttonConfigure
            //
            this.buttonConfigure.AutoSize = true;
            this.buttonConfigure.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonConfigure.Location = new System.Drawing.Point(3, 3);
            this.buttonConfigure.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonConfigure.Name = "buttonConfigure";
            this.buttonConfigure.Size = new System.Drawing.Size(70, 23);
            this.buttonConfigure.TabIndex = 0;
            this.buttonConfigure.Text = "Configure";
            this.buttonConfigure.UseVisualStyleBackColor = true;
            this.buttonConfigure.Click += new System.EventHandler(this.btConfigure_Click);
            //
            // buttonExport2Excel
            //
            this.buttonExport2Excel.AutoSize = true;
            this.buttonExport2Excel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonExport2Excel.Location = new System.Drawing.Point(79, 3);
            this.buttonExport2Excel.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonExport2Excel.Name = "buttonExport2Excel";
            this.buttonExport2Excel.Size = new System.Drawing.Size(79, 23);
            this.buttonExport2Excel.TabIndex = 0;
            this.buttonExport2Excel.Text = "Export2Excel";
            this.buttonExport2Excel.UseVisualStyleBackColor = true;
            this.buttonExport2Excel.Click += new System.EventHandler(this.btExport2Excel_Click);
            //
            // buttonClose
            //
            this.buttonClose.AutoSize = true;
            this.buttonClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonClose.Location = new System.Drawing.Point(248, 3);
            this.buttonClose.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(70, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.gClose_Click);
            //
            // TableLayoutPanel1
            //
            this.TableLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.TableLayoutPanel1.AutoSize = true;
            this.TableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.TableLayoutPanel1.ColumnCount = 4;
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanel1.Controls.Add(this.buttonConfigure, 0, 0);
            this.TableLayoutPanel1.Controls.Add(this.buttonExport2Excel, 1, 0);
            this.TableLayoutPanel1.Controls.Add(this.buttonClose, 3, 0);
            this.TableLayoutPanel1.Controls.Add(this.buttonDrawTable, 2, 0);
            this.TableLayoutPanel1.Location = new System.Drawing.Point(315, 260);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(321, 29);
            this.TableLayoutPanel1.TabIndex = 4;
            //
            // buttonDrawTable
            //
            this.buttonDrawTable.AutoSize = true;
            this.buttonDrawTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonDrawTable.Location = new System.Drawing.Point(164, 3);
            this.buttonDrawTable.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonDrawTable.Name = "buttonDrawTable";
            this.buttonDrawTable.Size = new System.Drawing.Size(78, 23);
            this.buttonDrawTable.TabIndex = 0;
            this.buttonDrawTable.Text = "btDrawTable";
            this.buttonDrawTable.UseVisualStyleBackColor = true;
            this.buttonDrawTable.Click += new System.EventHandler(this.btDrawTable_Click);
            //
            // FormShowRoomsData
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(648, 301);
            this.Controls.Add(this.lbElements);
            this.Controls.Add(this.TableLayoutPanel1);
            this.Controls.Add(this.dgData);
            this.Location = new System.Drawing.Point(75, 75);
            this.Name = "FormShowRoomsData";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "fShowRoomsData";
            ((System.ComponentModel.ISupportInitialize)(this.dgData)).EndInit();
            this.cmData.ResumeLayout(false);
            this.TableLayoutPanel1.ResumeLayout(false);
            this.TableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.Label lbElements;
        internal System.Windows.Forms.DataGridView dgData;
        internal System.Windows.Forms.Button buttonClose;
        internal System.Windows.Forms.Button buttonExport2Excel;
        internal System.Windows.Forms.Button buttonConfigure;
        internal System.Windows.Forms.ContextMenuStrip cmData;
        internal System.Windows.Forms.ToolStripMenuItem miCopyToClipboard;
        internal System.Windows.Forms.TableLayoutPanel TableLayoutPanel1;
        internal System.Windows.Forms.Button buttonDrawTable;
    }
}
