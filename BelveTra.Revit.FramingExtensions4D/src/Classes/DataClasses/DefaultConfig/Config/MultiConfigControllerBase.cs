/*
 * Keeps the combo box of saved configurations, the Save, Save As, Rename and Delete buttons, two
 * beam-type caches and the Revit document, and sets which buttons are enabled. It decides this
 * first from how many entries the combo box holds and then from the selected entry. Subclasses
 * fill Configs and the combo box, so SetConfigurationControls should run after the list or the
 * selection changes. DefaultConfig holds the name that subclasses try to select again on reload.
 * The type filter starts as Wood and the material filter starts as Undefined.
 */
using System.Collections.Generic;


using System.Windows.Controls;
using BelveTra.Repository.Configuration;

using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;


using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
	/// <summary>
	/// The class constraint on T lets the selected item be cast with "as T", which gives null for
	/// an item of any other type instead of throwing.
	/// </summary>
	public class MultiConfigControllerBase<T>
		where T : class, IXmlConfigurationBase, IXmlConfigurationWithPersistance<T>, new()
	{
		protected List<T> Configs;
		protected ComboBox _comboBoxSavedConfiguration;
		protected Button _buttonSaveAs;
		protected Button _buttonSave;
		protected Button _buttonRename;
		protected Button _buttonDelete;
		protected BeamTypesCahce beamCache;
		protected BeamTypesCahce globalDetails;
		protected Autodesk.Revit.DB.Document _doc;


		private string _defaultConfig;

		public string  DefaultConfig
		{
			get { return _defaultConfig; }
			set { _defaultConfig = value;
			}
		}

		public ConfigurationType filterByConfigurationType = ConfigurationType.Wood;
		protected Autodesk.Revit.DB.Structure.StructuralMaterialType _filterByMateral = Autodesk.Revit.DB.Structure.StructuralMaterialType.Undefined;

		public MultiConfigControllerBase()
		{

		}
		public MultiConfigControllerBase(

						   ComboBox comboBoxSavedConfiguration,
						 Button buttonSaveAs,
						 Button buttonSave,
						 Button buttonRename,
						 Button buttonDelete,
						 BeamTypesCahce beamCache,
						 BeamTypesCahce globalDetails,
						 Autodesk.Revit.DB.Document doc
			       )
		{
			_comboBoxSavedConfiguration = comboBoxSavedConfiguration;
			_buttonSaveAs = buttonSaveAs;
			_buttonSave = buttonSave;
			_buttonRename = buttonRename;
			_buttonDelete = buttonDelete;
			this.beamCache = beamCache;
			this.globalDetails = globalDetails;
			this._doc = doc;
		}



		public void SetConfigurationControls()
		{
			try
			{
				// These rules depend on the count. With more than one entry every button is
				// enabled, and with exactly one entry only Delete is disabled. With zero entries
				// or null Items the buttons keep whatever state they already had.
				if (_comboBoxSavedConfiguration.Items != null && _comboBoxSavedConfiguration.Items.Count > 1)
				{
					_buttonDelete.IsEnabled = true;
					_buttonRename.IsEnabled = true;
					_buttonSave.IsEnabled = true;
					_buttonSaveAs.IsEnabled = true;

				}
				else
				if (_comboBoxSavedConfiguration.Items != null && _comboBoxSavedConfiguration.Items.Count == 1)
				{
					_buttonDelete.IsEnabled = false;
					_buttonRename.IsEnabled = true;
					_buttonSave.IsEnabled = true;
					_buttonSaveAs.IsEnabled = true;

				}

				// The selected item can override the count rules. A predefined entry turns Delete
				// off and Save and Save As on, and leaves Rename as the count set it. The "Select
				// Configuration" entry turns off Delete and Rename. An invalid entry always turns
				// Save off.
				try
				{
					var cfg = _comboBoxSavedConfiguration.SelectedItem as T;
					if (cfg != null)
					{
						if (cfg.IsPedefinedConfig)
						{
							_buttonDelete.IsEnabled = false;
							_buttonSaveAs.IsEnabled = true;
							_buttonSave.IsEnabled = true;

						}
						else
						  if (  cfg.ConfigurationName== "Select Configuration")
						{
							_buttonDelete.IsEnabled = false;
							_buttonRename.IsEnabled = false;
						}

						if (!cfg.IsValid)
						{
							_buttonSave.IsEnabled = false;
						}
					}
				}
				catch
				{ }



			}
			catch
			{

			}



		}



		public T GetCurrentlySelectedConfiguration()
		{
			// Returns null when there is no combo box or when the selected item is not a T.
			if (_comboBoxSavedConfiguration != null)
			{
				var librarySkeleton = _comboBoxSavedConfiguration.SelectedItem as T;
				return librarySkeleton ;
			}

			return default(T);
		}

	}
}
