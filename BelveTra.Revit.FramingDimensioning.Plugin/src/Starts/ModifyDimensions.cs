/*
 * Lets the user pick one dimension, finds the dimension group and measure configuration stored for
 * it, shows the configuration tree limited to that configuration, and then rebuilds the dimension
 * inside a Revit transaction. Each step can stop the command early. The picker returning nothing
 * gives Cancelled. A group with no configuration gives Failed. A configuration name that the
 * repository cannot resolve gives Cancelled. Closing the dialog without confirming gives
 * Cancelled. Only a confirmed dialog reaches the transaction.
 */
using Ac.Mui;
using Mui = Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Pickers.Filters;
using BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels;
using System;
using System.Linq;
using Dimension = Autodesk.Revit.DB.Dimension;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
   public class ModifyDimensions : ICommandStart
   {
      private readonly string _configurationPath;

      public ModifyDimensions(string configurationPath = null)
      {
         _configurationPath = configurationPath;
      }

      public Result Start(UIApplication uiApp)
      {
         // A null or empty path uses the factory's default providers. Otherwise the given path is
         // passed to ItemsProvider for both path arguments.
         var providers = string.IsNullOrEmpty(_configurationPath) ? ItemsProviderFactory.Create(uiApp) : new ItemsProvider(uiApp, _configurationPath, _configurationPath, true);

         // A null configurations location stops the command before anything is picked.
         if (providers.ConfigurationsLocationProvider.Provide() == null)
         {
            providers.Messenger.ShowError(Mui.Localization.GetString("messageConfigPathIsInvalidOrDoesntExist"), Mui.Localization.GetString("captionPath"));
            return Result.Failed;
         }
         var elementPicker = new ElementPicker(uiApp.ActiveUIDocument, new TypeSelectionFilter<Dimension>());
         var configRepository = providers.MeasureConfigRepository;
         var groupRepository = providers.DimensionGroupRepository;
         var messenger = providers.Messenger;

         // The picker was built with a Dimension type filter, so only dimensions can be chosen. A
         // null result means the user aborted the pick.
         var element = elementPicker.PickElement();
         if (element == null)
         {
            return Result.Cancelled;
         }
         // Reads the string entries stored on the picked element. The lambda turns each entry into
         // a Guid for the repository.
         var idRepo = new EntityRepository<string>(new ElementProvider<Element>(element), o => Guid.Parse(o));
         // An element with no stored id falls back to Guid.Empty. The group lookup then finds
         // nothing usable, and the check below reports it.
         string id = idRepo.Get().FirstOrDefault() ?? Guid.Empty.ToString();
         // Parsing and re-formatting the id means the key is always passed to the group repository
         // in one Guid text format.
         var groupConfig = groupRepository.Get(Guid.Parse(id).ToString()).Value;
         if (groupConfig == null || groupConfig.ConfigID == Guid.Empty)
         {
            messenger.ShowMessage(Mui.Localization.GetString("messageDimensionDoesNotHaveAnyConfig"), Mui.Localization.GetString("captionNotFound"));
            return Result.Failed;
         }
         // Wraps the configuration repository so it is keyed by the group's ConfigName alone. The
         // tree then offers just the configuration this dimension was made with.
         var configRepo = new OneItemRepository<MeasureConfiguration>(configRepository, groupConfig.ConfigName);
         if (configRepo.Get(groupConfig.ConfigName).HasValue == false)
         {
            messenger.ShowMessage(Mui.Localization.GetString("messageConfigNotFound"), Mui.Localization.GetString("captionNotFound"));
            return Result.Cancelled;
         }

         var TreeConfigurationViewModelProvider = new MainTreeViewModelProvider(providers, new BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers.CenterScreenViewPositionInitalizer(),  null, true, true);

         
         MainTreeViewModel viewModel = TreeConfigurationViewModelProvider.Provide();
         // Swaps the selection view model's source to the one-item repository before the view is
         // shown.
         viewModel.ConfigurationSelectionViewModel.ChangeRepository(configRepo);
         if (viewModel.ShowView() == false)
         {
            return Result.Cancelled;
         }
         // The manager gets its own entity repository over the same picked element, plus the
         // group, text note and tag repositories.
         var manager = new DimensionManager(new EntityRepository<string>(new ElementProvider<Element>(element), o => Guid.Parse(o)), groupRepository, providers.TextNoteGroupEntityRepository, providers.TagEntityRepository, messenger);
         using (Transaction tr = new Transaction(uiApp.ActiveUIDocument.Document, Mui.Localization.GetString("modifyDimensions")))
         {
            tr.Start();
            // Revit only accepts model changes inside a started transaction. The update must
            // therefore sit between Start and Commit, so it lands as one undoable step named by
            // the localized text.
            manager.Update(viewModel.ConfigurationSelectionViewModel.SelectedMeasureConfiguration.Model, providers.ElementMeasurerGeneric, providers.ElementMeasureBuilderByConfigFactory, providers.ParametersProvider);
            tr.Commit();
         }
         return Result.Succeeded;
      }
   }
}
