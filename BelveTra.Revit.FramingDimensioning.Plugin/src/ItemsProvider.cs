/*
 * Builds and holds the shared object graph for framing dimensioning: path providers, configuration
 * and entity repositories, schema providers, the measurer, the dimensioner and the tree-view
 * factory, all exposed as public fields. Both constructors end in InitializeItems, which creates
 * each object after the ones it takes as inputs, so every field is set once the constructor
 * returns. Most objects are built from the UIApplication's active document and view as they stand
 * at construction, and later members reuse earlier ones, such as ParametersProvider feeding the
 * measure group, filter and text note repositories. Callers such as SmartDimensionsCompositeRoot
 * read the fields afterwards to adjust paths and build view models.
 */
using BelveTra.Common.ValueProviders;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Application;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Providers.ParameterProviders;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.DecoratingRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.TreeViewFactories;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Prism.Events;
using System.IO;

namespace BelveTra.Revit.FramingDimensioning.Plugin
{
    public class ItemsProvider
    {
        /// <summary>
        /// Only the UiApp setter changes this after construction; assigning a new application there
        /// does not rebuild any object InitializeItems already created from the old one.
        /// </summary>
        private UIApplication _uiApp;
        /// <summary>
        /// Folder for app settings files; it is fed both to SettingsLocationProvider and to
        /// ConfigurationPathConfigProvider.
        /// </summary>
        private readonly string _settingsLocation;
        /// <summary>
        /// Base configurations folder handed to ConfigurationPathConfigProvider, which
        /// ConfigurationsLocationProvider then combines with the document's display unit system.
        /// </summary>
        private readonly string _configurationLocation;

        public Autodesk.Revit.UI.UIApplication UiApp
        {
            get
            {
                return _uiApp;
            }
            set
            {
                _uiApp = value;
            }
        }

        //Main logic
        public IMessenger Messenger;
        public IEventAggregator EventAggregator;

        //Dimension elements
        public ElementPicker ElementPicker;

        //Paths
        public IProvider<string> SettingsLocationProvider;
        /// <summary>
        /// File-based repositories such as AppSettingsRepository's siblings,
        /// ElementMeasureConfigRepository and AvailableConfigurationRepository, take their folder
        /// from this provider rather than from a fixed string.
        /// </summary>
        public IProvider<string> ConfigurationsLocationProvider;
        public IProvider<ConfigurationPathConfig> ConfigurationPathsProvider;

        //Smart Dim Settings
        public ConfigurationFileRepository<AppSettings> AppSettingsRepository;

        //Schemas Factory
        public DimensionSchemaProvider SchemaProvider;
        public TextNoteSchemaProvider TextNoteSchemaProvider;
        public TagsSchemaProvider TagSchemaProvider;

        //Revit Objects
        public ActiveViewProvider ViewProvider;
        /// <summary>
        /// Wraps the document that was active when this instance was built, not whichever document
        /// is active later.
        /// </summary>
        public QuickProvider<Document> DocumentProvider;

        //Last Configuration Information
        public LastConfigurationInfoProvider LastConfigProvider;

        //Parameters
        public DocumentSharedParameterProvider SharedParameterProvider;
        public SmartDimensionsAvailableParametersProvider ParametersProvider;

        //Measure groups
        public MeasureGroupRepository MeasureGroupRepository;

        //Configurations
        public ConfigurationFileRepository<MeasureConfiguration> MeasureConfigRepository;
        public FiltersRepository FiltersRepository;
        public AvailableParameterFiltersRepository AvailableParameterFiltersRepository;

        //Entity Repositories
        public DimensionGroupEntityRepository DimensionGroupRepository;
        public TextNotesGroupEntityRepository TextNoteGroupEntityRepository;
        public TagEntityRepository TagEntityRepository;

        //Dimension lines types
        public DimensionTypesRepository DimensionTypeRepository;
        public TagTypesRepository TagTypeRepository;

        //Text note types
        public TextNoteTypesRepository TextNoteTypesRepository;
        public TextNoteParameterRepository TextNoteParameterRepository;

        //Smart Dimensions logic
        public ElementMeasureBuilderByConfigurationFactory ElementMeasureBuilderByConfigFactory;
        public FileRepository AvailableConfigurationRepository;
        public ElementMeasurerGeneric ElementMeasurerGeneric;
        public IMeasurer Measurer;
        public IDimensioner Dimensioner;
        public TreeViewTabProviderFactory TreeViewTabProviderFactory;
        public MeasureConfigCollectionProviderById MeasureConfigCollectionProvider;

        public ConfigurationFileRepository<ElementMeasureRule> ElementMeasureConfigRepository;
        public IProvider<ElementMeasureRule> ElementMeasureConfigProvider;

        /// <summary>
        /// Uses the application data tool folder for settings and its Configurations subfolder for
        /// configurations, and shows text note settings.
        /// </summary>
        public ItemsProvider(UIApplication uiApp) : this( uiApp,  AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), 
            Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "Configurations"), true)
        {
        }

        /// <summary>
        /// displayTextNoteSettings is only passed on to TreeViewTabProviderFactory. An open
        /// document is required, because ActiveUIDocument and its Document are dereferenced during
        /// initialization.
        /// </summary>
        public ItemsProvider(UIApplication uiApp, string settingsLocation, string configurationLocation, bool displayTextNoteSettings = true)
        {
            _uiApp = uiApp;
            _settingsLocation = settingsLocation;
            _configurationLocation = configurationLocation;
            InitializeItems(displayTextNoteSettings);
        }

        /// <summary>
        /// Creation order follows dependencies: each object is built after the fields it receives,
        /// so moving a line above its inputs would hand it a null field.
        /// </summary>
        private void InitializeItems(bool displayTextNoteSettings = true)
        {
            // Sets a static translation provider on FramingAssemblyDimensionConfigurationsShower
            // before any other object is created.
            FramingAssemblyDimensionConfigurationsShower.SetMeasureRuleTranslationProvider();

            //Main logic
            Messenger = new DefaultMessenger();
            EventAggregator = new EventAggregator();

            //Dimension elements
            ElementPicker = new ElementPicker(_uiApp.ActiveUIDocument);

            //Paths
            SettingsLocationProvider = new QuickProvider<string>(_settingsLocation);

            // SmartDimensionsCompositeRoot later calls Provide on this field, then edits and
            // persists the path config it gets back.
            ConfigurationPathsProvider =
                new CachedProvider<ConfigurationPathConfig>(new ConfigurationPathConfigProvider(_configurationLocation, _settingsLocation));

            // Must come after ConfigurationPathsProvider, which it takes as input together with
            // the document's display unit system.
            ConfigurationsLocationProvider =
                new ConfigurationPathProvider(ConfigurationPathsProvider, _uiApp.ActiveUIDocument.Document.DisplayUnitSystem);

            //Smart Dim Settings
            AppSettingsRepository = new ConfigurationFileRepository<AppSettings>(SettingsLocationProvider);

            //Available Configurations
            AvailableConfigurationRepository = new FileRepository(ConfigurationsLocationProvider, ".xml");

            //Schemas Factory
            SchemaProvider = new DimensionSchemaProvider(new SchemaFactory("DimensionRepository"));
            TextNoteSchemaProvider = new TextNoteSchemaProvider(new SchemaFactory("TextNoteRepository"));
            TagSchemaProvider = new TagsSchemaProvider(new SchemaFactory("TagRepository"));

            //Revit Objects
            ViewProvider = new ActiveViewProvider(_uiApp.ActiveUIDocument);
            DocumentProvider = new QuickProvider<Document>(_uiApp.ActiveUIDocument.Document);

            //Last Configuration Information
            LastConfigProvider = new LastConfigurationInfoProvider(AppSettingsRepository);

            //Parameters
            SharedParameterProvider = new DocumentSharedParameterProvider(DocumentProvider);
            // Built directly from the active document rather than through DocumentProvider;
            // measure groups, parameter filters and text note parameters all depend on it.
            ParametersProvider = SmartDimensionsAvailableParametersProvider.Create(_uiApp.ActiveUIDocument.Document, SharedParameterProvider);

            //Measure groups
            MeasureGroupRepository = new MeasureGroupRepository(ParametersProvider);

            //Configurations
            MeasureConfigRepository = new SmartDimensionConfigurationRepository(ConfigurationsLocationProvider.Provide(), DocumentProvider.Provide());

            //Rule
            ElementMeasureConfigRepository = new ConfigurationFileRepository<ElementMeasureRule>(ConfigurationsLocationProvider);
            ElementMeasureConfigProvider = new ElementMeasureRuleByConfigProvider(ElementMeasureConfigRepository);

            //Filters
            FiltersRepository = new FiltersRepository();
            AvailableParameterFiltersRepository = new AvailableParameterFiltersRepository(ParametersProvider, DocumentProvider.Provide());

            //Entity Repositories
            DimensionGroupRepository = new DimensionGroupEntityRepository(ViewProvider, SchemaProvider, dg => dg.ID);
            TextNoteGroupEntityRepository = new TextNotesGroupEntityRepository(ViewProvider, TextNoteSchemaProvider, dg => dg.ID);
            TagEntityRepository = new TagEntityRepository(ViewProvider, TagSchemaProvider, dg => dg.ID);

            //Dimension lines types
            DimensionTypeRepository = new DimensionTypesRepository(DocumentProvider);
            TagTypeRepository = new TagTypesRepository(DocumentProvider);

            //Text note types
            TextNoteTypesRepository = new TextNoteTypesRepository(DocumentProvider.Provide());
            TextNoteParameterRepository = new TextNoteParameterRepository(AvailableParameterFiltersRepository);

            //Smart Dimensions logic
            ElementMeasureBuilderByConfigFactory = new ElementMeasureBuilderByConfigurationFactory(MeasureGroupRepository, FiltersRepository, AvailableParameterFiltersRepository,
                DocumentProvider, ViewProvider);

            // Receives the view ViewProvider returns at this moment, not the provider itself.
            Measurer = new Measurer(ViewProvider.Provide());

            Document doc = DocumentProvider.Provide();

            Autodesk.Revit.Creation.Document docCreate = null;

            // If reading doc.Create throws, the exception is swallowed and the Dimensioner below
            // receives null.
            try { docCreate = doc.Create; }
            catch { }

            Dimensioner = new Dimensioner(docCreate);

            ElementMeasurerGeneric = new ElementMeasurerGeneric(Measurer, Dimensioner, ViewProvider, DocumentProvider);

            // Projects each filter display model to a plain DisplayModel with the same Id and
            // Name; the tree-view factory reads these through the CachedGetRepository keyed by Id.
            var availableTypeProvider = new CastRepository<BelveTra.Common.Model.DisplayModel<Common.Providers.IFilterProvider>, BelveTra.Common.Model.DisplayModel>
                (FiltersRepository, m => new BelveTra.Common.Model.DisplayModel(m.Id, m.Name));

            // Gathers the type, filter, measure group and text note repositories plus the shared
            // EventAggregator; the constructor's displayTextNoteSettings flag arrives here.
            TreeViewTabProviderFactory = new TreeViewTabProviderFactory(DimensionTypeRepository,
                TagTypeRepository,
                new CachedGetRepository<BelveTra.Common.Model.DisplayModel>(availableTypeProvider, m => m.Id),
                AvailableParameterFiltersRepository, MeasureGroupRepository, EventAggregator,
                 TextNoteTypesRepository, TextNoteParameterRepository, displayTextNoteSettings);

            // Needs LastConfigProvider, so it stays after the app settings chain it is built on.
            MeasureConfigCollectionProvider = new MeasureConfigCollectionProviderById(LastConfigProvider);
        }
    }
}
