/*
 * Serves a fixed in-memory table of element grouping value providers through the repository
 * interfaces. The table is built in the constructor and never changes, so Get() and Get(string)
 * only read it.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class ElementGroupProviderRepository : IGetRepositoryWithMaybe<IValueProvider<Element, int>>, IGetRepositoryWithId<IValueProvider<Element, int>>
    {
        private IDictionary<object, IValueProvider<Element, int>> _valueProviders;

        /// <summary>
        /// The table is filled here, so the lookup methods never see a null dictionary.
        /// </summary>
        public ElementGroupProviderRepository()
        {
            InitializeAvailableValueProviders();
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the table.
        /// </summary>
        public List<IValueProvider<Element, int>> Get() {
            return _valueProviders.Values.ToList();
        }

        public Maybe<IValueProvider<Element, int>> Get(string id)
        {
            return _valueProviders.ContainsKey(id) ? Maybe<IValueProvider<Element, int>>.Some(_valueProviders[id]) : Maybe<IValueProvider<Element, int>>.None();
        }

        private void InitializeAvailableValueProviders()
        {
            _valueProviders = new Dictionary<object, IValueProvider<Element, int>>
            {
                { 1, null },
                { 2, null }
            };
        }
    }
}
