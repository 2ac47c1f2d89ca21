/*
 * Connects the configuration view to the repository. The constructor subscribes to the view's
 * events and loads the list at once. Each handler works on the view's selected item, calls the
 * repository, and usually reloads so the view shows the current files. New, Save and Rename first
 * copy filter settings from the form into the configuration when the view is a FormSortMark. After
 * each reload, LoadConfigurations selects the stored default.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BelveTra.Repository.Common;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.Extentions.Common.ConfigurationFiles;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.SerializationUtils;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig
{
	public class SMMultiConfigPresenter
	{
		private readonly IConfigurationView<DeserializedObjectFromFile<SMConfig>> _view;
		private readonly IConfigurationFilesRepository<SMConfig> _repository;

		public SMMultiConfigPresenter(IConfigurationView<DeserializedObjectFromFile<SMConfig>> view,
			IConfigurationFilesRepository<SMConfig> repository)
		{
			_view = view;
			_repository = repository;

			view.ConfigurationChanged += ConfigurationChanged;
			view.ReloadConfigurations += ReloadConfigurations;
			view.NewConfiguration += NewConfiguration;
			view.SaveConfiguration += SaveConfiguration;
			view.DeleteConfiguration += DeleteConfiguration;
			view.RenameConfiguration += RenameConfiguration;
			view.SetDefaultConfiguration += SetDefaultConfiguration;
			LoadConfigurations();
		}

		/// <summary>
		/// Selects the stored default, or the first real configuration when no name matches.
		/// </summary>
		public void LoadConfigurations()
		{
			_repository.ReLoad();
			_view.LoadConfigurations(_repository.Configurations);
			_view.SetConfiguration(_repository.GetDefaultConfig());
		}

		/// <summary>
		/// Changes the parameter filter and selects the first entry. When parameterName is not
		/// blank, that entry is the placeholder.
		/// </summary>
		public void ReloadConfigurations(string parameterName)
		{(_repository as SMConfigRepository).ConfigurationInternalParameterName = parameterName;
			_repository.ReLoad();
			_view.LoadConfigurations(_repository.Configurations);
			_view.SetConfiguration(_repository.Configurations.FirstOrDefault());
		}
		
		private void ConfigurationChanged(object sender, EventArgs e)
		{
			_view.LoadConfiguration(_view.SelectedConfiguration);
		}

		/// <summary>
		/// Offers the selected name as a starting point, or a generic new name when the placeholder
		/// is selected. The placeholder caption itself is refused as a name.
		/// </summary>
		private void NewConfiguration(object sender, EventArgs e)
		{
			if (_view.SelectedConfiguration != null)
			{
				var defaultConfigurationString = _view.SelectedConfiguration.Item.ConfigurationName;
				if (defaultConfigurationString == Localization.GetString("globalCaptionPleaseSelectConfiguration"))
				{
					defaultConfigurationString = Localization.GetString("globalCaptionNewName");
				}
				
				var name = GetName(defaultConfigurationString,	Localization.GetString("globalCaptionSaveConfiguration"));
				if (!string.IsNullOrWhiteSpace(name))
				{
					if (InputOutputUtilities.ValidateFileName(name) &&
					    name != Localization.GetString("globalCaptionPleaseSelectConfiguration"))
					{
						// New returns the selected item itself if making the copy fails.
						var newItem = _repository.New(_view.SelectedConfiguration, name);
						
						var config = newItem.Item;
						// Null when the view is not a FormSortMark.
						config.ElementsFilter = (_view as FormSortMark)?.GetCurrentFilterConfigFromUI();
						_repository.Save(newItem);
						
						(_repository as SMConfigRepository).ConfigurationInternalParameterName = _view.SelectedConfiguration.Item.ConfigurationParameter.InternalName;
						// Reload filters by the selected configuration's parameter name, so the
						// new copy stays in the list.
						LoadConfigurations();
						if (newItem != null)
						{
							// Makes the copy the default and selects it, replacing the default
							// that LoadConfigurations just selected.
							_repository.SetDefaultConfig(newItem);
							_view.SetConfiguration(newItem);
							_repository.SetDefaultConfig(newItem);
						}
					}
					else
					{
						MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNameContainsInvalidCharacters"), MessageBoxIcon.Warning, true, false);
					}
				}
			}
		}

		/// <summary>
		/// For an existing file this overwrites it, including the filter settings taken from the
		/// form.
		/// </summary>
		private void SaveConfiguration(object sender, EventArgs e)
		{
			if (_view.SelectedConfiguration != null)
			{
				var config = _view.SelectedConfiguration.Item;
				config.ElementsFilter = (_view as FormSortMark)?.GetCurrentFilterConfigFromUI();
				_repository.Save(_view.SelectedConfiguration);
			}
		}

		private void DeleteConfiguration(object sender, EventArgs e)
		{
			if (_view.SelectedConfiguration != null)
			{
				_repository.Delete(_view.SelectedConfiguration);
				// Reloading drops the deleted entry and selects the default again.
				LoadConfigurations();
			}
		}

		/// <summary>
		/// Returns the typed text, or an empty string on cancel, which callers treat as doing
		/// nothing.
		/// </summary>
		private string GetName(string defaultName, string formCaption)
		{
			FormGetValue form1 = new FormGetValue(formCaption, typeof(string), Localization.GetString("messageEnterConfigurationName"));
			form1.Width *= 2;
			form1.SetDefaultValueString(defaultName);
			
			if (form1.ShowDialog() == DialogResult.OK)
				return form1.ReturnValue;
			return "";
		}

		private void RenameConfiguration(object sender, EventArgs e)
		{
			if (_view.SelectedConfiguration != null)
			{
				var defaultConfigurationString = _view.SelectedConfiguration.Item.ConfigurationName;
				if (defaultConfigurationString == Localization.GetString("globalCaptionPleaseSelectConfiguration"))
				{
					defaultConfigurationString = Localization.GetString("globalCaptionNewName");
				}
				var name = GetName(defaultConfigurationString,
					Localization.GetString("globalCaptionRename"));
				if (!string.IsNullOrWhiteSpace(name))
				{
					if (InputOutputUtilities.ValidateFileName(name) &&
					    name != Localization.GetString("globalCaptionPleaseSelectConfiguration"))
					{
						var config = _view.SelectedConfiguration.Item;
						config.ElementsFilter = (_view as FormSortMark)?.GetCurrentFilterConfigFromUI();
						
						// Rename changes the item's name in place, so the next call stores the new
						// name as default, and LoadConfigurations then selects it.
						_repository.Rename(_view.SelectedConfiguration, name);
						_repository.SetDefaultConfig(_view.SelectedConfiguration);
						LoadConfigurations();
					}
					else
					{
						MessageBoxUtilities.ShowMessage1(Localization.GetString("messageNameContainsInvalidCharacters"), MessageBoxIcon.Warning, true, false);
					}
				}
			}
		}

		private void SetDefaultConfiguration(object sender, EventArgs e)
		{
			// Failures are ignored; the selection stays as it is.
			try
			{
				_repository.SetDefaultConfig(_view.SelectedConfiguration);
			}
			catch
			{
				//ignore
			}
		}
	}
}
