using System;
using System.Collections.Generic;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.CalculateValue
{
    /// <summary>
    /// The formulas kept for one parameter: all that were entered and the one in use.
    /// </summary>
    [Serializable]
    public class ParameterFormulas
    {
        public ParameterInfo Parameter;
        public Formula CurrentFormula;
        public List<Formula> AllFormulas = new List<Formula>();
        public bool RecalculateOnStart;

        public static void InitializeEmptyIfNeeded(ref ParameterFormulas formulas, ParameterInfo parameter)
        {
            if (formulas == null)
                formulas = new ParameterFormulas { Parameter = parameter };
        }

        public void AddFormula(ParameterInfo parameter, string txtFormula, string[] formulaParts, Dictionary<string, ParameterInfo> parameters)
        {
            AddFormula(Formula.CreateFormula(parameter, txtFormula, formulaParts, parameters));
        }

        /// <summary>Keeps the formula (in place of one with the same text) and makes it the one in use.</summary>
        public void AddFormula(Formula formula)
        {
            AllFormulas.RemoveAll(x => x.formulaTXT == formula.formulaTXT);
            AllFormulas.Add(formula);
            CurrentFormula = formula;
        }

        public void AddFormulaDouble(ParameterInfo parameter, string txtFormula, double value, double valueApi)
        {
            AddFormula(new Formula(txtFormula) { SimpleDoubleFormula = true, SingleValue = value, SingleValueApi = valueApi });
        }

        /// <returns>True when the formula removed was the one in use, which is then cleared.</returns>
        public bool RemoveFormula(string txtFormula)
        {
            AllFormulas.RemoveAll(x => x.formulaTXT == txtFormula);
            if (CurrentFormula == null || CurrentFormula.formulaTXT != txtFormula)
                return false;
            CurrentFormula = null;
            return true;
        }
    }
}
