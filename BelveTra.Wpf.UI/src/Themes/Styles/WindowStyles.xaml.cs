/*
 * Handles the chrome buttons in this resource dictionary's window templates: close, maximize or
 * restore, minimize, theme toggle, help and sync. The window handlers find their window through
 * the sender's TemplatedParent, so these buttons must sit directly in a Window's ControlTemplate
 * or the cast throws. Help and sync are forwarded as Prism events through the aggregator fetched
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using BelveTra.Wpf.UI.Events;
using BelveTra.Wpf.UI.Interfaces;
using Prism.Events;

namespace BelveTra.Wpf.UI.Themes.Styles
{
  public partial class WindowStyles:ResourceDictionary
  {
    IEventAggregator _eventAggregator = null;

    public WindowStyles()
    {
      InitializeComponent();

      _eventAggregator = EventAgregatorProvider.GetWpfUIEventAggregator();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      var window = (Window)((FrameworkElement)sender).TemplatedParent;
      window.Close();
    }

    private void OnMaximizeRestoreClick(object sender, RoutedEventArgs e)
    {
      var window = (Window)((FrameworkElement)sender).TemplatedParent;

      // Any state other than Normal, Minimized included, goes back to Normal.
      if(window.WindowState == WindowState.Normal)
      {
        window.WindowState = WindowState.Maximized;
      }
      else
      {
        window.WindowState = WindowState.Normal;
      }
    }

    private void OnMinimizeClick(object sender, RoutedEventArgs e)
    {
      var window = (Window)((FrameworkElement)sender).TemplatedParent;
      window.WindowState = WindowState.Minimized;
    }

    private void OnThemeClick(object sender, RoutedEventArgs e)
    {
      // Switches to the other palette. LoadThemeType rewrites the shared resources, so dynamic
      // references update in place.
      var type = Theme.ThemeType == ThemeType.Light ? ThemeType.Dark : ThemeType.Light;
      Theme.LoadThemeType(type);
    }

    private void OnHelpClick(object sender, RoutedEventArgs e)
    {
      var dataItem = (sender as Button)?.DataContext as ITooltipVM;

      if(dataItem != null)
      {
        _eventAggregator.GetEvent<PressWindowsChromeHelpButtonEvent>().Publish(new PressWindowsChromeHelpButtonPayload() { ViewId = dataItem.ViewId });
      }
    }

    private void OnSyncClick(object sender, RoutedEventArgs e)
    {
      _eventAggregator.GetEvent<PressWindowsChromeSyncButtonEvent>().Publish();
    }
  }
}
