/*
 * A Windows Forms dialog that computes a new value of one selected Revit parameter for a list of
 * elements from a formula typed into a combo box, and keeps that formula in a per-parameter
 * history. Calculate routes the text by its shape and by the parameter's storage type. A plain
 * number is applied to every element. Integer and Double parameters are handed to
 * Formula.CalculateFormulaForElements along with a formula-check family path. Other types
 * substitute each element's parameter values into the text and compile it with JITCalculator.
 * Results are appended in pairs to ElementsAfterCalculation and _calculatedResults, which are
 * exposed to the caller with FormulasForParameter and UpdateFormulas.
 */
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using ACGui = PelreLia.Gui;
using Autodesk.Revit.DB;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Utilities.AppDomainUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace BelveTra.Revit.Extentions.CalculateValue
{
    /// <summary>
    /// Built through the five-argument constructor, then shown modally. A successful Calculate
    /// closes the dialog with DialogResult.OK, while failures keep it open so the formula can be
    /// edited.
    /// </summary>
    public class CalculateValueWithFormulas : Form
    {
        /// <summary>
        /// Known parameters keyed by name. The keys are what the text-formula path uses to
        /// recognise a formula part as a parameter reference, and the values say how to read that
        /// parameter from each element.
        /// </summary>
        private Dictionary<String, ParameterInfo> _parameters = null;
        /// <summary>
        /// Function names allowed for the selected storage type. The field is refilled before each
        /// use, by the Function button and by the numeric check, so it always matches
        /// _selectedParameter.
        /// </summary>
        List<String> MathItems = new List<String>();

        Button buttonReadParameters;
        Button buttonCalculateFormula;
        Button buttonMathFunction;
        TableLayoutPanel tableLayoutPanelButtons;
        TableLayoutPanel tableLayoutPanelMain;
        public ComboBox comboBoxParametersCalculateFormula;
        Button buttonRemove;
        ToolTip toolTipRecalculate;
        internal CheckBox checkBoxRecalculateOnModifyFormStart;
        public String PathForFormulaCheckFamily { get; set; }
        /// <summary>
        /// Results in the same order as ElementsAfterCalculation, so index i of one list belongs to
        /// index i of the other. Every branch appends an element and its value together.
        /// </summary>
        List<Object> _calculatedResults = new List<object>();
        List<String> _parameterNames = new List<string>();
        List<Element> _elements = null;
        /// <summary>
        /// Replaced with a new list at the start of each calculation. In the plain-number case it
        /// is the very _elements list, nulls included.
        /// </summary>
        public List<Element> ElementsAfterCalculation = null;
        ParameterInfo _selectedParameter = null;
        Boolean _selectedParameterIsInstance = false;
        Document _doc = null;
        /// <summary>
        /// One calculator is reused for every element, so its errors text is reset before each
        /// compile to keep messages from piling up across elements.
        /// </summary>
        JITCalculator _calculator = new JITCalculator();
        /// <summary>
        /// History of formulas for the selected parameter. It may arrive null and is then created
        /// on the first successful calculation through ParameterFormulas.InitializeEmptyIfNeeded.
        /// </summary>
        ParameterFormulas _formulasForParameter = null;
        public ParameterFormulas FormulasForParameter
        {
            get { return _formulasForParameter; }
            set { _formulasForParameter = value; }
        }

        /// <summary>
        /// Set to true after a successful Calculate, or when the history reports that a formula was
        /// removed. Nothing in the form sets it back to false.
        /// </summary>
        public Boolean UpdateFormulas = false;
        /// <summary>
        /// Gradient backgrounds for the Remove button, drawn at load time at the button's size and
        /// swapped on hover and leave.
        /// </summary>
        Bitmap _bmpRemove = null;
        Bitmap _bmpRemoveHover = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Parameterless constructor used by the designer. Localized texts and the recalculate
        /// tooltip are applied only outside design mode.
        /// </summary>
        public CalculateValueWithFormulas()
        {
            InitializeComponent();

            if (!DesignMode)
            {
                Localization.SetControlsText(this);
                Text = Localization.GetString("CalculateValue");
                toolTipRecalculate.ToolTipTitle = Localization.GetString("toolTipTitleRecalculate");
                toolTipRecalculate.SetToolTip(checkBoxRecalculateOnModifyFormStart, Localization.GetString("toolTipDescriptionRecalculate"));
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the controls exist before any state is
        /// stored. The parameters dictionary must not be null because its keys are read right away.
        /// </summary>
        public CalculateValueWithFormulas(Document doc,
            Dictionary<String, ParameterInfo> parameters,
            List<Element> elements,
            ParameterInfo selectedParameter,
            ParameterFormulas formulasForParameter) : this()
        {
            _doc = doc;
            _selectedParameter = selectedParameter;
            _formulasForParameter = formulasForParameter;
            _parameters = parameters;
            _elements = elements;
            // Names are sorted once here. ButtonReadParameters_Click maps the picked index back
            // into this same list, so its order must not change while the dialog is open.
            _parameterNames = parameters.Keys.ToList().OrderBy(x => x).ToList();

            ACGui.GuiDisableCompatibleTextRendering.Run(this);
        }

        /// <summary>
        /// Blank or whitespace-only text is ignored without any message. The trimmed text is what
        /// gets calculated and stored.
        /// </summary>
        private void ButtonCalculateFormula_Click(object sender, EventArgs e)
        {
            String txtFormula = comboBoxParametersCalculateFormula.Text;
            if (!String.IsNullOrEmpty(txtFormula.Trim()))
            {
                // Only a successful calculation closes the dialog with OK. A false result leaves
                // the form open, and any warning has already been shown by the calculation itself.
                if (CalculateFormulaFromText(txtFormula.Trim(), true))
                {
                    this.UpdateFormulas = true;
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Tries the formula as a plain number first, then by storage type: Integer and Double need
        /// PathForFormulaCheckFamily and go through the Formula/family route, and every other
        /// storage type goes through the text route. Each branch hides the progress window itself
        /// before returning.
        /// </summary>
        private Boolean CalculateFormulaFromText(String txtFormula, Boolean showProgress)
        {
            if (showProgress)
            {
                ProgressUtilities.ShowProgress(ConfigAppDomain.GetComponentDisplayName(), true);
                Progress.SetStatus(Localization.GetString("globalCaptionProceedingData"));
            }

            // A bare number such as "2.5" succeeds here, is applied to every element, and skips
            // the parameter lookup and the formula-check family entirely.
            if (CalculateSimpleDoubleFormula(txtFormula))
            {
                ProgressUtilities.Hide();
                return true;
            }
            else
            {
                if (!String.IsNullOrEmpty(txtFormula))
                {
                    // Numeric parameters can only be evaluated through the formula-check family,
                    // so a missing path stops the calculation before any element is touched.
                    if (_selectedParameter.StorageType == Autodesk.Revit.DB.StorageType.Integer ||
    _selectedParameter.StorageType == Autodesk.Revit.DB.StorageType.Double)
                    {
                        if (!String.IsNullOrWhiteSpace(PathForFormulaCheckFamily))
                            return CalulateNumericalFormulaWithoutParts(txtFormula);
                        else
                        {
                            ProgressUtilities.Hide();
                            // No path is set in this branch, so the warning names the default
                            // family file name.
                            MessageBox.Show(String.Format(Localization.GetString("messageFileNotFoud"),
                                                          (!String.IsNullOrWhiteSpace(PathForFormulaCheckFamily) ? PathForFormulaCheckFamily : "M_FormulaCheckFamily.rfa")),
                                            this.Text,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                    else
                    {
                        return CalculateTextFormulas(txtFormula);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Builds one Formula from the text. For each element it collects the current values of the
        /// parameters the formula references, then evaluates every collected element in one call to
        /// Formula.CalculateFormulaForElements. Elements missing the target parameter or any
        /// referenced parameter are left out, and each missing reference is logged. The formula is
        /// saved to the history only when at least one element gets a non-null result.
        /// </summary>
        private Boolean CalulateNumericalFormulaWithoutParts(String txtFormula)
        {
            Boolean calculated = false;

            // The whole text goes in unsplit, and Formula itself separates the parameter
            // references into FormulaElements.
            Formula f = Formula.CreateFormula(_selectedParameter, txtFormula, _parameters);

            ElementsAfterCalculation = new List<Element>();

            Dictionary<Element, Dictionary<String, ParameterInfo>> paramsForElement = new Dictionary<Element, Dictionary<string, ParameterInfo>>();

            Logger.Init(false);
            foreach (Element e in _elements)
            {
                // Null entries and elements that lack the parameter being written are skipped
                // silently, without a log line.
                if (e == null)
                    continue;

                Parameter currentParameter = ParameterInfo.GetParameter(e, _selectedParameter);

                if (currentParameter == null)
                {
                    continue;
                }
                
                Boolean someParameterNotFound = false;

                Dictionary<String, ParameterInfo> parametersForCurrentElement = new Dictionary<String, ParameterInfo>();

                // When the formula references no parameters, every remaining element is still
                // queued, with an empty value dictionary.
                if (f.FormulaElements != null && f.FormulaElements.Count > 0)
                {
                    //берем параметры, объединяем их с данными для элемента
                    for (int i = 0; i < f.FormulaElements.Count; i++)
                    {
                        if (f.FormulaElements[i] is ParameterInfo)
                        {
                            ParameterInfo pInfo = f.FormulaElements[i] as ParameterInfo;

                            // Each reference is resolved again against the current element,
                            // because a parameter known in _parameters can be missing on a
                            // particular element or type.
                            Parameter p = ParameterInfo.GetParameter(e, pInfo);

                            if (p != null)
                            {
                                    ParameterInfo pInfoCurr = new ParameterInfo();

                                    // Each read is wrapped separately, so a failing string read
                                    // still lets the double value through, and the reverse. A
                                    // failure leaves that field unset instead of dropping the
                                    // element.
                                    try { pInfoCurr.Value = ParameterUtilsAc.GetParameterValueString(p, false); }
                                    catch { };

                                try { if (pInfo.StorageType == StorageType.Double)
                                        pInfoCurr.ApiValueDouble = p.AsDouble();
                                } catch { };

                                    // A parameter named twice in the formula keeps its first
                                    // value, and the dictionary holds one entry per name.
                                    try { if (!parametersForCurrentElement.ContainsKey(pInfo.Name)) parametersForCurrentElement.Add(pInfo.Name, pInfoCurr); } catch { }
                            }
                            else
                            {
                                // One missing reference drops the whole element, because the
                                // formula could not be evaluated for it. The log shows the
                                // parameter name with the element's name and id.
                                Logger.WriteLine(String.Format(Localization.GetString("messageParameterForElementNotFound"),
                                                               pInfo.Name,
                                                               e.Name,
                                                               e.Id));
                                someParameterNotFound = true;
                                break;
                            }
                        }
                    }
                }

                if (someParameterNotFound)
                    continue;

                //проверяем, что все параметры, на основе которых строится формула есть и добавляем эти данные в лист для расчета
                try { paramsForElement.Add(e, parametersForCurrentElement); } catch { }
            }

            // If no element qualified, nothing is evaluated, calculated stays false, and the
            // method returns false after the log is shown.
            if (paramsForElement != null && paramsForElement.Count > 0)
            {
                // The final true argument and the family path are passed straight to Formula.
                // Results come back keyed by element.
                Dictionary<Element, Object> resultsAfterCalculate = Formula.CalculateFormulaForElements(_doc, PathForFormulaCheckFamily, _selectedParameter, f, paramsForElement, true);
                if (resultsAfterCalculate != null && resultsAfterCalculate.Count > 0)
                {
                    foreach (KeyValuePair<Element, object> e in resultsAfterCalculate)
                    {
                        // Elements that came back with a null value are left out of both result
                        // lists, which keeps the two lists aligned.
                        if (e.Key != null && e.Value != null)
                        {
                            ElementsAfterCalculation.Add(e.Key);
                            Object value = e.Value;
                            _calculatedResults.Add(value);
                            calculated = true;
                        }
                    }
                }
            }

            // Progress is hidden before the log window is shown, so the log is not covered. The
            // log is then shown and disposed on both success and failure.
            ProgressUtilities.Hide();
            Logger.Show(true);
            Logger.Dispose();

            if (calculated)
            {
                AddFormulaForParameter(f);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Numeric route that splits the formula into parts. Literal parts are validated per
        /// element: any part that is not a function name, a math sign or a number aborts the whole
        /// calculation with a warning. Otherwise it follows the same collect-then-evaluate pattern
        /// as CalulateNumericalFormulaWithoutParts, and saves the text with its parts.
        /// </summary>
        private Boolean CalulateNumericalFormula(String txtFormula)
        {
            Boolean calculated = false;
            String formualReplaicngDoubleSlashesTo        = String.Empty;
            String[] formulaPartsReplacedWithValues = null;
            // The helper writes a backslash-delimited copy of the formula into the ref string, and
            // splitting on backslash gives the parts that Formula.CreateFormula receives.
            CommonForCalculateValue.AddDoubleSlashesForMathSignsNew(txtFormula, ref formualReplaicngDoubleSlashesTo);
            formulaPartsReplacedWithValues = formualReplaicngDoubleSlashesTo.Split('\\');
            // The text is normalized after the parts were taken, so the parts still reflect the
            // formula exactly as typed.
            CommonForCalculateValue.ReplaceRepeatedSignsInFormula(ref txtFormula);

            Formula f = Formula.CreateFormula(_selectedParameter, txtFormula, formulaPartsReplacedWithValues, _parameters);

            ElementsAfterCalculation = new List<Element>();

            List<String> mathChars = CommonForCalculateValue.GetMathChars();
            // Function names are matched in lower case, so "SIN" and "sin" are both accepted as
            // function tokens.
            MathItems = CommonForCalculateValue.GetAvailableMathFunctionNamesByStorageType(_selectedParameter.StorageType);

            Dictionary<Element, Dictionary<String, ParameterInfo>> paramsForElement = new Dictionary<Element, Dictionary<string, ParameterInfo>>();

            Logger.Init(false);
            foreach (Element e in _elements)
            {
                if (e == null)
                    continue;

                Parameter currentParameter = ParameterInfo.GetParameter(e, _selectedParameter);

                if (currentParameter == null)
                {
                    continue;
                }

                Boolean someParameterNotFound = false;

                Dictionary<String, ParameterInfo> parametersForCurrentElement = new Dictionary<String, ParameterInfo>();

                //берем параметры, объединяем их с данными для элемента
                for (int i = 0; i < f.FormulaElements.Count; i++)
                {
                    // FormulaElements and FormulaParts are read with the same index i, so Formula
                    // must keep them the same length and in the same order.
                    if (f.FormulaElements[i] is ParameterInfo)
                    {
                        ParameterInfo pInfo = f.FormulaElements[i] as ParameterInfo;
                        Parameter p = ParameterInfo.GetParameter(e, pInfo);

                        // Unlike the route without parts, a parameter that exists but has no value
                        // counts as not found here, and the element is dropped.
                        if (p != null && p.HasValue)
                        {
                            ParameterInfo pInfoCurr = new ParameterInfo();

                            pInfoCurr.Value = ParameterUtilsAc.GetParameterValueString(p, false);
                            if (pInfo.StorageType == StorageType.Double)
                                pInfoCurr.ApiValueDouble = p.AsDouble();

                            if (!parametersForCurrentElement.ContainsKey(pInfo.Name))
                                parametersForCurrentElement.Add(pInfo.Name, pInfoCurr);
                        }
                        else
                        {
                            Logger.WriteLine(String.Format(Localization.GetString("messageParameterForElementNotFound"),
                                                           pInfo.Name,
                                                           e.Name, e.Id));
                            someParameterNotFound = true;
                            break;
                        }
                    }
                    else
                    {
                        Double d = 0;

                        // A literal part passes if it is blank, a function name, a math sign, or a
                        // double in the current culture. For example "2.5" passes, while a
                        // mistyped name like "Widht" stops everything with the messageNotDouble
                        // warning.
                        if (!String.IsNullOrWhiteSpace(f.FormulaParts[i]) &&
                           !MathItems.Contains(f.FormulaParts[i].Trim().ToLower()) &&
                           !mathChars.Contains(f.FormulaParts[i].Trim()) &&
                            !double.TryParse(f.FormulaParts[i].Trim(), out d))
                        {
                            // This return leaves the method before the log is shown. Elements
                            // processed so far are discarded, because nothing has been evaluated
                            // yet.
                            ProgressUtilities.Hide();
                            MessageBox.Show(String.Format(Localization.GetString("messageNotDouble"),
                                                          f.FormulaParts[i].Trim()),
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return false;
                        }

                        continue;
                    }
                }

                if (someParameterNotFound)
                    continue;

                //проверяем, что все параметры, на основе которых строится формула есть и добавляем эти данные в лист для расчета
                    try { paramsForElement.Add(e, parametersForCurrentElement); }
                    catch { }
            }

            if (paramsForElement != null && paramsForElement.Count > 0)
            {
                Dictionary<Element, Object> resultsAfterCalculate = Formula.CalculateFormulaForElements(_doc, PathForFormulaCheckFamily, _selectedParameter, f, paramsForElement, true);
                if (resultsAfterCalculate != null && resultsAfterCalculate.Count > 0)
                {
                    foreach (KeyValuePair<Element, object> e in resultsAfterCalculate)
                    {
                        if (e.Key != null && e.Value != null)
                        {
                            ElementsAfterCalculation.Add(e.Key);
                            Object value = e.Value;
                            _calculatedResults.Add(value);
                            calculated = true;
                        }
                    }
                }
            }

            ProgressUtilities.Hide();
            Logger.Show(true);
            Logger.Dispose();

            // The stored formula is the normalized text, trimmed, together with the parts taken
            // from the unnormalized input.
            if (calculated && formulaPartsReplacedWithValues != null)
            {
                AddFormulaForParameter(txtFormula.Trim(), formulaPartsReplacedWithValues);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Text route. It splits the formula into parts, replaces each part that names a known
        /// parameter with that element's value as a quoted string literal, rejoins the parts and
        /// compiles the result with JITCalculator. When the text has no separator at all, the whole
        /// text is treated as one parameter name and its value is copied as is. Failures per
        /// element are logged, not shown, and the formula is saved when any element produced a
        /// value.
        /// </summary>
        private Boolean CalculateTextFormulas(String txtFormula)
        {
            String formualReplaicngDoubleSlashesTo = String.Empty;
            String[] formulaPartsReplacedWithValues = null;
            CommonForCalculateValue.AddDoubleSlashesForMathSignsNew(txtFormula, ref formualReplaicngDoubleSlashesTo);
            formulaPartsReplacedWithValues = formualReplaicngDoubleSlashesTo.Split('\\');
            CommonForCalculateValue.ReplaceRepeatedSignsInFormula(ref txtFormula);

            // The counter is sized to the full list, but null elements and elements without the
            // target parameter are skipped before any increment, so the bar can stop short of
            // full.
            ProgressUtilities.InitCounter(_elements.Count);
            ElementsAfterCalculation = new List<Element>();
            Boolean wasCalculated = false;

            // Compiler messages are collected into errors instead of popping up for each element,
            // so they can go into the log line for that element.
            _calculator.ShowMessages = false;
            _calculator.ConcatanateErrorMessages = true;

            Logger.Init(false);

            foreach (Element e in _elements)
            {
                if (e == null)
                    continue;

                Parameter currentParameter = ParameterInfo.GetParameter(e, _selectedParameter);

                if (currentParameter == null)
                {
                    continue;
                }

                String newFormulaStr = String.Empty;
                // No backslash in the delimited copy means the text was not split into several
                // parts, so it is handled below as a single parameter name.
                if (formualReplaicngDoubleSlashesTo.Contains('\\'))
                {
                    String[] formulaParts = new string[formulaPartsReplacedWithValues.Count()];


                    Boolean someParameterNotFound = false;

                    for (int i = 0; i < formulaPartsReplacedWithValues.Count(); i++)
                    {
                        // Parts are compared after trimming, because the delimited copy can keep
                        // spaces around names, for example " Mark ".
                        String currentPart = formulaPartsReplacedWithValues[i].Trim();

                        //если в частях формулы содержится параметр, то пробуем его получить из элемента
                        if (_parameters.ContainsKey(currentPart))
                        {
                            // The element's value is read as a display string, the same way for
                            // every storage type.
                            Parameter currentParam = ParameterInfo.GetParameter(e, _parameters[currentPart]);

                            if (currentParam != null)
                            {
                                // Quoting makes the value one string literal in the compiled text,
                                // so a value such as Wall "A" cannot break or change the formula.
                                formulaParts[i] = ToFormulaStringLiteral(ParameterUtilsAc.GetParameterValueString(currentParam, false));
                            }
                            else
                            {
                                Logger.WriteLine(String.Format(Localization.GetString("messageParameterForElementNotFound"),
                                                               currentPart,
                                                               e.Name, e.Id));
                                someParameterNotFound = true;
                                break;
                            }
                        }
                        else
                        {
                            // Non-parameter parts are copied untrimmed, keeping the spacing from
                            // the original text between operators and literals.
                            formulaParts[i] = formulaPartsReplacedWithValues[i];
                        }
                    }

                    if (someParameterNotFound)
                        continue;

                    foreach (String part in formulaParts)
                    {
                        newFormulaStr += part;
                    }

                    // The joined text is normalized the same way the typed text was, before it is
                    // compiled.
                    CommonForCalculateValue.ReplaceRepeatedSignsInFormula(ref newFormulaStr);

                    Object valueAfterCalculate = null;
                    _calculator.errors = String.Empty;
                    // True means the formula compiled and ran. A null result still counts as a
                    // failure for the element, but it is not logged.
                    if (_calculator.CompileFormula(newFormulaStr, ref valueAfterCalculate))
                    {
                        if (valueAfterCalculate != null)
                        {
                            ElementsAfterCalculation.Add(e);
                            _calculatedResults.Add(valueAfterCalculate);
                            wasCalculated = true;
                        }
                    }
                    else
                    {
                        Logger.WriteLine(String.Format(Localization.GetString("messageCouldNotCalculateFormula"),
                            newFormulaStr,
                            e.Name,
                            e.Id,
                            _calculator.errors));
                    }

                    ProgressUtilities.IncrementProgressCounter();
                }
                else
                {
                    Parameter p = null;
                    // A name that is not in _parameters is still tried directly on the element, by
                    // instance or type name, so parameters outside the dictionary can be copied
                    // too.
                    if (!_parameters.ContainsKey(txtFormula.Trim()))
                    {
                        p = ParameterUtilsAc.GetParameter_InstanceOrType(e, txtFormula.Trim());
                    }
                    else
                    {
                        p = ParameterInfo.GetParameter(e, _parameters[txtFormula.Trim()]);
                    }

                    if (p != null)
                    {
                        ElementsAfterCalculation.Add(e);
                        // Here the stored result is the source parameter's display string, not a
                        // compiled value.
                        _calculatedResults.Add(ParameterUtilsAc.GetParameterValueString(p, false));
                        wasCalculated = true;
                    }
                    else
                    {
                        Logger.WriteLine(String.Format(Localization.GetString("messageParameterForElementNotFound"),
                                                           txtFormula.Trim(),
                                                           e.Name, e.Id));

                    }
                    ProgressUtilities.IncrementProgressCounter();
                }
            }

            ProgressUtilities.Hide();
            Logger.Show(true);
            Logger.Dispose();

            if (wasCalculated && formulaPartsReplacedWithValues != null)
            {
                AddFormulaForParameter(txtFormula.Trim(), formulaPartsReplacedWithValues);
                return true;
            }
            return false;
        }

        private static String ToFormulaStringLiteral(String value)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (Char c in value ?? String.Empty)
            {
                // The backslash check must come first, because the escapes added by the later
                // branches contain backslashes that must not be doubled again.
                if (c == '\\')
                    sb.Append("\\\\");
                else if (c == '"')
                    sb.Append("\\\"");
                else if (Char.IsControl(c) || c == '\u2028' || c == '\u2029')
                    sb.Append("\\u").Append(((Int32)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Succeeds only when the whole text parses as a double in the current culture. The same
        /// converted value is then stored once per entry in _elements.
        /// </summary>
        private Boolean CalculateSimpleDoubleFormula(String txtFormula)
        {
            Double d = 0;
            // Text that fails to parse, such as "2+3", leaves every list untouched so the caller
            // can try the formula routes.
            if (Double.TryParse(txtFormula, out d))
            {
                AddDoubleFormulaForParameter(txtFormula);
                for (int i = 0; i < _elements.Count; i++)
                {
                    // The number is taken in the parameter's display units and converted to the
                    // API value through Parameter_DUT_ToApi, with the selected parameter's P.
                    _calculatedResults.Add(d.Parameter_DUT_ToApi(_selectedParameter.P));
                }

                // The results list holds one value per entry of _elements, so sharing that list
                // keeps the two lists aligned index by index.
                ElementsAfterCalculation = _elements;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false, after hiding progress and warning, at the first non-empty part that is
        /// neither a math sign, a function name nor a double. Matching here is case-sensitive, and
        /// a null or empty array passes.
        /// </summary>
        Boolean CheckFormulasForDoubles(String[] formulaPartsReplacedWithValues)
        {
            if(formulaPartsReplacedWithValues != null && formulaPartsReplacedWithValues.Count() > 0)
            {
                List<String> mathChars = CommonForCalculateValue.GetMathChars();
                List<String> mathFunStrings = CommonForCalculateValue.GetAvailableMathFunctionNamesByStorageType(_selectedParameter.StorageType);

                foreach(String p in formulaPartsReplacedWithValues)
                {
                    if(!String.IsNullOrEmpty(p) && 
                       !mathChars.Contains(p.Trim()) &&
                       !mathFunStrings.Contains(p.Trim()))
                    {
                        Double d = 0;
                        if(!Double.TryParse(p, out d))
                        {
                            ProgressUtilities.Hide();
                            MessageBox.Show(String.Format(Localization.GetString("messageNotDouble"),
                                p),
                                this.Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return false; 
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Saves text plus parts. InitializeEmptyIfNeeded receives the field by ref, so it can
        /// supply a store before AddFormula is called on it.
        /// </summary>
        private void AddFormulaForParameter(String txtFormula, String[] formulaParts)
        {
            ParameterFormulas.InitializeEmptyIfNeeded(ref _formulasForParameter, _selectedParameter);
            _formulasForParameter.AddFormula(_selectedParameter, txtFormula, formulaParts, _parameters);
        }

        /// <summary>
        /// Saves an already-built Formula object. The store is prepared the same way as in the
        /// text-plus-parts overload.
        /// </summary>
        private void AddFormulaForParameter(Formula f)
        {
            ParameterFormulas.InitializeEmptyIfNeeded(ref _formulasForParameter, _selectedParameter);
            _formulasForParameter.AddFormula(f);
        }

        /// <summary>
        /// Records a plain-number formula with both its typed value and its API value, which is
        /// what GenerateFormulasForCurrentSession later converts back for display.
        /// </summary>
        private void AddDoubleFormulaForParameter(String trimedTxt)
        {
            ParameterFormulas.InitializeEmptyIfNeeded(ref _formulasForParameter, _selectedParameter);

            double d = 0;
            // The text already parsed in CalculateSimpleDoubleFormula, so this parse gives the
            // same number.
            double.TryParse(trimedTxt, out d);
            double api = d.Parameter_DUT_ToApi(_selectedParameter.P);
            _formulasForParameter.AddFormulaDouble(_selectedParameter, trimedTxt, d, api);
        }

        /// <summary>
        /// Returns the live results list, or null when nothing was calculated, so a null check is
        /// enough to detect no results.
        /// </summary>
        public List<Object> SelectedCalculatedValues
        {
            get
            {
                if (_calculatedResults.Count > 0)
                    return _calculatedResults;
                else
                    return null;
            }
        }

        /// <summary>
        /// Opens a picker over the sorted parameter names and appends the choice to the formula
        /// text, then puts the caret at the end.
        /// </summary>
        private void ButtonReadParameters_Click(object sender, EventArgs e)
        {
            SelectParameterListForm form = new SelectParameterListForm(_parameterNames);
            form.Text = Localization.GetString("SelectParameterForm");
            if (form.ShowDialog() == DialogResult.OK)
            {
                if (form.SelectedId >= 0)
                {
                    // The name is appended, not inserted at the caret, so any operator or space
                    // between names must be typed by hand.
                    comboBoxParametersCalculateFormula.Text += _parameterNames[form.SelectedId];
                    comboBoxParametersCalculateFormula.Focus();
                    comboBoxParametersCalculateFormula.Select(comboBoxParametersCalculateFormula.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// Appends the picked function name. For Double parameters an opening parenthesis is added,
        /// except after "pi()" and "^". For String parameters the name is added bare. Other storage
        /// types append nothing, though focus still moves.
        /// </summary>
        private void ButtonMathFunction_Click(object sender, EventArgs e)
        {
            MathItems = CommonForCalculateValue.GetAvailableMathFunctionNamesByStorageType(_selectedParameter.StorageType);
            SelectParameterListForm form = new SelectParameterListForm(MathItems);
            form.Text = Localization.GetString("SelectFunctionForm");
            if (form.ShowDialog() == DialogResult.OK)
            {
                if (form.SelectedId >= 0)
                {
                    // MathItems was reloaded just above for the same storage type, so
                    // form.SelectedId indexes the list that was shown.
                    if (_selectedParameter.StorageType == Autodesk.Revit.DB.StorageType.Double)
                    {
                        if (MathItems[form.SelectedId].Trim() != "pi()" && MathItems[form.SelectedId].Trim() != "^")
                            comboBoxParametersCalculateFormula.Text += MathItems[form.SelectedId] + "(";
                        else
                            comboBoxParametersCalculateFormula.Text += MathItems[form.SelectedId];
                    }
                    else if (_selectedParameter.StorageType == StorageType.String)
                    {
                        comboBoxParametersCalculateFormula.Text += MathItems[form.SelectedId];
                    }

                    comboBoxParametersCalculateFormula.Focus();
                    comboBoxParametersCalculateFormula.Select(comboBoxParametersCalculateFormula.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// Asks the history to drop the formula whose text is shown, removes that text from the
        /// dropdown, clears the box, then reselects the current formula if the history still has
        /// one. Errors in either step are swallowed, so the clearing step always runs.
        /// </summary>
        private void buttonRemove_Click(object sender, EventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(comboBoxParametersCalculateFormula.Text))
                {
                    if (_formulasForParameter != null)
                    {
                        // UpdateFormulas only ever moves from false to true here, so an earlier
                        // successful change is not lost.
                        Boolean formulaWasReset = _formulasForParameter.RemoveFormula(comboBoxParametersCalculateFormula.Text);
                        if (!UpdateFormulas && formulaWasReset)
                            UpdateFormulas = true;

                        if (comboBoxParametersCalculateFormula.Items != null &&
                            comboBoxParametersCalculateFormula.Items.Count > 0 &&
                            comboBoxParametersCalculateFormula.Items.Contains(comboBoxParametersCalculateFormula.Text))
                            comboBoxParametersCalculateFormula.Items.Remove(comboBoxParametersCalculateFormula.Text);

                    }
                }
            }
            catch { }

            comboBoxParametersCalculateFormula.Text = String.Empty;

            try
            {
                // The current formula is checked again after the removal, because removing it may
                // have changed or cleared it.
                if (_formulasForParameter != null)
                {
                    if (_formulasForParameter.CurrentFormula != null)
                    {
                        GenerateLastUsedFormulaAndSetSelectedForCurrentSesion();
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Items must be filled before the last-used formula is selected, because that selection
        /// only matches text already in the list.
        /// </summary>
        private void CalculateValue_Load(object sender, EventArgs e)
        {
            MyGUI.SetFormLocationByMouse(this);
            ColorRemoveButton();

            GenerateFormulasForCurrentSession();

            GenerateLastUsedFormulaAndSetSelectedForCurrentSesion();
        }

        /// <summary>
        /// Selects the history's current formula in the dropdown when its text is present, and
        /// copies RecalculateOnStart to the checkbox, which the designer hides.
        /// </summary>
        private void GenerateLastUsedFormulaAndSetSelectedForCurrentSesion()
        {
            if (_formulasForParameter != null)
                if (_formulasForParameter.CurrentFormula != null)
                {
                    if (comboBoxParametersCalculateFormula.Items != null &&
                        comboBoxParametersCalculateFormula.Items.Count > 0)
                    {
                        if (_formulasForParameter.CurrentFormula.SimpleDoubleFormula)
                        {
                            // Plain numbers are shown as the API value converted back to display
                            // units and rounded to two decimals, for example 12.3456 becomes
                            // "12.35". This matches the strings GenerateFormulasForCurrentSession
                            // adds.
                            Double v = Math.Round(_formulasForParameter.CurrentFormula.SingleValueApi.To_Parameter_Dut(_selectedParameter.P), 2);
                            if (comboBoxParametersCalculateFormula.Items.Contains(v.ToString()))
                                comboBoxParametersCalculateFormula.SelectedItem = v.ToString();

                        }
                        else
                        {
                            if (!String.IsNullOrWhiteSpace(_formulasForParameter.CurrentFormula.formulaTXT))
                            {
                                if (comboBoxParametersCalculateFormula.Items.Contains(_formulasForParameter.CurrentFormula.formulaTXT))
                                    comboBoxParametersCalculateFormula.SelectedItem = _formulasForParameter.CurrentFormula.formulaTXT;
                            }


                        }
                    }

                    checkBoxRecalculateOnModifyFormStart.Checked = _formulasForParameter.RecalculateOnStart;
                }
        }
        /// <summary>
        /// Adds one dropdown entry per stored formula: a rounded number for plain-number formulas,
        /// or the formula text otherwise. The entries are not de-duplicated, so two stored formulas
        /// that round to the same number appear twice.
        /// </summary>
        private void GenerateFormulasForCurrentSession()
        {
            if(_formulasForParameter != null)
            if (_formulasForParameter.AllFormulas != null)
            {
                foreach (Formula f in _formulasForParameter.AllFormulas)
                {
                    if (f.SimpleDoubleFormula)
                    {
                        Double v = Math.Round(f.SingleValueApi.To_Parameter_Dut(_selectedParameter.P), 2);
                        comboBoxParametersCalculateFormula.Items.Add(v.ToString());
                    }
                    else
                    {
                        comboBoxParametersCalculateFormula.Items.Add(f.formulaTXT);
                    }

                }

                }
        }

        /// <summary>
        /// Gives Remove a flat look with white text on a vertical gradient from red to dark red,
        /// plus a darker version for hover. Any failure is swallowed and leaves the default look.
        /// </summary>
        private void ColorRemoveButton()
        {
            try
            {
                buttonRemove.FlatStyle = FlatStyle.Flat;
                buttonRemove.ForeColor = Color.White;

                // The bitmaps are sized once at load. If the button later resizes, the background
                // is not redrawn to the new size.
                _bmpRemove = new Bitmap(buttonRemove.Width, buttonRemove.Height);
                using (Graphics g = Graphics.FromImage(_bmpRemove))
                {
                    Rectangle rect = new Rectangle(0, 0, _bmpRemove.Width, _bmpRemove.Height);
                    using (LinearGradientBrush br = new LinearGradientBrush(rect,
                        Color.FromArgb(255, 0, 0),
                        Color.FromArgb(128, 0, 0),
                        LinearGradientMode.Vertical))
                    {
                        g.FillRectangle(br, rect);
                    }
                }

                _bmpRemoveHover = new Bitmap(buttonRemove.Width, buttonRemove.Height);
                using (Graphics g = Graphics.FromImage(_bmpRemoveHover))
                {
                    Rectangle rect = new Rectangle(0, 0, _bmpRemoveHover.Width, _bmpRemoveHover.Height);
                    using (LinearGradientBrush br = new LinearGradientBrush(rect,
                        Color.FromArgb(205, 0, 0),
                        Color.FromArgb(78, 0, 0),
                        LinearGradientMode.Vertical))
                    {
                        g.FillRectangle(br, rect);
                    }
                }

                buttonRemove.BackgroundImage = _bmpRemove;
                // Handlers are attached here and not in the designer, so hover swapping is active
                // only after the bitmaps exist.
                buttonRemove.MouseHover += buttonRemove_MouseHover;
                buttonRemove.MouseLeave += buttonRemove_MouseLeave;
            }
            catch
            { }

            
        }

        /// <summary>
        /// Restores the normal gradient after the pointer leaves.
        /// </summary>
        private void buttonRemove_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                buttonRemove.BackgroundImage = _bmpRemove;
            }
            catch
            { }
        }

        /// <summary>
        /// Shows the darker gradient while the pointer rests on the button.
        /// </summary>
        private void buttonRemove_MouseHover(object sender, EventArgs e)
        {
            try
            {
                buttonRemove.BackgroundImage = _bmpRemoveHover;
            }
            catch
            { }
        }

        /// <summary>
        /// components holds the recalculate tooltip created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays out one row: a hidden Recalculate checkbox, a combo box that takes the free width,
        /// and a nested table holding Remove, Function, Parameters and Calculate. The form's height
        /// stays fixed at 96 by equal minimum and maximum heights, while its width can change
        /// between 600 and 1500.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.comboBoxParametersCalculateFormula = new System.Windows.Forms.ComboBox();
            this.buttonReadParameters = new System.Windows.Forms.Button();
            this.buttonCalculateFormula = new System.Windows.Forms.Button();
            this.buttonMathFunction = new System.Windows.Forms.Button();
            this.tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxRecalculateOnModifyFormStart = new System.Windows.Forms.CheckBox();
            this.toolTipRecalculate = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanelButtons.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxParametersCalculateFormula
            // 
            this.comboBoxParametersCalculateFormula.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxParametersCalculateFormula.Location = new System.Drawing.Point(92, 8);
            this.comboBoxParametersCalculateFormula.Name = "comboBoxParametersCalculateFormula";
            this.comboBoxParametersCalculateFormula.Size = new System.Drawing.Size(462, 21);
            this.comboBoxParametersCalculateFormula.TabIndex = 0;
            // 
            // buttonReadParameters
            // 
            this.buttonReadParameters.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonReadParameters.AutoSize = true;
            this.buttonReadParameters.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonReadParameters.Location = new System.Drawing.Point(153, 4);
            this.buttonReadParameters.Name = "buttonReadParameters";
            this.buttonReadParameters.Size = new System.Drawing.Size(70, 23);
            this.buttonReadParameters.TabIndex = 1;
            this.buttonReadParameters.Text = "Parameters";
            this.buttonReadParameters.UseVisualStyleBackColor = true;
            this.buttonReadParameters.Click += new System.EventHandler(this.ButtonReadParameters_Click);
            // 
            // buttonCalculateFormula
            // 
            this.buttonCalculateFormula.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonCalculateFormula.AutoSize = true;
            this.buttonCalculateFormula.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonCalculateFormula.Location = new System.Drawing.Point(229, 4);
            this.buttonCalculateFormula.Name = "buttonCalculateFormula";
            this.buttonCalculateFormula.Size = new System.Drawing.Size(61, 23);
            this.buttonCalculateFormula.TabIndex = 2;
            this.buttonCalculateFormula.Text = "Calculate";
            this.buttonCalculateFormula.UseVisualStyleBackColor = true;
            this.buttonCalculateFormula.Click += new System.EventHandler(this.ButtonCalculateFormula_Click);
            // 
            // buttonMathFunction
            // 
            this.buttonMathFunction.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonMathFunction.AutoSize = true;
            this.buttonMathFunction.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonMathFunction.Location = new System.Drawing.Point(89, 4);
            this.buttonMathFunction.Name = "buttonMathFunction";
            this.buttonMathFunction.Size = new System.Drawing.Size(58, 23);
            this.buttonMathFunction.TabIndex = 3;
            this.buttonMathFunction.Text = "Function";
            this.buttonMathFunction.UseVisualStyleBackColor = true;
            this.buttonMathFunction.Click += new System.EventHandler(this.ButtonMathFunction_Click);
            // 
            // tableLayoutPanelButtons
            // 
            this.tableLayoutPanelButtons.AutoSize = true;
            this.tableLayoutPanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelButtons.ColumnCount = 4;
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.Controls.Add(this.buttonMathFunction, 1, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.buttonCalculateFormula, 3, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.buttonReadParameters, 2, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.buttonRemove, 0, 0);
            this.tableLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelButtons.Location = new System.Drawing.Point(560, 3);
            this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
            this.tableLayoutPanelButtons.RowCount = 1;
            this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelButtons.Size = new System.Drawing.Size(293, 32);
            this.tableLayoutPanelButtons.TabIndex = 4;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonRemove.AutoSize = true;
            this.buttonRemove.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonRemove.Location = new System.Drawing.Point(3, 4);
            this.buttonRemove.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(80, 23);
            this.buttonRemove.TabIndex = 4;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.AutoSize = true;
            this.tableLayoutPanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelMain.ColumnCount = 3;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelMain.Controls.Add(this.comboBoxParametersCalculateFormula, 1, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 2, 0);
            this.tableLayoutPanelMain.Controls.Add(this.checkBoxRecalculateOnModifyFormStart, 0, 0);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(10, 10);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 1;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(856, 38);
            this.tableLayoutPanelMain.TabIndex = 5;
            // 
            // checkBoxRecalculateOnModifyFormStart
            // 
            this.checkBoxRecalculateOnModifyFormStart.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxRecalculateOnModifyFormStart.AutoSize = true;
            this.checkBoxRecalculateOnModifyFormStart.Location = new System.Drawing.Point(3, 10);
            this.checkBoxRecalculateOnModifyFormStart.Name = "checkBoxRecalculateOnModifyFormStart";
            this.checkBoxRecalculateOnModifyFormStart.Size = new System.Drawing.Size(83, 17);
            this.checkBoxRecalculateOnModifyFormStart.TabIndex = 5;
            this.checkBoxRecalculateOnModifyFormStart.Text = "Recalculate";
            this.checkBoxRecalculateOnModifyFormStart.UseVisualStyleBackColor = true;
            this.checkBoxRecalculateOnModifyFormStart.Visible = false;
            // 
            // toolTipRecalculate
            // 
            this.toolTipRecalculate.AutomaticDelay = 200;
            this.toolTipRecalculate.AutoPopDelay = 10000;
            this.toolTipRecalculate.InitialDelay = 200;
            this.toolTipRecalculate.ReshowDelay = 40;
            this.toolTipRecalculate.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // CalculateValueWithFormulas
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(876, 58);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1500, 96);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 96);
            this.Name = "CalculateValueWithFormulas";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Calculate Value";
            this.Load += new System.EventHandler(this.CalculateValue_Load);
            this.tableLayoutPanelButtons.ResumeLayout(false);
            this.tableLayoutPanelButtons.PerformLayout();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
