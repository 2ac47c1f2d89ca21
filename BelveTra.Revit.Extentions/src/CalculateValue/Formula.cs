using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using Ac.Mui;
using Localization = Ac.Mui.Localization;

namespace BelveTra.Revit.Extentions.CalculateValue {

	/// <summary>
	/// Class which contains Formula and necessary values.
	/// </summary>
	public class Formula {
		/// <summary>
		/// Array of signs and parameters, which contains foormula.
		/// </summary>
		public string[] FormulaParts;
		/// <summary>
		/// List of signs, numbers and ParameterInfo, which formula contains.
		/// </summary>
		public List<object> FormulaElements;
		/// <summary>
		/// Text with equation.
		/// </summary>
		public string formulaTXT = string.Empty;
		/// <summary>
		/// In case if value was double and has Double storage type.
		/// </summary>
		public bool SimpleDoubleFormula = false;
		/// <summary>
		/// Double value of result (in case if SimpleDoubleFormula is true).
		/// </summary>
		public double SingleValue = 0;
		/// <summary>
		/// Double value of result in internal Api units (in case if SimpleDoubleFormula is true).
		/// </summary>
		public double SingleValueApi = 0;
		/// <summary>
		/// Flag, which shows if formula contains parameters.
		/// </summary>
		public bool ContainsParameters = false;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Formula() {
		}

		/// <summary>
		/// Constructor with text of formula.
		/// </summary>
		public Formula(string formula) {
			this.formulaTXT = formula;
		}

		/// <summary>
		/// Checks if current Formula is equal to 'obj'.
		/// </summary>
		/// <param name="obj">Object which should be compared with current one.</param>
		/// <returns>True if is equal.</returns>
		public override bool Equals(object obj) {
			bool result = false;
			if (obj != null && obj is Formula) {
				// Check values.
				Formula formula = obj as Formula;
				if (formula != null) {
					// Two simple formulas are equal when their API results match within the
					// DoubleUtilities tolerance; a simple and a non-simple formula are never
					// equal.
					if (this.SimpleDoubleFormula && formula.SimpleDoubleFormula) {
						if (DoubleUtilities.IsDoublesEqual(this.SingleValueApi, formula.SingleValueApi)) {
							result = true;
						}
					}
					else if (!this.SimpleDoubleFormula && !formula.SimpleDoubleFormula) {
						// Non-simple formulas are compared by their string parts only;
						// FormulaElements and the values they hold are not compared.
						return CheckFormulaParts(this.FormulaParts, formula.FormulaParts);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Checks if strings arrays contains the same string parameters (meaning with no spaces).
		/// </summary>
		/// <param name="formulaParts">Formula parts in string array.</param>
		/// <param name="formulaParts2">Another formula to compare with first.</param>
		/// <returns>True if formulaParts arrays are equal.</returns>
		private bool CheckFormulaParts(string[] formulaParts, string[] formulaParts2) {
			bool result = false;
			try {
				// Two null arrays count as equal; a null and a non-null array do not.
				if (formulaParts != null && formulaParts2 != null && formulaParts.Count() == formulaParts2.Count()) {
					result = true;
					if (formulaParts.Count() > 0) {
						for (int i = 0; i < formulaParts.Count(); i++) {
							// Only leading and trailing spaces are ignored, so "a+b" and "a + b"
							// as single parts still differ.
							if (formulaParts[i].Trim() != formulaParts2[i].Trim()) {
								result = false;
								break;
							}
						}
					}
				}
				else if (formulaParts == null && formulaParts2 == null) {
					result = true;
				}
			}
			catch {
			}
			return result;
		}

		/// <summary>
		/// Checks if element lists contains the same elements and string parameters (meaning with no spaces).
		/// </summary>
		/// <param name="formulaElements">Formula parts in string array.</param>
		/// <param name="formulaElements2">Another formula to compare with first.</param>
		/// <returns>True if formulaParts arrays are equal.</returns>
		private bool CheckFormulaElements(List<object> formulaElements, List<object> formulaElements2) {
			// Starts as true, so an exception inside the loop returns true rather than false.
			bool result = true;
			try {
				if (formulaElements == null && formulaElements2 == null) {
					result = true;
				}
				else if (formulaElements != null && formulaElements2 != null && formulaElements.Count == formulaElements2.Count) {
					for (int i = 0; i < formulaElements.Count; i++) {
						bool break1 = false;
						if (formulaElements[i] is ParameterInfo && formulaElements2[i] is ParameterInfo) {
							ParameterInfo parameterInfoToCheck = formulaElements[i] as ParameterInfo;
							ParameterInfo parameterInfoToCheck2 = formulaElements2[i] as ParameterInfo;
							if (parameterInfoToCheck != null && parameterInfoToCheck2 != null) {
								if (!parameterInfoToCheck.IsEqual(parameterInfoToCheck2)) {
									break1 = true;
								}
							}
							else {
								break1 = true;
							}
						}
						else if (formulaElements[i] is string && formulaElements2[i] is string) {
							if (((string)formulaElements[i]).Trim() != ((string)formulaElements2[i]).Trim()) {
								break1 = true;
							}
						}
						else if (formulaElements[i] is double && formulaElements2[i] is double) {
							if (!DoubleUtilities.IsDoublesEqual((double)formulaElements[i], (double)formulaElements2[i])) {
								break1 = true;
							}
						}
						else {
							break1 = true;
						}

						// Check if breaking is needed.
						if (break1) {
							result = false;
							break;
						}
					}
				}
				else {
					result = false;
				}
			}
			catch {
			}
			return result;
		}

		/// <summary>
		/// Generates text for formula.
		/// </summary>
		internal string GenerateTextFormula(ParameterInfo parameterInfo, Element element) {
			string formula = string.Empty;
			if (parameterInfo != null && element != null) {
				try {
					string convertedFormulaSigns = string.Empty;
					string[] convertedFormulaParts = null;
					string formulaTXTToProcess = this.formulaTXT;
					// The escaped version is used only when it splits into the same number of
					// parts as FormulaParts; otherwise the unescaped parts are used at the same
					// index.
					CommonForCalculateValue.AddDoubleSlashesForMathSignsNew(formulaTXTToProcess, ref convertedFormulaSigns);
					convertedFormulaParts = convertedFormulaSigns.Split('\\');
					// This rewrites only the local copy; the result is not used afterwards, and
					// formulaTXT stays unchanged.
					CommonForCalculateValue.ReplaceRepeatedSignsInFormula(ref formulaTXTToProcess);
					if (this.FormulaElements != null) {
						int index = 0;
						foreach (object obj in this.FormulaElements) {
							if (obj is ParameterInfo) {
								ParameterInfo parameterInfo2 = obj as ParameterInfo;
								if (parameterInfo2 != null) {
									Parameter parameter1 = ParameterInfo.GetParameter(element, parameterInfo2);
									if (parameter1 == null) {
										// A missing parameter on the element yields an empty
										// formula, which callers treat as a skipped element.
										return string.Empty;
									}
									else {
										// Parameter values are quoted so the calculator treats
										// them as string literals.
										formula += "\"" + (ParameterUtilsAc.GetParameterValueString(parameter1, true) ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
									}
								}
							}
							else {
								if (convertedFormulaParts != null && convertedFormulaParts.Count() == this.FormulaParts.Count())
									formula += convertedFormulaParts[index];
								else {
									formula += this.FormulaParts[index];
								}
							}
							// index follows FormulaElements, so FormulaElements and FormulaParts
							// must have the same length and order, as CreateFormula with parts
							// builds them.
							index++;
						}
					}
				}
				catch {
				}
			}
			return formula;
		}

		/// <summary>
		/// Generates string parameter formula from Elements.
		/// </summary>
		internal string GenerateFormula(ParameterInfo selectedParameter, Dictionary<string, ParameterInfo> parameters) {
			string txtFormula = string.Empty;
			// Any exception while building the text is swallowed, so a partial string can be
			// returned; a non-empty result is written to formulaTXT below.
			try {
				if (this.FormulaElements != null) {
					foreach (object obj in this.FormulaElements) {
						if (obj is double) {
							// Numbers are stored in internal API units and converted back to the
							// display units of selectedParameter, then rounded to two decimals, so
							// the text can differ slightly from the stored value.
							double revitValue = Math.Round(((double)obj).To_Parameter_Dut(selectedParameter.P), 2);
							txtFormula += revitValue.ToString();
						}
						else if (obj is string) {
							txtFormula += obj ?? obj.ToString();
						}
						else if (obj is ParameterInfo) {
							ParameterInfo parameterInfoToApply = obj as ParameterInfo;
							bool breakFromCycle = false;
							if (parameterInfoToApply != null) {
								if (parameters != null) {
									foreach (KeyValuePair<string, ParameterInfo> parameter in parameters) {
										if (parameter.Value != null) {
											if (parameterInfoToApply.IsEqual(parameter.Value)) {
												txtFormula += parameter.Value.Name;
												breakFromCycle = true;
												break;
											}
										}
									}
								}
							}
							// In that case we have different parameters or type.
							if (!breakFromCycle) {
								// A parameter with no match in 'parameters' makes the whole text
								// empty, so formulaTXT keeps its previous value rather than taking
								// a formula with a missing name.
								txtFormula = string.Empty;
								break;
							}
						}
					}
				}
			}
			catch {
			}

			// Assign if it is not string.Empty;
			if (!string.IsNullOrWhiteSpace(txtFormula)) {
				this.formulaTXT = txtFormula;
			}

			return txtFormula;
		}

		/// <summary>
		/// Function, which creates and returns a new Formula object.
		/// </summary>
		/// <param name="selectedParameter">ParameterInfo, which will own this Formula.</param>
		/// <param name="formula">Already prepared formula with converted values (e.g. meters to feets).</param>
		/// <param name="formulaParts">Already slitted parts and math signs of formula.</param>
		/// <param name="parameters">Existing ParameterInfo, which will be used.</param>
		/// <returns>New Formula, prepared for calculation.</returns>
		public static Formula CreateFormula(ParameterInfo selectedParameter, string formula, string[] formulaParts, Dictionary<string, ParameterInfo> parameters) {
			Formula resultFormula = new Formula();
			resultFormula.formulaTXT = formula;
			resultFormula.FormulaParts = formulaParts;
			resultFormula.FormulaElements = new List<object>();
			List<string> mathChars = CommonForCalculateValue.GetMathChars();
			// Produces exactly one element per part, keeping the index match with FormulaParts
			// that the text and per-element code rely on.
			for (int i = 0; i < formulaParts.Count(); i++) {
				string part = formulaParts[i];
				// Math signs are compared after trimming, but the part is stored untrimmed to keep
				// its spacing.
				if (mathChars.Contains(part.Trim())) {
					resultFormula.FormulaElements.Add(part);
				}
				else {
					bool parameterFlagContains = false;
					object apropriateObject = GetApropriateObjectForFormulaPart(selectedParameter, part, parameters, ref parameterFlagContains);
					resultFormula.FormulaElements.Add(apropriateObject);
					if (!resultFormula.ContainsParameters && parameterFlagContains) {
						resultFormula.ContainsParameters = true;
					}
				}
			}
			return resultFormula;
		}

		/// <summary>
		/// Gets apropriate object depend on the part of the formula - double, string or ParameterInfo.
		/// </summary>
		/// <param name="selectedParameter">ParameterInfo, which will own this Formula.</param>
		/// <param name="part">Part of the formula to generate object from.</param>
		/// <param name="parameters">Existing ParameterInfo, which will be used.</param>
		/// <param name="containsParameter">Flag, which shows if formula contains parameters.</param>
		/// <returns>New generated object.</returns>
		private static object GetApropriateObjectForFormulaPart(ParameterInfo selectedParameter, string part, Dictionary<string, ParameterInfo> parameters, ref bool containsParameter) {
			// The fallback is the double 0.0, but every branch below overwrites it, so the result
			// is always a double, a ParameterInfo or the raw part.
			object result = 0.0;
			double doubleValue = 0;
			if (double.TryParse(part.Trim(), out doubleValue)) {
				// Numeric literals are converted from the display units of selectedParameter into
				// internal API units, so FormulaElements holds API values while FormulaParts keeps
				// the typed text.
				double revitValue = doubleValue.Parameter_DUT_ToApi(selectedParameter.P);
				result = revitValue;
			}
			else {
				// Not a number, could be different string parameters.
				if (parameters != null && parameters.ContainsKey(part.Trim())) {
					result = parameters[part.Trim()];
					if (!containsParameter) {
						containsParameter = true;
					}
				}
				else {
					result = part;
				}
			}
			return result;
		}

		/// <summary>
		/// Checking formula is some hardcoded family and checks if result could be acquired from it.
		/// </summary>
		/// <param name="doc">Revit document.</param>
		/// <param name="pathForTmpFamilyToOpen">Path to check family.</param>
		/// <param name="mainParameterForCheck">Main parameter, where we going to put our data (used only for Units check).</param>
		/// <param name="formulaForCheck">Formula for checking.</param>
		/// <param name="calculationResult">Double value of calulation result.</param>
		/// <returns>True if there are no mistakes in formula.</returns>
		internal bool CalculateNumericalFormulaInsideFamily(Document doc, string pathForTmpFamilyToOpen, ParameterInfo mainParameterForCheck, Formula formulaForCheck, ref object calculationResult) {
			bool result = true;
			Transaction transaction = null;
			Document docToOpen = null;
			try {
				// Each check works on a numbered copy of the template family, so the template file
				// itself is never opened or changed.
				string destFileName = ApplicationData.GetFileName(Path.GetFileName(pathForTmpFamilyToOpen), ApplicationData.FileExistsAction.AddNumberToEnd);
				InputOutputUtilities.CopyFile(pathForTmpFamilyToOpen, destFileName);
				if (File.Exists(destFileName)) {
					// Copy to document and check.
					docToOpen = doc.Application.OpenDocumentFile(destFileName);
					transaction = new Transaction(docToOpen);
					transaction.Start(ConfigAppDomain.GetComponentDisplayName());
					try {
						// The display unit of the target is applied to the family so the formula
						// is checked against the same units as the target parameter; failures are
						// ignored.
						if (MyUnit.IsValidUnitType(mainParameterForCheck.ParameterType)) {
							FormatOptions fop = docToOpen.GetUnits().GetFormatOptions(mainParameterForCheck.ParameterType);
							fop.SetUnitTypeId(mainParameterForCheck.DisplayUnitType);
						}
					} catch {
					}
					FamilyManager familyManager = docToOpen.FamilyManager;

					// Add parameter for type.
					FamilyParameter familyTypeParameter = ParameterUtilsAc.GetParameter(familyManager, mainParameterForCheck.Name);
					if (familyTypeParameter == null) {
						familyTypeParameter = ParameterUtilsAc.AddParameter(familyManager,
							mainParameterForCheck.Name,
							mainParameterForCheck.ParameterGroup,
							mainParameterForCheck.ParameterType,
							mainParameterForCheck.Instance);
					}

					// Input parameters are created in the family when missing and given this
					// formula's stored values before the formula is set.
					foreach (object obj in this.FormulaElements) {
						if (obj != null && obj is ParameterInfo) {
							ParameterInfo parameterInfo = obj as ParameterInfo;
							if (parameterInfo != null) {
								FamilyParameter familyParameter = ParameterUtilsAc.GetParameter(familyManager, parameterInfo.Name);
								if (familyParameter == null) {
									familyParameter = ParameterUtilsAc.AddParameter(familyManager,
										parameterInfo.Name,
										parameterInfo.ParameterGroup,
										parameterInfo.ParameterType,
										parameterInfo.Instance);
								}
								if (familyParameter != null && familyParameter.StorageType == StorageType.Double) {
									ParameterUtilsAc.Set(familyManager, familyParameter, parameterInfo.ApiValueDouble);
								}
								else {
									ParameterUtilsAc.SetValueString(familyManager, familyParameter, parameterInfo.Value);
								}
							}
						}
					}
					try {
						string formulaTxtToInsert = this.formulaTXT.Trim();
						familyManager.SetFormula(familyTypeParameter, formulaTxtToInsert);
						// calculationResult is read as a double even when the target parameter has
						// another storage type.
						calculationResult = familyManager.CurrentType.AsDouble(familyTypeParameter);
						string calcResultString = familyManager.CurrentType.AsValueString(familyTypeParameter);
					}
					catch (Autodesk.Revit.Exceptions.InvalidOperationException ex1) {
						ProgressUtilities.Hide();
						string errorMessage = String.Format(Localization.GetString("messageFormulaHasInvalidMembers"), formulaTXT, ex1.Message);
						MessageBox.Show(errorMessage, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButton.OK, MessageBoxImage.Warning);
						result = false;
					}
					catch (Exception exc2) {
						ProgressUtilities.Hide();
						string errorMessage = String.Format(Localization.GetString("messageFormulaHasInvalidMembers"), formulaTXT, exc2.Message);
						MessageBox.Show(errorMessage, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButton.OK, MessageBoxImage.Warning);
						result = false;
					}
					// All edits are rolled back and the copy is closed without saving; only the
					// computed value is kept.
					transaction.RollBack();
					docToOpen.Close(false);
				}
				else {
					result = false;
				}
			}
			catch {
				if (docToOpen != null) {
					try {
						if (transaction != null) {
							if (transaction.GetStatus() == TransactionStatus.Started) {
								transaction.RollBack();
							}
						}
					} catch {
					}
					docToOpen.Close(false);
				}
			}

			// Get file name.
			string destFileName2 = ApplicationData.GetFileName(Path.GetFileName(pathForTmpFamilyToOpen), ApplicationData.FileExistsAction.AddNumberToEnd);

			return result;
		}

		internal static Dictionary<Element, object> CalculateFormulaForElements(Document doc, string pathForTmpFamilyToOpen, ParameterInfo mainParameterForCheck, Formula formulaForCheck, Dictionary<Element, Dictionary<string, ParameterInfo>> elementAndFormulasDicrionary, bool writeLogger = true) {
			// Calculate all hided instances and update values in Revit
			Dictionary<Element, object> elementCalculatedValues = new Dictionary<Element, object>();
			Transaction transaction = null;
			SubTransaction subTransaction = null;
			Document docToOpen = null;
			try {
				string destFileName = ApplicationData.GetFileName(Path.GetFileName(pathForTmpFamilyToOpen), ApplicationData.FileExistsAction.AddNumberToEnd);
				InputOutputUtilities.CopyFile(pathForTmpFamilyToOpen, destFileName);
				if (File.Exists(destFileName)) {
					// Copy to document and check.
					docToOpen = doc.Application.OpenDocumentFile(destFileName);
					transaction = new Transaction(docToOpen);
					transaction.Start(ConfigAppDomain.GetComponentDisplayName());
					subTransaction = new SubTransaction(docToOpen);
					subTransaction.Start();
					try {
						if (MyUnit.IsValidUnitType(mainParameterForCheck.ParameterType)) {
							FormatOptions fop = docToOpen.GetUnits().GetFormatOptions(mainParameterForCheck.ParameterType);
							fop.SetUnitTypeId(mainParameterForCheck.DisplayUnitType);
						}
					} catch {
					}
					FamilyManager familyManager = docToOpen.FamilyManager;

					// Add parameter for type.
					FamilyParameter familyTypeParameter = ParameterUtilsAc.GetParameter(familyManager, mainParameterForCheck.Name);
					if (familyTypeParameter == null) {
						familyTypeParameter = ParameterUtilsAc.AddParameter(familyManager,
							mainParameterForCheck.Name,
							mainParameterForCheck.ParameterGroup,
							mainParameterForCheck.ParameterType,
							mainParameterForCheck.Instance);
					}

					// flagInstances stays true only when the formula has no parameters; the single
					// type result is then used for every element.
					bool flagInstances = true;
					bool sameInstanceInParam = true;
					// Preaparation.
					if (formulaForCheck.FormulaElements != null && formulaForCheck.FormulaElements.Count > 0) {
						foreach (object obj in formulaForCheck.FormulaElements) {
							if (obj != null && obj is ParameterInfo) {
								ParameterInfo parameterInfo = obj as ParameterInfo;
								if (parameterInfo != null) {
									// A type parameter cannot depend on instance parameters in a
									// family, so this is rejected before SetFormula is attempted.
									if (mainParameterForCheck != null && !mainParameterForCheck.Instance && parameterInfo.Instance) {
										sameInstanceInParam = false;
										ProgressUtilities.Hide();
										string errorMessage = String.Format(Localization.GetString("messageFormulaHasInvalidMembers"), formulaForCheck.formulaTXT, String.Format(Localization.GetString("messageInstanceInvalidForTypeFormula", "Instance parameter {0} can't be used in Type parameter formula."), parameterInfo.Name));
										MessageBox.Show(errorMessage, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButton.OK, MessageBoxImage.Warning);
										break;
									}
									flagInstances = false;
									FamilyParameter familyParameter = ParameterUtilsAc.GetParameter(familyManager, parameterInfo.Name);
									if (familyParameter == null) {
										familyParameter = ParameterUtilsAc.AddParameter(familyManager,
											parameterInfo.Name,
											parameterInfo.ParameterGroup,
											parameterInfo.ParameterType,
											parameterInfo.Instance);
									}
									// Each input is set to 1 first so SetFormula checks syntax and
									// units with non-empty values.
									if (familyParameter != null && (familyParameter.StorageType == StorageType.Double || familyParameter.StorageType == StorageType.Integer)) {
										familyManager.Set(familyParameter, 1);
									}
									else {
										familyManager.SetValueString(familyParameter, "1");
									}
								}
							}
						}
					}

					if (sameInstanceInParam) {
						//  CHECK if values were changed. Was the main parameter overriden by hidden null or 1 value.
						string formulaTxtToInsert = formulaForCheck.formulaTXT.Trim();
						bool flagSetFormulaIsOk = false;
						object typeFormulaCalculatedValue = null;
						// A parameter already driven by a formula is left as is, and no element
						// gets a value.
						if (!familyTypeParameter.IsDeterminedByFormula) {
							try {
								familyManager.SetFormula(familyTypeParameter, formulaTxtToInsert);
								try {
									typeFormulaCalculatedValue = familyManager.CurrentType.AsDouble(familyTypeParameter);
								} catch { }
								flagSetFormulaIsOk = true;
							}
							catch (Autodesk.Revit.Exceptions.InvalidOperationException ex1) {
								ProgressUtilities.Hide();
								string errorMessage = String.Format(Localization.GetString("messageFormulaHasInvalidMembers"), formulaForCheck.formulaTXT, ex1.Message);
								MessageBox.Show(errorMessage, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButton.OK, MessageBoxImage.Warning);
							}
							catch (Exception exc2) {
								ProgressUtilities.Hide();
								string errorMessage = String.Format(Localization.GetString("messageFormulaHasInvalidMembers"), formulaForCheck.formulaTXT, exc2.Message);
								MessageBox.Show(errorMessage, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButton.OK, MessageBoxImage.Warning);
							}
						}

						if (flagSetFormulaIsOk) {
							// The formula setup is committed inside the sub-transaction, so each
							// element's later rollback returns to this state and keeps the
							// formula.
							subTransaction.Commit();
							subTransaction.Start();
							//calculate all instances.
							foreach (KeyValuePair<Element, Dictionary<string, ParameterInfo>> kvp in elementAndFormulasDicrionary) {
								try {
									if (!flagInstances && kvp.Key != null && kvp.Value != null && kvp.Value.Count > 0) {
										// Get Values.
										foreach (object obj in formulaForCheck.FormulaElements) {
											if (obj != null && obj is ParameterInfo) {
												ParameterInfo parameterInfo = obj as ParameterInfo;
												if (parameterInfo != null) {
													FamilyParameter familyParameter = ParameterUtilsAc.GetParameter(familyManager, parameterInfo.Name);
													if (familyParameter == null) {
														familyParameter = ParameterUtilsAc.AddParameter(familyManager,
															parameterInfo.Name,
															parameterInfo.ParameterGroup,
															parameterInfo.ParameterType,
															parameterInfo.Instance);
													}
													if (familyParameter != null && (familyParameter.StorageType == StorageType.Double)) {
														// Assumes every element dictionary has an entry for
														// each formula parameter by name; a missing key
														// throws and the element is logged and rolled back.
														ParameterUtilsAc.Set(familyManager, familyParameter, kvp.Value[parameterInfo.Name].ApiValueDouble);
													}
													else if (familyParameter.StorageType == StorageType.Integer) {
														int intValue = 0;
														if (int.TryParse(kvp.Value[parameterInfo.Name].Value, out intValue)) {
															ParameterUtilsAc.Set(familyManager, familyParameter, intValue);
														}
													}
													else {
														ParameterUtilsAc.SetValueString(familyManager, familyParameter, kvp.Value[parameterInfo.Name].Value);
													}
												}
											}
										}

										// Changing the inputs makes the family recompute the
										// formula, so the target value read here is this element's
										// result.
										object typeParamCheck = familyManager.CurrentType.AsDouble(familyTypeParameter);
										string typeCheckStr = familyManager.CurrentType.AsValueString(familyTypeParameter);
										if (familyTypeParameter.StorageType == StorageType.Integer) {
											// Formatting value.
											typeParamCheck = familyManager.CurrentType.AsInteger(familyTypeParameter);
											typeCheckStr = familyManager.CurrentType.AsInteger(familyTypeParameter).ToString();
										}
										// Dictionary
										try {
											// Add throws on a repeated element; the first result
											// is kept.
											elementCalculatedValues.Add(kvp.Key, typeParamCheck);
										}
										catch {
										}
										// Committing and restarting separates elements, so a later
										// failure rolls back only that element's inputs.
										subTransaction.Commit();
										subTransaction.Start();
									}
									else if (flagInstances) {
										if (typeFormulaCalculatedValue != null) {
											// Dictionary
											try {
												elementCalculatedValues.Add(kvp.Key, typeFormulaCalculatedValue);
											}
											catch {
											}
										}
									}
								}
								catch {
									if (writeLogger) {
										Logger.WriteLine(String.Format(Localization.GetString("messageFormulaCouldNotBeCalculated"), formulaForCheck.formulaTXT, kvp.Key.Name, kvp.Key.Id));
									}
									// The failed element's partial inputs are discarded and a
									// fresh sub-transaction is started for the next element.
									subTransaction.RollBack();
									subTransaction.Start();
								}
							}
						}
					}
				}
			}
			catch (Exception ex) {
				if (writeLogger) {
					try {
						Logger.WriteLine(ex.Message);
					} catch {
					}
				}
			}
			// Cleanup runs whatever happened above: open transactions are rolled back and the copy
			// is closed without saving.
			try {
				if (subTransaction != null) {
					if (subTransaction.GetStatus() == TransactionStatus.Started) {
						subTransaction.RollBack();
					}
				}
			} catch {
			}
			try {
				if (transaction != null) {
					if (transaction.GetStatus() == TransactionStatus.Started) {
						transaction.RollBack();
					}
				}
			} catch {
			}
			try {
				if (docToOpen != null) {
					docToOpen.Close(false);
				}
			} catch {
			}

			// Get file name.
			string destFileName2 = ApplicationData.GetFileName(Path.GetFileName(pathForTmpFamilyToOpen), ApplicationData.FileExistsAction.AddNumberToEnd);

			// ChangedElements
			return elementCalculatedValues;
		}

		/// <summary>
		/// Checks if selected parameterInfo units are the same as units in formula elements.
		/// </summary>
		/// <param name="doc">Document.</param>
		/// <param name="pathForTmpFamilyToOpen">Path to tmp family, which will be opened for calculation of formulas.</param>
		/// <param name="mainParameterForCheck">Selected parameter for operation.</param>
		/// <returns>True if there are no mistakes in formulas with different units.</returns>
		internal bool CheckUnitsConsistensy(Document doc, string pathForTmpFamilyToOpen, ParameterInfo mainParameterForCheck) {
			bool result = true;
			Transaction transaction = null;
			Document docToOpen = null;
			try {
				string destFileName = ApplicationData.GetFileName(Path.GetFileName(pathForTmpFamilyToOpen), ApplicationData.FileExistsAction.AddNumberToEnd);
				if (InputOutputUtilities.CopyFile(pathForTmpFamilyToOpen, destFileName)) {
					// Copy to document and check.
					docToOpen = doc.Application.OpenDocumentFile(destFileName);
					transaction = new Transaction(docToOpen);
					transaction.Start(ConfigAppDomain.GetComponentDisplayName());
					FamilyManager familyManager = docToOpen.FamilyManager;

					// Add parameter.
					FamilyParameter familyParameter = familyManager.AddParameter(
						mainParameterForCheck.Name,
						mainParameterForCheck.ParameterGroup,
						mainParameterForCheck.ParameterType,
						mainParameterForCheck.Instance);

					// Preaparation.

					foreach (object obj in this.FormulaElements) {
						if (obj != null && obj is ParameterInfo) {
							ParameterInfo parameterInfo = obj as ParameterInfo;
							if (parameterInfo != null) {
								FamilyParameter param = ParameterUtilsAc.GetParameter(familyManager, parameterInfo.Name);
								if (param == null) {
									param = ParameterUtilsAc.AddParameter(familyManager,
										parameterInfo.Name,
										parameterInfo.ParameterGroup,
										parameterInfo.ParameterType,
										parameterInfo.Instance);
									// Only new double parameters get the value 1; existing ones
									// keep their family defaults.
									if (param.StorageType == StorageType.Double) {
										// Default double value.
										ParameterUtilsAc.Set(familyManager, param, 1);
									}
								}
							}
						}
					}
					try {
						familyManager.SetFormula(familyParameter, this.formulaTXT);
					}
					catch (Exception exc2) {
						ProgressUtilities.Hide();
						string errorMessage = String.Format(Localization.GetString("messageFormulaHasInvalidMembers"), formulaTXT, exc2.Message);
						MessageBox.Show(errorMessage, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButton.OK, MessageBoxImage.Warning);
						result = false;
					}
					transaction.RollBack();
					docToOpen.Close(false);
				}
			}
			catch {
				if (docToOpen != null) {
					try {
						if (transaction != null) {
							if (transaction.GetStatus() == TransactionStatus.Started) {
								transaction.RollBack();
							}
						}
					} catch {
					}
					docToOpen.Close(false);
				}
			}

			// Get file name.
			string destFileName2 = ApplicationData.GetFileName(Path.GetFileName(pathForTmpFamilyToOpen), ApplicationData.FileExistsAction.AddNumberToEnd);

			// If nothing was done. Should be the default result.
			return result;
		}

		internal void CalculateFormulaForElements(Document _doc, List<Element> elements, ParameterInfo mainParameter, string pathForFormulaCheckFamily, bool startTransaction = false) {
			// Calculate all hided instances and update values in Revit
			if (elements != null && elements.Count > 0) {
				Dictionary<Element, Dictionary<string, ParameterInfo>> elementAndFormulasDicrionary = new Dictionary<Element, Dictionary<string, ParameterInfo>>();
				List<string> mathChars = CommonForCalculateValue.GetMathChars();
				List<string> availableFunctionNames = CommonForCalculateValue.GetAvailableMathFunctionNamesByStorageType(mainParameter.StorageType);
				Transaction transactionLocalToNext = null;
				// Direct writes (a constant value or string results) share one transaction;
				// family-based results use a second one later.
				if (startTransaction && (this.SimpleDoubleFormula || mainParameter.StorageType == StorageType.String)) {
					// Is ok to assign new transaction to main dictionary
					transactionLocalToNext = new Transaction(_doc);
					transactionLocalToNext.Start(Localization.GetString("menuItemCalculateValue"));
				}
				foreach (Element el in elements) {
					if (el != null) {
						Parameter elParameter = ParameterInfo.GetParameter(el, mainParameter);
						if (elParameter == null)
							continue;
						// Stopping here returns without committing, so any transaction started
						// above is left open.
						if (ProgressUtilities.WasTerminatedByUser()) {
							return;
						}
						if (this.SimpleDoubleFormula) {
							try {
								ParameterUtilsAc.SetParameterValue(elParameter, this.SingleValueApi);
							}catch {
							}
						}
						else if (mainParameter.StorageType == StorageType.String) {
							string formula = GenerateTextFormula(mainParameter, el);
							if (!string.IsNullOrWhiteSpace(formula)) {
								JITCalculator jc = new JITCalculator();
								jc.ShowMessages = false;
								object result = null;
								if (jc.CompileFormula(formula, ref result)) {
									try {
										ParameterUtilsAc.SetParameterValue(elParameter, result as string);
									} catch { }
								}
							}
						}
						else {
							bool flagContinue = false;
							Dictionary<string, ParameterInfo> elDict = new Dictionary<string, ParameterInfo>();
							if (this.FormulaElements != null && this.FormulaElements.Count > 0) {
								for (int i = 0; i < this.FormulaElements.Count(); i++) {
									if (this.FormulaElements[i] is ParameterInfo) {
										ParameterInfo parameterInfo = this.FormulaElements[i] as ParameterInfo;
										Parameter parameter = ParameterInfo.GetParameter(el, parameterInfo);
										if (parameter != null && parameter.HasValue) {
											ParameterInfo pi = new ParameterInfo();
											// The string value is kept for every storage type; the
											// API double is added only for doubles, which the
											// family calculation reads.
											pi.Value = ParameterUtilsAc.GetParameterValueString(parameter, false);
											if (parameterInfo.StorageType == StorageType.Double) {
												// Get Double value (if numerical other types - error)
												pi.ApiValueDouble = parameter.AsDouble();
											}
											if (!elDict.ContainsKey(parameterInfo.Name)) {
												elDict.Add(parameterInfo.Name, pi);
											}
										}
										else {
											// Break and do not add to dictionary, because we have not all parameter values for current element.
											flagContinue = true;
											break;
										}
									}
									else {
										// Any non-parameter part that is not empty, a function
										// name, a math sign or a number means an unresolved name,
										// so the element is skipped.
										if (this.FormulaParts != null && this.FormulaParts.Count() > i) {
											double doubleResult = 0;
											// Check if not element name is math sign or function name or double number
											if (!string.IsNullOrWhiteSpace(this.FormulaParts[i]) &&
												!availableFunctionNames.Contains(this.FormulaParts[i].Trim().ToLower()) &&
												!mathChars.Contains(this.FormulaParts[i].Trim()) &&
												!DoubleUtilities.TryParse(this.FormulaParts[i].Trim(), out doubleResult)) {
												flagContinue = true;
												break;
											}
										}
									}
								}
							}
							if (flagContinue) {
								continue;
							}
							else {
								try {
									elementAndFormulasDicrionary.Add(el, elDict);
								} catch {
								}
							}
						}
					}
				}
				// String and constant results are committed before the temporary family is opened.
				if (transactionLocalToNext != null) {
					if (transactionLocalToNext.GetStatus() == TransactionStatus.Started) {
						transactionLocalToNext.Commit();
						transactionLocalToNext = null;
					}
				}
				if (elementAndFormulasDicrionary != null && elementAndFormulasDicrionary.Count > 0) {
					Dictionary<Element, object> calculatedElementParams = CalculateFormulaForElements(_doc, pathForFormulaCheckFamily, mainParameter, this, elementAndFormulasDicrionary, writeLogger: false);
					if (calculatedElementParams != null && calculatedElementParams.Count > 0) {
						if (startTransaction) {
							// Is ok to assign new transaction to main dictionary
							transactionLocalToNext = new Transaction(_doc);
							transactionLocalToNext.Start(Localization.GetString("menuItemCalculateValue"));
						}
						// Set results to parameters
						try {
							foreach (KeyValuePair<Element, object> kvp in calculatedElementParams) {
								if (kvp.Key != null && kvp.Value != null) {
									Parameter elParameter = ParameterInfo.GetParameter(kvp.Key, mainParameter);
									if (elParameter != null) {
										object oValue = kvp.Value;
										// The object returned by the family (double or int) is
										// written as is, without unit conversion, since the family
										// works in API units.
										ParameterUtilsAc.SetParameterValue(elParameter, oValue);
									}
								}
							}
						} catch {
						}
						if (transactionLocalToNext != null) {
							if (transactionLocalToNext.GetStatus() == TransactionStatus.Started) {
								transactionLocalToNext.Commit();
							}
						}
					}
				}
			}
		}

		#region Logic for more complex formulas.

		/// <summary>
		/// Function, which creates and returns a new Formula object.
		/// </summary>
		/// <param name="selectedParameter">ParameterInfo, which will own this Formula.</param>
		/// <param name="txtFormula">Already prepared formula with converted values (e.g. meters to feets).</param>
		/// <param name="parameters">Existing ParameterInfo, which will be used.</param>
		/// <returns>New Formula, prepared for calculation.</returns>
		internal static Formula CreateFormula(ParameterInfo selectedParameter, string txtFormula, Dictionary<string, ParameterInfo> parameters) {
			Formula resultFormula = new Formula();
			resultFormula.formulaTXT = (string)txtFormula.Clone();
			resultFormula.FormulaElements = new List<object>();
			List<string> mathChars = CommonForCalculateValue.GetMathChars();
			foreach (var p in parameters) {
				// The key is escaped and matched as a literal not joined to other word
				// characters. Each parameter is added at most once.
				Match match = Regex.Match(txtFormula, @"(?<!\w)" + Regex.Escape(p.Key) + @"(?!\w)");
				if (match != null && match.Success) {
					int index = match.Index;
					int length = match.Length;
					// Recheck match.
					if (RecheckFoundMatch(txtFormula, p.Key, match.Index, match.Length, mathChars)) {
						resultFormula.FormulaElements.Add(p.Value);
						resultFormula.ContainsParameters = true;
					}
					else {
						// Examples:
						// A + B + A + B
						// parameter = A
						// first match - index = 0 - incorrect; next incorrect
						// second match - index = 4 - incorrect; next correct - will add.
						// A + B + A + blabla
						// parameter = A
						// first match - index = 0 - incorrect; next incorrect
						// second match - index = 4 - incorrect; next incorrect
						// no more matches - nothing added. Will go to next parameter.
						bool flagFoundValidMatch = false;
						match = match.NextMatch();
						while (match != null && match.Success && !flagFoundValidMatch) {
							if (RecheckFoundMatch(txtFormula, p.Key, match.Index, match.Length, mathChars)) {
								resultFormula.FormulaElements.Add(p.Value);
								resultFormula.ContainsParameters = true;
								flagFoundValidMatch = true;
							}
							match = match.NextMatch();
						}
					}
				}
			}
			return resultFormula;
		}

		/// <summary>
		/// Returns true when the nearest non-space characters on the checked sides are separators,
		/// or when there are none. If the character before is a separator, the character after is
		/// not checked.
		/// </summary>
		internal static bool RecheckFoundMatch(string txtFormula, string parameter, int index, int length, List<string> specialCharactersAsSeparators) {
			bool result = true;
			// Recheck match.
			try {
				// Check symbol before finding result.
				if (index > 0) {
					// Start from index - 1 - symbol before match start.
					for (int i = index - 1; i >= 0; i--) {
						char c = txtFormula[i];
						if (!char.IsWhiteSpace(c)) {
							// If match not parameter, but math signs, returned value should be false.
							if (!specialCharactersAsSeparators.Any(x => x == c.ToString())) {
								return false;
							}
							else {
								// Match break found - it could be math sign (for example - "Param1 * 5 + Param" - whitespace, '*' and '+' found as word break symbols).
								return true;
							}
						}
					}
				}
				if ((txtFormula.Length > (index + length))) {
					// Check symbol after finding result.
					for (int i = (index + length); i < txtFormula.Length; i++) {
						char c = txtFormula[i];
						if (!char.IsWhiteSpace(c)) {
							// If match not parameter, but math signs, returned value should be false.
							if (!specialCharactersAsSeparators.Any(x => x == c.ToString())) {
								return false;
							}
							else {
								// Match break found - it could be math sign (for example - "Param1 * 5 + Param" - whitespace, '*' and '+' found as word break symbols).
								return true;
							}
						}
					}
				}
			}
			catch {
				return false;
			}
			// In case if first whitespace found.
			return result;
		}
		#endregion
	}
}
