using System;
using System.Windows;

namespace BelveTra.CommonControls.UI.TreeConfiguration
{
    /// <summary>
    /// Gives a tree configuration window the shared templates and styles of the suite's controls.
    /// </summary>
    public static class TreeConfigWindowHelper
    {
        public static void SetTemplateDictionaries(TreeConfigMainWindow window)
        {
            window.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/BelveTra.Revit.WPFStyles;component/Themes/Generic.xaml")
            });
        }
    }
}
