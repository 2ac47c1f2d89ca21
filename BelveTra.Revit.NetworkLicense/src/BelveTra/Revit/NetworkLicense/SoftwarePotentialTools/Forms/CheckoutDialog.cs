/*
 * A WPF window, titled with the current component's display name, shows the message from a licence
 * check of that component. Its button asks the network licence manager for a seat, and the answer
 * becomes the window's DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using BelveTra.Revit.NetworkLicense.Classes;

namespace BelveTra.Revit.NetworkLicense.SoftwarePotentialTools.Forms
{
    /// <summary>
    /// Shows the licence state of the current component and takes a network licence on request.
    /// </summary>
    public class CheckoutDialog : Window
    {
        public CheckoutDialog()
        {
            Title = CurrentComponent.Component?.DisplayName;
            SizeToContent = SizeToContent.WidthAndHeight;
            // Only the message is used. The window opens whatever the check returns.
            NetworkLicenseManager_Runner.NetworkLicenseManager.CheckLicense(CurrentPackage.Package, CurrentComponent.Component, out string message);
            var checkout = new Button { Content = "Check out", Width = 88 };
            // Assigning DialogResult closes a window opened with ShowDialog and reports whether a
            // seat was taken.
            checkout.Click += (s, e) => DialogResult = NetworkLicenseManager_Runner.NetworkLicenseManager.GetLicense(CurrentPackage.Package, CurrentComponent.Component);
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message });
            panel.Children.Add(checkout);
            Content = panel;
        }
    }
}
