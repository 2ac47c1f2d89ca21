/*
 * Picks a MeasureConfigurationWrapper by its ID. The base CollectionItemProvider gets a selector
 * that reads each wrapper's ID and the Guid to compare it against.
 */
using System;

using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers
{
    public class MeasureConfigCollectionProviderById : CollectionItemProvider<MeasureConfigurationWrapper>
    {
        /// <summary>
        /// idProvider is read once, during construction, so a later change in the Guid it would
        /// provide is not seen by this instance.
        /// </summary>
        public MeasureConfigCollectionProviderById(IProvider<Guid> idProvider)
            : base(
                  new QuickValueProvider<MeasureConfigurationWrapper>(t => t.ID),
                  idProvider.Provide())
        {
        }
    }
}
