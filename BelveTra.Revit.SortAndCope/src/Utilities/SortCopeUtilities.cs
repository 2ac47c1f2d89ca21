/*
 * Extension helpers that read and write a framing instance's start (END0) and end (END1) extension
 * parameters, plus a setter by parameter name. The setters store the negated value, so callers
 * pass a positive trim distance.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElementUtils = BelveTra.ElementUtils;

namespace BelveTra.Revit.SortAndCope.Utilities {
	public static class SortCopeUtilities {

		/// <summary>
		/// Writes -h to the parameter named in pi on pi.Element.
		/// </summary>
		public static void SetValue(Classes.ParameterInfo pi, double h) {
			ElementUtils.ParameterUtilsAc.SetParameterValue(pi.Element, pi.ParameterName, -h);
		}

		/// <summary>
		/// A pinned instance is unpinned for the edit and pinned again afterwards. If unpinning
		/// throws, pinned stays false and the re-pin is skipped. Only a writable double parameter
		/// is set: delta1 = 0.3 stores -0.3.
		/// </summary>
		public static void SetStartExtension(this FamilyInstance oFamilyInstance, double delta1) {
			try {
				var pinned = false;
				if (oFamilyInstance.Pinned) {
					try {
						oFamilyInstance.Pinned = false;
						pinned = true;
					}
					catch { }
				}

				var paramStart = ElementUtils.ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION);
				if (paramStart != null) {
					if (paramStart.StorageType == StorageType.Double && paramStart.IsReadOnly == false) {
						paramStart.Set(-delta1);
					}
				}

				if (pinned) {
					oFamilyInstance.Pinned = true;
				}
			}
			catch { }
		}

		/// <summary>
		/// Mirrors SetStartExtension for STRUCTURAL_BEAM_END1_EXTENSION.
		/// </summary>
		public static void SetEndExtension(this FamilyInstance oFamilyInstance, double delta1) {
			try {
				var pinned = false;
				if (oFamilyInstance.Pinned) {
					try {
						oFamilyInstance.Pinned = false;
						pinned = true;
					}
					catch { }
				}

				var ParamEnd = ElementUtils.ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION);
				if (ParamEnd != null) {
					if (ParamEnd.StorageType == StorageType.Double && ParamEnd.IsReadOnly == false) {
						ParamEnd.Set(-delta1);
					}
				}

				if (pinned) {
					oFamilyInstance.Pinned = true;
				}
			}
			catch { }
		}

		/// <summary>
		/// Fills the ref outputs only when the start extension exists and is a double; otherwise
		/// the caller's values stay unchanged. The raw stored number is returned, so
		/// SetStartExtension(0.3) reads back as -0.3.
		/// </summary>
		public static void GetStartExtension(FamilyInstance oFamilyInstance, ref string parameterName, ref double parameterValue) {
			try {
				var paramStart = ElementUtils.ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION);
				if (paramStart != null) {
					if (paramStart.StorageType == StorageType.Double) {
						parameterName = paramStart.Definition.Name;
						parameterValue = paramStart.AsDouble();
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Same as GetStartExtension, for the end extension parameter.
		/// </summary>
		public static void GetEndExtension(FamilyInstance oFamilyInstance, ref string parameterName, ref double parameterValue) {
			try {
				var ParamEnd = ElementUtils.ParameterUtilsAc.GetParameter(oFamilyInstance, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION);
				if (ParamEnd != null) {
					if (ParamEnd.StorageType == StorageType.Double) {
						parameterName = ParamEnd.Definition.Name;
						parameterValue = ParamEnd.AsDouble();
					}
				}
			}
			catch {
			}
		}
	}
}
