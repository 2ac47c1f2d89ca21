/*
 * Assembles the dimension configuration window's view model from the shared ItemsProvider. A
 * DimensionConfigurationViewModel built from the event aggregator and the dimension and tag type
 * repositories is wrapped in the main view model, together with the measure-config repository, the
 * config provider and the aggregator. A document container is then attached.
 */
using Ac.Mui;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;

using BelveTra.Repository.Repositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers {
    public class DimensionConfigurationMainViewModelProvider : IProvider<DimensionConfigurationMainViewModel>
    {
        private ItemsProvider _provider;

        public DimensionConfigurationMainViewModelProvider(ItemsProvider provider) {
            _provider = provider;
        }

        public DimensionConfigurationMainViewModel Provide() {

            // The rule is created only to read its default Name, which is passed as the last
            // constructor argument.
            ElementMeasureRule rule = new ElementMeasureRule();
            DimensionConfigurationViewModel dimConfigVM = new DimensionConfigurationViewModel(_provider.EventAggregator, _provider.DimensionTypeRepository, _provider.TagTypeRepository);
            DimensionConfigurationMainViewModel viewModel = new DimensionConfigurationMainViewModel(dimConfigVM, 
                _provider.ElementMeasureConfigRepository, _provider.ElementMeasureConfigProvider, _provider.EventAggregator, rule.Name);
            // Each call reads the document current at that moment and wraps its Application in a
            // new UIApplication, so DocumentProvider must return a non-null document here.
            viewModel.DocHolder = new ElementExtentions.DocumentContainer(new UIApplication(_provider.DocumentProvider.Provide().Application));

            return viewModel;
        }
    }

}
