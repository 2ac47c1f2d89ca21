using System;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Translation;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    /// <summary>
    /// Where the framing tools reach the Smart Dimensions configurations: the tool that embeds
    /// Smart Dimensions sets how the configuration tree is made.
    /// </summary>
    public static class FramingAssemblyDimensionConfigurationsShower
    {
        /// <summary>
        /// Gives the provider of the configuration tree's view model (a MainTreeViewModel); typed
        /// by its base so that this class loads where WPF does not.
        /// </summary>
        public static Func<IProvider<ViewModelBaseForDetails>> GetDimensioningViewModel;

        /// <summary>
        /// Measure rule captions are translated through this part's translation provider.
        /// </summary>
        public static void SetMeasureRuleTranslationProvider()
        {
            FramingDimensioningTranslationProvider.TranslationProvider = new FramingExtensions4DResxTranslationProvider();
        }
    }
}
