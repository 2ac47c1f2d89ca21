/*
 * Helpers for placing views on Revit sheets: they find the views, viewports, schedule instances
 * and title block of a sheet, and move a placed element so that its bounding box centre lands on a
 * desired point. CorrectPosition with a View first resolves the viewport through GetViewport, then
 * passes it to the Element overload. That overload measures the current centre with
 * GetCenterPoint. Several helpers catch every exception and return an empty list or null instead.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;


using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils
{
	public static class SheetUtilities
	{
		public static List<View> GetViewsOnSheet( ViewSheet sheet )
		{
			ViewType vt = new ViewType();
			List<ViewType> viewTypeExceptionsList = new List<ViewType>();
			List<View> ret = sheet.GetViewsOnSheet( vt, viewTypeExceptionsList );

			return ret;
		}


		public static Viewport GetViewport( View view, ViewSheet sheet )
		{
			if ( view != null && sheet != null )
			{
				// A viewport matches only when both its detail number and its view name equal the
				// view's.
				string viewNumberOnSheet = ParameterUtilsAc.GetParameter( view, BuiltInParameter.VIEWPORT_DETAIL_NUMBER )?.AsString();

				foreach ( ElementId vpId in sheet.GetAllViewports() )
				{
					var viewport = sheet.Document.GetElement( vpId ) as Viewport;

					Parameter viewName = ParameterUtilsAc.GetParameter( viewport, BuiltInParameter.VIEW_NAME );

					Parameter parameter = ParameterUtilsAc.GetParameter( viewport, BuiltInParameter.VIEWPORT_DETAIL_NUMBER );
					if ( viewNumberOnSheet == parameter.AsString() && viewName.AsString() == view.Name )
					{
						return viewport;
					}
				}
			}

			return null;
		}


		////////////////////////////////////////////////////////////////////////////
		//                                                                        //
		//                                                                        //
		//                            VIEWPORT RELATED                            //
		//                                                                        //
		//                                                                        //
		////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Корректировка позиции вида на листе
		/// </summary>
		/// <param name="desiredLocation"></param>
		/// <param name="placedView"></param>
		/// <param name="sheet"></param>
		public static void CorrectPosition( UV desiredLocation, View placedView, ViewSheet sheet )
		{
			Element placedElement = GetViewport( placedView, sheet );
			// The sheet is passed as the view for the bounding box, so the move is measured in
			// sheet coordinates.
			CorrectPosition( desiredLocation, placedElement, sheet );
		}


		/// <summary>
		/// Низкоуровневый метод для корректировки позиции вида на листе.
		/// </summary>
		/// <param name="desiredLocation"></param>
		/// <param name="placedElement"></param>
		/// <param name="view"></param>
		public static void CorrectPosition( UV desiredLocation, Element placedElement, View view )
		{
			// Example: a box from (0,0) to (4,2) has centre (2,1); a desired point of (5,5) moves
			// the element by (3,4,0). Z stays 0, so only the sheet plane changes.
			UV currentLocation = GetCenterPoint( placedElement.get_BoundingBox( view ) );
			placedElement.Location.Move( new XYZ( desiredLocation.U - currentLocation.U, desiredLocation.V - currentLocation.V, 0 ) );
		}


		public static UV GetCenterPoint( BoundingBoxXYZ box )
		{
			// Midpoint of min and max on each axis, e.g. X from 1 to 5 gives 2 + 1 = 3.
			return new UV( ( box.Max.X - box.Min.X ) / 2 + box.Min.X, ( box.Max.Y - box.Min.Y ) / 2 + box.Min.Y );
		}


		public static List<ScheduleSheetInstance> GetScheduleViewsOnSheet( ViewSheet viewSheet )
		{
			var instanceList = new List<ScheduleSheetInstance>();

			try
			{
				if ( viewSheet != null )
				{
					// Every ScheduleSheetInstance in the document is collected; only those whose
					// OwnerViewId equals the sheet's id are kept.
					var collectedData = viewSheet.Document.GetElementsOfClass( typeof( ScheduleSheetInstance ) );

					if ( collectedData != null &&
						 collectedData.Count > 0 )
					{
						var instances = collectedData.Cast<ScheduleSheetInstance>().ToList();
						if ( instances != null && instances.Count > 0 )
						{
							foreach ( ScheduleSheetInstance ssi in instances )
							{
								if ( ssi != null )
								{
									if ( ssi.OwnerViewId != null &&
										 ssi.OwnerViewId != ElementId.InvalidElementId )
									{
										if ( ssi.OwnerViewId == viewSheet.Id )
										{
											instanceList.Add( ssi );
										}
									}
								}
							}
						}
					}
				}
			}
			catch
			{
				// nothing
			}

			// Empty for a null sheet, when no instance belongs to the sheet, or when an exception
			// occurs.
			return instanceList;
		}

		/// <summary>
		/// Получение бокса с исключением Label
		/// </summary>
		/// <param name="viewPort"></param>
		/// <param name="view"></param>
		/// <returns></returns>
		internal static BoundingBoxXYZ GetBoundingBoxWithoutLabel( Element viewPort, View view = null )
		{
			try
			{
				if ( viewPort != null )
				{
					var port = viewPort as Viewport;
					if ( port != null )
					{
						// For a Viewport, the box comes from its box outline, which excludes the
						// viewport's label.
						Outline outline = port.GetBoxOutline();
						var box = new BoundingBoxXYZ();
						box.Min = outline.MinimumPoint;
						box.Max = outline.MaximumPoint;
						return box;
					}
				}
			}
			catch
			{
				// nothing
			}

			// Non-viewport elements, and any exception above, fall back to the element's bounding
			// box in the given view.
			return viewPort.get_BoundingBox( view );
		}


		public static FamilySymbol GetTitleBlockSymbol( ViewSheet sheet )
		{
			// The Symbol is read directly from the found instance.
			return GetTitleBlockInstance( sheet ).Symbol;
		}


		public static FamilyInstance GetTitleBlockInstance( ViewSheet sheet )
		{
			try
			{
				// Takes the first dependent element in the title block category; with none found,
				// or on an exception, null is returned.
				ElementId titleBlockId = sheet.GetDependentElements( new ElementCategoryFilter( BuiltInCategory.OST_TitleBlocks ) ).FirstOrDefault();
				if ( titleBlockId != null )
				{
					return sheet.Document.GetElement( titleBlockId ) as FamilyInstance;
				}
			}
			catch
			{
				// nothing
			}

			return null;
		}
	}
}
