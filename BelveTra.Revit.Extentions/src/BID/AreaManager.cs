/*
 * Turns a selection of model or detail curves into area boundary lines and deletes each source
 * curve once its replacement exists. DrawAreaBoundaryCurves first checks the whole list: it must
 * be non-empty, the active view must be an area plan, all curves must be one kind, and model
 * curves must share the plan's level. The first failure shows a warning and cancels before
 * anything is drawn. Detail curves are drawn in the plan that owns them, model curves in the
 * active view, and a count is reported at the end.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using BelveTra.Revit.Extentions.Utilities;

using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.BID
{
	public class AreaManager
	{
		private Document _document;

		public AreaManager(Document document) 
		{
			_document = document;
		}

		public Result DrawAreaBoundaryCurves(List<Element> els) 
		{
			if (els == null || els.Count == 0)
			{
				MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNoLinesSelected", "No lines selected."), MessageBoxIcon.Warning, true);
				return Result.Cancelled;
			}

			Element firstElement = els[0];
			string levelName = null;

			// The pattern variable viewPlan set here is the target view for the model-curve branch
			// further down.
			if (!(_document.ActiveView is ViewPlan viewPlan) || viewPlan.ViewType != ViewType.AreaPlan)
			{
				
				MessageBoxUtilities.ShowMessage1(Localization.GetString("messageAreaPlanMustBeSelected", "Area Plan must be selected for Model Curves."), MessageBoxIcon.Warning, true);
				return Result.Cancelled;
			}

			// The level is read only when the selection is model curves. For detail curves
			// levelName stays null and the level test below never runs.
			if (firstElement is ModelCurve)
			{
				ElementInfoCS eics = new ElementInfoCS(_document.ActiveView, true);
				levelName = eics.Level;
			}

			List<ElementInfoCS> elements = new List<ElementInfoCS> ();

			foreach (Element item in els)
			{
				if (!(item is ModelCurve) && !(item is DetailCurve))
				{
					MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectedElementsMustBeModelCurveOrDetailCurve", "Selected elements must be Model Curve or Detail Curve."), MessageBoxIcon.Warning, true);
					return Result.Cancelled;
				}

				// The first element fixes the kind for the whole list, so a mixed selection is
				// rejected whichever kind comes first.
				if (firstElement is ModelCurve && !(item is ModelCurve))
				{
					MessageBoxUtilities.ShowMessage1(Localization.GetString("messageAllLinesMustBeSameType", "All lines must be same type"), MessageBoxIcon.Warning, true);
					return Result.Cancelled;
				}

				if (firstElement is DetailCurve && !(item is DetailCurve))
				{
					MessageBoxUtilities.ShowMessage1(Localization.GetString("messageAllLinesMustBeSameType", "All lines must be same type"), MessageBoxIcon.Warning, true);
					return Result.Cancelled;
				}

				ElementInfoCS eic = new ElementInfoCS(item, true);
				if (eic != null)
				{
					if (eic.Element is ModelCurve modelCurve)
					{
						// This is a plain string comparison of level names.
						if (eic.Level != levelName)
						{
							MessageBoxUtilities.ShowMessage1(Localization.GetString("messageModelCurvesMustBeInTheSameLevelAsAreaPlan", "Model Curves must be in the same level as Area Plan."), MessageBoxIcon.Warning, true);
							return Result.Cancelled;
						}
					}
					elements.Add(eic);
				}
			}


			List<ModelCurve> newCurves = new List<ModelCurve>();

			if (firstElement is DetailCurve)
			{
				foreach (ElementInfoCS item in elements)
				{
					Curve curve = LocationUtils.GetLocationCurveCurve(item.Element).Clone();

					// This reassigns viewPlan to the curve's owner view. A curve whose owner is
					// not a view plan with an area scheme is skipped silently and kept.
					viewPlan = CollectorUtils.GetElement(item.Element.Document, item.Element.OwnerViewId) as ViewPlan;
					if (viewPlan == null || viewPlan.AreaScheme == null) continue;

					ModelCurve modelCurve = DrawUtils.DrawAreaBoundaryCurve(_document, curve, viewPlan);
					if (modelCurve != null)
					{
						newCurves.Add(modelCurve);
						// The source is deleted only after a boundary curve was returned, so a
						// failed conversion leaves the original in place.
						DocumentUtils.DeleteElement(_document, item.Element);
					}
				}
			}
			else if (firstElement is ModelCurve)
			{
				foreach (ElementInfoCS item in elements)
				{
					Curve curve = LocationUtils.GetLocationCurveCurve(item.Element).Clone();

					ModelCurve modelCurve = DrawUtils.DrawAreaBoundaryCurve(_document, curve, viewPlan);
					if (modelCurve != null)
					{
						newCurves.Add(modelCurve);
						DocumentUtils.DeleteElement(_document, item.Element);
					}
				}
			}

			// Succeeded is returned even when no lines were drawn; only the message is skipped.
			if (newCurves != null && newCurves.Count > 0)
			{
				MessageBoxUtilities.ShowMessage1(string.Format(Localization.GetString("messageAreaBoundaryLinesHaveBeenAdded.", "{0} area boundary lines have been added."), newCurves.Count.ToString()), MessageBoxIcon.Information, true);
			}

			return Result.Succeeded;
		}
	}
}
