/*
 * Same lookup as by ID, keyed by name. The base CollectionItemProvider gets a selector returning
 * each wrapper's Name and the string comparerTo to match against.
 */
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers
{
    internal class MeasureConfigCollectionProviderByName : CollectionItemProvider<MeasureConfigurationWrapper>
    {
        public MeasureConfigCollectionProviderByName(string comparerTo)
            : base(
                  new QuickValueProvider<MeasureConfigurationWrapper>(t => t.Name),
                  comparerTo)
        {
        }
    }
}
