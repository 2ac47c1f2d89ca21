/*
 * Places instances of a family symbol at points laid out along the straight location lines of the
 * host elements listed in the `_relatedElements1` table, which keeps each host element in its
 * "ElementObject" column. Both methods read spacing, extension and justification from a rule
 * parameter set and convert them to API units. They then ask `GetPointsOnLine_new` for the
 * placement points on each qualifying line. The vertical variant searches for a face near each
 * point, places face-based instances, processes them per category and registers a hanger rule per
 * host. The line variant shifts points sideways, places ceiling or hosted instances, rotates them,
 * sets their elevation and records each host/instance pair. A failure on one host element skips
 * the rest of that element and moves on to the next.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using BelveTra.Revit.Extentions.InsertElements.ByCategory;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Geometry;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using CreateElementUtils = BelveTra.ElementUtils.CreateElementUtils;

namespace BelveTra.Revit.Extentions.VB
{

	public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
	{
		
		/// <summary>
		/// Handles hosts whose location is a vertical straight line; every instance placed on one
		/// host shares a single GUID passed to the hangers manager.
		/// </summary>
		public void InsetElementsVerticalLineFace_new(UIApplication uiApp, 
			BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet oRuleParameterSet, 
			Autodesk.Revit.DB.FamilySymbol oFamilySymbol, 
			BelveTra.ElementExtentions.StorageClasses.InsertedElementData oElementSet, bool top, 
			bool rewriteParameters, 
			BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.RulesConfigurationItem rci)
		{
			// Plain integer category ids, compared with `Category.Id.IntegerValue` when choosing
			// how a placed instance is processed.
			int BuiltInCategory_OST_TelephoneDevices = -2008000;
			int BuiltInCategory_OST_DataDevices = -2008044;
			int BuiltInCategory_OST_FireAlarmDevices = -2008130;
			int BuiltInCategory_OST_SecurityDevices = -2008132;
			int BuiltInCategory_OST_NurseCallDevices = -2000151;
			
			// Wraps the same related-elements table and is handed to `ProceedFaceFamilyInstance`
			// for every placed instance.
			ParameterChanger PC_doc1 = new ParameterChanger(_relatedElements1, true);

			double dblSEExtension = oRuleParameterSet.GetValueDouble("SEExtension");
			string sLayoutRule = oRuleParameterSet.GetValueString("LayoutRule");
			string sLayoutRuleValue = oRuleParameterSet.GetValueString("LayoutRuleValue");
			string sJustification = oRuleParameterSet.GetValueString("Justification");
			double Rot = oRuleParameterSet.GetValueDouble("Rotation");


			// Layout rule and justification are stored as numeric strings; a non-numeric value
			// throws here, outside the per-element try, so the whole call fails before anything is
			// placed.
			BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule enLayoutRule = (BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule)Conversions.ToInteger(sLayoutRule);
			BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification enJustification = (BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification)Conversions.ToInteger(sJustification);

			double dblVal = 0;
			int intVal = 0;
			bool ByLayoutCount = false;
			// FixedDistance fills only the spacing and FixedNumber fills only the count. Any other
			// rule leaves both at zero with `ByLayoutCount` false.
			switch (enLayoutRule)
			{
				case BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.FixedDistance:
					dblVal = Conversions.ToDouble(sLayoutRuleValue);
					break;
				case BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.FixedNumber:
					intVal = Conversions.ToInteger(sLayoutRuleValue);
					ByLayoutCount = true;
					break;
			}

			// The same extension value is used for the start and the end of each line.
			double Whole_Length_DUT = dblSEExtension;
			double Whole_Length_DUT1 = dblSEExtension;
			double Whole_Length_API = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Whole_Length_DUT, uiApp.ActiveUIDocument.Document);
			double Whole_Length_API1 = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Whole_Length_DUT1, uiApp.ActiveUIDocument.Document);
			double LayoutDistance_API = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dblVal, uiApp.ActiveUIDocument.Document);

			double Rot_API = UnitsToApiConversionExtensionMethods.Document_Angle_DUT_ToApi(Rot, uiApp.ActiveUIDocument.Document);
			// The rule rotation changes sign before it turns the facing vector below.
			Rot_API *= -1;

			foreach (DataRow oRow in _relatedElements1.Rows)
			{
				try
				{


					Element oElement = (Element)oRow["ElementObject"];


					// Hosts from linked or other documents are skipped, as are hosts without a
					// location line.
					if (DocumentUtils.IsActiveUIDocument(uiApp, oElement.Document) == false)
						continue;

					if (oElement.Location == null)
						continue;

					Location loc = oElement.Location;
					if (!(loc is LocationCurve))
						continue;

					LocationCurve lcg = (LocationCurve)loc;
					Curve CurveG = lcg.Curve;

					if (!(CurveG is Line))
						continue;


					// `IsLineVertical` returns a TriState; only a definite True is handled here,
					// so Unknown is skipped too.
					if (LineUtils.IsLineVertical((Line)CurveG) != TriState.True)
						continue;

					if (CurveG is Line)
					{
						// MEP curves for which `IfToGetWHFromConnectors` is true are left out of
						// this placement.
						if (oElement is MEPCurve)
							if (BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules.IfToGetWHFromConnectors((MEPCurve)oElement))
								continue;
					}

					Line lineInsertion = (Line)CurveG;
					XYZ StartPoint = CurveUtils.GetEndPoint(lineInsertion, 0);
					XYZ EndPoint = CurveUtils.GetEndPoint(lineInsertion, 1);
					// Rebuilds the line so it always runs upward, which makes its start the lower
					// end regardless of how the element was drawn.
					if (StartPoint.Z > EndPoint.Z)
						lineInsertion = LineUtils.NewLineBound(EndPoint, StartPoint);

					// Per-element copies are passed to the point calculation; the last three
					// arguments are passed by ref and their results are not read afterwards.
					double startExtension = Whole_Length_API;
					double endExtension = Whole_Length_API1;
					bool ByLayoutCount1 = ByLayoutCount;
					int intVal1 = intVal;
					double LayoutDistance_API1 = LayoutDistance_API;
					BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification enumJustification = enJustification;
					double junkt = 0;
					double junkt2 = 0;
					BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption junk = BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption.Undefined;

					List<XYZ> PLclean = GetPointsOnLine_new(lineInsertion, startExtension, endExtension, ByLayoutCount1, intVal1, LayoutDistance_API1, enumJustification, ref junkt, ref junkt2, ref junk);
					// A null point list means nothing can be laid out on this host, so it is
					// skipped.
					if (PLclean == null)
						continue;

					string sHangerGUID = Guid.NewGuid().ToString();

					{
						foreach (XYZ lp0 in PLclean)
						{
							
							Face hostSolidFace = null;
							
							//Find suitable Face
							XYZ PlacementPoint = null;
							// The unit +Y vector is turned about Z by the signed rule rotation to
							// give the direction used for the face search.
							XYZ facingOrientation = new XYZ(0, 1, 0).Normalize();

							
							XYZ normal1 = VectorUtils.RotateVectorAroundZ(facingOrientation, Rot_API);
							// Fills `PlacementPoint` and `hostSolidFace` by ref for this layout
							// point.
							GetInsertionData(uiApp, oElement, lp0, normal1, ref PlacementPoint, ref hostSolidFace);

							
							// A zero vector is passed as the reference direction to the face
							// placement.
							XYZ referenceDirection = new XYZ(0.0,0.0,0.0);
							
							FamilyInstance oInstance = InsetElementFace(uiApp, PlacementPoint, referenceDirection, hostSolidFace, oFamilySymbol);
							try
							{
								// Regeneration runs twice, and failures of either pass are ignored
								// so placement continues.
								uiApp.ActiveUIDocument.Document.Regenerate();
							}
							catch (Exception)
							{
							}

							try
							{
								uiApp.ActiveUIDocument.Document.Regenerate();
							}
							catch (Exception)
							{
							}

							// The else pairs with the category test. When no host face was found,
							// neither processing overload runs, but the hanger rule below is still
							// added.
							if (hostSolidFace != null)
								if (oElement.Category.Id.IntegerValue == BuiltInCategory_OST_TelephoneDevices ||
									oElement.Category.Id.IntegerValue == BuiltInCategory_OST_DataDevices ||
									oElement.Category.Id.IntegerValue == BuiltInCategory_OST_FireAlarmDevices ||
									oElement.Category.Id.IntegerValue == BuiltInCategory_OST_SecurityDevices ||
									oElement.Category.Id.IntegerValue == BuiltInCategory_OST_NurseCallDevices
									)
									this.ProceedFaceFamilyInstance(uiApp, oElement, oInstance, oElementSet, PC_doc1, true);
							else
							{
								this.ProceedFaceFamilyInstance(uiApp, ref oElement, ref oInstance, ref PC_doc1, oElementSet, true, rewriteParameters);
							}

							
							// Assigns to the shared configuration item on every point, so it
							// carries this call's parameter set afterward.
							rci.RuleParameters = oRuleParameterSet;
							
							// The per-host GUID groups all instances made from this host under one
							// rule entry.
							BelveTra.Revit.Extentions.MEP.Common.HangersManager.AddRule(oInstance, oElement, rci, sHangerGUID);
							
						}
					}

				}
				catch (Exception)
				{
					// Instances already placed for this host stay in the model; only its remaining
					// points are abandoned.
					continue;
				}
			}

		}

		/// <summary>
		/// Handles hosts with non-vertical straight location lines. It places instances at points
		/// shifted sideways by the rule offset and records each new instance against its host.
		/// </summary>
		private void InsetElementsLine_new(UIApplication uiApp, BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet oRuleParameterSet, Autodesk.Revit.DB.FamilySymbol oFamilySymbol, BelveTra.ElementExtentions.StorageClasses.InsertedElementData oElementSet)
		{
			Document doc_1 = uiApp.ActiveUIDocument.Document;
			ParameterChanger PC_doc1 = new ParameterChanger(_relatedElements1, true);
			
			double dblOffset = oRuleParameterSet.GetValueDouble("Offset");
			double dblElevation = oRuleParameterSet.GetValueDouble("Elevation");
			// The layout direction arrives as a double and is rounded to the enum value below.
			// `Math.Round` rounds half to even, so 2.5 becomes 2; the checked conversion throws on
			// out-of-range values.
			double enLayoutDirection = oRuleParameterSet.GetValueDouble("LayoutDirection");
			double dblSEExtension = oRuleParameterSet.GetValueDouble("SEExtension");
			string sLayoutRule = oRuleParameterSet.GetValueString("LayoutRule");
			string sLayoutRuleValue = oRuleParameterSet.GetValueString("LayoutRuleValue");
			string sJustification = oRuleParameterSet.GetValueString("Justification");
			BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule enLayoutRule = (BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule)Conversions.ToInteger(sLayoutRule);
			BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification enJustification = (BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification)Conversions.ToInteger(sJustification);
			BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection enLayoutDirection1 = checked((BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection)(int)Math.Round(enLayoutDirection));

			double dblVal = 0;
			int intVal = 0;
			bool ByLayoutCount = false;
			switch (enLayoutRule)
			{
				case BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.FixedDistance:
					dblVal = Conversions.ToDouble(sLayoutRuleValue);
					break;
				case BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutRule.FixedNumber:
					intVal = Conversions.ToInteger(sLayoutRuleValue);
					ByLayoutCount = true;
					break;
			}

			double Whole_Length_DUT = dblSEExtension;
			double Whole_Length_DUT1 = dblSEExtension;
			double Whole_Length_API = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Whole_Length_DUT, uiApp.ActiveUIDocument.Document);
			double Whole_Length_API1 = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Whole_Length_DUT1, uiApp.ActiveUIDocument.Document);
			double LayoutDistance_API = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dblVal, uiApp.ActiveUIDocument.Document);
			double Elevation_API = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dblElevation, uiApp.ActiveUIDocument.Document);
			double Offset_API = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(dblOffset, uiApp.ActiveUIDocument.Document);

			
			 

			
			foreach (DataRow oRow in _relatedElements1.Rows)
			{
				try
				{
					Element oElement = (Element)oRow["ElementObject"];

					ElementInfo oElementInfoComplete = new ElementInfo(oElement, true, null, null);
					// Resolves `LevelObject`, whose elevation is subtracted when the instance
					// elevation is set later.
					oElementInfoComplete.SetLevelObjectByName();

					//Elevation of the system
					Level oLevel = oElementInfoComplete.LevelObject;
					// Tries the instance elevation parameter first and the start offset second; if
					// both are null, `levelPlus` stays 0.
					object elevationValue = ParameterUtilsAc.GetParameterValue(oElement, BuiltInParameter.INSTANCE_ELEVATION_PARAM);
					if (elevationValue == null)
						elevationValue = ParameterUtilsAc.GetParameterValue(oElement, BuiltInParameter.RBS_START_OFFSET_PARAM);
					double levelPlus = 0;
					if (elevationValue != null)
						levelPlus = Conversions.ToDouble(elevationValue);

					//check if element is in model && element has location
					if (DocumentUtils.IsActiveUIDocument(uiApp, oElement.Document) == false)
						continue;

					if (oElement.Location == null)
						continue;

					Location loc = oElement.Location;
					if (!(loc is LocationCurve))
						continue;

					LocationCurve lcg = (LocationCurve)loc;
					Curve CurveG = lcg.Curve;

					if (!(CurveG is Line))
						continue;

					// Only lines reported definitely not vertical pass; vertical and Unknown lines
					// are handled elsewhere or skipped.
					if (LineUtils.IsLineVertical((Line)CurveG) != TriState.False)
						continue;

					//Base XYZ vectors to use for calculation of offset and such
					XYZ vecCurveOZ = VectorUtils.GetVectorOfCurveByXY(CurveG);
					// Horizontal perpendicular to the line, from its XY direction crossed with +Z.
					// For a line along (1,0,0), the result is (0,-1,0), so a positive offset moves
					// points toward -Y.
					XYZ vecPipeCurveNorm = (vecCurveOZ.CrossProduct(new XYZ(0, 0, 1))).Normalize();



					Curve curvePipeOrigin = CurveG;
					double startExtension = Whole_Length_API;
					double endExtension = Whole_Length_API1;
					bool ByLayoutCount1 = ByLayoutCount;
					int intVal1 = intVal;
					double LayoutDistance_API1 = LayoutDistance_API;
					BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification enumJustification = enJustification;
					double junkt = 0;
					double junkt2 = 0;
					BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption junk = BelveTra.Revit.Extentions.InsertElements.InsertElements.SEExtensionOption.Undefined;

					List<XYZ> PLclean = GetPointsOnLine_new(curvePipeOrigin, startExtension, endExtension, ByLayoutCount1, intVal1, LayoutDistance_API1, enumJustification, ref junkt, ref junkt2, ref junk);
					if (PLclean == null)
						continue;


					{
						foreach (XYZ lp0 in PLclean)
						{
							XYZ lp1 = default;
							// With `Offset_API` = 0.5 and a point (2,0,3) on an X-direction line,
							// the placement point becomes (2,-0.5,3).
							lp1 = lp0 + vecPipeCurveNorm * Offset_API;

							FamilyInstance oNewInstance1 = null;

							FamilyHostingBehavior hostingBehavior = HostUtils.GetFamilyHostingBehavior(oFamilySymbol);
							// Face- or ceiling-hosted families go through the ceiling placement.
							// Other families are created at the point with the line element as
							// host.
							if (hostingBehavior == FamilyHostingBehavior.Face || hostingBehavior == FamilyHostingBehavior.Ceiling)
								InsetElementCeiling(uiApp, oFamilySymbol, lp1, ref oNewInstance1);
							else
							{
								oNewInstance1 = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, lp1, oFamilySymbol, oElement, StructuralType.NonStructural);
							}
				

							// Regenerates so the new instance has valid geometry before it is
							// rotated and its parameters are set.
							DocumentRefreshUtils.RegenerateDocument(uiApp);

							if (oNewInstance1 != null)
							{
								
								{
									// Aligns the new instance with its host element.
									base.RotateFamilyInstance(oElement, oNewInstance1, false);
								}

								try
								{
									// Elevation above level = point Z − level elevation + rule
									// elevation; Z = 12, level 10 and rule 1 give 3. A missing
									// level or parameter throws here and is ignored.
									ParameterUtilsAc.SetParameterValue(oNewInstance1, BuiltInParameter.INSTANCE_ELEVATION_PARAM, lp1.Z - oLevel.Elevation + Elevation_API);
								}
								catch (Exception)
								{
								}

								// Only instances that were actually created reach this point and
								// are stored with their host in the element set.
								DocumentRefreshUtils.RegenerateDocument(uiApp);

								//insert data 

								oElementSet.AddItem(oElement, oNewInstance1);
							}
						}
					}

				}
				catch (Exception)
				{
					continue;
				}
			}

		}

	}


}
