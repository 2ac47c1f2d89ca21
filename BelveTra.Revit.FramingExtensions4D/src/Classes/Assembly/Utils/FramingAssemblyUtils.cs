/*
 * Picks, from a list of Revit views, the one that matches either a view configuration item or a
 * template view, using the persisted AssemblyViewInfo that GetViewsWithViewInfo reads from each
 * view; views without that info are never candidates. Both finders narrow the matches in stages
 * and return null when nothing is left or when any exception is raised. The class also returns the
 * frames stored for a layer type, and hides or unhides an assembly's gravity point members in each
 * view according to that view's configuration item.
 */
using Autodesk.Revit.DB;

using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.GravityPoint;

using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

using System.Collections.Generic;

using System;

using System.Linq;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils
{
	public static class FramingAssemblyUtils
	{

		/// <summary>
		/// Поиск вида равного конфигурации вида.
		/// </summary>
		/// <param name="views"></param>
		/// <param name="sectionConfig"></param>
		/// <returns></returns>
		public static View FindFramingViewEqualToConfig( List<View> views, IViewConfigItem sectionConfig )
		{
			try
			{
				List<Tuple<View, AssemblyViewInfo>> views2 = GetViewsWithViewInfo( views ); // все подходящие по InfoAssemblyViewInfo
				if ( views2.Any() )
				{
					List<Tuple<View, AssemblyViewInfo>> equalSections = views2.FindAll( x => UniqueComparer.IsEqual( sectionConfig, x.Item1 ) );
					if ( equalSections.Any() )
					{
						// A single equal view is returned at once; several equal views are told
						// apart only by the config's view template id.
						if ( equalSections.Count() == 1 )
						{
							return equalSections.First().Item1;
						}
						else
						{
							// If the config has no view template, or no persisted ViewTemplateId
							// equals it, this list is empty and the method returns null even
							// though equal views were found.
							List<Tuple<View, AssemblyViewInfo>> remainedSections = equalSections.FindAll( x => sectionConfig.ViewTemplate != null && sectionConfig.ViewTemplate.ViewTemplateID == x.Item2.ViewTemplateId );

							if ( remainedSections.Any() )
							{
								return remainedSections.First().Item1;
							}
						}
					}
				}
			}
			catch
			{
				// nothing
			}
			return null;
		}


		/// <summary>
		/// Without persisted info on the template view nothing is compared and null is returned.
		/// </summary>
		internal static T FindFramingViewEqualToView<T>( List<T> views, T templateView ) where T : View
		{
			// Нахождение вида равного шаблонному
			AssemblyViewInfo templateInfo = AssemblyViewInfo.GetPersisted( templateView );

			try
			{
				if ( templateInfo != null )
				{
					List<Tuple<T, AssemblyViewInfo>> views2 = GetViewsWithViewInfo( views ); // все подходящие по InfoAssemblyViewInfo
					if ( views2.Any() )
					{
						List<Tuple<T, AssemblyViewInfo>> equalSections = views2.FindAll( x => UniqueComparer.IsEqualFraming( x.Item2, templateInfo, x.Item1, templateView ) );
						// Поиск видов вычлененных по IsEqualFraming
						if ( equalSections.Any() )
						{
							// IsMakeshiftAssemblyView - означает время создания вида (Какие то уж совсем старинные виды не имели IsMakeshiftAssemblyView в ExtendedData)
							// Сначала ищем совпадения по IsMakeshiftAssemblyView, если совпадения все делять то выбираем по IsViewTempatesOfViewsEqual
							equalSections = equalSections.FindAll( x => x.Item2.IsMakeshiftAssemblyView == templateInfo.IsMakeshiftAssemblyView );
							// If the IsMakeshiftAssemblyView filter leaves no views, the later
							// First() call throws, and the catch block makes the method return
							// null.
							if ( equalSections.Count == 1 )
							{
								return equalSections.First().Item1;
							}
							else
							{
								// Among several remaining views, one that has a view template
								// equal to the template view's is preferred.
								List<Tuple<T, AssemblyViewInfo>> remainedSections = equalSections.FindAll( x => x.Item1.ViewTemplateId != ElementId.InvalidElementId && UniqueComparer.IsViewTemplatesOfViewsEqual( x.Item1, templateView ) );

								if ( remainedSections.Any() )
								{
									return remainedSections.First().Item1;
								}

								// With no template match, the first remaining view is returned.
								return equalSections.First().Item1;
							}

						}
					}
				}
			}
			catch
			{
				// nothing
			}
			return null;
		}


		/// <summary>
		///  Получение данных
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="views"></param>
		/// <returns></returns>
		private static List<Tuple<T, AssemblyViewInfo>> GetViewsWithViewInfo<T>( List<T> views ) where T : View
		{
			var views2 = new List<Tuple<T, AssemblyViewInfo>>();
			foreach ( T v in views )
			{
				AssemblyViewInfo ainfo = AssemblyViewInfo.GetPersisted( v );
				if ( ainfo != null )
				{
					views2.Add( new Tuple<T, AssemblyViewInfo>( v, ainfo ) );
				}
			}
			return views2;
		}


		public static List<TotalFrame> GetFrameToDimensionByLayerNumber(
			Dictionary<FrameLayerType, List<TotalFrame>> fltFrames,
			FrameLayerType flt,
			AssemblyViewConfig assemblyConfig, // конфиг для данной сборки
			RevitAssemblyViewType assViewType, // Тип создваемого вида
			View v )
		{
			// The result comes only from the dictionary lookup by layer type, so a missing key
			// throws KeyNotFoundException.
			return fltFrames[ flt ];
		}


		/// <summary>
		/// Установка видимости Gravity Point
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="assemblyConfig"></param>
		/// <param name="allViews"></param>
		public static void SetGravityPointVisibility(
			AssemblyInstance instance,
			AssemblyViewConfig assemblyConfig,
			List<View> allViews )
		{
			List<Element> elementMembers = instance.GetMembers();
			// Gravity points are searched only among the assembly's members; with none found, no
			// view is touched.
			List<Element> gravityPoints = GravityPointManager.FindGravityPoints( elementMembers );

			if ( gravityPoints.Any() )
			{
				foreach ( View v in allViews )
				{
					// Views that have no configuration item keep their current visibility.
					AssemblyViewConfigItem aviOut = assemblyConfig.GetViewParameters( v );
					if ( aviOut != null )
					{
						// Each view is driven by its own item, so the same gravity points can be
						// hidden in one view and shown in another.
						if ( ! aviOut.GravityPointIsVisible )
						{
							gravityPoints.ForEach( x => v.HideElement( x ) );
						}
						else
						{
							gravityPoints.ForEach( x => v.UnHideElement( x ) );
						}
					}
				}
			}
		}
	}
}
