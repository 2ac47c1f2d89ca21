/*
 * A control whose look comes entirely from the theme style keyed to its own type; its static
 * constructor also removes it from Tab order.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.WPFStyles.Controls
{
    public class XamlImage : Control
    {
        static XamlImage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XamlImage),
                new FrameworkPropertyMetadata(typeof(XamlImage)));

            IsTabStopProperty.OverrideMetadata(typeof(XamlImage),
                new FrameworkPropertyMetadata(false));
        }
    }
}
