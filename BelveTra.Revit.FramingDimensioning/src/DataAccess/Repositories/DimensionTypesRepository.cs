/*
 * Lists the project's linear dimension types as display models keyed by UniqueId, built once from
 * the provided document on first use. GetDimensionType turns an id back into the Revit element,
 * and it falls back to the first listed type when the id is unknown.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Common.ValueProviders.Interfaces;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class DimensionTypesRepository : IDimensionTypesRepository
    {
        private IProvider<Document> _documentProvider;

        /// <summary>
        /// Filled from the document given at first access and not refreshed, so types added to the
        /// project later do not appear.
        /// </summary>
        private IDictionary<string, DisplayModel> _dimensionTypeModels;

        public DimensionTypesRepository(IProvider<Document> documentProvider) {
            _documentProvider = documentProvider;
        }

        public List<DisplayModel> Get() {
            return GetDimensionTypes().Values.ToList();
        }

        public Maybe<DisplayModel> Get(string id)
        {
            string strId = id.ToString();
            if (GetDimensionTypes().ContainsKey(strId))
            {
                return Maybe<DisplayModel>.Some(GetDimensionTypes()[strId]);
            }
            else
                return Maybe<DisplayModel>.None();
        }

        private IDictionary<string, DisplayModel> GetDimensionTypes()
        {
            if (_dimensionTypeModels == null)
            {
                // Each type becomes a DisplayModel with its UniqueId as Id and its Name, and
                // ToDictionary keys on that Id.
                _dimensionTypeModels = DimensionUtils
                    .GetLinearDimensionTypesInProject(_documentProvider.Provide())
                    .Select(d => new DisplayModel(d.UniqueId, d.Name))
                    .ToDictionary(d => d.Id, d => d);
            }
            return _dimensionTypeModels;
        }

        public DimensionType GetDimensionType(string id)
        {
            Maybe<DisplayModel> maybeDimensionType = Get(id);
            DimensionType dimensionType = null;
            maybeDimensionType
                .Do(d => dimensionType = (DimensionType)_documentProvider.Provide().GetElement(d.Id));

            // For example, an unknown id gives None, dimensionType stays null, and the element for
            // the first entry Get() lists is returned. First() throws when the project has no
            // linear dimension types.
            return dimensionType ?? (DimensionType)_documentProvider.Provide().GetElement(Get().First().Id);
        }
    }
}
