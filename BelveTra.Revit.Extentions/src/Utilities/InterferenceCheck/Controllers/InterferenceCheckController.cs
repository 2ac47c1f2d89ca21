/*
 * Configures and drives the rule grid for interference-check rules on top of
 * RuleParameterConfigurationController. SetDefaultConfiguration defines the columns, and
 * SetFieldDataSources fills the combo lists. The grid event handlers keep each row's
 * RuleParameterSet in step with its insert type and shape, show that set in the side control, and
 * write edits from the control back to the current row. At run time RunInterferenceCheck loads a
 * fresh controller and hands it to MEPSystemElementsInterferenceCheck, which reads rules by Guid
 * key through GetShape, GetInsertFamilyType, GetRuleParameterSet and CheckLocation. Nearly every
 * method catches exceptions and returns a default or does nothing.
 */
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.RulesConfiguration;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Enums;
using Autodesk.Revit.DB;
using BelveTra.Utilities.SerializationUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using BelveTra.Geometry;
namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Controllers
{
    public class InterferenceCheckController : RuleParameterConfigurationController
    {
        /// <summary>
        /// Sets the configuration file name and the version number; SetDefaultConfiguration copies
        /// this Version into the configuration it builds.
        /// </summary>
        public InterferenceCheckController()
        {
            RulesConfigurationFileName = "InterferenceCheck_RuleParameterConfiguration.xml";
            Version = 4;
        }

        /// <summary>
        /// Builds the column list in display order, with the hidden Guid column as the key field,
        /// so rows are identified by their Guid string. InsertFamilyType is placed before Shape,
        /// and SetFieldsData depends on that order when it rebuilds the shape list. Returns null if
        /// anything throws.
        /// </summary>
        public override RuleParameterConfiguration SetDefaultConfiguration()
        {
            try
            {
                var ruleParameterConfiguration = new RuleParameterConfiguration();
                ruleParameterConfiguration.Fields = new RuleParameterConfigurationFields();
                ruleParameterConfiguration.Fields.KeyFieldName = InterferenceCheckConstants.Guid_FieldName;
                ruleParameterConfiguration.Fields.Fields = new List<RuleParameterConfigurationField>();

                var field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.Guid_FieldName;
                field.Caption = InterferenceCheckConstants.Guid_FieldName;
                field.FieldType = RuleParameterConfigurationFieldType.Text;
                field.Hidden = true;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                // Za: Rule Name
                field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.RuleName_FieldName;
                field.Caption = "Rule Name";
                field.FieldType = RuleParameterConfigurationFieldType.Text;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                // Za: Category
                field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.RelatedCategory_FieldName;
                field.Caption = "Category";
                field.FieldType = RuleParameterConfigurationFieldType.ComboBox;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                // Za: InsertFamilyType
                field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.InsertFamilyType_FieldName;
                field.Caption = "Insert Element Type";
                field.FieldType = RuleParameterConfigurationFieldType.ComboBox;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                // Za: RelatedCategory1
                field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.RelatedCategory1_FieldName;
                field.Caption = "Related Category";
                field.FieldType = RuleParameterConfigurationFieldType.ComboBox;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                // Za: Shape
                field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.Shape_FieldName;
                field.Caption = "3D Shape";
                field.FieldType = RuleParameterConfigurationFieldType.ComboBoxCell;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                // Za: Active
                field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.Active_FieldName;
                field.Caption = "Active";
                field.FieldType = RuleParameterConfigurationFieldType.Boolean;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                // The RuleParameterSet column is hidden and marked Serialize, so its object value
                // is stored as XML. SetFieldsData and DeserializeValue read it back from that XML.
                field = new RuleParameterConfigurationField();
                field.Name = InterferenceCheckConstants.RuleParameterSet_FieldName;
                field.Caption = InterferenceCheckConstants.RuleParameterSet_FieldName;
                field.FieldType = RuleParameterConfigurationFieldType.Text;
                field.Hidden = true;
                field.Serialize = true;
                ruleParameterConfiguration.Fields.Fields.Add(field);

                ruleParameterConfiguration.Version = Version;
                return ruleParameterConfiguration;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds one lookup table per combo field, named after the field it lists values for. If
        /// anything throws, the DataSet may be left with only the tables added so far.
        /// </summary>
        public override void SetFieldDataSources()
        {
            try
            {
                RulesConfiguration.FieldDataSources = new DataSet();
                DataTable relatedCategories = BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.RulesConfiguration.GetRelatedCategories();
                relatedCategories.TableName = InterferenceCheckConstants.RelatedCategory_FieldName;
                RulesConfiguration.FieldDataSources.Tables.Add(relatedCategories);
                
                // A copy is used so that inserting the "All Categories" row changes only the
                // related-category list and leaves the category list as it is.
                DataTable relatedCategories1 = relatedCategories.Copy();
                relatedCategories1.TableName = InterferenceCheckConstants.RelatedCategory1_FieldName;
                
                // Id 0 stands for "all categories". GetKeyByRelatedCategory4AllCategories finds
                // rules by filtering RelatedCategory1 = 0. InsertAt places the row first in the
                // list.
                DataRow relatedCategoryRow = relatedCategories1.NewRow();
                relatedCategoryRow["Id"] = 0;
                relatedCategoryRow["Name"] = "-- All Categories";
                relatedCategories1.Rows.InsertAt(relatedCategoryRow, 0);

                RulesConfiguration.FieldDataSources.Tables.Add(relatedCategories1);

                // The shared shape table has only its columns here; SetShape fills a separate list
                // for each row according to that row's insert type.
                DataTable shape = GetDataTableStructureInt(InterferenceCheckConstants.Shape_FieldName);
                RulesConfiguration.FieldDataSources.Tables.Add(shape);

                DataTable insertFamilyType = GetDataTableStructureInt(InterferenceCheckConstants.InsertFamilyType_FieldName);
                // These ids are cast to InsertFamilyType when the cell is read in SetShape,
                // UpdateShapeParameters and GetInsertFamilyType.
                insertFamilyType.Rows.Add(new object[] { 0, "Point Based" });
                insertFamilyType.Rows.Add(new object[] { 1, "Line Based" });
                RulesConfiguration.FieldDataSources.Tables.Add(insertFamilyType);
            } catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hides the parameter control first, so every early return, including an exception from a
        /// missing current cell, leaves it hidden. The control is shown and loaded only for an
        /// existing row whose RuleParameterSet cell holds a value.
        /// </summary>
        public override void SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    RulesControl.ruleParameterSetControlMain.Visible = false;

                    DataGridViewRow curRow = dgv.CurrentCell.OwningRow;
                    if (curRow.IsNewRow)
                        return;

                    RuleParameterSetControl control = RulesControl.ruleParameterSetControlMain;

                    if (curRow.Cells[InterferenceCheckConstants.RuleParameterSet_FieldName].Value == null)
                    {
                        control.Visible = false;
                        return;
                    }

                    RuleParameterSet ruleParameterSet = curRow.Cells[InterferenceCheckConstants.RuleParameterSet_FieldName].Value as RuleParameterSet;
                    control.Visible = true;
                    control.Init(ruleParameterSet);
                    control.SetData();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A change of insert type first rebuilds the row's shape list, which may reset the shape
        /// value, and then rebuilds the shape parameters. This order matters because the cylinder
        /// parameters depend on both columns. A change of shape only rebuilds the parameters.
        /// </summary>
        public override void CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    if (dgv.Columns[e.ColumnIndex].Name == InterferenceCheckConstants.InsertFamilyType_FieldName)
                    {
                        UpdateInsertFamilyTypeParameters(dgv, e);
                        UpdateShapeParameters(dgv, e);
                    }
                    else if (dgv.Columns[e.ColumnIndex].Name == InterferenceCheckConstants.Shape_FieldName)
                    {
                        UpdateShapeParameters(dgv, e);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateInsertFamilyTypeParameters(DataGridView dgv, DataGridViewCellEventArgs e)
        {
            SetShape(dgv.Rows[e.RowIndex]);
        }

        /// <summary>
        /// Rebuilds the shape choices for one row from its insert type and rebinds the combo cell.
        /// For example, with a line-based row whose shape is 3 (Sphere), the new list holds only id
        /// 2, the filter finds nothing, and the shape is reset to 2. For an insert type outside
        /// both cases the list stays empty, Rows[0] throws, and the catch leaves the value as it
        /// was.
        /// </summary>
        private void SetShape(DataGridViewRow row)
        {
            InsertFamilyType insertFamilyType = (InsertFamilyType)(int)row.Cells[InterferenceCheckConstants.InsertFamilyType_FieldName].Value;
            DataTable shape = GetDataTableStructureInt(InterferenceCheckConstants.Shape_FieldName);
            switch (insertFamilyType)
            {
                // Element Solide / Prism / Cilinder / Sphere / Halfsphere
                case InsertFamilyType.Point:
                    shape.Rows.Add(new object[] { 0, "Element Solid" });
                    shape.Rows.Add(new object[] { 1, "Prism" });
                    shape.Rows.Add(new object[] { 2, "Cilinder" });
                    shape.Rows.Add(new object[] { 3, "Sphere" });
                    shape.Rows.Add(new object[] { 4, "Halfsphere" });
                    break;
                case InsertFamilyType.Line:
                    shape.Rows.Add(new object[] { 2, "Cilinder" });  // Cilinder
                    break;
            }

            DataGridViewComboBoxCell combo = row.Cells[InterferenceCheckConstants.Shape_FieldName] as DataGridViewComboBoxCell;
            // The cell's value type is set to the Id column's type so that stored values match the
            // ValueMember ids.
            combo.ValueType = shape.Columns["Id"].DataType;
            combo.DataSource = shape.DefaultView;
            combo.ValueMember = "Id";
            combo.DisplayMember = "Name";

            try
            {
                // If the cell is empty (null or DBNull), the cast throws and the catch skips the
                // reset, so a new row keeps an empty shape.
                int shapeIndex = (int)row.Cells[InterferenceCheckConstants.Shape_FieldName].Value;
                DataView dv = new DataView(shape, DataSetUtilities.GetString4RowFilter("Id", shapeIndex), "", DataViewRowState.CurrentRows);
                if (dv.Count == 0)
                {
                    row.Cells[InterferenceCheckConstants.Shape_FieldName].Value = shape.Rows[0]["Id"];
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes this row's related-category parameter group. For sprinklers and duct terminals
        /// it then adds an "Algorithm" choice parameter with "K" selected. Nothing here catches
        /// exceptions, so a failed cast or a missing set propagates to the caller.
        /// </summary>
        private void UpdateRelatedCategoryParameters(DataGridView dgv, DataGridViewCellEventArgs e)
        {
            BuiltInCategory category = (BuiltInCategory)(int)dgv.Rows[e.RowIndex].Cells[InterferenceCheckConstants.RelatedCategory_FieldName].Value;
            RuleParameterSet ruleParameterSet = dgv.Rows[e.RowIndex].Cells[InterferenceCheckConstants.RuleParameterSet_FieldName].Value as RuleParameterSet;
            ruleParameterSet.DeleteGroup(InterferenceCheckConstants.RelatedCategory_FieldName);

            switch (category)
            {
                case BuiltInCategory.OST_Sprinklers: // Za: Sprinkler
                case BuiltInCategory.OST_DuctTerminal:
                    {
                        // Za: RuleParameter SprinklerAlgorithm
                        RuleParameter rp = new RuleParameter();
                        rp.Name = "SprinklerAlgorithm";
                        rp.Caption = "Algorithm";
                        rp.AddKeyValue("K", "Renholt"); // default value
                        rp.AddKeyValue("1", "qx 001");
                        rp.AddKeyValue("2", "qx 002");
                        rp.ValueString = "K";
                        rp.Group = InterferenceCheckConstants.RelatedCategory_FieldName;
                        rp.SetDataType(typeof(string));
                        ruleParameterSet.RuleParameters.Add(rp);
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces the row's Shape parameter group with length parameters for the chosen shape,
        /// each with default value 0. A prism gets width, height and depth. A cylinder gets a
        /// radius, plus a height only when the row is point based. A sphere or half-sphere gets a
        /// radius. An element solid gets no parameters.
        /// </summary>
        private void UpdateShapeParameters(DataGridView dgv, DataGridViewCellEventArgs e)
        {
            SolidProfileShape shape = (SolidProfileShape)(int)dgv.Rows[e.RowIndex].Cells[InterferenceCheckConstants.Shape_FieldName].Value;
            RuleParameterSet ruleParameterSet = dgv.Rows[e.RowIndex].Cells[InterferenceCheckConstants.RuleParameterSet_FieldName].Value as RuleParameterSet;
            ruleParameterSet.DeleteGroup(InterferenceCheckConstants.Shape_FieldName);

            switch (shape)
            {
                case SolidProfileShape.Prism:
                    ruleParameterSet.AddRuleParameter(_document, InterferenceCheckConstants.Width_ParameterName, "Width", SpecTypeId.Length, 0, true, false, InterferenceCheckConstants.Shape_FieldName);
                    ruleParameterSet.AddRuleParameter(_document, InterferenceCheckConstants.Height_ParameterName, "Height", SpecTypeId.Length, 0, true, false, InterferenceCheckConstants.Shape_FieldName);
                    ruleParameterSet.AddRuleParameter(_document, InterferenceCheckConstants.Depth_ParameterName, "Depth", SpecTypeId.Length, 0, true, false, InterferenceCheckConstants.Shape_FieldName);
                    break;
                case SolidProfileShape.Cilinder:
                    ruleParameterSet.AddRuleParameter(_document, InterferenceCheckConstants.Radius_ParameterName, "Radius", SpecTypeId.Length, 0, true, false, InterferenceCheckConstants.Shape_FieldName);
                    // The insert-type cell may be empty or not an int; in that case the catch
                    // keeps the cylinder's radius-only set.
                    try
                    {
                        InsertFamilyType insertFamilyType = (InsertFamilyType)(int)dgv.Rows[e.RowIndex].Cells[InterferenceCheckConstants.InsertFamilyType_FieldName].Value;
                        if (insertFamilyType == InsertFamilyType.Point)
                            ruleParameterSet.AddRuleParameter(_document, InterferenceCheckConstants.Height_ParameterName, "Height", SpecTypeId.Length, 0, true, false, InterferenceCheckConstants.Shape_FieldName);
                    } catch { }
                    break;
                case SolidProfileShape.Sphere:
                case SolidProfileShape.Halfsphere:
                    ruleParameterSet.AddRuleParameter(_document, InterferenceCheckConstants.Radius_ParameterName, "Radius", SpecTypeId.Length, 0, true, false, InterferenceCheckConstants.Shape_FieldName);
                    break;
            }
        }

        /// <summary>
        /// Each call adds one more subscription, so calling this twice makes the handler run twice
        /// for every validation.
        /// </summary>
        public override void SetRulesControlExternalCellValidating()
        {
            RulesControl.ruleParameterSetControlMain.ExternalCellValidating += new DataGridViewCellValidatingEventHandler(ruleParameterSetControlMain_CellValidating);
        }

        /// <summary>
        /// When a cell in the parameter control is validated, the whole set is read back from the
        /// control and stored on the main grid row that holds the current cell. This relies on that
        /// row still being the one SelectionChanged loaded into the control.
        /// </summary>
        private void ruleParameterSetControlMain_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    RuleParameterSet rps = RulesControl.ruleParameterSetControlMain.GetRuleParameterSet(_document);
                    if (rps != null)
                    {
                        DataGridViewCell curCell = RulesControl.dgData.CurrentCell;
                        if (curCell != null)
                        {
                            curCell.OwningRow.Cells[InterferenceCheckConstants.RuleParameterSet_FieldName].Value = rps;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Adds one grid row per saved data row and copies the fields in configuration order. The
        /// code takes dg.Rows[i] to be the row just added, which holds only if the grid starts with
        /// no data rows. The rule set is rebuilt from its serialized column, the field name plus
        /// Serialize_Postfix. A failing field marks the load as failed but does not stop the loop,
        /// so the message appears once.
        /// </summary>
        public override void SetFieldsData()
        {
            try
            {
                if (RulesConfiguration.Data != null)
                {
                    DataSet ds = RulesConfiguration.Data;
                    DataTable dt = ds.Tables[Data_FieldName];
                    int i = 0;
                    bool loadFailed = false;
                    DataGridView dg = RulesControl.dgData;
                    foreach (DataRow dr in dt.Rows)
                    {
                        dg.Rows.Add();
                        DataGridViewRow dgr = dg.Rows[i];
                        foreach (RuleParameterConfigurationField field in RulesConfiguration.Fields.Fields)
                        {
                            try
                            {
                            if (field.Name == InterferenceCheckConstants.RuleParameterSet_FieldName)
                            {
                                string rpString = dr[InterferenceCheckConstants.RuleParameterSet_FieldName + Serialize_Postfix].ToString();
                                var rp = Serializer.DeserializeXml(rpString, typeof(RuleParameterSet), true) as RuleParameterSet;
                                dgr.Cells[field.Name].Value = rp;
                            }
                            else
                            {
                                dgr.Cells[field.Name].Value = dr[field.Name];
                                // The shape list depends on the insert type, which was already
                                // copied because it precedes Shape in the field order.
                                if (field.Name == InterferenceCheckConstants.Shape_FieldName)
                                    SetShape(dgr);
                            }
                            }
                            catch (Exception)
                            {
                                loadFailed = true;
                            }
                        }
                        i++;
                    }
                    if (loadFailed)
                        MessageBox.Show("Some rule values could not be loaded.");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives the row holding the current cell a new Guid key, sets it inactive, and gives it an
        /// empty rule set. This is done for that row, not for e.RowIndex.
        /// </summary>
        public override void RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            try
            {
                DataGridView dgv = sender as DataGridView;
                if (dgv != null)
                {
                    DataGridViewRow curRow = dgv.CurrentCell.OwningRow;
                    curRow.Cells[InterferenceCheckConstants.Guid_FieldName].Value = Guid.NewGuid().ToString();
                    curRow.Cells[InterferenceCheckConstants.Active_FieldName].Value = false;
                    RuleParameterSet ruleParameterSet = new RuleParameterSet();
                    ruleParameterSet.RuleParameters = new List<RuleParameter>();
                    curRow.Cells[InterferenceCheckConstants.RuleParameterSet_FieldName].Value = ruleParameterSet;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Only the RuleParameterSet field is deserialized from XML. Any other field, and any
        /// deserialization failure, returns null.
        /// </summary>
        public override object DeserializeValue(string fieldName, string value)
        {
            try
            {
                if (fieldName == InterferenceCheckConstants.RuleParameterSet_FieldName)
                {
                    return Serializer.DeserializeXml(value, typeof(RuleParameterSet), true) as RuleParameterSet;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Uses a new controller that loads its own configuration, not this instance with its
        /// possibly unsaved grid edits. Only _uiApp is taken from this instance.
        /// </summary>
        public void RunInterferenceCheck(object sender, EventArgs e)
        {
            try
            {
                InterferenceCheckController c = new InterferenceCheckController();
                c.InitRuleParameterConfiguration();
                MEPSystemElementsInterferenceCheck uniqueClassElementParametersCheck = new MEPSystemElementsInterferenceCheck(_uiApp);
                uniqueClassElementParametersCheck.InterferenceController = c;
                uniqueClassElementParametersCheck.RunInterferenceCheck1();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the Guid of the first active rule whose category equals categoryId and whose
        /// related category is the "all" id 0. For example, the sprinkler category id matches only
        /// a row with RelatedCategory equal to that id, RelatedCategory1 = 0 and Active true.
        /// Returns null when there is no configuration or data, no match, or an error.
        /// </summary>
        public string GetKeyByRelatedCategory4AllCategories(int categoryId) 
        {
            try
            {
                if (RulesConfiguration == null)
                    return null;

                DataTable dt = RulesConfiguration.Data.Tables[0];

                string rowFilter = DataSetUtilities.GetString4RowFilter(InterferenceCheckConstants.RelatedCategory_FieldName, categoryId)
                        + " AND " + DataSetUtilities.GetString4RowFilter(InterferenceCheckConstants.RelatedCategory1_FieldName, 0)
                        + " AND " + DataSetUtilities.GetString4RowFilter(InterferenceCheckConstants.Active_FieldName, true);
                DataView dv = new DataView(dt, rowFilter, "", DataViewRowState.CurrentRows);
                if (dv.Count > 0)
                    return dv[0][InterferenceCheckConstants.Guid_FieldName].ToString();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Falls back to ElementSolid when the key is not found or the stored value is not an int.
        /// </summary>
        public SolidProfileShape GetShape(string key)
        {
            try
            {
                return (SolidProfileShape)(int)GetFieldValue(key, InterferenceCheckConstants.Shape_FieldName);
            }
            catch (Exception)
            {
            }
            return SolidProfileShape.ElementSolid;
        }

        /// <summary>
        /// Falls back to Point when the lookup or the cast fails.
        /// </summary>
        public InsertFamilyType GetInsertFamilyType(string key)
        {
            try
            {
                return (InsertFamilyType)(int)GetFieldValue(key, InterferenceCheckConstants.InsertFamilyType_FieldName);
            }
            catch (Exception)
            {
            }
            return InsertFamilyType.Point;
        }

        public RuleParameterSet GetRuleParameterSet(string key)
        {
            try
            {
                return GetFieldValue(key, InterferenceCheckConstants.RuleParameterSet_FieldName) as RuleParameterSet;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// An element passes only if its location fits the rule's insert type. A line-based rule
        /// needs a location curve that is a straight Line, so an arc fails the cast. A point-based
        /// rule needs a location point. Because GetInsertFamilyType falls back to Point, an unknown
        /// key tests for a point.
        /// </summary>
        public bool CheckLocation(string key, Element element)
        {
            try
            {
                InsertFamilyType insertFamilyType = GetInsertFamilyType(key);
                switch (insertFamilyType)
                {
                    case InsertFamilyType.Line:
                        Line line = LocationUtils.GetLocationCurveCurve(element) as Line;
                        if (line != null)
                            return true;
                        break;
                    case InsertFamilyType.Point:
                        XYZ point = LocationUtils.GetLocationPointPoint(element);
                        if (point != null)
                            return true;
                        break;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
