/*
 * String helpers for parameter formulas: they list the math function names offered for a storage
 * type, wrap operator characters in backslashes and collapse doubled signs.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.CalculateValue {
	public class CommonForCalculateValue {
		/// <summary>
		/// Double and Integer get the function list, String gets only "+", and any other storage
		/// type gets an empty list.
		/// </summary>
		public static List<string> GetAvailableMathFunctionNamesByStorageType(StorageType storageType) {
			var res = new List<string>();

			if(storageType == StorageType.Double || storageType == StorageType.Integer) {
				res.Add("^");
				res.Add("abs");
				res.Add("acos");
				res.Add("asin");
				res.Add("atan");
				res.Add("cos");
				res.Add("exp");
				res.Add("log");
				res.Add("pi()");
				res.Add("round");
				res.Add("rounddown");
				res.Add("roundup");
				res.Add("sin");
				res.Add("sqrt");
				res.Add("tan");
			} else if(storageType == StorageType.String) {
				res.Add("+");
			}

			return res;
		}

		/// <summary>
		/// Wraps each operator character in backslashes, so "a+b" becomes "a\+\b". Both refs end up
		/// holding the result, but replacedParameters keeps its old value when no operator occurs.
		/// </summary>
		public static void AddDoubleSlashesForMathSigns(ref string txtFormula, ref string replacedParameters) {
			var mathChars = GetMathChars();

			foreach(var c in mathChars) {
				if(txtFormula.Contains(c)) {
					replacedParameters = txtFormula.Replace(c, @"\" + c + @"\");

					txtFormula = replacedParameters;
				}
			}			
		}

		/// <summary>
		/// Unlike the ref variant, replacedParameters always receives the input first, so it is set
		/// even when nothing is escaped.
		/// </summary>
		public static void AddDoubleSlashesForMathSignsNew(string txtFormula, ref string replacedParameters) {
			var mathChars = GetMathChars();

			replacedParameters = txtFormula;

			foreach(var c in mathChars) {
				if(replacedParameters.Contains(c)) {
					replacedParameters = replacedParameters.Replace(c, @"\" + c + @"\");
				}
			}
		}

		public static List<string> GetMathChars() {
			var mathChars = new List<string>() { "+", "-",
												 "*", "/",
												 "(", ")", ",", "\"", "^", ">", "<" };

			return mathChars;
		}

		public static List<string> GetMathCharsToAddSpaces() {
			var mathChars = new List<string>() { "+", "-",
												 "*", "/" };

			return mathChars;
		}

		/// <summary>
		/// Only the first pattern found in the chain is replaced in one call: "5--2" becomes "5+2",
		/// but in "5--2**3" only the "--" is replaced.
		/// </summary>
		public static void ReplaceRepeatedSignsInFormula(ref string evaluatedFormula) {
			if(!string.IsNullOrWhiteSpace(evaluatedFormula)) {
				if(evaluatedFormula.Contains("--")) {
					evaluatedFormula = evaluatedFormula.Replace("--", "+");
				} else if(evaluatedFormula.Contains("++")) {
					evaluatedFormula = evaluatedFormula.Replace("++", "+");
				} else if(evaluatedFormula.Contains("**")) {
					evaluatedFormula = evaluatedFormula.Replace("**", "*");
				} else if(evaluatedFormula.Contains("//")) {
					evaluatedFormula = evaluatedFormula.Replace("//", "/");
				}
			}
		}
	}
}
