using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.CommonControls.UI.TreeConfiguration
{
    /// <summary>
    /// Chooses a tab's page template by looking up a resource keyed by the tab view model's TAG,
    /// falling back to DefaultTemplate.
    /// </summary>
    public class TreeWindowTabContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// This property holds the default DataTemplate.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any failure in the lookup is swallowed so a missing or broken resource still yields
            // DefaultTemplate rather than an exception.
            try
            {
                //Get instance of ITreeViewTabProvider
                ITreeViewTabProvider vm = item as ITreeViewTabProvider;

                if (vm != null)
                {
                    FrameworkElement element = container as FrameworkElement;

                    if (element != null)
                    {
                        //Retrieve the DataTemplate by the tab's tag.
                        DataTemplate dataTemplate = element.TryFindResource(vm.TAG) as DataTemplate;

                        //If the DataTemplate exists, Return it.
                        if (dataTemplate != null)
                            return dataTemplate;
                    }
                }
            }
            catch (Exception)
            {
                //Do nothing here...
            }

            // Reached for non-ITreeViewTabProvider items, non-FrameworkElement containers, or when
            // no DataTemplate is found under the tag.
            return DefaultTemplate;   //otherwise, return the default page template.
        }
    }
}
