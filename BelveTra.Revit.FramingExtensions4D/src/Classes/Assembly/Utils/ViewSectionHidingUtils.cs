using Autodesk.Revit.DB;

using BelveTra.ElementUtils;

using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.VisibilityByLayer;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

using System.Linq;
using System.Collections.Generic;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils
{
	public static class ViewSectionHidingUtils
	{
		/// <summary>
		/// Скрытие видов других видов в видах сборок
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="createdAssemblies"></param>
		/// <param name="assemblyConfig"></param>
		/// <param name="visibilityController"></param>
		public static void HideViewsInAllAssemblyViews(
			Document doc, // Документ
			List<ElementId> createdAssemblies, // айди созданных сборок
			AssemblyViewConfig assemblyConfig, // конфигурация
			IAssemblyViewLayerElementVisibility visibilityController = null ) // если надо скрыть определенные слои
		{
			try
			{
				if ( createdAssemblies != null )
				{
					foreach ( ElementId createdAssemblyId in createdAssemblies )
					{
						if ( doc.GetElement( createdAssemblyId ) is AssemblyInstance assemblyInstance )
						{
							// Uses the assembly's own document rather than doc to collect its
							// views.
							HideViewsInAllAssemblyViews( assemblyConfig, assemblyInstance.Document, assemblyInstance.GetAllAssemblyViews(), visibilityController );
						}
					}
				}
			}
			catch
			{
				// nothing
			}
		}

		/// <summary>
		/// Скрытие видов других видов в видах сборок. Т.Е. в виде сборки "А"
		/// мы будем скрыват виды листов "Б", "В", "Г" и т.д.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="assViews"></param>
		/// <param name="assemblyConfig"></param>
		/// <param name="visibilityController"></param>
		public static void HideViewsInAllAssemblyViews<T>(
			AssemblyViewConfig assemblyConfig,
			Document doc, // Документ
			List<T> assViews, // все возможные виды сборки
			IAssemblyViewLayerElementVisibility visibilityController = null ) // если надо скрыть определенные слои
			where T : View
		{
			try
			{
				// Найдем все виды, потенциально влияющие на видимость
				var views = new List<View>();
				var viewTemplates = new List<AssemblyViewConfigItem>();

				foreach ( T v in assViews )
				{
					View assView = v;
					if ( assView != null )
					{
						// Only Detail views are considered; other view types are never hidden or
						// changed.
						if ( assView.ViewType == ViewType.Detail )
						{
							// Вид сечения
							RevitAssemblyViewType assViewType = AssemblyViewConfigItem.GetViewType( assView );
							FrameLayerType fdlt = AssemblyViewConfigItem.GetLayerType( assView ); // это на будущее плагин 4d ляма

							// Views of Invalid type or without a config entry are excluded from
							// both passes.
							if ( assViewType != RevitAssemblyViewType.Invalid )
							{
								AssemblyViewConfigItem aviOut = assemblyConfig.GetViewParameters( assView );
								if ( aviOut != null )
								{
									views.Add( assView );
									viewTemplates.Add( aviOut );
								}
							}
						}
					}
				}

				// First pass: collect every viewer shown on every configured view, so the second
				// pass has the full set before hiding anything.
				var viewersToSkip = new List<Element>();

				foreach ( AssemblyViewConfigItem currentViewTemplate in viewTemplates )
				{
					try
					{
						// Найдем в этой коллекции вид вычлененный по назначению
						if ( currentViewTemplate != null )
						{
							View v3 = FramingAssemblyUtils.FindFramingViewEqualToConfig( views, currentViewTemplate );
							if ( v3 != null )
							{
								try
								{
									// A view's own id is excluded so a view never hides itself.
									viewersToSkip.AddRange(
										// Храним в коллекции все viewer что на виде упаковки
										GetAllViewersFromView( v3 ).Where( // Выбираем все сечения
											viewer => viewer.Id != v3.Id ) ); // и исключаем сам вид из Elements to hide
								}
								catch
								{
									// nothing
								}
							}
						}
					}
					catch
					{
						// nothing
					}
				}

				// Все виды кроме вида указанного в экземпляре сборки нужно скрыть
				foreach ( AssemblyViewConfigItem currentViewTemplate in viewTemplates )
				{
					try
					{
						if ( currentViewTemplate != null )
						{
							View v3 = FramingAssemblyUtils.FindFramingViewEqualToConfig( views, currentViewTemplate );
							if ( v3 != null )
							{
								try
								{
									// "viewsAreVisible" будем использовать для того что отобразить виды указанные в шаблоне
									if ( viewersToSkip != null )
									{
										// When ViewsAreVisible is set, viewers are left as they
										// are rather than unhidden.
										if ( ! currentViewTemplate.ViewsAreVisible )
										{
											// Получаем все вьюшки указанных в шаблоне
											currentViewTemplate.HideViewsInView( viewersToSkip, v3 );
										}
									}

									if ( visibilityController != null )
									{
										FrameLayerType fltOnView = AssemblyViewConfigItem.GetLayerType( v3 );
										// Layer-based hiding is skipped for Standart layers.
										if ( fltOnView != FrameLayerType.Standart )
										{
											// Вот тут мы скрываем определенные слои
											// Изначально это разработано для 4д, аля RD, RW, и т.д.
											// В РАМ+ лист будет Rамки+Планы, а подложкой Планы+РД+РТ
											currentViewTemplate.HideViewsInView(
												visibilityController.GetElementsToHide( currentViewTemplate ),
												v3 );
										}
									}
								}
								catch
								{
									// nothing
								}
							}
						}
					}
					catch
					{
						// nothing
					}
				}
			}
			catch
			{
				// nothing
			}
		}


		public static void HideViewsInViews(
			List<View> assViews, // все возможные виды сборки
			AssemblyViewConfig assemblyConfig ) // если надо скрыть определенные слои, накладываем конфигурацию на полученные виды вычлененные из сборки по ViewType = Detail
		{
			try
			{
				// Найдем все виды сечения
				List<View> allSectionViews = assViews.FindAll( x => x != null && x.ViewType == ViewType.Detail );

				foreach ( View currentSectionView in allSectionViews )
				{
					// Defaults to hiding when the config or the view's entry is missing.
					bool viewsAreVisible = false; // если не задана конфигурация, то скрываем все

					if ( assemblyConfig != null )
					{
						// Проверим конфигурацию
						AssemblyViewConfigItem avi = assemblyConfig.GetViewParameters( currentSectionView );
						if ( avi != null )
						{
							viewsAreVisible = avi.ViewsAreVisible;
						}
					}

					// Найдем все элементы viewer на видах
					List<Element> allViewers = GetAllViewers( allSectionViews );
					if ( ! viewsAreVisible )
					{
						currentSectionView.HideElements( allViewers );
					}
					else
					{
						currentSectionView.UnHideElements( allViewers );
					}
				}
			}
			catch
			{
				// nothing
			}
		}


		private static List<Element> GetAllViewers( List<View> allSectonViews )
		{
			var retCol = new List<Element>();

			foreach ( View v in allSectonViews )
			{
				var elements = GetAllViewersFromView( v );

				retCol.AddRange( elements );
			}

			return retCol;
		}

		public static List<Element> GetAllViewersFromView( View v )
		{
			var viewers = new List<Element>();

			List<Element> ret;

			try
			{
				ret = v.GetDependentElements( new ElementCategoryFilter( BuiltInCategory.OST_Viewers ) ).Select( id => v.Document.GetElement( id ) ).ToList();
			}
			catch
			{
				// Any failure yields an empty list so callers can keep going.
				return viewers;
			}

			return ret;
		}
	}
}
