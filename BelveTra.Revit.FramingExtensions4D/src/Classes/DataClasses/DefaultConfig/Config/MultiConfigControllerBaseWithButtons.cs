/*
 * Connects the Save, Save As, Rename, Delete and main-window OK buttons to handlers that write
 * configurations with the configuration's own Persist and through a GenericRepository, and then
 * reload. Reload makes the repository reload and calls RefreshControls. RefreshControls refills
 * the combo box from Configs, which the overridable GetSavedConfigurations must fill. It then
 * selects DefaultConfig or a fallback and applies the button rules again. Save and Rename show
 * write failures in a message box, and the other handlers ignore exceptions.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using BelveTra.CommonControls.UI.GetValueViews;

using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Repository.Repositories.Implementations;

using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
	/// <summary>
	/// This constructor takes buttonSave before buttonSaveAs and passes them to the base in the
	/// base's order, which is Save As and then Save.
	/// </summary>
	public class MultiConfigControllerBaseWithButtons<T> : MultiConfigControllerBase<T>
		where T : class, IXmlConfigurationBase, IXmlConfigurationWithPersistance<T>, new()
	{

		protected bool AllowRenameOfPredefinedConfigs = true;
		protected MainWindow dmp;
		private GenericRepository<T> _repository;

		public MultiConfigControllerBaseWithButtons
					(
						MainWindow form,
						GenericRepository<T> repo,
						ComboBox comboBoxSavedConfiguration,
						Button buttonSave,
						Button buttonSaveAs,
						Button buttonRename,
						Button buttonDelete,
						BeamTypesCahce	 beamCache,
						BeamTypesCahce globalDetails,
						Autodesk.Revit.DB.Document doc
					) :
						base(comboBoxSavedConfiguration, buttonSaveAs, buttonSave, buttonRename, buttonDelete, beamCache, globalDetails, doc)
		{
			dmp = form;
			_repository = repo;


			// With a modify-instance repository, OK only updates the rule parameters and closes
			// the window with DialogResult true, without saving. With any other repository, OK
			// runs the same handler as Save.
			if (repo is FrameDetailsConfigurationRepositoryModifyInstance)
			{

				dmp.buttonOk.Click += (s, e) =>
				{
					UpdateRuleParameters();
					form.DialogResult = true;
					form.Close();
				};
			}
			else
				dmp.buttonOk.Click += btSave_Click;

			buttonSave.Click += btSave_Click;
			buttonSaveAs.Click += btSaveAsA_Click;
			buttonRename.Click += btRename_Click;
			buttonDelete.Click += btDelete_Click;

		}



		public void btSaveAsA_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Save As persists the selected configuration under the entered name and reads
				// that copy back from disk. It then gives the copy a new GUID, clears its
				// predefined flag and persists it again, so the copy is separate from its source
				// and can be edited.
				T cfg = GetCurrentlySelectedConfiguration();


				if (cfg != null)
				{
					GetValue f = new GetValue(false)
					{
						Title = dmp.SaveAsMenuItem.Header.ToString(),
						labelValue = { Content = Ac.Mui.Localization.GetString("messageEnterConfigurationName") },
						tbValue = { Text = cfg.ConfigurationName },
						Owner = dmp,
						WindowStartupLocation = WindowStartupLocation.CenterOwner
					};

					var b = f.ShowDialog();

					if (b.HasValue && b.Value)
					{
						string name = f.tbValue.Text;

						// A name that fails the file-name check is ignored without any message.
						if (FileNameUtils.IsFileNameValid(name, false))
						{
							UpdateRuleParameters();
							cfg.Persist(name);


							T found = _repository.GetConfigurationFromDisk(name);

							if (found != null)
							{
								found.ConfigurationName = name;
								found.GUID = Guid.NewGuid().ToString();
								found.IsPedefinedConfig = false;
								found.Persist("");
							}

							// Setting DefaultConfig before Reload makes the refreshed combo box
							// select the new copy.
							DefaultConfig = name;

							Reload();


						}
					}
				}
			}
			catch
			{
				// ignored
			}
		}

		public void btDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				T cfg = GetCurrentlySelectedConfiguration();

				if (cfg != null)
				{

					// The file removed is the repository path joined with the selected name plus
					// ".xml", so a configuration whose name was changed but not saved would point
					// at a file that does not exist.
					DeleteFile(cfg.ConfigurationName);
					Reload();

				}



			}
			catch
			{
				// ignored
			}

		}

		private void btRename_Click(object sender, RoutedEventArgs e)
		{
			T cfg = GetCurrentlySelectedConfiguration();

			if (cfg != null)
			{
				GetValue f = new GetValue(false)
				{
					Title = dmp.RenameMenuItem.Header.ToString(),
					labelValue = { Content = Ac.Mui.Localization.GetString("messageEnterConfigurationName") },
					tbValue = { Text = cfg.ConfigurationName },
					Owner = dmp,
					WindowStartupLocation = WindowStartupLocation.CenterOwner
				};

				var b = f.ShowDialog();

				if (b.HasValue && b.Value)
				{
					string name = f.tbValue.Text;

					if (FileNameUtils.IsFileNameValid(name, false))
					{
						// The old file is deleted after the write under the new name, because
						// Persist("") writes under the configuration's name. Without the delete,
						// both names would stay on disk. A failed write keeps the old name and file.
						string oldName = cfg.ConfigurationName;

						try
						{
							cfg.ConfigurationName = name;
							PersistOrThrow(cfg);
						}
						catch (Exception ex)
						{
							cfg.ConfigurationName = oldName;
							MessageBox.Show(dmp, ex.Message);
							return;
						}

						// The compare ignores case. Renaming "Wall" to "wall" on a file system
						// that ignores case would otherwise delete the file that was just written.
						if (!string.Equals(oldName, name, StringComparison.OrdinalIgnoreCase))
							DeleteFile(oldName);

						DefaultConfig = name;
						Reload();
					}
				}
			}
		}

		public virtual void btSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				T cfg = GetCurrentlySelectedConfiguration();

				if (cfg != null)
				{
					// UpdateRuleParameters calls the window's UpdateDetails with the document
					// before the write, so the saved data follows the current form. Failures in
					// that call are ignored.
					UpdateRuleParameters();
					PersistOrThrow(cfg);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(dmp, ex.Message);
			}


		}

		/// <summary>
		/// Persist reports a file it could not write by returning false; this throws instead, so
		/// the caller's catch shows the message.
		/// </summary>
		protected static void PersistOrThrow(T cfg)
		{
			// The message is localized and falls back to the English text given here.
			if (!cfg.Persist(""))
				throw new System.IO.IOException(Ac.Mui.Localization.GetString("messageConfigurationNotSaved", "The configuration could not be saved."));
		}

		private void UpdateRuleParameters()
		{
			try
			{
				dmp.WPF.UpdateDetails(_doc);
			}
			catch
			{
				// ignored
			}
		}


		public  void DeleteFile(string fileName)
		{
			try
			{
				// For example, the name "Wall A" becomes "Wall A.xml" in the repository folder. A
				// missing file or a failed delete is ignored.
				var p = System.IO.Path.Combine(this._repository.GetPath(), fileName) + ".xml";
				Utilities.AppDomainUtils.ApplicationData.DeleteFileByFullPath(p);
			}

			catch
			{


				// ignored
			}


		}

		/// <summary>
		/// Forces a complete reload of the object state
		/// </summary>
		protected virtual void Reload()
		{
			_repository.ReLoad();
			// Passing NONE keeps the current type filter and material filter.
			RefreshControls(ConfigurationType.NONE);

		}

		public void RefreshControls(ConfigurationType ct, Autodesk.Revit.DB.Structure.StructuralMaterialType mt = Autodesk.Revit.DB.Structure.StructuralMaterialType.Undefined)
		{

			try
			{
				// NONE and Undefined mean "keep the current filter", so a caller can change one
				// filter without resetting the other.
				if (ct != ConfigurationType.NONE)
					this.filterByConfigurationType = ct;

				if (mt != Autodesk.Revit.DB.Structure.StructuralMaterialType.Undefined)
					this._filterByMateral = mt;

				SetSavedConfiguration();
				SetConfigurationControls();


			}
			catch
			{ }

		}

		protected void SetSavedConfiguration()
		{
			try
			{

				ComboBox list = _comboBoxSavedConfiguration;
				// ItemsSource is cleared first so the old list is never shown. If
				// GetSavedConfigurations leaves Configs null, the combo box stays empty and no
				// buttons are updated from here.
				list.ItemsSource = null;


				GetSavedConfigurations();



				if (Configs == null)
					return;


				list.ItemsSource = Configs;
				list.DisplayMemberPath = "ConfigurationName";


				T result = null;

				if (!string.IsNullOrWhiteSpace(DefaultConfig))
					result = Configs.Find(x => x.ConfigurationName == DefaultConfig);



				// DefaultConfig is selected only when it is found and valid. Otherwise the first
				// entry whose name differs from the localized placeholder caption is selected, or
				// index 0 when no such entry exists.
				if (result != null && result.IsValid)
				{
					try
					{
						list.SelectedItem = result;
					}
					catch
					{
						T firstOutInvalid = Configs.FirstOrDefault(x => x.ConfigurationName != Ac.Mui.Localization.GetString("globalCaptionPleaseSelectConfiguration"));

						if (firstOutInvalid != null)
							list.SelectedItem = firstOutInvalid;
					}
				}
				else
				{
					T firstOutInvalid = Configs.FirstOrDefault(x => x.ConfigurationName != Ac.Mui.Localization.GetString("globalCaptionPleaseSelectConfiguration"));

					if (firstOutInvalid != null)
						list.SelectedItem = firstOutInvalid;
					else
						list.SelectedIndex = 0;

				}



				// Index 0 is forced if every earlier selection attempt left nothing selected.
				if (list.SelectedIndex < 0)
					list.SelectedIndex = 0;

				try
				{
					// The global lock flag follows the predefined flag of whatever ends up
					// selected.
					T currentlyDisplayedConf = GetCurrentlySelectedConfiguration();
					if (currentlyDisplayedConf != null)
						GLOBAL_STATE.IS_LOCKED_CONFIG = currentlyDisplayedConf.IsPedefinedConfig;
				}
				catch
				{
					// ignored
				}

			}

			catch
			{
				// ignored
			}


		}

		protected virtual void GetSavedConfigurations()
		{
		}
	}
}
