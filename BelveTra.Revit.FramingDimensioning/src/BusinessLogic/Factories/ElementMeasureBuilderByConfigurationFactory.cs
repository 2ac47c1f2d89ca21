/*
 * Builds, for each MeasureConfiguration, a factory that turns ElementOrLinkedElement sequences
 * into SystemMeasurementInfo. The three lookup repositories and the document and view providers
 * are injected once and shared by every factory it creates; only the configuration differs from
 * one Create call to the next. Nothing is cached, so each Create returns a new
 * SystemMeasurementInfoFactoryByConfiguration.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Model;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.Common.Providers;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories
{
    /// <summary>
    /// Builds the SystemMeasurementInfoFactoryByConfiguration of a measure configuration with the
    /// lookup repositories it was given.
    /// </summary>
    public class ElementMeasureBuilderByConfigurationFactory : IElementMeasureBuilderFactory<MeasureConfiguration>
    {
        /// <summary>
        /// Element comparers, looked up by category and id.
        /// </summary>
        private readonly IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> _equalityComparerRepository;
        /// <summary>
        /// Filter providers, looked up through the maybe-returning repository.
        /// </summary>
        private readonly IGetRepositoryWithMaybe<DisplayModel<IFilterProvider>> _filtersRepository;
        /// <summary>
        /// Parameter filters for elements, looked up by category.
        /// </summary>
        private readonly IGetRepositoryWithCategory<IFilterBy<Element, Parameter, object>> _availableParameterFiltersRepository;
        /// <summary>
        /// Supply the document and view to each created factory instead of fixed instances.
        /// </summary>
        private readonly IProvider<Document> _docProvider;
        private readonly IProvider<View> _viewProvider;

        public ElementMeasureBuilderByConfigurationFactory(
            IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> equalityComparerRepository,
            IGetRepositoryWithMaybe<DisplayModel<IFilterProvider>> filtersRepository,
            IGetRepositoryWithCategory<IFilterBy<Element, Parameter, object>> availableParameterFiltersRepository,
            IProvider<Document> docProvider,
            IProvider<View> viewProvider)
        {
            _equalityComparerRepository = equalityComparerRepository;
            _filtersRepository = filtersRepository;
            _availableParameterFiltersRepository = availableParameterFiltersRepository;
            _docProvider = docProvider;
            _viewProvider = viewProvider;
        }

        public IFactory<SystemMeasurementInfo, IEnumerable<ElementOrLinkedElement>> Create(MeasureConfiguration configuration)
        {
            // Arguments go in the constructor's order, configuration first. Swapping two arguments
            // of the same type would not be caught by the compiler.
            return new SystemMeasurementInfoFactoryByConfiguration(configuration, _equalityComparerRepository,
                _filtersRepository, _availableParameterFiltersRepository, _docProvider, _viewProvider);
        }
    }
}
