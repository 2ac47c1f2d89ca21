/*
 * Updates dimensions in the active document within one Revit transaction. Start picks an
 * ItemsProvider and builds a DimensionManager from the provider's dimension group, text note group
 * and tag repositories with an EmptyMessenger. Inside a transaction named with the localized
 * label, it then calls UpdateAll with the provider's measure configs, measurer, builder factory
 * and parameters.
 */
using System.IO;
using Ac.Mui;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelveTra.Repository.Repositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using System.Text;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.Common.Selectors;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Utilities.Extensions;
using BelveTra.Common;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts {
 public class UpdateDimensionsInView : ICommandStart {
        private readonly string _configurationPath;
        public UpdateDimensionsInView(string configurationPath = null) {
            _configurationPath = configurationPath;
        }
        public Result Start(UIApplication uiApp) {
            ItemsProvider provider;
            // A null or empty path falls back to ItemsProviderFactory; otherwise the same path is
            // given as both path arguments.
            if (!string.IsNullOrEmpty(_configurationPath)) {
                provider = new ItemsProvider(uiApp, _configurationPath, _configurationPath, true);
            } else {
                provider = ItemsProviderFactory.Create(uiApp);
            }

            DimensionManager manager = new DimensionManager(null, provider.DimensionGroupRepository, provider.TextNoteGroupEntityRepository, provider.TagEntityRepository, new EmptyMessenger());

            using (Transaction trans = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("updateDimensionsInView"))) {
                // UpdateAll runs between Start and Commit, so its model changes form one undoable
                // step. If it throws, Commit is skipped and disposing the uncommitted transaction
                // rolls the changes back.
                trans.Start();

                manager.UpdateAll(provider.MeasureConfigRepository, provider.ElementMeasurerGeneric, provider.ElementMeasureBuilderByConfigFactory, provider.ParametersProvider);

                trans.Commit();
            }
            
            // Succeeded is returned whenever no exception escapes, because UpdateAll's outcome is
            // not inspected.
            return Result.Succeeded;
        }
    }
}
