using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.ConfigurationFiles
{
  /// <summary>
  /// A dialog that lists configurations, shows the chosen one and asks for the list to be changed
  /// through its events (the multi-configuration presenters handle them).
  /// </summary>
  public interface IConfigurationView<T>
  {
    event EventHandler ConfigurationChanged;
    /// <summary>Asks for the configurations of the given configuration parameter.</summary>
    event Action<string> ReloadConfigurations;
    event EventHandler NewConfiguration;
    event EventHandler SaveConfiguration;
    event EventHandler DeleteConfiguration;
    event EventHandler RenameConfiguration;
    event EventHandler SetDefaultConfiguration;

    T SelectedConfiguration { get; }
    void LoadConfigurations(IEnumerable<T> configurations);
    void SetConfiguration(T configuration);
    void LoadConfiguration(T configuration);
  }
}
