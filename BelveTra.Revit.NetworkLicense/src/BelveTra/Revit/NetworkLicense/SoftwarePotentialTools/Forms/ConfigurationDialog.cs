/*
 * A WPF window shows a folder box, filled with the directory of the path stored in the user
 * licence, and an OK button. On OK the folder and the user licence go to
 * NetworkLicenseLocationManager. The dialog result tells whether there was a user licence to store
 * the folder in.
 */
using System.Windows;
using System.Windows.Controls;
using Localization = Ac.Mui.Localization;
using BelveTra.Revit.NetworkLicense.Classes;

namespace BelveTra.Revit.NetworkLicense.SoftwarePotentialTools.Forms
{
    /// <summary>
    /// Sets the folder of the shared network licence file; accepting stores it in the user licence.
    /// </summary>
    public class ConfigurationDialog : Window
    {
        public ConfigurationDialog()
        {
            Title = Localization.GetString("messageConfigureLicencePath");
            SizeToContent = SizeToContent.WidthAndHeight;
            var userLicense = NetworkLicenseManager.OpenUserLicense();
            // GetDirectoryName gives null for a null path, so a missing licence or path shows an
            // empty box.
            var folder = new TextBox { Width = 300, Text = System.IO.Path.GetDirectoryName(userLicense?.LicensePath) ?? string.Empty };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 88 };
            ok.Click += (s, e) =>
            {
                if (userLicense != null)
                    NetworkLicenseLocationManager.SetNetworkLicenceLocation(userLicense, folder.Text);
                DialogResult = userLicense != null;
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12) };
            panel.Children.Add(folder);
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
