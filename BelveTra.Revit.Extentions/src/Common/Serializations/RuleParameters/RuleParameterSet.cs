/*
 * Holds a named, ordered list of RuleParameter entries forming an editable settings form, with
 * name-based lookups, typed getters, builders, grid synchronisation and XML persistence. Values
 * are kept as ValueString; doubles with a valid unit type also keep ValueDouble, converted when a
 * table or grid is read back. ToDataTable produces a Name/RuleParameter/Caption/Value table, and
 * Refresh or RefreshOnlyChangedData copy edited values back by matching Name, so a row is used
 * only when exactly one matches. After XML loading, Init or Deserialize rebuild runtime state such
 * as DataType, resource managers and data sources.
 */
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;
using Color = System.Drawing.Color;

namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
    public class RuleParameterSet
    {
        /// <summary>
        /// Name of the extra empty table that AddRuleParameter1 adds beside the copied source table
        /// and that Deserialize passes to DataSourceData.SetData.
        /// </summary>
        [XmlIgnore]
        public static string Selected_TableName = "Selected";

        public string Name;


        public string Caption;

        /// <summary>
        /// List order is the display order; Refresh(RuleParameterSetControl) pairs entries with
        /// grid rows by position, and SetRulesOrder rearranges it.
        /// </summary>
        public List<RuleParameter> RuleParameters;
        /// <summary>
        /// CaptionWidth and ValueWidth are copied, with Name and SerializationName, when the static
        /// Serialize overload writes a subset.
        /// </summary>
        public int CaptionWidth;
        public int ValueWidth;

        /// <summary>
        /// Base name without extension; the parameterless Serialize appends .xml, as Init and
        /// Deserialize do for the names they receive.
        /// </summary>
        public string SerializationName;



        /// <summary>
        /// Deserialize uses its Value and BaseName to attach a ResourceManager taken from the
        /// caller's list.
        /// </summary>
        public RuleParameterSetResourceManager Resource;

        public List<string> PictureSort;

        /// <summary>
        /// Read by GetSize; if reading it throws, GetSize returns 0 by 0.
        /// </summary>
        public SizeAc VisualisationSize;

        /// <summary>
        /// Empty constructor for XmlSerializer; RuleParameters stays null. Only the unit-based and
        /// string AddRuleParameter overloads create the list when it is null, while the getters
        /// catch the resulting exception and return their default.
        /// </summary>
        public RuleParameterSet() { }

        /// <summary>
        /// Builds Caption=ValueString; pairs in list order, e.g. captions Width and Height with
        /// values 2 and 3 give Width=2;Height=3;. Throws if RuleParameters is null.
        /// </summary>
        public override string ToString()
        {
            string value = "";
            foreach (RuleParameter rp in RuleParameters)
            {
                value += rp.Caption + "=" + rp.ValueString + ";";
            }

            return value;
        }


        /// <summary>
        /// Reads the text through GetValueDouble, falling back to defauldValue, then hands the
        /// number and document to Document_Length_DUT_ToApi.
        /// </summary>
        public double GetLenghtValueDouble(Document document, string name, double defauldValue)
        {
            double valueInternal = GetValueDouble(name, defauldValue);
            return UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(valueInternal, document);
        }

        /// <summary>
        /// Same pattern as GetLenghtValueDouble but with the velocity helper
        /// Document_HVAC_Velocity_DUT_ToApi.
        /// </summary>
        public double GetHVAC_VelocityValueDouble(Document document, string name, double defauldValue)
        {
            double valueInternal = GetValueDouble(name, defauldValue);
            return UnitsToApiConversionExtensionMethods.Document_HVAC_Velocity_DUT_ToApi(valueInternal, document);
        }


        public double GetValueDouble(string name, double defauldValue = 0)
        {
            double ret = defauldValue;

            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (rp.Name == name)
                    {
                        ret = Convert.ToDouble(rp.ValueString);
                        return ret;
                    }
                }
            }
            catch (Exception ex) { }

            return ret;
        }


        /// <summary>
        /// Unlike GetValueDouble, returns the stored ValueDouble of the first match, so for
        /// unit-based parameters the result is the converted value rather than the typed text.
        /// </summary>
        public double GetValueDouble1(string name, double defauldValue = 0)
        {
            double ret = defauldValue;

            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (rp.Name == name)
                    {
                        return rp.ValueDouble;
                    }
                }
            }
            catch (Exception ex) { }

            return ret;
        }


        /// <summary>
        /// Convert.ToInt32 rejects text with a decimal part, so a ValueString of 2.5 returns
        /// defauldValue; a null ValueString returns 0.
        /// </summary>
        public int GetValueInteger(string name, int defauldValue)
        {
            int ret = defauldValue;

            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (rp.Name == name)
                    {
                        ret = Convert.ToInt32(rp.ValueString);
                        return ret;
                    }
                }
            }
            catch (Exception ex) { }

            return ret;
        }



        /// <summary>
        /// Returns null both when no parameter has the name and when RuleParameters is null.
        /// </summary>
        public string GetValueString(string name)
        {
            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (rp.Name == name)
                    {
                        return rp.ValueString;

                    }
                }

            }
            catch (Exception ex) { }


            return null;
        }

        /// <summary>
        /// Unlike the other getters the scan continues after a match, so with duplicate names the
        /// last one wins; a parse failure stops the scan and returns what was set so far.
        /// Convert.ToBoolean accepts True or False in any letter case and maps null to false.
        /// </summary>
        public bool GetValueBoolean(string name)
        {
            bool ret = false;

            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (rp.Name == name)
                    {
                        ret = Convert.ToBoolean(rp.ValueString);
                    }
                }
            }
            catch (Exception ex) { }

            return ret;
        }




        /// <summary>
        /// One row per parameter in list order, holding the parameter object itself in the
        /// RuleParameter column. With a document, double parameters with a valid unit type show
        /// ValueDouble passed through MyUnit.CovertFromAPI and rounded to three decimals, e.g.
        /// 1.23456 becomes 1.235; otherwise Value is the raw ValueString. A conversion failure
        /// keeps the raw string for that row only.
        /// </summary>
        public DataTable ToDataTable(Document document = null)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("RuleParameter", typeof(RuleParameter));
            dt.Columns.Add("Caption");
            dt.Columns.Add("Value");

            foreach (RuleParameter rp in RuleParameters)
            {
                DataRow dr = dt.Rows.Add(rp.Name, rp, rp.Caption, rp.ValueString);

                try
                {
                    if (document != null)
                    {
                        if (rp.DataType.Equals(typeof(double)))
                        {
                            if (MyUnit.IsValidUnitType(rp.UnitType))
                            {
                                double valueDouble = MyUnit.CovertFromAPI(document, rp.UnitType, rp.ValueDouble);

                                dr["Value"] = Math.Round(valueDouble, 3).ToString();

                            }
                        }
                    }
                }
                catch
                {

                }
            }

            return dt;

        }

        /// <summary>
        /// Reads a table shaped like ToDataTable's: each parameter takes a new ValueString from the
        /// single row whose Name matches, and is skipped when no row or several rows match. An
        /// empty table leaves every parameter unchanged.
        /// </summary>
        public void Refresh(DataTable oDataTable, Document document = null)
        {

            try
            {
                if (oDataTable.Rows.Count == 0)
                {
                    return;
                }

                DataView dv = null;



                foreach (RuleParameter rp in RuleParameters)
                {
                    dv = null;
                    // The name is placed between single quotes in the filter expression; a name
                    // containing a single quote makes the DataView constructor throw, which ends
                    // the loop through the outer catch.
                    dv = new System.Data.DataView(oDataTable, "[Name]='" + rp.Name + "'", "",
                                                         System.Data.DataViewRowState.CurrentRows);
                    if (dv == null)
                    {

                    }
                    else if (dv.Count == 1)
                    {
                        rp.ValueString = dv[0]["Value"].ToString();

                        try
                        {
                            if (document != null)
                            {
                                if (rp.DataType.Equals(typeof(double)))
                                {
                                    if (MyUnit.IsValidUnitType(rp.UnitType))
                                    {
                                        try
                                        {



                                            // The edited text is parsed and passed to
                                            // MyUnit.CovertToAPI with the unit type; if either
                                            // step throws, ValueDouble becomes 0 while ValueString
                                            // keeps the typed text.
                                            double valInt = MyUnit.CovertToAPI(Convert.ToDouble(rp.ValueString), document, rp.UnitType);



                                            rp.ValueDouble = valInt;

                                        }
                                        catch
                                        {
                                            try
                                            {
                                                rp.ValueDouble = 0;
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                            }


                            // Data sources built from a DataSet are excluded; other sources get
                            // the row's Value text as their selected display name.
                            if (rp.DataSource != null)
                            {
                                if (rp.DataSource.DataSourceType != DataSourceDataType.DataSet)
                                {
                                    rp.DataSource.SetSelectedDisplayName(dv[0]["Value"].ToString());
                                }
                            }
                        }
                        catch
                        {

                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same matching as Refresh, but rows must also have an IsValueChanged column holding True,
        /// which ToDataTable does not create; a table without it makes the first filter throw, so
        /// nothing changes. Only ValueString is updated, with no unit conversion or data-source
        /// update.
        /// </summary>
        public void RefreshOnlyChangedData(DataTable oDataTable)
        {

            try
            {
                if (oDataTable.Rows.Count == 0)
                {
                    return;
                }

                DataView dv = null;



                foreach (RuleParameter rp in RuleParameters)
                {
                    dv = null;
                    dv = new System.Data.DataView(oDataTable, " [Name]='" + rp.Name + "' AND [IsValueChanged]='" + true.ToString() + "'    ", "",
                                                         System.Data.DataViewRowState.CurrentRows);
                    if (dv == null)
                    {

                    }
                    else if (dv.Count == 1)
                    {
                        rp.ValueString = dv[0]["Value"].ToString();


                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reads values straight from the control's grid, pairing parameter i with grid row i, so
        /// the grid must list rows in RuleParameters order. Returns false after a warning as soon
        /// as a Value cell has a red background or a unit-based value does not parse; any other
        /// exception returns false without a message. Rows whose RuleParameter cell holds no
        /// parameter or a different one are skipped.
        /// </summary>
        public bool Refresh(RuleParameterSetControl control, Document doc)
        {
            try
            {
                DataGridView dgv = control.dataGrid;
                for (int iRP = 0; iRP < RuleParameters.Count; iRP++)
                {
                    RuleParameter rpLocal = RuleParameters[iRP];
                    DataGridViewRow rowsLocal = dgv.Rows[iRP];

                    if (rowsLocal.Cells["Value"].Style.BackColor == Color.Red)
                    {
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageWrongData"), MessageBoxIcon.Warning, true, false);
                        return false;
                    }

                    // A SprinklerPipeType parameter whose data source table has no rows is left
                    // untouched.
                    if (rpLocal.Name == "SprinklerPipeType")
                    {
                        if (rpLocal.DataSource.DataTable.Rows.Count == 0)
                            continue;
                    }
                    RuleParameter rp = rowsLocal.Cells["RuleParameter"].Value as RuleParameter;
                    if (rp == null)
                        continue;

                    if (rp.Name != rpLocal.Name)
                        continue;

                    rpLocal.ValueString = rowsLocal.Cells["Value"].Value.ToString();

                    if (MyUnit.IsValidUnitType(rpLocal.UnitType))
                    {
                        double valExt = 0;

                        try
                        {
                            valExt = Convert.ToDouble(rpLocal.ValueString);
                        }
                        catch
                        {
                            MessageBoxUtilities.ShowMessage1(Localization.GetString("messageWrongData"), MessageBoxIcon.Warning, true, false);
                            return false;
                        }
                        // If the unit conversion throws, the typed number is stored unconverted in
                        // ValueDouble.
                        double valInt = valExt;
                        try
                        {

                            valInt = MyUnit.CovertToAPI(valExt, doc, rpLocal.UnitType);
                        }
                        catch
                        {
                        }
                        rpLocal.ValueDouble = valInt;

                    }

                    if (rpLocal.DataSource != null)
                    {
                        // FormattedValue is the text the cell shows, so for a combo-box cell the
                        // display text is stored, not the bound value.
                        rpLocal.DataSource.SelectedDisplayName = rowsLocal.Cells["Value"].FormattedValue.ToString();
                    }

                }

                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Writes this set as XML named serializationName plus .xml through the application-data
        /// helper; failures are caught, so callers get no signal when nothing is written.
        /// </summary>
        public void Serialize(string serializationName)
        {
            try
            {
                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(this, serializationName + ".xml");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as Serialize(string) but uses the name as given, with no extension added.
        /// </summary>
        public void Serialize2FileName(string fileName)
        {
            try
            {
                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(this, fileName);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Uses SerializationName; when it is null the concatenation gives just .xml.
        /// </summary>
        public void Serialize()
        {
            try
            {
                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(this, SerializationName + ".xml");

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Loads serializationName.xml and rebuilds each parameter's DataType from DataTypeString;
        /// Type.GetType returns null for names it cannot resolve. Returns null when loading fails,
        /// the result is not a RuleParameterSet, or its list is null. Unlike Deserialize, no
        /// resources, data sources or SetDataFromSerialization are applied.
        /// </summary>
        public static RuleParameterSet Init(string serializationName)
        {
            try
            {

                object oRuleParameterSet = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(RuleParameterSet), serializationName + ".xml");

                if (oRuleParameterSet is RuleParameterSet rps)
                {
                    foreach (RuleParameter rp in rps.RuleParameters)
                    {
                        rp.DataType = Type.GetType(rp.DataTypeString);
                    }

                    return rps;

                }
            }
            catch (Exception ex)
            {
            }

            return null;


        }

        /// <summary>
        /// Creates the list on first use, so it works on a freshly constructed set; value, unit
        /// type and rounding choice go to RuleParameter.SetValueDouble with the document. Names are
        /// not checked, so repeating a name adds a second entry that first-match lookups never
        /// reach.
        /// </summary>
        public RuleParameter AddRuleParameter(
            Document document,
            string name,
            string caption,
            ForgeTypeId unitType,
            double value,
            bool useRevitRounding = false,
            bool readOnly = false,
            string group = null
            )
        {
            if (RuleParameters == null)
            {
                RuleParameters = new List<RuleParameter>();
            }
            RuleParameter rp = new RuleParameter();
            rp.Name = name;
            rp.Caption = caption;
            rp.ReadOnly = readOnly;
            rp.Group = group;

            rp.SetValueDouble(document, unitType, value, useRevitRounding: useRevitRounding);
            this.RuleParameters.Add(rp);
            return rp;
        }

        /// <summary>
        /// Same as the previous overload plus a Format string, but it returns nothing and defaults
        /// Group to an empty string instead of null, which matters to DeleteGroup because it
        /// compares Group exactly.
        /// </summary>
        public void AddRuleParameter(
           Document document,
           string name,
           string caption,
           ForgeTypeId unitType,
           double value,
           string format,
           bool useRevitRounding = false,
           bool readOnly = false,
           string group = ""
           )
        {
            if (RuleParameters == null)
            {
                RuleParameters = new List<RuleParameter>();
            }
            RuleParameter rp = new RuleParameter();
            rp.Group = group;
            rp.Format = format;
            rp.Name = name;
            rp.Caption = caption;
            rp.ReadOnly = readOnly;
            rp.SetValueDouble(document, unitType, value, useRevitRounding: useRevitRounding);

            this.RuleParameters.Add(rp);
        }


        /// <summary>
        /// Takes the table whose name equals the parameter name; when the data set has none, a null
        /// table is passed on.
        /// </summary>
        public void AddRuleParameter(string name, string caption, DataSet dataSet, string DisplayName, string ValueName, string SortName, string ObjectValueName, string SelectedDisplayName = "")
        {
            DataTable dt = dataSet.Tables[name];
            AddRuleParameter(name, caption, dt, DisplayName, ValueName, SortName, ObjectValueName, SelectedDisplayName);
        }

        /// <summary>
        /// Wraps the table in a DataSourceData with the given column names and preselects
        /// SelectedDisplayName. This overload does not create RuleParameters, so on a set whose
        /// list is null it throws to the caller.
        /// </summary>
        public void AddRuleParameter(string name, string caption, DataTable dt, string DisplayName, string ValueName, string SortName, string ObjectValueName, string SelectedDisplayName = "")
        {
            RuleParameter rp = new RuleParameter();
            rp.Name = name;
            rp.Caption = caption;
            rp.DataSource = new DataSourceData(dt, DisplayName, ValueName, SortName, ObjectValueName);
            rp.DataSource.SelectedDisplayName = SelectedDisplayName;
            rp.SetDataType(typeof(DataSourceData));



            this.RuleParameters.Add(rp);
        }

        /// <summary>
        /// Builds a new DataSet holding a copy of dt plus an empty table with the same columns
        /// named Selected, so later edits to dt do not reach the parameter. No selected display
        /// name is set here.
        /// </summary>
        public RuleParameter AddRuleParameter1(string name, string caption, DataTable dt, string DisplayName, string ValueName, string SortName, string ObjectValueName, string SelectedDisplayName = "")
        {
            RuleParameter rp = new RuleParameter();
            DataSet ds = new DataSet("Data");
            ds.Tables.Add(dt.Copy());
            DataTable dtSelected = dt.Clone();
            dtSelected.TableName = Selected_TableName;
            ds.Tables.Add(dtSelected);
            rp.Name = name;
            rp.Caption = caption;
            rp.DataSource = new DataSourceData(ds, DisplayName, ValueName, SortName, ObjectValueName);
            rp.SetDataType(typeof(DataSourceData));

            this.RuleParameters.Add(rp);
            return rp;
        }

        /// <summary>
        /// Stores the value as text rounded to three decimals in the current culture, e.g. 2.34567
        /// becomes 2.346.
        /// </summary>
        public RuleParameter AddRuleParameterDouble(string name, string caption, double value)
        {
            RuleParameter rp = new RuleParameter();
            rp.Name = name;
            rp.Caption = caption;
            rp.ValueString = Math.Round(value, 3).ToString();
            rp.SetDataType(typeof(double));
            this.RuleParameters.Add(rp);

            return rp;
        }


        /// <summary>
        /// For a data-source parameter, finds the row whose ValueName column equals ValueString and
        /// returns its ObjectValueName column. Returns null when the name is absent, the parameter
        /// has no source or table, or the match count is not exactly one.
        /// </summary>
        public object GetValueObject(string name)
        {
            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (rp.Name == name)
                    {
                        if (rp.DataSource != null)
                        {
                            if (rp.DataSource.DataTable != null)
                            {
                                DataView dv = DataSetUtilities.GetDataView(rp.DataSource.DataTable,
                                    rp.DataSource.ValueName, rp.ValueString);
                                if (dv.Count == 1)
                                {
                                    return dv[0][rp.DataSource.ObjectValueName];
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception Exp)
            { }

            return null;

        }

        /// <summary>
        /// Reads family and type names only when the element's document has the same path as the
        /// given one. FamilyType returns the family name, FamilyNameAndType the combined name; any
        /// other returnData, a null element or a thrown exception (such as a null category) returns
        /// an empty string.
        /// </summary>
        public static string GetDefaultElementName(Document document, Element element, string returnData)
        {
            try
            {
                string sFamilyName = string.Empty;
                string sTypeName = string.Empty;
                string sFamilyAndTypeName = string.Empty;
                Space oFromSpace = null;

                if (element != null)
                {
                    if (document.PathName == element.Document.PathName)
                    {
                        string s = element.Category.Name;
                        ElementInfoUtils.GetFamilyAndTypeInfo(element, ref sTypeName, ref sFamilyName, ref sFamilyAndTypeName, ref oFromSpace);
                    }
                }

                switch (returnData)
                {
                    case "FamilyType":
                        return sFamilyName;

                    case "FamilyNameAndType":
                        return sFamilyAndTypeName;

                    default:
                        break;

                }
            }
            catch (Exception ex)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the list itself, so changes made by the caller alter this set.
        /// </summary>
        public List<string> GetPictureSort()
        {
            return PictureSort;
        }

        /// <summary>
        /// Returns the first parameter whose name matches exactly and case-sensitively, or null
        /// when none does or the list is null.
        /// </summary>
        public RuleParameter GetRuleParameter(string ruleParameterName)
        {
            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (rp.Name == ruleParameterName)
                    {
                        return rp;
                    }
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// List.Remove drops the first entry equal to ruleParameter and does nothing when there is
        /// none.
        /// </summary>
        public void RemoveRuleParameter(RuleParameter ruleParameter)
        {
            try
            {
                this.RuleParameters.Remove(ruleParameter);
            }
            catch (Exception ex)
            {
            }


        }

        /// <summary>
        /// Writes a reduced set with only the named parameters found in the source, in the order of
        /// ruleParametersNames, plus the source's name, widths and serialization name; Caption,
        /// Resource, PictureSort and VisualisationSize are not copied. The parameter objects are
        /// shared with the source. Nothing is written when no name is found.
        /// </summary>
        public static void Serialize(string fileName, RuleParameterSet sourceRuleParameterSet, string[] ruleParametersNames)
        {
            try
            {
                RuleParameterSet rps = new RuleParameterSet();
                rps.RuleParameters = new List<RuleParameter>();
                rps.CaptionWidth = sourceRuleParameterSet.CaptionWidth;
                rps.Name = sourceRuleParameterSet.Name;
                rps.SerializationName = sourceRuleParameterSet.SerializationName;
                rps.ValueWidth = sourceRuleParameterSet.ValueWidth;
                foreach (string rpName in ruleParametersNames)
                {
                    RuleParameter rp = sourceRuleParameterSet.GetRuleParameter(rpName);
                    if (rp != null)
                    {
                        rps.RuleParameters.Add(rp);
                    }
                }

                if (rps != null)
                {
                    if (rps.RuleParameters != null)
                    {
                        if (rps.RuleParameters.Count > 0)
                        {
                            BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(rps, fileName + ".xml");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Converts the stored size to System.Drawing.Size.
        /// </summary>
        public Size GetSize()
        {
            try
            {
                return new Size(VisualisationSize.Width, VisualisationSize.Height);
            }
            catch
            {
            }
            return new Size(0, 0);
        }

        /// <summary>
        /// Rebinds the Value combo-box cell of the first matching row to dt with columns Display
        /// and Value, then selects the first table row whose Value is at least value minus 0.001,
        /// so a value slightly below an entry still picks it. With rows 10, 12.5, 15 and value
        /// 12.4995 the threshold is 12.4985 and 12.5 is chosen; with rows 15, 10 and value 10, 15
        /// wins because rows are scanned in table order. If no row qualifies, no value is selected.
        /// </summary>
        public static void SetDataSource(DataGridView dgv, string parameterName, DataTable dt, double value)
        {
            try
            {
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    RuleParameter rp = row.Cells["RuleParameter"].Value as RuleParameter;
                    if (rp != null)
                    {
                        if (rp.Name == parameterName)
                        {
                            DataGridViewComboBoxCell cell = row.Cells["Value"] as DataGridViewComboBoxCell;
                            if (cell != null)
                            {


                                double valNext = value - 0.001;
                                cell.DataSource = null;
                                cell.DataSource = dt;
                                    cell.DisplayMember = "Display";
                                    cell.ValueMember = "Value";

                                foreach (DataRow dr in dt.Rows)
                                {
                                    double val = Convert.ToDouble(dr["Value"]);
                                    if (val >= valNext)
                                    {
                                        cell.Value = dr["Value"];
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Rebinds with the given display and value columns, selects the first table row as a
        /// fallback, then selects valueSt if some row's value matches it as text. An empty table
        /// makes Rows[0] throw, leaving the cell rebound with no value set.
        /// </summary>
        public static void SetDataSource(DataGridView dgv, string parameterName, DataTable dt, string valueSt, string displayMember, string valueMember)
        {
            try
            {
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    RuleParameter rp = row.Cells["RuleParameter"].Value as RuleParameter;
                    if (rp != null)
                    {
                        if (rp.Name == parameterName)
                        {
                            DataGridViewComboBoxCell cell = row.Cells["Value"] as DataGridViewComboBoxCell;
                            if (cell != null)
                            {
                                cell.DataSource = null;
                                cell.DataSource = dt;
                                cell.DisplayMember = displayMember;
                                cell.ValueMember = valueMember;
                                cell.Value = dt.Rows[0][valueMember].ToString();
                                foreach (DataRow dr in dt.Rows)
                                {
                                    if (dr[valueMember].ToString() == valueSt)
                                    {
                                        cell.Value = valueSt;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Matches are collected with ToList before removing, because removing from RuleParameters
        /// while the lazy Where still enumerates it would throw. Group is compared exactly, so null
        /// and empty groups differ.
        /// </summary>
        public void DeleteGroup(string name)
        {
            try
            {
                List<RuleParameter> rpList = this.RuleParameters.Where<RuleParameter>(item => item.Group == name).ToList();


                if (rpList.Count > 0)
                {
                    for (int i = rpList.Count - 1; i >= 0; i--)
                    {
                        RemoveRuleParameter(rpList[i]);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Empty table with the Id and Name columns that SetRuleParametersKeyValues reads.
        /// </summary>
        public static DataTable GetKeyValuesDataTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id");
            dt.Columns.Add("Name");
            return dt;
        }

        /// <summary>
        /// The value stays a plain string; Id and Name pairs from source are attached through
        /// AddKeyValue before the parameter is appended.
        /// </summary>
        public RuleParameter AddRuleParameterWithKeyValues(string name, string caption, string valueString, DataTable source, bool defaultView = false)
        {
            RuleParameter rp = new RuleParameter();
            rp.Name = name;
            rp.Caption = caption;
            rp.ValueString = valueString;
            rp.SetDataType(typeof(string));

            SetRuleParametersKeyValues(rp, source, defaultView);
            this.RuleParameters.Add(rp);

            return rp;
        }


        /// <summary>
        /// A failure partway, such as missing Id or Name columns, stops adding pairs but keeps
        /// those already added.
        /// </summary>
        private void SetRuleParametersKeyValues(RuleParameter ruleParameter, DataTable data, bool defaultView)
        {
            try
            {
                if (defaultView)
                {
                    foreach (DataRow dr in data.DefaultView.Table.Rows)
                    {

                        ruleParameter.AddKeyValue(dr["Id"].ToString(), dr["Name"].ToString());
                    }
                }
                else
                {
                    foreach (DataRow dr in data.Rows)
                    {
                        ruleParameter.AddKeyValue(dr["Id"].ToString(), dr["Name"].ToString());
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Returns right after removing, so only the first entry with that name goes and the loop
        /// never continues over the modified list, which would throw.
        /// </summary>
        public void RemoveRuleParameter(string parameterName)
        {
            try
            {
                foreach (RuleParameter rp in RuleParameters)
                {
                    if (parameterName == rp.Name)
                    {
                        RemoveRuleParameter(rp);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }


        /// <summary>
        /// Stores the flag as True or False text, which GetValueBoolean parses back.
        /// </summary>
        public RuleParameter AddRuleParameterBoolean(string name, string caption, bool value)
        {
            RuleParameter rp = new RuleParameter();
            rp.Name = name;
            rp.Caption = caption;
            rp.ValueString = value.ToString();
            rp.SetDataType(typeof(bool));
            this.RuleParameters.Add(rp);

            return rp;
        }

        /// <summary>
        /// Loads the name as given, with no .xml appended and no runtime state restored; returns
        /// null on failure or when the content is not a RuleParameterSet.
        /// </summary>
        public static RuleParameterSet Deserialize(string fileName)
        {
            try
            {

                object objectRuleParameterSet = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(RuleParameterSet), fileName);


                return objectRuleParameterSet as RuleParameterSet;

            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Uses rps when given, otherwise loads serializationName.xml. It then attaches the
        /// ResourceManager from listResourceManager whose base name matches Resource.BaseName, when
        /// Value and BaseName are non-empty, and calls SetDataFromSerialization with the document
        /// on each parameter. Data-source parameters are rebound to the table in dataTables named
        /// DataTableName, together with the Selected table name. Any failure outside that rebinding
        /// returns null.
        /// </summary>
        public static RuleParameterSet Deserialize(string serializationName, List<ResourceManager> listResourceManager, DataSet dataTables, Document document, RuleParameterSet rps = null)
        {
            try
            {
                if (rps == null)
                {

                    object oRuleParameterSet = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(RuleParameterSet), serializationName + ".xml");

                    rps = oRuleParameterSet as RuleParameterSet;
                }

                if (rps == null)
                    return null;

                if (rps.Resource != null)
                {
                    if (!string.IsNullOrEmpty(rps.Resource.Value))
                    {
                        if (!string.IsNullOrEmpty(rps.Resource.BaseName))
                        {

                            ResourceManager rm = ResourcesUtilities.GetResourceManager(listResourceManager, rps.Resource.BaseName);
                            if (rm != null)
                            {
                                rps.Resource.Resource = rm;

                            }
                        }
                    }
                }


                foreach (RuleParameter rp in rps.RuleParameters)
                {
                    rp.SetDataFromSerialization(document);
                    if (rp.DataSource != null)
                    {
                        DataTable dt = null;
                        try
                        {
                            // A missing table leaves the source as loaded, and a null dataTables
                            // throws here and is caught per parameter, so the rest still load.
                            dt = dataTables.Tables[rp.DataSource.DataTableName];
                            if (dt != null)
                            {
                                rp.DataSource.SetData(dt, Selected_TableName);
                            }
                        }
                        catch
                        {

                        }

                    }
                }

                return rps;

            }
            catch (Exception ex)
            {
            }

            return null;


        }

        /// <summary>
        /// Opens FormRuleParameters modally with this set and its Caption.
        /// </summary>
        public void EditData()
        {
            FormRuleParameters f = new FormRuleParameters(this, Caption, false, null);
            DialogResult dr = f.ShowDialog();

            if (f.DialogResult == DialogResult.OK)
            {

            }
        }

        /// <summary>
        /// Creates the list if needed and stores the value as plain string data.
        /// </summary>
        public RuleParameter AddRuleParameter(string name, string caption, string value)
        {
            if (RuleParameters == null)
            {
                RuleParameters = new List<RuleParameter>();
            }
            RuleParameter rp = new RuleParameter();
            rp.Name = name;
            rp.Caption = caption;
            rp.ValueString = value;
            rp.SetDataType(typeof(string));
            this.RuleParameters.Add(rp);
            return rp;
        }

        /// <summary>
        /// When no parameter has the name, GetRuleParameter returns null and the call on it throws
        /// to the caller.
        /// </summary>
        public void UpdateRuleParameterDataSource(string name, string caption)
        {
            RuleParameter rp = this.GetRuleParameter(name);
            rp.UpdateDataSource(caption);

        }

        /// <summary>
        /// Marks only the first parameter with that name; blank or unknown names are ignored.
        /// </summary>
        public void SetHidden(string ruleName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ruleName))
                {
                    RuleParameter rp = RuleParameters.Find(x => x.Name == ruleName);
                    if (rp != null)
                        rp.Hidden = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks a reversed copy of the wanted names and moves each to the front, so they end up
        /// first in the given order, followed by the rest in their previous relative order. For
        /// example A,B,C,D with orderBy D,B becomes D,B,A,C. Unknown names are skipped, and for a
        /// repeated name its earliest position in orderBy wins.
        /// </summary>
        public void SetRulesOrder(List<string> orderBy)
        {
            try
            {
                List<string> orderByInt = new List<string>(orderBy);
                orderByInt.Reverse();
                foreach (string name in orderByInt)
                {
                    try
                    {
                        int indexOdOld = RuleParameters.FindIndex(x => x.Name == name);
                        if (indexOdOld >= 0)
                        {
                            RuleParameter rp = RuleParameters[indexOdOld];
                            RuleParameters.RemoveAt(indexOdOld);
                            RuleParameters.Insert(0, rp);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Changes only the first parameter with that name; unknown names are ignored, as in
        /// SetToolTip.
        /// </summary>
        public void SetCaption(string ruleName, string caption)
        {
            try
            {
                RuleParameter rp = this.GetRuleParameter(ruleName);
                if (rp != null)
                {
                    rp.Caption = caption;
                }
            }
            catch
            {

            }
        }

        public void SetToolTip(string ruleName, string tooltip)
        {
            try
            {
                RuleParameter rp = this.GetRuleParameter(ruleName);
                if (rp != null)
                {
                    rp.ToolTipDescription = tooltip;
                }
            }
            catch
            {

            }
        }



    }


}
