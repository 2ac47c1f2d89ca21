using BelveTra.Common;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingDimensioning.Plugin;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.SmartTags.Resources.BelveTra.Revit.SmartTags;
using BelveTra.Revit.WPFStyles.Controls;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;

namespace BelveTra.Revit.SmartTags.QuickMenu
{
    public class SmartTagsAsyncMainViewVM : IMovableMenuViewMainVM, IDisposable
    {
        #region Static Fields and Constants


        /// <summary>
        /// Состояние метода Dispose()
        /// </summary>
        private static bool _disposed = true;

        #endregion // Static Fields and Constants 


        #region Fields


        /// <summary>
        /// Иконка для плагина
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage _icon;

        /// <summary>
        /// Ссылка на инстанс приложения Revit
        /// </summary>
        private UIApplication _uiApp;

        #endregion

        #region Properties


        /// <summary>
        /// Заголовок плагина
        /// </summary>
        public string Title { get; set; }

        public static bool Disposed => _disposed;


        #endregion


        #region Constructors

        public SmartTagsAsyncMainViewVM(System.Windows.Media.Imaging.BitmapImage icon, bool showConfigurationsFileLocationSettingsMenu, UIApplication uiApp)
        {
            _icon = icon;
            _uiApp = uiApp;

            Title = Localization.GetString("smartTags");

            // Marks the menu as live; a later Dispose on any instance resets this for all.
            _disposed = false;
        }

        #endregion



        #region Methods


        public void Dispose()
        {
            _disposed = true;
        }

        /// <summary>
        /// Создать стандартные команды
        /// </summary>
        /// <returns></returns>
        IEnumerable<TaskAction> IMovableMenuViewMainVM.CreateTaskActions()
        {
            // Created once per enumeration and captured by the delete action, so repeated clicks
            // reuse the same command object.
            DeleteTagsInView deleteTagsInView = new DeleteTagsInView();
            yield return new TaskAction(uiApp => SmartTagsConfigManager.ShowStags(uiApp, _icon), Localization.GetString("openConfigurations"), "1",
                new CustomTooltip(Localization.GetString("openConfigurations"), Localization.GetString("openConfigurationsTooltip")), "", "");

            // The second argument is the fallback text when the localized string is absent.
            yield return new TaskAction(TagElementsInView, Localization.GetString(nameof(Ac_Revit_SmartTags_MuiResource.tagElementsInView), "tag Elements in View"), "2",
                new CustomTooltip(Localization.GetString("tagElementsInView"), Localization.GetString("tagElementsInViewTooltip")), "", "");

            yield return new TaskAction(UpdateTagElementsInView, Localization.GetString(nameof(Ac_Revit_SmartTags_MuiResource.updateTagsInView), "Change/Update Tags in View"), "2",
                new CustomTooltip(Localization.GetString("updateTagsInView"), Localization.GetString("updateTagsInViewTooltip")), "", "");

            yield return new TaskAction(uiApp => deleteTagsInView.Start(uiApp), Localization.GetString(nameof(Ac_Revit_SmartTags_MuiResource.deleteTagsInView), "Delete Tags in View"), "2",
                new CustomTooltip(Localization.GetString("deleteTagsInView"), Localization.GetString("deleteTagsInViewTooltip")), "", "");
        }

        /// <summary>
        /// Labels & Delete all elements in the current view as per attached Revit Tags to that category of elements by attached Tag
        /// </summary>
        public static void TagElementsInViewAndDelete(UIApplication uiApp, Action doBeforeTagsCreation = null)
        {
            ItemsProvider itemsProvider = ItemsProviderFactory.Create(uiApp);

            if (itemsProvider.ViewProvider.Provide().ViewType == ViewType.ThreeD)
            {
                itemsProvider.Messenger.ShowError(Localization.GetString("messageCannotTagIn3dViews"), Localization.GetString("captionTaggingFailed"));
                return;
            }

            // The configuration folder and the filter parameters of the document, which the tagging reads.
            SmartTagsConfigManager.TryInitialize(uiApp);

            // One transaction covers the optional pre-step and the tag creation, so an update
            // deletes old tags and adds new ones as a single undoable change.
            using (Transaction transaction = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("tagElementsInView")))
            {
                transaction.Start();

                // Добавить теги на текущий вид
                SmartTagsConfigManager.AddSTags(new List<View> { uiApp.ActiveUIDocument.ActiveView }, null, transaction, uiApp.ActiveUIDocument.Document, doBeforeTagsCreation, null, null, null, null);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Labels all elements in the current view as per attached Revit Tags to that category of elements by attached Tag
        /// </summary>
        public static void TagElementsInView(UIApplication uiApp)
        {
            // Добавить все используемые общие параметры тегов в проект
            using (Transaction transaction = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("tagElementsInView")))
            {
                transaction.Start();

                SmartTagsSharedParameters.Create(uiApp.ActiveUIDocument.Document);

                transaction.Commit();
            }

            // Called without a pre-step, so existing tags are kept and new ones are added.
            TagElementsInViewAndDelete(uiApp);
        }

        /// <summary>
        /// Labels all elements in the current view as per attached Revit Tags to that category of elements by attached Tag, preliminary deleting tags already created by the plugin
        /// </summary>
        public static void UpdateTagElementsInView(UIApplication uiApp)
        {
            // Удалить СТАРЫЕ теги
            TagElementsInViewAndDelete(uiApp, () => new DeleteTagsInView().Start(uiApp));
        }


        #endregion // Methods 
    }
}
