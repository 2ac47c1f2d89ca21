/*
 * Entry point for the coping commands. Start passes StartWithProtection to the licensing launcher,
 * and StartWithProtection hands this instance and an empty argument array to an external execution
 * service. StartProtected sets the language and number format, checks the licence, initialises the
 * application domain, then runs the external command chosen by the action field and stores its
 * return value in Result. The static helpers classify framing elements and compute end offsets
 * from the angle between two members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Sp.Agent;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.SortAndCope.Core {
    public class Core {

		/// <summary>
		/// Static, so it is shared by all instances; StartProtected overwrites it with the
		/// component's display name only after the licence check passes.
		/// </summary>
		static public string FormProgressTitle;

		public Autodesk.Revit.UI.Result Result;
		public string message;
		public Autodesk.Revit.UI.UIApplication uiApp;
		public ElementSet elements;
		/// <summary>
		/// Command key matched by the switch in StartProtected; a value that matches no case runs
		/// nothing and leaves Result as Succeeded.
		/// </summary>
		public string action;
		public string actionParam;

		public void Start() {
			BelveTra.Revit.Extentions.Licencing.LicencingManager.LaunchProtectedTool(StartWithProtection);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void StartWithProtection() {
			object[] arrayobject = new object[] {
			};

			Slps.Engine.Execution.Internal.ExecutionServices.ExecuteMethod(this, "DEC5ADC7293742719125EFDABD8057C6", "8B5EAF9FE4D0E4342E264CDA44BC9AE5", arrayobject, null, null);
		}

		public void StartProtected() {
			//CORE
			Ac.Mui.Utils.Culture.ResetCurrentCultureToOriginal();
			Ac.Mui.Localization.Language = BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetDesiredLanguage("en");
			Ac.Mui.Utils.Culture.SetEnglishDecimalNumberFormat();

			// When the licence check fails the method ends here: no command runs, and neither
			// FormProgressTitle nor Result is updated.
			if (BelveTra.Revit.Extentions.Nlm.Nl.CheckLicence(CurrentPackage.Package, CurrentPackage.InstalledPackage, CurrentComponent.Component, CurrentComponentId.Id) == false) {
				return;
			}

			Ac.Mui.Localization.DebugMode = false;
			FormProgressTitle = CurrentComponent.Component.DisplayName;

			BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.InitAppDomain(Ac.Mui.Localization.Language,
				BelveTra.Revit.SortAndCope.Properties.Resources.ApplicationData_ProductD47, BelveTra.Revit.SortAndCope.Properties.Resources.ApplicationData_SubProductD47,
				SortAndCope.Commands.EHelpWeb.GetHelpURL());


			Result = Autodesk.Revit.UI.Result.Succeeded;
			BelveTra.Revit.Extentions.Nlm.Nl.ResetTimer(CurrentPackage.Package);
			switch (action) {
				case "CopingAlong":
					Result = SortAndCope.ExternalCommands.ExternalCommandCopingAlong.CopingAlong(uiApp, false);
					break;
				// CopingAlong1 and CopingAlong2 call the same command and differ only in the first
				// flag (false vs true) and the localized title key.
				case "CopingAlong1":
					Result = SortAndCope.ExternalCommands.ExternalCommandCopingAlong2.CopingAlong2(false, uiApp, false, Ac.Mui.Localization.GetString("commandCopeAlong2"));
					break;
				case "CopingAlong2":
					Result = SortAndCope.ExternalCommands.ExternalCommandCopingAlong2.CopingAlong2(true, uiApp, false, Ac.Mui.Localization.GetString("commandCopeAlong3"));
					break;
				case "CopingBetween":
					Result = SortAndCope.ExternalCommands.ExternalCommandCopingBetween.CopingBetween(uiApp, false);
					break;
				case "CopingSelected":
					Result = SortAndCope.ExternalCommands.ExternalCommandCopingSelected.CopingSelected(uiApp, false);
					break;
				case "Cope":
					Result = SortAndCope.ExternalCommands.ExternalCommandCope.CopeSelected(uiApp);
					break;
				case "ChangeCopingDistance":
					var inputElements = new Dictionary<string, object>();
					var ec1 = new SortAndCope.ExternalCommands.ExternalCommandChangeCopingDistance();
					Result = ec1.ChangeCopingDistance(inputElements, uiApp);
					break;
				case "RemoveCopings":
					Result = SortAndCope.ExternalCommands.ExternalCommandRemoveCopings.RemoveCopings(uiApp);
					break;
				case "CopingTruss":
					var ect2 = new SortAndCope.ExternalCommands.ExternalCommandCopingTruss(uiApp);
					Result = ect2.CopingAlong();
					break;
				case "CopingColumns":
					var ecc3 = new SortAndCope.ExternalCommands.ExternalCommandCopingColumns(uiApp);
					Result = ecc3.MakeCoping();
					break;
				// Coping2Columns keeps the instance's default CutType, while CopingColumns2Beams
				// sets CutType to Column before the same MakeCoping2Columns(false) call.
				case "Coping2Columns":
					var ecc4 = new SortAndCope.ExternalCommands.ExternalCommandCopingColumns(uiApp);
					Result = ecc4.MakeCoping2Columns(false);
					break;
				case "CopingColumns2Beams":
					var ecc = new SortAndCope.ExternalCommands.ExternalCommandCopingColumns(uiApp);
					ecc.CutType = SortAndCope.ExternalCommands.ExternalCommandCopingColumns.CutTypeEnum.Column;
					Result = ecc.MakeCoping2Columns(false);
					break;
			}
		}

		/// <summary>
		/// True only when the element has a category and that category is Structural Columns; a
		/// null category gives false, and the structural type is not looked at.
		/// </summary>
		public static bool isStructuralColumn(FamilyInstance column) {
			if (column.Category == null) {
				return false;
			}

			if (column.Category.Id.IntegerValue != (int)BuiltInCategory.OST_StructuralColumns) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Requires a curve-based location, the Structural Framing category, and a structural type
		/// of Beam, Brace or Column; point-located elements and a null category give false.
		/// </summary>
		public static bool isBeam(FamilyInstance beam) {
			Location loc = beam.Location;
			if (loc == null) {
				return false;
			}

			if ((loc as LocationCurve) == null) {
				return false;
			}

			if (beam.Category == null) {
				return false;
			}

			if (beam.Category.Id.IntegerValue != (int)BuiltInCategory.OST_StructuralFraming) {
				return false;
			}

			var typ = beam.StructuralType;
			if (typ == StructuralType.Beam||typ== StructuralType.Brace|| typ == StructuralType.Column) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// b and h are the values from GetBeamBTransformed and GetBeamHTransformed for oBeam, and
		/// they widen the offset for skewed and sloped members.
		/// </summary>
		public static double CalculateDelta(Line mainLine, Line line, double deltaMain, Element oBeam) {
			var b = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(oBeam);
			var h = BelveTra.ElementUtils.BeamUtils.GetBeamHTransformed(oBeam);
			var delta1 = 0.0;
			var angle = BelveTra.Geometry.AngleUtils.CurveAngle(mainLine, line);
			if (Math.Abs(angle - Math.PI / 2) > 0.001) {
				if (angle > Math.PI / 2) {
					angle = Math.PI - angle;
				}

				var tang = Math.Tan(angle);
				if (BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(1.57079633, angle) ||
					BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(-1.57079633, angle) ||
					BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(4.71238899, angle) ||
					BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(-4.71238899, angle)) {
					tang = 1;
				}

				// Used only when the angle is more than 0.001 rad off a right angle, after an
				// obtuse angle has been folded to its acute supplement. Example: angle π/4,
				// deltaMain 0.5, b 1 gives 0.5/0.7071 + 0.5/1 ≈ 1.207. At a right angle the offset
				// stays deltaMain.
				delta1 = deltaMain / Math.Sin(angle) + b / 2 / Tangent(angle);
			}
			else {
				delta1 = deltaMain;
			}

			// A sloped line adds h·tan(slope), with upward and downward slopes treated alike. For
			// example, h = 1 and a slope of π/6 turn 1.207 into about 1.784; slopes of 0.001 rad
			// or less add nothing.
			var angleH = Math.Abs(BelveTra.Geometry.AngleUtils.GetAngleWithHorizontalPlain(line));
			if (angleH > 0.001) {
				delta1 = delta1 + h * Tangent(angleH);
			}

			return delta1;
		}

		/// <summary>
		/// Returns Math.Tan, except that an angle equal by IsDoublesEqual to ±1.57079633 or
		/// ±4.71238899 (π/2 and 3π/2) returns 1 instead of a huge value.
		/// </summary>
		public static double Tangent(double angleRadians) {
			var tang = Math.Tan(angleRadians);
			if (BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(1.57079633, angleRadians) ||
				BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(-1.57079633, angleRadians) ||
				BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(4.71238899, angleRadians) ||
				BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(-4.71238899, angleRadians)) {
				tang = 1;
			}

			return tang;
		}
	}

}
