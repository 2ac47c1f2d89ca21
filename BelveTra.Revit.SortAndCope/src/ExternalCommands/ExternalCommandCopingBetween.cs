/*
 * Copes the framing beams that run between two selected main beams. CopingBetween reads the
 * selection, asks for a coping distance, keeps it in the registry and calls MakeCoping inside one
 * transaction. MakeCoping finds structural framing whose line meets both main beams and, for each
 * such beam, either sets end extensions plus Revit coping to both main beams or adds solid cuts.
 * MakeCoping reads the document from the static _uiApp, so CopingBetween must have set it first.
 * MakeCopingEPP does the same work but takes the document from the first main beam, so it does not
 * depend on _uiApp.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.SortAndCope.Core;
using BelveTra.Revit.SortAndCope.Forms;
using BelveTra.Revit.SortAndCope.Properties;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.ElementUtils.CutUtils;
using System.Windows.Forms;

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
	/// <summary>
	/// External command to connect beams via intersection and perform coping operation.
	/// 
	/// Supports both extension-based coping (with coping distance) and cut-based coping.
	/// </summary>
	public class ExternalCommandCopingBetween
	{
		/// <summary>
		/// Static Revit UI application reference for coping operations.
		/// </summary>
		public static UIApplication _uiApp;

		/// <summary>
		/// Executes coping operation between selected beams.
		/// 
		/// Requires exactly two beams to be selected. Applies either extension-based
		/// coping with user-specified distance or cut-based coping without extensions.
		/// </summary>
		/// <param name="uiApp">Revit UI application interface.</param>
		/// <param name="UseCut">True to use cut-based coping instead of extensions.</param>
		/// <returns>Operation result.</returns>
		public static Result CopingBetween(UIApplication uiApp, bool UseCut = false)
		{
			// Every path out of this method returns Succeeded, including cancel, a wrong selection
			// and a caught exception.
			Result res = Result.Succeeded;
			if (uiApp != null)
			{
				// The transaction is created here but started only after both selection checks
				// pass, so an early return leaves nothing open.
				Autodesk.Revit.DB.Transaction oTransaction = new Autodesk.Revit.DB.Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("commandCopingBetween"));
				try
				{
					UseCut = false;

					_uiApp = uiApp;
					System.Collections.Generic.Dictionary<string, object> dParams = new System.Collections.Generic.Dictionary<string, object>();
					List<FamilyInstance> lSelectedBeams = new List<FamilyInstance>();
					// Any selected element that is not a FamilyInstance is dropped, so three
					// selected elements where only two are family instances still pass the count
					// check below.
					List<Element> oSelected = ElementUtils.SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
					foreach (Element e in oSelected)
					{
						if (e is FamilyInstance)
						{
							lSelectedBeams.Add((FamilyInstance)e);
						}
					}
					// The two beams are used in selection order as main beam 1 and main beam 2.
					if (lSelectedBeams.Count == 2)
					{
						// Both instances must be in the structural framing category; a single
						// mismatch falls to the same message as a wrong count.
						if (lSelectedBeams[0].Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming & lSelectedBeams[1].Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
						{
							try
							{
								// A failed start is ignored; the later commit and rollback both
								// check for Started status, so they do nothing in that case.
								oTransaction.Start();
							}
							catch { }

							if (!UseCut)
							{
								// The last saved distance, or "0" if none is stored, is converted
								// with Document_Length_DUT_FromApi before the form shows it.
								dParams["CopingDistanceTo"] = Convert.ToDouble(RegistryConfig.LoadLastValue(BelveTra.Revit.SortAndCope.Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")).Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document);
								// The form receives dParams by ref, and the edited values are read
								// back from its m_params afterwards.
								GetCopingDistanceForm olForm = new GetCopingDistanceForm(uiApp.ActiveUIDocument.Document, ref dParams);
								olForm.ShowDialog();
								dParams = olForm.m_params;

								// The transaction is already started at this point, so cancelling
								// rolls it back and leaves the model unchanged.
								if (olForm.DialogResult != DialogResult.OK)
								{
									if (oTransaction != null && oTransaction.GetStatus() == TransactionStatus.Started)
									{
										oTransaction.RollBack();
									}
									return res;
								}
								olForm = null;

								// The form value is converted back with Document_Length_DUT_ToApi
								// and saved in that converted form, which is why the load above
								// converts it again.
								dParams["CopingDistanceTo"] = Convert.ToDouble(dParams["CopingDistanceTo"]).Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
								RegistryConfig.SaveLastValue(BelveTra.Revit.SortAndCope.Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", Convert.ToString(dParams["CopingDistanceTo"]));

								// The distance passed on here is the converted value stored in
								// dParams, not the value typed into the form.
								MakeCoping(lSelectedBeams[0], lSelectedBeams[1], (double)dParams["CopingDistanceTo"]);
							}
							else  // Use Cut
							{
								MakeCoping(lSelectedBeams[0], lSelectedBeams[1], 0, UseCut);
							}
							try
							{
								// Commit runs only when the start succeeded; a failed commit is
								// swallowed.
								if (oTransaction != null && oTransaction.GetStatus() == TransactionStatus.Started)
								{
									oTransaction.Commit();
								}
							}
							catch { }
						}
						else
						{
							// The same message key is shown for a non-framing selection and for a
							// wrong count.
							UtilitiesSortCope.ShowMessage("message010", SortAndCope.Core.Core.FormProgressTitle);
							return Result.Succeeded;
						}
					}
					else
					{
						UtilitiesSortCope.ShowMessage("message010", SortAndCope.Core.Core.FormProgressTitle);
						return Result.Succeeded;
					}
				}
				catch { if (oTransaction != null && oTransaction.GetStatus() == TransactionStatus.Started) { oTransaction.RollBack(); } }
			}
			return Result.Succeeded;
		}

		/// <summary>
		/// Applies coping operation between two beams with optional intersection elements.
		/// 
		/// For extension-based coping: creates extensions proportional to geometry and coping distance.
		/// For cut-based coping: performs geometric cuts at beam intersections.
		/// </summary>
		/// <param name="oMainBeam1">First main beam in coping operation.</param>
		/// <param name="oMainBeam2">Second main beam in coping operation.</param>
		/// <param name="copingDistance">Distance between beam edge and coping cut.</param>
		/// <param name="useCut">True for cut-based coping instead of extensions.</param>
		public static void MakeCoping(FamilyInstance oMainBeam1, FamilyInstance oMainBeam2, double copingDistance, bool useCut = false)
		{
			// If either instance fails isBeam, nothing in the model is changed.
			if (!SortAndCope.Core.Core.isBeam(oMainBeam1))
			{
				return;
			}
			if (!SortAndCope.Core.Core.isBeam(oMainBeam2))
			{
				return;
			}

			// The end points are set only when the location curve is a Line; for any other curve
			// they stay null.
			LocationCurve oLC1 = (oMainBeam1.Location) as LocationCurve;
			Line oLine1 = null;
			XYZ ptStart1 = null;
			XYZ ptEnd1 = null;

			if (oLC1.Curve is Line)
			{
				oLine1 = oLC1.Curve as Line;
				ptStart1 = oLine1.GetEndPoint(0);
				ptEnd1 = oLine1.GetEndPoint(1);
			}

			LocationCurve oLC2 = (oMainBeam2.Location) as LocationCurve;
			Line oLine2 = null;
			XYZ ptStart2 = null;
			XYZ ptEnd2 = null;
			if (oLC2.Curve is Line)
			{
				oLine2 = oLC2.Curve as Line;
				ptStart2 = oLine2.GetEndPoint(0);
				ptEnd2 = oLine2.GetEndPoint(1);
			}

			// The collector uses the document from _uiApp, so CopingBetween must have run before
			// this method is called.
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
			BoundingBoxXYZ bbox1 = (oMainBeam1).get_BoundingBox(null);

			Outline outline1 = null;
			BoundingBoxXYZ bbox2 = (oMainBeam2).get_BoundingBox(null);
			Outline outline2 = null;


			// Candidates must have bounding boxes that intersect both main beams' boxes, with zero
			// tolerance. Without a box for the first beam, every structural framing instance in
			// the document is checked instead.
			if (bbox1 != null)
			{
				outline1 = new Outline(bbox1.Min, bbox1.Max);
				BoundingBoxIntersectsFilter bbfilter = new BoundingBoxIntersectsFilter(outline1, 0.0);
				outline2 = new Outline(bbox2.Min, bbox2.Max);
				BoundingBoxIntersectsFilter bbfilter2 = new BoundingBoxIntersectsFilter(outline2, 0.0);
				LogicalAndFilter lfilter = new LogicalAndFilter(bbfilter, bbfilter2);
				filteredElementCollector = filteredElementCollector.WherePasses(lfilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
			}
			else
			{
				filteredElementCollector = filteredElementCollector.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
			}

			IList<Element> elements = filteredElementCollector.ToElements();

			// Every candidate is cast to FamilyInstance and must also pass isBeam before any
			// geometry is tested.
			foreach (FamilyInstance eBeam in elements)
			{
				if (!SortAndCope.Core.Core.isBeam(eBeam))
				{
					continue;
				}

				LocationCurve oLC = (eBeam.Location) as LocationCurve;
				if (oLC.Curve is Line)
				{
					Line oLine = oLC.Curve as Line;
					SetComparisonResult res = oLine1.Intersect(oLine);

					if (res == SetComparisonResult.Overlap)
					{
						SetComparisonResult res2 = oLine2.Intersect(oLine);
						if (res2 == SetComparisonResult.Overlap)
						{
							if (!useCut)  // coping with extensions (gussets)
							{
								// Each extension is half the main beam's transformed width divided
								// by the sine of the angle between the beams, plus half the
								// candidate's width divided by Tangent of that angle.
								double h1half = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(oMainBeam1) / 2;
								double ext1 = 0;
								double angle1 = BelveTra.ElementUtils.BeamUtils.Angle(oMainBeam1, eBeam);
								// Obtuse angles are folded into the acute range, so 150° becomes
								// 30°; for 30° and a half width of 0.5 the first term is 0.5 / 0.5
								// = 1.0.
								if (angle1 > Math.PI / 2) { angle1 = Math.PI - angle1; }
								double h2 = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(eBeam);
								ext1 = h1half / Math.Sin(angle1) + (h2 / 2) / SortAndCope.Core.Core.Tangent(angle1);

								double ext2 = 0;
								double angle2 = BelveTra.ElementUtils.BeamUtils.Angle(oMainBeam2, eBeam);
								if (angle2 > Math.PI / 2) { angle2 = Math.PI - angle2; }
								double h22 = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(eBeam);
								double h2half = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(oMainBeam2) / 2;
								ext2 = h2half / Math.Sin(angle2) + (h22 / 2) / SortAndCope.Core.Core.Tangent(angle2);

								double ExtStart = 0; double ExtEnd = 0;

								if (Math.Abs(oLine1.Project(oLine.GetEndPoint(0)).Distance) < 0.001)   // Intersects at start
								{
									ExtStart = ext1;
								}
								else if (Math.Abs(oLine1.Project(oLine.GetEndPoint(1)).Distance) < 0.001)  // Intersects at end 1
								{
									ExtEnd = ext1;
								}
								else { continue; }
								if (Math.Abs(oLine2.Project(oLine.GetEndPoint(0)).Distance) < 0.001)
								{
									ExtStart = ext2;
								}
								else if (Math.Abs(oLine2.Project(oLine.GetEndPoint(1)).Distance) < 0.001)
								{
									ExtEnd = ext2;
								}
								else { continue; }

								// Both extensions are written every time, so an end with no main
								// beam on it is set to 0.
								SortCopeUtilities.SetStartExtension(eBeam, ExtStart);
								SortCopeUtilities.SetEndExtension(eBeam, ExtEnd);
								// Coping is added against both main beams after the extensions are
								// set.
								eBeam.AddCoping(oMainBeam1);
								eBeam.AddCoping(oMainBeam2);

								// The coping distance is written only when the candidate has that
								// parameter.
								Parameter cdparam = eBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
								if (cdparam != null)
								{
									cdparam.Set(copingDistance);
								}
							}
							else // coping with cut. CUT
							{
								// Cuts are made only if both main beams can cut the candidate. If
								// either check fails, neither cut is added, and the failure
								// reasons are not used.
								CutFailureReason reason1 = 0;
								CutFailureReason reason2 = 0;
								if (Autodesk.Revit.DB.SolidSolidCutUtils.CanElementCutElement(oMainBeam1, eBeam, out reason1)
									&& Autodesk.Revit.DB.SolidSolidCutUtils.CanElementCutElement(oMainBeam2, eBeam, out reason2))
								{
									// The candidate is the solid that gets cut and each main beam
									// is the cutting solid, with face splitting taken from
									// CutUtils.CUT_SPLIT_FACES.
									SolidSolidCutUtils.AddCutBetweenSolids(_uiApp.ActiveUIDocument.Document, eBeam, oMainBeam1, CutUtils.CUT_SPLIT_FACES);
									SolidSolidCutUtils.AddCutBetweenSolids(_uiApp.ActiveUIDocument.Document, eBeam, oMainBeam2, CutUtils.CUT_SPLIT_FACES);
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Applies coping between two beams, working in the document of the first beam.
		/// </summary>
		/// <param name="oMainBeam1">First main beam.</param>
		/// <param name="oMainBeam2">Second main beam.</param>
		/// <param name="copingDistance">Coping distance.</param>
		/// <param name="useCut">Whether to use cut.</param>
		public static void MakeCopingEPP(FamilyInstance oMainBeam1, FamilyInstance oMainBeam2, double copingDistance, bool useCut = false)
		{
			// The same isBeam gate as MakeCoping applies; if either main beam fails it, nothing is
			// changed.
			if (!SortAndCope.Core.Core.isBeam(oMainBeam1))
			{
				return;
			}
			if (!SortAndCope.Core.Core.isBeam(oMainBeam2))
			{
				return;
			}

			LocationCurve oLC1 = (oMainBeam1.Location) as LocationCurve;
			Line oLine1 = null;
			XYZ ptStart1 = null;
			XYZ ptEnd1 = null;

			if (oLC1.Curve is Line)
			{
				oLine1 = oLC1.Curve as Line;
				ptStart1 = oLine1.GetEndPoint(0);
				ptEnd1 = oLine1.GetEndPoint(1);
			}

			LocationCurve oLC2 = (oMainBeam2.Location) as LocationCurve;
			Line oLine2 = null;
			XYZ ptStart2 = null;
			XYZ ptEnd2 = null;
			if (oLC2.Curve is Line)
			{
				oLine2 = oLC2.Curve as Line;
				ptStart2 = oLine2.GetEndPoint(0);
				ptEnd2 = oLine2.GetEndPoint(1);
			}

			// The document comes from the first main beam, so this version can run without _uiApp
			// being set.
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(oMainBeam1.Document);
			BoundingBoxXYZ bbox1 = (oMainBeam1).get_BoundingBox(null);

			Outline outline1 = null;
			BoundingBoxXYZ bbox2 = (oMainBeam2).get_BoundingBox(null);
			Outline outline2 = null;


			// The candidate search matches MakeCoping: box intersection with both main beams when
			// the first beam has a box, otherwise all structural framing.
			if (bbox1 != null)
			{
				outline1 = new Outline(bbox1.Min, bbox1.Max);
				BoundingBoxIntersectsFilter bbfilter = new BoundingBoxIntersectsFilter(outline1, 0.0);
				outline2 = new Outline(bbox2.Min, bbox2.Max);
				BoundingBoxIntersectsFilter bbfilter2 = new BoundingBoxIntersectsFilter(outline2, 0.0);
				LogicalAndFilter lfilter = new LogicalAndFilter(bbfilter, bbfilter2);
				filteredElementCollector = filteredElementCollector.WherePasses(lfilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
			}
			else
			{
				filteredElementCollector = filteredElementCollector.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
			}

			IList<Element> elements = filteredElementCollector.ToElements();

			foreach (FamilyInstance eBeam in elements)
			{
				if (!SortAndCope.Core.Core.isBeam(eBeam))
				{
					continue;
				}

				LocationCurve oLC = (eBeam.Location) as LocationCurve;
				if (oLC.Curve is Line)
				{
					Line oLine = oLC.Curve as Line;
					SetComparisonResult res = oLine1.Intersect(oLine);

					// A candidate must meet both main lines before any extension or cut is
					// applied.
					if (res == SetComparisonResult.Overlap)
					{
						SetComparisonResult res2 = oLine2.Intersect(oLine);
						if (res2 == SetComparisonResult.Overlap)
						{
							if (!useCut)  // coping with extensions (gussets)
							{
								double h1half = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(oMainBeam1) / 2;
								double ext1 = 0;
								double angle1 = BelveTra.ElementUtils.BeamUtils.Angle(oMainBeam1, eBeam);
								if (angle1 > Math.PI / 2) { angle1 = Math.PI - angle1; }
								double h2 = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(eBeam);
								ext1 = h1half / Math.Sin(angle1) + (h2 / 2) / SortAndCope.Core.Core.Tangent(angle1);

								double ext2 = 0;
								double angle2 = BelveTra.ElementUtils.BeamUtils.Angle(oMainBeam2, eBeam);
								if (angle2 > Math.PI / 2) { angle2 = Math.PI - angle2; }
								double h22 = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(eBeam);
								double h2half = BelveTra.ElementUtils.BeamUtils.GetBeamBTransformed(oMainBeam2) / 2;
								ext2 = h2half / Math.Sin(angle2) + (h22 / 2) / SortAndCope.Core.Core.Tangent(angle2);

								double ExtStart = 0; double ExtEnd = 0;

								// The end-matching rules match MakeCoping: 0.001 tolerance, a skip
								// when no end lies on a main line, and ext2 wins when both main
								// beams touch the same end.
								if (Math.Abs(oLine1.Project(oLine.GetEndPoint(0)).Distance) < 0.001)   // Intersects at start
								{
									ExtStart = ext1;
								}
								else if (Math.Abs(oLine1.Project(oLine.GetEndPoint(1)).Distance) < 0.001)  // Intersects at end 1
								{
									ExtEnd = ext1;
								}
								else { continue; }
								if (Math.Abs(oLine2.Project(oLine.GetEndPoint(0)).Distance) < 0.001)
								{
									ExtStart = ext2;
								}
								else if (Math.Abs(oLine2.Project(oLine.GetEndPoint(1)).Distance) < 0.001)
								{
									ExtEnd = ext2;
								}
								else { continue; }

								SortCopeUtilities.SetStartExtension(eBeam, ExtStart);
								SortCopeUtilities.SetEndExtension(eBeam, ExtEnd);
								eBeam.AddCoping(oMainBeam1);
								eBeam.AddCoping(oMainBeam2);

								Parameter cdparam = eBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
								if (cdparam != null)
								{
									cdparam.Set(copingDistance);
								}
							}
							else // coping with cut. CUT
							{
								CutFailureReason reason1 = 0;
								CutFailureReason reason2 = 0;
								if (Autodesk.Revit.DB.SolidSolidCutUtils.CanElementCutElement(oMainBeam1, eBeam, out reason1)
									&& Autodesk.Revit.DB.SolidSolidCutUtils.CanElementCutElement(oMainBeam2, eBeam, out reason2))
								{
									// The cuts also use the first beam's document, with the
									// candidate as the solid being cut.
									SolidSolidCutUtils.AddCutBetweenSolids(oMainBeam1.Document, eBeam, oMainBeam1, CutUtils.CUT_SPLIT_FACES);
									SolidSolidCutUtils.AddCutBetweenSolids(oMainBeam1.Document, eBeam, oMainBeam2, CutUtils.CUT_SPLIT_FACES);
								}
							}
						}
					}
				}
			}
		}
	}
}
