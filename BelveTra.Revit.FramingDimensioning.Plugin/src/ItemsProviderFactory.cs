/*
 * Creates ItemsProvider instances, letting a host replace the default construction through
 * ExternalItemsProviderFactory.
 */
using BelveTra.Revit.FramingDimensioning.Plugin;
using Autodesk.Revit.UI;
using System;

namespace BelveTra.Revit.FramingDimensioning.Plugin
{
    public static class ItemsProviderFactory
    {
        /// <summary>
        /// When set, Create delegates to it entirely; when null, the one-argument ItemsProvider
        /// constructor is used.
        /// </summary>
        public static System.Func<UIApplication, ItemsProvider> ExternalItemsProviderFactory;

        public static ItemsProvider Create(UIApplication uiApp)
        {
            if (ExternalItemsProviderFactory != null)
            {
                return ExternalItemsProviderFactory.Invoke(uiApp);
            }

            return new ItemsProvider(uiApp);
        }
    }
}
