/*
 * Adds an attached Html property that, whenever its value changes, makes a WebBrowser display that
 * string as its page content.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.CommonControls.UI.ToolTipModlessWindow
{
    /// <summary>
    /// Lets a WebBrowser show an HTML string bound from a view model.
    /// </summary>
    public static class WebBrowserHtml
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
            "Html", typeof(string), typeof(WebBrowserHtml), new PropertyMetadata(null, OnHtmlChanged));

        public static string GetHtml(DependencyObject d) => (string)d.GetValue(HtmlProperty);

        public static void SetHtml(DependencyObject d, string value) => d.SetValue(HtmlProperty, value);

        private static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only WebBrowser targets react. Null or empty text is replaced by a single space, so
            // clearing the bound value shows a blank page.
            if (d is WebBrowser browser) browser.NavigateToString(string.IsNullOrEmpty(e.NewValue as string) ? " " : (string)e.NewValue);
        }
    }
}
