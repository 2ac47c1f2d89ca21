/*
 * Implements three ICommandStart commands that each take the UIApplication and return a Revit
 * Result. DeleteDimensions has the user pick one dimension accepted by both filters and deletes it
 * through a DimensionManager. DeleteDimensionsInView clears every group from the dimension,
 * text-note and tag repositories. DimensionElement picks an element, loads the measure
 * configuration, measures the element and persists the resulting dimensions. Each document change
 * runs between Transaction.Start and Commit, because Revit rejects model changes outside an open
 * transaction.
 */
using Ac.Mui;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service.Interfaces;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using System.Linq;


using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;




namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
    public class DeleteDimensions : ICommandStart
    {
        public Result Start(UIApplication uiApp)
        {
            var itemsProvider = ItemsProviderFactory.Create(uiApp);
            // The picker receives both filters wrapped in ComposedByAndSelectionFilter. The type
            // filter admits Dimension elements, and DimensionFilter consults the schema provider.
            var filters = new ISelectionFilter[] {
                new Common.Pickers.Filters.TypeSelectionFilter<Dimension>(),
                new BusinessLogic.Filters.DimensionFilter(itemsProvider.SchemaProvider) };
            IElementPicker elementPicker = new ElementPicker(uiApp.ActiveUIDocument, new Common.Pickers.Filters.ComposedByAndSelectionFilter(filters));
            Element element = elementPicker.PickElement();

            // Returning before the transaction is created leaves the document untouched when the
            // pick yields no element.
            if (element == null) return Result.Cancelled;

            // The entity repository is built over the picked element alone. String ids are
            // converted with Guid.Parse, which throws FormatException on a malformed id.
            var dimensionManager = new DimensionManager(
                new EntityRepository<string>(
                    new BelveTra.Common.ValueProviders.Implementations.Elements.ElementProvider<Element>(
                        element),
                    (o) => System.Guid.Parse(o)),
                itemsProvider.DimensionGroupRepository,
                itemsProvider.TextNoteGroupEntityRepository,
                itemsProvider.TagEntityRepository,
                itemsProvider.Messenger);

            // If Delete throws, Commit is skipped, and disposing the started transaction rolls it
            // back.
            using (var transaction = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("deleteDimensions")))
            {
                transaction.Start();
                dimensionManager.Delete();
                transaction.Commit();
            }
            return Result.Succeeded;
        }
    }

    public class DeleteDimensionsInView : ICommandStart
    {
        public Result Start(UIApplication uiApp)
        {
            var itemsProvider = ItemsProviderFactory.Create(uiApp);

            using (var transaction = new Transaction(uiApp.ActiveUIDocument.Document, Ac.Mui.Localization.GetString("deleteDimensionsInView")))

            {
                transaction.Start();
                // All three repositories are cleared inside this one transaction, so the removals
                // commit together as a single undo step.
                foreach (DimensionGroup entity in itemsProvider.DimensionGroupRepository.Get())
                    itemsProvider.DimensionGroupRepository.Delete(entity.ID);

                foreach (DimensionGroup entity in itemsProvider.TextNoteGroupEntityRepository.Get())
                    itemsProvider.TextNoteGroupEntityRepository.Delete(entity.ID);

                foreach (DimensionGroup entity in itemsProvider.TagEntityRepository.Get())
                    itemsProvider.TagEntityRepository.Delete(entity.ID);

                transaction.Commit();
            }
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Start that dimensions one element selected from UI
    /// </summary>
    public class DimensionElement : ICommandStart
    {
        private readonly string _configurationPath = null;

        /// <summary>
        /// Initialize instance with configuration path, loads configuration from path
        /// </summary>
        /// <param name="configurationPath">configuration path, if is null, loads configuration from application storage</param>
        public DimensionElement(string configurationPath = null)
        {
            _configurationPath = configurationPath;
        }

        public Result Start(UIApplication uiApp)
        {
            // The check happens before anything is picked. A DefaultMessenger is created directly
            // because no items provider exists yet at this point.
            if (uiApp.ActiveUIDocument.ActiveView.ViewType == ViewType.ThreeD)
            {
                var messenger = new DefaultMessenger();
                messenger.ShowMessage(Localization.GetString("messageCannotDimensionIn3dViews"), Localization.GetString("captionFailed"));
                return Result.Failed;
            }


            Element elementWithOriginSet = new ElementPicker(
                uiApp.ActiveUIDocument).PickElement();
            // Both a null pick and an element whose Category is null end the command as Cancelled.
            if ((elementWithOriginSet?.Category) == null)
            {
                return Result.Cancelled;
            }


            ItemsProvider itemsProvider;
            // A non-empty configuration path is passed in both path arguments, together with true.
            // A null or empty path falls back to the factory, as IsNullOrEmpty treats "" like
            // null.
            if (!string.IsNullOrEmpty(_configurationPath))
            {
                itemsProvider = new ItemsProvider(uiApp,
                 _configurationPath,
                 _configurationPath,
                 true);
            }
            else
            {
                itemsProvider = ItemsProviderFactory.Create(uiApp);
            }

            var config = itemsProvider.ElementMeasureConfigProvider.Provide();

            // A configuration that lacks CutsSettings gets a default instance before measuring. A
            // null configuration is passed on unchanged.
            if (config != null && config.CutsSettings == null)
            {
                config.CutsSettings = new BusinessLogic.Model.Rule.CutsSettings();
            }
            

            // The active document is stored in a static global before the measurer is built and
            // run. Whichever command ran last therefore determines the document that later readers
            // see.
            BelveTra.Revit.FramingExtensions4D.GLOBAL_SETTINGS.DocumentStatic = uiApp.ActiveUIDocument.Document;

            // The provider picks a measurer for this element from the configuration, and the same
            // element is then measured inside the transaction.
            var measurer = new Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers.Providers.ElementMeasurerProviderByBuiltInCategoryAndRules(new ElementExtentions.DocumentContainer(uiApp), config).Provide(elementWithOriginSet);

            using (var transaction = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("dimensionElement")))
            {
                transaction.Start();
              
                var dims = measurer.Measure(elementWithOriginSet);
                // Dimensions are persisted only when Measure returns a non-empty result. Otherwise
                // the transaction still commits whatever Measure changed.
                if (dims != null && dims.Any())
                {
                    // The persister gets Guid.Empty, the string "none" and a repository from
                    // DimensionGroupEntityRepositoryProvider, not the items provider's repository.
                    var persiter = new Revit.FramingDimensioning.BusinessLogic.Manager.DimensionPersister(System.Guid.Empty, "none", new DimensionGroupEntityRepositoryProvider(uiApp).Provide());
                    persiter.SaveDimensions(dims);
                    
                }
                transaction.Commit();
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Dimension element (not used any more)
        /// </summary>
        public Result StartInitialNotUsed(UIApplication uiApp)
        {
         

            var itemsProvider = ItemsProviderFactory.Create(uiApp);


            // The 3D check reads the view from the items provider's ViewProvider, unlike Start,
            // which reads the active view directly.
            if (itemsProvider.ViewProvider.Provide().ViewType == ViewType.ThreeD)
            {
                itemsProvider.Messenger.ShowMessage(Localization.GetString("messageCannotDimensionIn3dViews"), Localization.GetString("captionFailed"));
                return Result.Failed;
            }

            Element elementForDimensions = itemsProvider.ElementPicker.PickElement();
            if (elementForDimensions == null)
            {
                return Result.Cancelled;
            }

            var config = itemsProvider.ElementMeasureConfigProvider.Provide();

            var measurer = new BusinessLogic.Measure.ElementMeasurers.ElementMeasurerGeneric(
                uiApp.ActiveUIDocument);

            // The dimension type is resolved by config.DimensionType.Id and assigned to the
            // measurer's Dimensioner before MeasureElement runs.
            measurer.Dimensioner.DimensionType = itemsProvider
                .DimensionTypeRepository
                .GetDimensionType((config.DimensionType.Id));


            BelveTra.Revit.FramingExtensions4D.GLOBAL_SETTINGS.DocumentStatic = uiApp.ActiveUIDocument.Document;
            using (var transaction = new Transaction(uiApp.ActiveUIDocument.Document, "main116"))
            {
                transaction.Start();
                var dims = measurer.MeasureElement(
                        elementForDimensions,
                        config,
                        null);

                // The result of MeasureElement is saved through the items provider's
                // DimensionGroupRepository without an emptiness check.
                var persiter = new Revit.FramingDimensioning.BusinessLogic.Manager.DimensionPersister(System.Guid.Empty, "none", itemsProvider.DimensionGroupRepository);
                persiter.SaveDimensions(dims);
                transaction.Commit();
            }
            return Result.Succeeded;
        }
    }
}
