using System;
using System.Linq;
using System.Windows;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers
{
    /// <summary>
    /// Builds the configuration tree window and its view models from the services of one
    /// ItemsProvider; the last used configuration is selected first.
    /// </summary>
    public class MainTreeViewModelProvider : IProvider<MainTreeViewModel>
    {
        private const string WindowGuid = "5B3B7D0E-2C43-4F5A-9A57-3F0C7C2D9E61";

        private readonly ItemsProvider _itemsProvider;
        private readonly IViewInitializer _viewInitializer;
        private readonly IFactory<MeasureConfiguration, string> _ruleMeasureFactory;
        private readonly bool _provideAll;
        private readonly bool _forceDefaultConfig;

        /// <param name="viewInitializer">places the window when it opens</param>
        /// <param name="ruleMeasureFactory">makes new configurations; the default rules when null</param>
        /// <param name="provideAll">shows all text note settings of the rules</param>
        /// <param name="forceDefaultConfig">stores the default configuration first when none is stored</param>
        public MainTreeViewModelProvider(ItemsProvider itemsProvider, IViewInitializer viewInitializer = null,
            IFactory<MeasureConfiguration, string> ruleMeasureFactory = null, bool provideAll = true, bool forceDefaultConfig = false)
        {
            _itemsProvider = itemsProvider;
            _viewInitializer = viewInitializer ?? new EmptyViewInitializer();
            _ruleMeasureFactory = ruleMeasureFactory ?? new DefaultMeasureConfigurationFactory();
            _provideAll = provideAll;
            _forceDefaultConfig = forceDefaultConfig;
        }

        public MainTreeViewModel Provide()
        {
            var repository = _itemsProvider.MeasureConfigRepository;
            if (_forceDefaultConfig && !repository.Get().Any())
                TreeConfigurationSelectionViewModel.CreateDefaultConfig(repository, _ruleMeasureFactory);

            var view = new TreeConfigMainWindow(WindowGuid, null);
            _viewInitializer.InitializeView(view);
            InjectPlusMinusTabDictionary(view);

            var eventAggregator = _itemsProvider.EventAggregator;
            var treeViewModel = new TreeViewModel(view, _itemsProvider.TreeViewTabProviderFactory, eventAggregator);
            var selectionViewModel = new TreeConfigurationSelectionViewModel(view, treeViewModel,
                new ConfigurationSettingsMainViewModel(eventAggregator), repository,
                _itemsProvider.MeasureConfigCollectionProvider, _ruleMeasureFactory, eventAggregator, _provideAll);

            return new MainTreeViewModel(view, eventAggregator, treeViewModel, selectionViewModel);
        }

        /// <summary>
        /// The tab styles with add and remove buttons, for the tabs of the tree window.
        /// </summary>
        public static void InjectPlusMinusTabDictionary(TreeConfigMainWindow view)
        {
            view.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/BelveTra.CommonControls;component/UI/TreeConfiguration/PlusMinusTabsResources.xaml")
            });
        }
    }
}
