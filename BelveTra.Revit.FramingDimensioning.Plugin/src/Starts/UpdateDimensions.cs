/*
 * Lets the user pick an element with the providers' picker and rebuilds its dimensions in one
 * Revit transaction. No dialog is shown. The manager receives the whole measure configuration
 * repository instead of one chosen configuration. A pick that returns null ends the command as
 * Cancelled before any transaction is opened.
 */
using Ac.Mui;
using Mui = Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using System;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
   public class UpdateDimensions : ICommandStart
   {
      private readonly string _configurationPath;

      public UpdateDimensions(string configurationPath = null)
      {
         _configurationPath = configurationPath;
      }

      public Result Start(UIApplication uiApp)
      {
         var providers = string.IsNullOrEmpty(_configurationPath) ? ItemsProviderFactory.Create(uiApp) : new ItemsProvider(uiApp, _configurationPath, _configurationPath, true);

         // Unlike ModifyDimensions, the picker comes from the providers, so its filter is whatever
         // the providers configured.
         var element = providers.ElementPicker.PickElement();
         if (element == null)
         {
            return Result.Cancelled;
         }

         // The manager reads the string entries stored on the picked element, with the lambda
         // parsing each one as a Guid, and works with the group, text note and tag repositories.
         var manager = new DimensionManager(new EntityRepository<string>(new ElementProvider<Element>(element), o => Guid.Parse(o)), providers.DimensionGroupRepository, providers.TextNoteGroupEntityRepository, providers.TagEntityRepository, providers.Messenger);
         using (Transaction tr = new Transaction(uiApp.ActiveUIDocument.Document, Mui.Localization.GetString("updateDimensions")))
         {
            tr.Start();
            // Revit requires an open transaction for model changes. The whole update is committed
            // as one undoable step with the localized name.
            manager.Update(providers.MeasureConfigRepository, providers.ElementMeasurerGeneric, providers.ElementMeasureBuilderByConfigFactory, providers.ParametersProvider);
            tr.Commit();
         }
         return Result.Succeeded;
      }
   }
}
