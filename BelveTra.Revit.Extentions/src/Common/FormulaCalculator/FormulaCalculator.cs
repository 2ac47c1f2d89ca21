/*
 * Loads a list of formula definitions from an XML file, adds two commands to a data grid's context
 * menu, and uses them to edit formula inputs and compute Revit element parameter values. Each
 * FormulaData links a grid column name (ParameterName) to a text parameter
 * (FormulaDataParameterName) that holds a per-element FormulaData as XML. The set-normatives
 * command checks the project's and the selected elements' parameters, merges values already stored
 * on the elements or read live, and shows them in a FormShowData dialog. On OK it serializes one
 * FormulaData onto every selected element. The calculate command reads that stored FormulaData
 * back for each element, gathers each input's number, evaluates the formula and writes a single
 * result to the element parameter. SetuiApp must run before either command, and the dialog
 * handlers share _currentFormula and _changedValue with SetNormatives.
 */
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.SerializationUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.FormulaCalculator
{
    /// <summary>
    /// Instances come from XML deserialization in Init. FormulaDataList is the data read from the
    /// file; the remaining fields are runtime state set after loading.
    /// </summary>
    public class FormulaCalculator
    {
        /// <summary>
        /// Looked up by exact ParameterName in GetFormulaData, SetGridCellsColors and
        /// SetContextOpening, so it must be non-null before any of those run. Several entries may
        /// share one ParameterName, but the two commands act only when exactly one matches.
        /// </summary>
        public List<FormulaData> FormulaDataList;
        /// <summary>
        /// Written by SetNormatives just before the dialog opens, and read by
        /// Normatyve_FormShowData to show the formula text under the grid.
        /// </summary>
        string _currentFormula = null;

        /// <summary>
        /// An instance built here has FormulaDataList null until the caller assigns it.
        /// </summary>
        public FormulaCalculator()
        {

        }
        /// <summary>
        /// Resolves the name through ProgramData.GetFullPath and deserializes the file. Any
        /// exception, such as a missing file or malformed XML, yields null, and so does a result of
        /// another type, so callers must check for null.
        /// </summary>
        private static FormulaCalculator Init(string FileName)
        {
            string fullName;
            object o;
            try
            {
                fullName = ProgramData.GetFullPath(FileName);
                o = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(typeof(FormulaCalculator), fullName, false, false);
                return o as FormulaCalculator;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Loads the definitions, then wires the context menu and the Revit application. If loading
        /// fails, it returns null without touching the menu, so no commands appear.
        /// </summary>
        public static FormulaCalculator Init(Autodesk.Revit.UI.UIApplication uiApp, string FileName, ref ContextMenuStrip contextMenuStrip)
        {
            FormulaCalculator formulaCalculator;
            formulaCalculator = Init(FileName);
            if (formulaCalculator != null)
            {
                formulaCalculator.SetContextMenuStrip(ref contextMenuStrip);
                formulaCalculator.SetuiApp(uiApp);
            }
            return formulaCalculator;
        }
        private List<Autodesk.Revit.DB.Element> _elements;
        Autodesk.Revit.UI.UIApplication _uiApp;
        Autodesk.Revit.DB.Document _document;
        /// <summary>
        /// The document is read once here, so later Project-sourced lookups in GetParameter use the
        /// document that was active when this ran, not the one active at click time.
        /// </summary>
        public void SetuiApp(Autodesk.Revit.UI.UIApplication uiApp)
        {
            _uiApp = uiApp;
            _document = _uiApp.ActiveUIDocument.Document;
        }
        /// <summary>
        /// Each of the two menu names serves as both Name and Text of its item, and
        /// SetContextOpening finds the items again by these keys.
        /// </summary>
        const string miFormulaCalculatorCalculate_Name = "miFormulaCalculatorCalculate";
        const string miFormulaCalculatorSetNormatives_Name = "miFormulaCalculatorSetNormatives";
        /// <summary>
        /// Name of the dialog table column that holds the NormativeDataItem object itself, so the
        /// handlers can read each row's Source and FileName.
        /// </summary>
        const string NormativeDataItem_ColumnName = "NormativeDataItem";
        /// <summary>
        /// Every item is inserted at index 0, so the final order from the top is set-normatives,
        /// calculate, the separator, then the menu's existing items. Calling this twice adds a
        /// second set, and lookups by name then find the first match.
        /// </summary>
        public void SetContextMenuStrip(ref ContextMenuStrip contextMenuStrip)
        {
            ToolStripSeparator miFormulaCalculatorSeparator;
            ToolStripMenuItem miFormulaCalculatorCalculate;
            ToolStripMenuItem miFormulaCalculatorSetNormatives;

            miFormulaCalculatorSeparator = new ToolStripSeparator();
            miFormulaCalculatorSeparator.Name = "miFormulaCalculatorSeparator";
            contextMenuStrip.Items.Insert(0, miFormulaCalculatorSeparator);

            miFormulaCalculatorCalculate = new ToolStripMenuItem();
            miFormulaCalculatorCalculate.Name = miFormulaCalculatorCalculate_Name;
            miFormulaCalculatorCalculate.Text = miFormulaCalculatorCalculate_Name;
           
            miFormulaCalculatorCalculate.Click += miFormulaCalculatorCalculate_Click;
            contextMenuStrip.Items.Insert(0, miFormulaCalculatorCalculate);

            miFormulaCalculatorSetNormatives = new ToolStripMenuItem();
            miFormulaCalculatorSetNormatives.Name = miFormulaCalculatorSetNormatives_Name;
            miFormulaCalculatorSetNormatives.Text = miFormulaCalculatorSetNormatives_Name;
            miFormulaCalculatorSetNormatives.Click += miFormulaCalculatorSetNormatives_Click;
            contextMenuStrip.Items.Insert(0, miFormulaCalculatorSetNormatives);
        }

        /// <summary>
        /// Walks from the clicked item to its ContextMenuStrip and then to the grid that opened it.
        /// It acts only when all selected cells lie in one column whose Name matches exactly one
        /// FormulaData; selecting cells in two columns, for example, silently does nothing.
        /// </summary>
        private void miFormulaCalculatorCalculate_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item;
            ContextMenuStrip contextMenuStrip;
            DataGridView dataGridView;
            List<DataGridViewColumn> dataGridViewColumns;
            string columnName;
            List<FormulaData> formulaDataList;

            item = sender as ToolStripMenuItem;
            if (item == null)
            {
                return;
            }
            contextMenuStrip = item.GetCurrentParent() as ContextMenuStrip;
            if (contextMenuStrip == null)
            {
                return;
            }
            dataGridView = contextMenuStrip.SourceControl as DataGridView;
            if (dataGridView == null)
            {
                return;
            }
            // Distinct collapses cells of the same column, so a vertical selection across ten rows
            // counts as one column.
            dataGridViewColumns = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningColumn).Distinct().ToList();
            if (dataGridViewColumns.Count != 1)
            {
                return;
            }
            columnName = dataGridViewColumns[0].Name;
            formulaDataList = GetFormulaData(columnName);
            if (formulaDataList.Count != 1)
            {
                return;
            }
            Calculate(columnName, dataGridView);
        }
        /// <summary>
        /// The template entry only says which parameter holds each element's stored FormulaData.
        /// The formula, the input list and the target parameter all come from that element's own
        /// copy, so elements may carry different formulas. Rows with an empty parameter or XML that
        /// does not deserialize are skipped.
        /// </summary>
        private void Calculate(string columnName, DataGridView dataGridView)
        {
            FormulaData templateFormulaData;
            string parameterName;

            object o;
            List<DataGridViewRow> dataGridViewRows;
            Autodesk.Revit.DB.Element element;
            string elementParameterValueString;
            FormulaData currentElementFormulaData;
            List<object> calculatedValues;

            Dictionary<string, object> dictionaryNormativeDataItem;
            List<List<object>> values;

            templateFormulaData = GetFormulaDataSingle(columnName);
            if (templateFormulaData == null)
            {
                return;
            }
            parameterName = templateFormulaData.FormulaDataParameterName;

            // A row with several selected cells is processed once.
            dataGridViewRows = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Distinct().ToList();
            foreach (DataGridViewRow row in dataGridViewRows)
            {
                element = GetElement(row);
                elementParameterValueString = BelveTra.ElementUtils.ParameterUtilsAc.GetParameterValueString(element, parameterName);
                if (!string.IsNullOrEmpty(elementParameterValueString))
                {
                    o = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(elementParameterValueString, typeof(FormulaData), true);
                    currentElementFormulaData = o as FormulaData;
                    if (currentElementFormulaData != null)
                    {
                        dictionaryNormativeDataItem = new Dictionary<string, object>();
                        values = new List<List<object>>();
                        foreach (var item in currentElementFormulaData.NormativeData.NormativeDataItems)
                        {
                            // Dictionary.Add throws on a repeated key, so item names must be
                            // unique within one FormulaData. Values are passed by position in
                            // values, in the same order as these keys.
                            dictionaryNormativeDataItem.Add(item.Name, null);
                            List<object> itemValues = new List<object>();

                            double dVal = 0;
                            // Element and Project inputs are read live in Revit internal units and
                            // converted to the item's CalculationDisplayUnitType; a missing
                            // parameter reads as 0 through GetParameterValue. Every other source
                            // uses the stored Value, and the cast throws if that Value is null.
                            if ((item.Source == NormativeDataItemSource.Element) ||
                                (item.Source == NormativeDataItemSource.Project))
                            {
                                double dValIT = GetParameterValue(item, element);
                                var myUnit = item.CalculationDisplayUnitType;
                                dVal = UnitUtilities.MyUnit.CovertFromAPI(myUnit, dValIT);
                            }
                            else
                            {
                                dVal = (double)item.Value;
                            }

                            // Each input becomes a one-element list whose position matches its
                            // key. For example, inputs A (Element, read as 2.5) and B (Normative,
                            // 1.2) give keys {A, B} and values [[2.5], [1.2]].
                            itemValues.Add(dVal);
                            values.Add(itemValues);
                        }
                        BelveTra.Revit.Extentions.CalculateValue.CalculateValue calculateValue;
                        // The formula is handed over through the calculator's text box; Calculate
                        // is then run and its selected results read back.
                        calculateValue = new BelveTra.Revit.Extentions.CalculateValue.CalculateValue(dictionaryNormativeDataItem, values, Autodesk.Revit.DB.StorageType.Double);
                        calculateValue.TextBoxParametersCalculateFormula.Text = currentElementFormulaData.Formula;
                        calculateValue.Calculate();
                        calculatedValues = calculateValue.SelectedCalculatedValues;
                        // Only a single result is written; zero or several results leave the
                        // element parameter unchanged.
                        if (calculatedValues.Count == 1)
                        {
                            double d0 = Convert.ToDouble(calculatedValues[0]);
                            BelveTra.ElementUtils.ParameterUtilsAc.SetParameterValue(element, currentElementFormulaData.ParameterName, d0);
                        }
                    }
                }
            }
            // The hosting form is refreshed once after all rows, whether or not any value was
            // written.
            if ((dataGridView.FindForm() is IFormFormulaCalculator f))
            {
                f.RefreshFormulaCalculatorForm();
            }
        }

        /// <summary>
        /// Uses the same single-column, single-definition gate as the calculate command.
        /// </summary>
        private void miFormulaCalculatorSetNormatives_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item;
            ContextMenuStrip contextMenuStrip;
            DataGridView dataGridView;
            List<DataGridViewColumn> dataGridViewColumns;
            string columnName;
            List<FormulaData> formulaDataList;

            item = sender as ToolStripMenuItem;
            if (item == null)
            {
                return;
            }
            contextMenuStrip = item.GetCurrentParent() as ContextMenuStrip;
            if (contextMenuStrip == null)
            {
                return;
            }
            dataGridView = contextMenuStrip.SourceControl as DataGridView;
            if (dataGridView == null)
            {
                return;
            }
            dataGridViewColumns = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningColumn).Distinct().ToList();
            if (dataGridViewColumns.Count != 1)
            {
                return;
            }
            columnName = dataGridViewColumns[0].Name;
            formulaDataList = GetFormulaData(columnName);
            if (formulaDataList.Count != 1)
            {
                return;
            }
            // This is the object inside FormulaDataList, not a copy, so values that
            // ResetTemplateFormulaData writes into its items stay there for later invocations.
            var templateFormulaData = formulaDataList[0];
            SetNormatives(templateFormulaData, dataGridView);
        }
        /// <summary>
        /// With a null element it checks the Project-sourced items against ProjectInformation;
        /// otherwise it checks the Element-sourced items. It returns true when no items have that
        /// source. It returns false when a parameter is missing, is not stored as a double, or has
        /// a raw internal value below 0.001 in magnitude (0.0005 fails), and also on any exception.
        /// </summary>
        private bool CheckParameters(FormulaData templateFormulaData, Autodesk.Revit.DB.Element element, ref List<NormativeDataItem> foundNormativeDataItems)
        {
            IEnumerable<NormativeDataItem> normativeDataItems;

            NormativeDataItem normativeDataItemClone;
            Autodesk.Revit.DB.Parameter parameter;


            try
            {
                NormativeDataItemSource normativeDataItemSource = NormativeDataItemSource.Undefined;
                if (element == null)
                {
                    normativeDataItemSource = NormativeDataItemSource.Project;
                }
                else
                {
                    normativeDataItemSource = NormativeDataItemSource.Element;
                }

                normativeDataItems = templateFormulaData.NormativeData.NormativeDataItems.Where(item => item.Source ==  normativeDataItemSource);
                if (normativeDataItems.Count() == 0)
                {
                    return true;
                }
                foreach (var normativeDataItem in normativeDataItems)
                {
                    parameter = GetParameter(normativeDataItem, element);
                    if (parameter == null)
                    {
                        return false;
                    }
                    if (parameter.StorageType != Autodesk.Revit.DB.StorageType.Double)
                    {
                        return false;
                    }
                    // The threshold applies to the internal-unit value before conversion.
                    if (Math.Abs(parameter.AsDouble()) < 0.001)
                    {
                        return false;
                    }
                    if (normativeDataItem != null)
                    {
                        // Each passing item is cloned with its value converted to display units
                        // and appended to the caller's list, which accumulates across calls.
                        // Repeated calls therefore add one clone per element for the same name.
                        normativeDataItemClone = normativeDataItem.Clone();
                        var ids = normativeDataItem.CalculationDisplayUnitType;
                        normativeDataItemClone.Value = UnitUtilities.MyUnit.CovertFromAPI(ids, parameter.AsDouble());
                        foundNormativeDataItems.Add(normativeDataItemClone);
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Returns the raw internal-unit value; any failure, including a missing parameter, yields
        /// 0 without notice.
        /// </summary>
        private double GetParameterValue(NormativeDataItem normativeDataItem, Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Parameter parameter;
            double d;
            try
            {
                parameter = GetParameter(normativeDataItem, element);
                d = parameter.AsDouble();
                return d;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Project items always resolve against _document.ProjectInformation, whatever element is
        /// passed. The lookup uses BuiltInParameter when it has a value and the item Name
        /// otherwise. Exceptions give null, as happens when SetuiApp has not run.
        /// </summary>
        private Autodesk.Revit.DB.Parameter GetParameter(NormativeDataItem normativeDataItem, Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Parameter parameter = null;
            try
            {
                if (normativeDataItem.Source == NormativeDataItemSource.Project)
                {
                    element = _document.ProjectInformation;
                }
                if (!normativeDataItem.BuiltInParameter.HasValue)
                {
                    parameter = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(element, normativeDataItem.Name);
                }
                else
                {
                    var bip = normativeDataItem.BuiltInParameter.Value;
                    parameter = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(element, bip);
                }
            }
            catch (Exception)
            {
            }
            return parameter;
        }
        /// <summary>
        /// Any failed parameter check aborts silently before the dialog opens. Otherwise the
        /// template's item values are refreshed, shown for editing, and on OK written to every
        /// selected element as one FormulaData.
        /// </summary>
        private void SetNormatives(FormulaData templateFormulaData, DataGridView dataGridView)
        {
            List<NormativeDataItem> foundNormativeDataItems;
            List<DataGridViewRow> dataGridViewRows;
            List<FormulaData> foundFormulaData;
            FormulaData formulaData;
            DataTable dataTable;
            FormulaData templateFormulaDataCloned;
            FormShowData formShowData;
            DialogResult dialogResult;
            Autodesk.Revit.DB.Element element;


            foundNormativeDataItems = new List<NormativeDataItem>();

            // The project check runs first, so project values lead the accumulated list and a
            // failure here stops before any row is inspected.
            if (!CheckParameters(templateFormulaData, null, ref foundNormativeDataItems))
            {
                return;
            }

            dataGridViewRows = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Distinct().ToList();
            foundFormulaData = new List<FormulaData>();

            foreach (DataGridViewRow row in dataGridViewRows)
            {

                element = GetElement(row);
                // One row failing its checks cancels the whole command, even when earlier rows
                // passed.
                if (!CheckParameters(templateFormulaData, element, ref foundNormativeDataItems))
                {
                    return;
                }

                // Elements without stored FormulaData are skipped here, but they still receive the
                // new data on OK.
                formulaData = FormulaData.Deserialize(element, templateFormulaData.FormulaDataParameterName);
                if (formulaData != null)
                {
                    foundFormulaData.Add(formulaData);
                }
            }
            // Stored data takes precedence: if even one selected element already has a
            // FormulaData, the live parameter values collected above are not used for the template
            // at all.
            if (foundFormulaData.Count > 0)
            {
                ResetTemplateFormulaData(ref templateFormulaData, foundFormulaData);
            }
            else
            {
                ResetTemplateFormulaData(ref templateFormulaData, foundNormativeDataItems);
            }




            // Value is typed double, so an item without a value shows as DBNull, which
            // Normatyve_ValidateOK looks for.
            dataTable = new DataTable();
            dataTable.Columns.Add(NormativeDataItem_ColumnName, typeof(NormativeDataItem));
            dataTable.Columns.Add("Name");
            dataTable.Columns.Add("CalculationUnit");
            dataTable.Columns.Add("Source");
            dataTable.Columns.Add("Value", typeof(double));

            DataRow row__;
            templateFormulaDataCloned = templateFormulaData;
            foreach (var normativeDataItem in templateFormulaDataCloned.NormativeData.NormativeDataItems)
            {
                row__ = dataTable.NewRow();
                row__[NormativeDataItem_ColumnName] = normativeDataItem;
                row__["Name"] = normativeDataItem.Name;
                if (normativeDataItem.Value == null)
                {
                    row__["Value"] = DBNull.Value;
                }
                else
                {
                    row__["Value"] = normativeDataItem.Value;
                }


                row__["Source"] = normativeDataItem.Source.ToString();
                row__["CalculationUnit"] = normativeDataItem.CalculationUnit;
                dataTable.Rows.Add(row__);
            }

            string formName = miFormulaCalculatorSetNormatives_Name;
            formShowData = new FormShowData(dataTable.DefaultView, formName, DataGridViewSelectionMode.CellSelect, new bool[] { false },
            new int[] { 10},
            new string[] { NormativeDataItem_ColumnName, "Name", "CalculationUnit", "Source", "Value" });
            // Must be set before ShowDialog, because the after-shown handler reads it to build the
            // formula label.
            _currentFormula = templateFormulaDataCloned.Formula;
            // The handlers are attached to this dialog instance only and run while ShowDialog
            // blocks.
            formShowData.ShowDataAfterShown += Normatyve_FormShowData;
            formShowData.ShowDataOkValidator += Normatyve_ValidateOK;
            formShowData.ShowDataCellDoubleClick += Normatyve_CellDoubleClick;

            formShowData.dataGrid.CellValidating += Normatyve_CellValidating;
            formShowData.dataGrid.CellValidated += Normatyve_CellValidated;

            dialogResult = formShowData.ShowDialog();



            if (dialogResult == DialogResult.OK)
            {
                FormulaData formulaDataTemp;
                // Only the input list is rebuilt from the grid rows; the remaining data comes from
                // the template clone.
                formulaDataTemp = templateFormulaDataCloned.Clone(false);

                formulaDataTemp.NormativeData = new NormativeData();
                formulaDataTemp.NormativeData.NormativeDataItems = new List<NormativeDataItem>();
                foreach (DataGridViewRow row in formShowData.dataGrid.Rows)
                {
                    var nnd = row.Cells[NormativeDataItem_ColumnName].Value as NormativeDataItem;
                    if (nnd != null )
                    {
                        var nndClone = nnd.Clone();
                        // Element and Project inputs are saved without a value, so Calculate
                        // always reads them live. Other rows take the edited cell value, whose
                        // cast needs a non-DBNull cell, the condition Normatyve_ValidateOK checks
                        // for on those rows.
                        if (nndClone.Source == NormativeDataItemSource.Element || nndClone.Source == NormativeDataItemSource.Project)
                        {
                            nndClone.Value = null;
                        }
                        else
                        {
                            nndClone.Value = (double)row.Cells["Value"].Value; 
                        }
                        
                        formulaDataTemp.NormativeData.NormativeDataItems.Add(nndClone);
                    }
                }
                // The set ensures each document is regenerated once, even when many selected
                // elements share it.
                HashSet<Autodesk.Revit.DB.Document> documents = new HashSet<Autodesk.Revit.DB.Document>();
                foreach (DataGridViewRow row in dataGridViewRows)
                {
                    element = GetElement(row);
                    formulaDataTemp.Serialize(element);
                    documents.Add(element.Document);
                }
                foreach (var document in documents)
                {
                    BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(document);
                }
                // Recolors the caller's grid, so cells of elements that now hold stored data turn
                // green.
                SetGridCellsColors(dataGridView);
            }
        }
        /// <summary>
        /// The first stored FormulaData seeds template items by name; items it lacks keep whatever
        /// Value they already had. Each further element then nulls any template value that differs
        /// by more than 0.001. For example, 2.0, 2.0005 and 3.0 keep 2.0 through the second
        /// comparison and become null at the third, so the dialog shows an empty cell. The caller
        /// guarantees at least one entry.
        /// </summary>
        private void ResetTemplateFormulaData(ref FormulaData templateFormulaData, List<FormulaData> foundFormulaData)
        {
            FormulaData currentFormulaData;

            NormativeDataItem foundNormativeDataItem;
            NormativeDataItem currentNormativeDataItem;

            currentFormulaData = foundFormulaData[0];
            foreach (NormativeDataItem templateNormativeDataItem in templateFormulaData.NormativeData.NormativeDataItems)
            {
                foundNormativeDataItem = currentFormulaData.GetItem(templateNormativeDataItem.Name);
                if (foundNormativeDataItem != null)
                {
                    templateNormativeDataItem.Value = foundNormativeDataItem.Value;
                }
            }

            for (int i = 1; i < foundFormulaData.Count; i++)
            {
                foreach (NormativeDataItem templateNormativeDataItem in templateFormulaData.NormativeData.NormativeDataItems)
                {
                    // Once a value is nulled, or was already null, later elements are not compared
                    // for it.
                    if (templateNormativeDataItem.Value == null)
                    {
                        continue;
                    }
                    currentNormativeDataItem = foundFormulaData[i].GetItem(templateNormativeDataItem.Name);
                    if (currentNormativeDataItem == null || currentNormativeDataItem.Value == null)
                    {
                        continue;
                    }
                    if (Math.Abs((double)(templateNormativeDataItem.Value) - (double)(currentNormativeDataItem.Value)) > 0.001)
                    {
                        templateNormativeDataItem.Value = null;
                    }
                }
            }
        }
        /// <summary>
        /// Groups the collected parameter values by name. The first value of each group is written
        /// into the template, and the first later value that differs by more than 0.001 nulls it
        /// and ends that group. For example, one project value P stays as read, while an element
        /// input L read as 1.0, 1.0 and 1.5 on three rows becomes null. Items absent from the list,
        /// such as Normative ones, keep their prior Value.
        /// </summary>
        private void ResetTemplateFormulaData(ref FormulaData templateFormulaData, List<NormativeDataItem> foundNormativeDataItems)
        {
            List<string> uniqueNames;
            List<NormativeDataItem> itemsWithTheSameName;

            NormativeDataItem foundNormativeDataItem;
            NormativeDataItem currentNormativeDataItem;
            
            uniqueNames = foundNormativeDataItems.Cast<NormativeDataItem>().Select(item => item.Name).Distinct().ToList();
            foreach (string name in uniqueNames)
            {
                itemsWithTheSameName = foundNormativeDataItems.Cast<NormativeDataItem>().Where(item => item.Name == name).ToList();
                if (itemsWithTheSameName.Count > 0)
                {
                    foundNormativeDataItem = itemsWithTheSameName[0];
                    templateFormulaData.GetItem(foundNormativeDataItem.Name).Value = foundNormativeDataItem.Value;
                    for (int i = 1; i < itemsWithTheSameName.Count; i++)
                    {
                        currentNormativeDataItem = itemsWithTheSameName[i];
                        var foundTemplateNormativeDataItem = templateFormulaData.GetItem(currentNormativeDataItem.Name);
                        if (Math.Abs((double)(currentNormativeDataItem.Value) - (double)(foundTemplateNormativeDataItem.Value)) > 0.001)
                        {
                            foundTemplateNormativeDataItem.Value = null;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the Element held in the grid's "ElementObject" column, or null when that column
        /// is absent or the cell holds something else. Calculate, SetNormatives and
        /// SetGridCellsColors(DataGridView) all find elements only this way.
        /// </summary>
        private Autodesk.Revit.DB.Element GetElement(DataGridViewRow row)
        {
            Autodesk.Revit.DB.Element element;
            element = null;
            if (row.DataGridView.Columns.Contains("ElementObject"))
            {
                element = row.Cells["ElementObject"].Value as Autodesk.Revit.DB.Element;
            }
            return element;
        }

        /// <summary>
        /// Hands a number parsed in Normatyve_CellValidating to Normatyve_CellValidated, which
        /// writes it into the cell and clears it.
        /// </summary>
        double? _changedValue = null;
        /// <summary>
        /// Runs after validation succeeds and overwrites the grid's own conversion with the
        /// comma-parsed value.
        /// </summary>
        private void Normatyve_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            if (_changedValue != null)
            {
                var dataGridView = sender as DataGridView;
                if (dataGridView != null)
                {
                    dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = _changedValue;
                    _changedValue = null;
                }
            }
        }

        /// <summary>
        /// For the Value column, text containing a comma has every comma replaced by a point and is
        /// parsed with the invariant culture, so "1,25" becomes 1.25. "1,2,3" turns into "1.2.3",
        /// fails to parse, and leaves nothing pending. Validation is never cancelled, so text
        /// without a comma goes through the grid's normal double conversion.
        /// </summary>
        private void Normatyve_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            var dataGridView = sender as DataGridView;
            if (dataGridView != null)
            {
                if (dataGridView.Columns[e.ColumnIndex].Name == "Value")
                {
                    var s = e.FormattedValue.ToString();
                    // The position is only used as a contains-a-comma test.
                    int pos = s.LastIndexOf(",");
                    if (pos > -1)
                    {
                        try
                        {
                            _changedValue = Convert.ToDouble(s.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            _changedValue = null;
                        }
                    }
                }
            }
            e.Cancel = false;
        }

        /// <summary>
        /// Double-clicking the Value cell of a Normative row that names a file opens that file
        /// through ProgramData.OpenFile; all other cells do nothing.
        /// </summary>
        private void Normatyve_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var dataGridView = sender as DataGridView;
            if (dataGridView != null)
            {
                if (dataGridView.Columns[e.ColumnIndex].Name == "Value")
                {
                    var nndItem = dataGridView.Rows[e.RowIndex].Cells[NormativeDataItem_ColumnName].Value as NormativeDataItem;
                    if (nndItem != null)
                    {
                        if (nndItem.Source == NormativeDataItemSource.Normative)
                        { 
                            if (!string.IsNullOrEmpty(nndItem.FileName))
                            {
                                ProgramData.OpenFile(nndItem.FileName);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Blocks OK when any row's Value is DBNull, unless that row's item is Element- or
        /// Project-sourced, since those are read live. A row whose object cell holds no
        /// NormativeDataItem also blocks when its value is empty.
        /// </summary>
        private void Normatyve_ValidateOK(object sender, EventArgs e)
        {
            var formShowData = sender as FormShowData;
            if (formShowData != null)
            {
                DataGridView dataGridView = formShowData.dataGrid;
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    if (row.Cells["Value"].Value is DBNull)
                    {
                        var nnd = row.Cells[NormativeDataItem_ColumnName].Value as NormativeDataItem;
                        if (nnd != null)
                        {
                            if (nnd.Source == NormativeDataItemSource.Element || nnd.Source == NormativeDataItemSource.Project)
                            {
                                continue;
                            }
                        }
                        formShowData.OkValidated = false;
                        formShowData.OkValidationMessage = "vz Test";
                        return;
                    }
                }
            }
            formShowData.OkValidated = true;
        }
        /// <summary>
        /// Leaves only the Value column editable, then locks Value and greys out every cell on
        /// Element and Project rows. It hides the dialog's own message and adds a label docked at
        /// the bottom, in column 1 and row 0 of the container, showing the formula text.
        /// </summary>
        private void Normatyve_FormShowData(object sender, EventArgs e)
        {
            System.Windows.Forms.Label formulaMessageLabel;
            var formShowData = sender as FormShowData;
            if (formShowData != null)
            {
                formShowData.dataGrid.ReadOnly = false;
                formShowData.dataGrid.RowHeadersVisible = false;
             
                foreach (DataGridViewColumn dataGridViewColumn in formShowData.dataGrid.Columns)
                {
                    dataGridViewColumn.ReadOnly = true;
                }
                formShowData.dataGrid.Columns["Value"].ReadOnly = false;
                foreach (DataGridViewRow row in formShowData.dataGrid.Rows)
                {
                    var nnd = row.Cells[NormativeDataItem_ColumnName].Value as NormativeDataItem;
                    if (nnd != null)
                    {
                        if (nnd.Source == NormativeDataItemSource.Element || nnd.Source == NormativeDataItemSource.Project)
                        {
                            row.Cells["Value"].ReadOnly = true;
                            foreach (DataGridViewCell cell in row.Cells)
                            {
                                cell.Style.BackColor = Color.LightGray;
                            }
                        }
                    }
                }
                formShowData._msg.Visible = false;
                formulaMessageLabel = new System.Windows.Forms.Label();
                formulaMessageLabel.AutoSize = true;
                formulaMessageLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
                formulaMessageLabel.Location = new System.Drawing.Point(3, 0);
                formulaMessageLabel.Name = "formulaMessageLabel";
                formulaMessageLabel.Size = new System.Drawing.Size(35, 13);
                formulaMessageLabel.TabIndex = 5;
                formulaMessageLabel.Text = _currentFormula;
                formShowData.tableLayoutPanelContainer.Controls.Add(formulaMessageLabel, 1, 0);
            }
        }
        /// <summary>
        /// Uses exact, case-sensitive equality on ParameterName and can return several entries or
        /// none.
        /// </summary>
        public List<FormulaData> GetFormulaData(string parameterName)
        {
            List<FormulaData> list;
            list = FormulaDataList.Where(item => item.ParameterName == parameterName).ToList();
            return list;
        }
        /// <summary>
        /// Returns null both when nothing matches and when the name is ambiguous.
        /// </summary>
        public FormulaData GetFormulaDataSingle(string parameterName)
        {
            List<FormulaData> formulaDataList;
            formulaDataList = GetFormulaData(parameterName);
            if (formulaDataList.Count == 1)
            {
                return formulaDataList[0];
            }
            return null;
        }
        /// <summary>
        /// For each formula column present in the grid, colours that column's cell pink when the
        /// element's stored-formula parameter is empty and green when it holds text. Rows without
        /// an element or without that parameter keep their colour, and nothing is coloured when
        /// isElement is false. Any exception stops the pass silently.
        /// </summary>
        public void SetGridCellsColors(string elementColumnName, bool isElement, DataGridView dataGridView)
        {
            try
            {
                foreach (FormulaData item in FormulaDataList)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (dataGridView.Columns.Contains(item.ParameterName))
                        {
                            Autodesk.Revit.DB.Element element = null;
                            if (isElement)
                            {
                                element = row.Cells[elementColumnName].Value as Autodesk.Revit.DB.Element;
                            }
                            if (element != null)
                            {
                                var parameter = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(element, item.FormulaDataParameterName);
                                if (parameter != null)
                                {
                                    string o;
                                    o = parameter.AsString();
                                    if (string.IsNullOrEmpty(o))
                                    {
                                        row.Cells[item.ParameterName].Style.BackColor = Color.LightPink;
                                    }
                                    else
                                    {
                                        row.Cells[item.ParameterName].Style.BackColor = Color.LightGreen;
                                    }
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
        /// Same colouring, but each row's element comes from GetElement and its "ElementObject"
        /// column.
        /// </summary>
        public void SetGridCellsColors(DataGridView dataGridView)
        {
            try
            {
                foreach (FormulaData item in FormulaDataList)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (dataGridView.Columns.Contains(item.ParameterName))
                        {
                            Autodesk.Revit.DB.Element element = null;
                            element = GetElement(row);
                            if (element != null)
                            {
                                var parameter = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(element, item.FormulaDataParameterName);
                                if (parameter != null)
                                {
                                    string o;
                                    o = parameter.AsString();
                                    if (string.IsNullOrEmpty(o))
                                    {
                                        row.Cells[item.ParameterName].Style.BackColor = Color.LightPink;
                                    }
                                    else
                                    {
                                        row.Cells[item.ParameterName].Style.BackColor = Color.LightGreen;
                                    }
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
        /// A missing item makes the name lookup return null, and setting Enabled on it throws; each
        /// item has its own try so one missing item does not block the other.
        /// </summary>
        public void SetContextOpening(ref ContextMenuStrip contextMenuStrip, bool enabled)
        {
            try
            {
                contextMenuStrip.Items[miFormulaCalculatorCalculate_Name].Enabled = enabled;
            }
            catch (Exception)
            {
                
            }
            try
            {
                contextMenuStrip.Items[miFormulaCalculatorSetNormatives_Name].Enabled = enabled;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Enables both commands when at least one FormulaData matches the name. The click handlers
        /// need exactly one match, so an enabled command can still do nothing when two entries
        /// share the name.
        /// </summary>
        public void SetContextOpening(ref ContextMenuStrip contextMenuStrip, string parameterName)
        {
            bool enabled;
            enabled = false;
            foreach (FormulaData formulaData in FormulaDataList)
            {
                if (formulaData.ParameterName == parameterName)
                {
                    enabled = true;
                    break;
                }
            }
            try
            {
                contextMenuStrip.Items[miFormulaCalculatorCalculate_Name].Enabled = enabled;
            }
            catch (Exception)
            {

            }
            try
            {
                contextMenuStrip.Items[miFormulaCalculatorSetNormatives_Name].Enabled = enabled;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// A form hosting the grid implements this to be refreshed after Calculate writes values.
        /// </summary>
        public interface IFormFormulaCalculator
        {
            void RefreshFormulaCalculatorForm();
        }
    }
}
