/*
 * Loads the ElementMeasureRule stored under the default rule's name, or returns a freshly
 * constructed rule when the repository has none.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Utilities.Extensions;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers {
    public class ElementMeasureRuleByConfigProvider : IProvider<ElementMeasureRule> {
        private IGetRepositoryWithMaybe<ElementMeasureRule> _repository;
        private string _ruleName;

        public ElementMeasureRuleByConfigProvider(IGetRepositoryWithMaybe<ElementMeasureRule> repository) {
            _repository = repository;
            // The lookup key is fixed at construction from a default rule's Name, so every Provide
            // call queries the same entry.
            _ruleName = new ElementMeasureRule().Name;
        }

        public ElementMeasureRule Provide() {
            Maybe<ElementMeasureRule> rule = _repository.Get(_ruleName);

            if(rule.HasValue)
                return rule.Value;

            return new ElementMeasureRule();
        }
    }
}
