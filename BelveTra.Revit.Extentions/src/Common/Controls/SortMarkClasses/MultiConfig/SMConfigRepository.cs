/*
 * Keeps sort-mark configurations as XML files in a subfolder per category and serves them to the
 * multi-configuration UI. The constructor builds and creates that folder, reads the stored default
 * name, then calls ReLoad. ReLoad loads every file, filters by type, category and parameter, sorts
 * by name, and may put a placeholder entry first. Each loaded item then goes through
 * SmConfigOnDeserialized, which syncs its parameter fields and binds it to DocH. Save, New, Rename
 * and Delete work on files in the same folder, and the default configuration is remembered by
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities.SerializationUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig
{
	/// <summary>
	/// ReLoad filters by LoadAllOnlyByCategory, WorkWithConfigsWithConfigurationParameterSaved and
	/// ConfigurationInternalParameterName, so set these before calling it.
	/// </summary>
	public class SMConfigRepository : IConfigurationFilesRepository<SMConfig>
	{
		/// <summary>
		/// Folder for this category's files: the base path combined with the category's built-in
		/// category name.
		/// </summary>
		private string _path;
		private string _configurationInternalParameterName;
		private Category _category;
		private List<DeserializedObjectFromFile<SMConfig>> _configurations;
		/// <summary>
		/// Obtained for the category folder; its ConfigurationName is the name GetDefaultConfig
		/// looks for.
		/// </summary>
		private DefaultConfigurationNameProvider _defaultConfigInfo;
		private SmConfigType _configType;

		public string ConfigurationInternalParameterName
		{
			get => _configurationInternalParameterName;
            set => _configurationInternalParameterName = value;
        }
		
		public bool WorkWithConfigsWithConfigurationParameterSaved { get; set; } = false;
		public bool LoadAllOnlyByCategory { get; set; } = false;
		/// <summary>
		/// Document passed to each configuration's SetData after loading.
		/// </summary>
		public DocumentContainer DocH { get; set; } = null;
		
		public IEnumerable<DeserializedObjectFromFile<SMConfig>> Configurations => _configurations;

		public SMConfigRepository()
		{
		}

		public SMConfigRepository(string path, Category category, string internalParameter = null, bool fromConfigParam = false,
			bool loadAllOnlyByCategory = false,
			SmConfigType type = SmConfigType.Marking)
		{
			// Any exception is swallowed, so a failed setup keeps only the fields assigned up to
			// that point.
			try
			{
				_configType = type;
				LoadAllOnlyByCategory = loadAllOnlyByCategory;
				_configurationInternalParameterName = internalParameter;
				WorkWithConfigsWithConfigurationParameterSaved = fromConfigParam;
				_category = category;
		
				// CreateDirectory does nothing if the folder already exists.
				_path = Path.Combine(path, category.GetBuiltInCategory().ToString());
				Directory.CreateDirectory(_path);
		
				_defaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(_path);
		
				ReLoad();
			}
			catch
			{
				// ignored
			}
		}

		public void ReLoad()
		{
			SerializedTypeProvider provider = new SerializedTypeProvider(_path);
            
			_configurations = provider.GetObjectsAndFileInfoFromPath<SMConfig>(true);
			// Only configurations of the requested type are kept, Marking by default.
			_configurations = _configurations.FindAll(x => x.Item.Type == _configType);
			foreach (var smConfig in _configurations)
			{
				// A configuration without an identifier gets a new GUID in memory; this method
				// does not write it to the file.
				if (string.IsNullOrWhiteSpace(smConfig?.Item.ConfigurationGUID))
				{
					smConfig.Item.ConfigurationGUID = Guid.NewGuid().ToString();
				}
			}
			
			// Three modes: category only; category plus any saved parameter when no name is given;
			// or category plus no parameter or a matching one. With the flag off and no name, no
			// category filter is applied.
			if (LoadAllOnlyByCategory)
			{
				_configurations = _configurations.FindAll(x => x.Item.CategoryId == _category.Id.IntegerValue);
			}
			else
			{
				if (WorkWithConfigsWithConfigurationParameterSaved && string.IsNullOrWhiteSpace(_configurationInternalParameterName))
				{
					_configurations = _configurations.FindAll(x =>
						x.Item.CategoryId == _category.Id.IntegerValue
						&& x.Item.ConfigurationParameter != null && !string.IsNullOrWhiteSpace(x.Item.ConfigurationParameter.InternalName));
                }
				else if (!string.IsNullOrWhiteSpace(_configurationInternalParameterName))
				{
					_configurations = _configurations.FindAll(x =>
						x.Item.CategoryId == _category.Id.IntegerValue
						&& (x.Item.ConfigurationParameter == null || x.Item.ConfigurationParameter.IsInternalNameEqual(_configurationInternalParameterName)));
				}
			}

			_configurations = _configurations?.OrderBy(x => x.Item.ConfigurationName).ToList();
            
			// The explicit parameter name wins; otherwise the default configuration's saved
			// parameter is used, or empty. At this point the list has no placeholder yet.
			string defaultParamName = string.IsNullOrWhiteSpace(_configurationInternalParameterName)
				? GetDefaultConfig()?.Item.ConfigurationParameter?.InternalName ?? ""
				: _configurationInternalParameterName;

			if (!string.IsNullOrWhiteSpace(defaultParamName))
			{
				// Whenever a parameter name is known, a placeholder with GUID "-1" and an empty
				// file name goes to index 0. GetDefaultConfig skips it.
				SMConfig config = new SMConfig(_category, defaultParamName);
				config.ConfigurationName = Ac.Mui.Localization.GetString("globalCaptionPleaseSelectConfiguration");
				config.ConfigurationGUID = "-1";
				
				_configurations.Insert(0, new DeserializedObjectFromFile<SMConfig>(config, ""));
			}
			
			// Also runs for the placeholder, and gives configurations without a parameter the
			// default one.
			foreach (DeserializedObjectFromFile<SMConfig> config in _configurations)
			{
				SmConfigOnDeserialized(config.Item, defaultParamName);
			}
		}

		/// <summary>
		/// Reads one file outside the loaded list. Returns null when reading fails or yields
		/// another type. The empty default name means a configuration without a parameter keeps
		/// none.
		/// </summary>
		public SMConfig DeserializeSingleSmConfigurationFromPath(string path)
		{
			object deserializedObject = null;
			SMConfig config = null;
			try
			{
				deserializedObject = ApplicationData.DeserializeXmlFromPath(typeof(SMConfig), path, false);
				if (deserializedObject is SMConfig)
				{
					config = deserializedObject as SMConfig;
					SmConfigOnDeserialized(config, "");
				}
			}
			catch
			{
				//ignore
			}

			return config;
		}
		
		/// <summary>
		/// Keeps ConfigurationParameter and ParameterSortMark in step through XML clones. Example:
		/// no parameter and defaultParamName "X" gives ParameterSortMark named "X" plus a copy as
		/// the parameter. The placeholder is always reset this way; a configuration with a named
		/// parameter copies it into ParameterSortMark instead.
		/// </summary>
		private void SmConfigOnDeserialized(SMConfig smConfig, string defaultParamName)
		{
			if (smConfig.ConfigurationParameter == null
			    && !string.IsNullOrWhiteSpace(defaultParamName)
			    || (smConfig.ConfigurationGUID == "-1"))
			{
				smConfig.PredefinedParameters.ParameterSortMark.InternalName = defaultParamName;
				smConfig.ConfigurationParameter = smConfig.PredefinedParameters.ParameterSortMark.CloneObjectByXml();
			}
			else if (smConfig.ConfigurationParameter != null &&
			         !string.IsNullOrWhiteSpace(smConfig.ConfigurationParameter.InternalName))
			{
				smConfig.PredefinedParameters.ParameterSortMark = smConfig.ConfigurationParameter.CloneObjectByXml();
			}

			try
			{
				// Errors from binding to the document are ignored so loading goes on.
				smConfig.SetData(DocH);
			}
			catch
			{
				//ignore
			}
			
		}

		/// <summary>
		/// An existing file is overwritten in place. A new item is named after its configuration
		/// name, with invalid characters fixed first. If that fails, the save is retried with the
		/// unfixed name, and a second failure is swallowed.
		/// </summary>
		public void Save(DeserializedObjectFromFile<SMConfig> item)
		{
			try
			{
				if (item != null && item.FileInformation != null)
				{
					try
					{
						if (item.FileInformation.Exists)
						{
							item.Item.Save(item.FileInformation.FullName);
						}
						else
						{
							if (!FileNameUtils.IsFileNameValid(item.Item.ConfigurationName, false))
							{
								var cleanFileName = FileNameUtils.FixFileNameValid(item.Item.ConfigurationName);
								var path = GetFullPath(item.Item.GetConfigurationFileName(cleanFileName));
								item.Item.Save(path);
							}
							else
							{
								var path = GetFullPath(item.Item.GetConfigurationFileName());
								item.Item.Save(path);
							}
						}
					}
					catch
					{
						var path = GetFullPath(item.Item.GetConfigurationFileName());
						item.Item.Save(path);
					}
				}
			}
			catch
			{
				//ignore
			}
		}

		public void Delete(DeserializedObjectFromFile<SMConfig> item)
		{
			try
			{
				if (item != null && item.FileInformation != null)
				{
					// Only the file is removed; Configurations keeps the item until the next
					// ReLoad.
					item.FileInformation.Delete();
				}
			}
			catch
			{
				//ignore
			}
		}

		/// <summary>
		/// Saves a copy of itemFrom under configurationName and reads it back. It then sets the new
		/// name, copies the sort-mark parameter and gives a fresh GUID before saving again. Returns
		/// itemFrom if copying or reading fails.
		/// </summary>
		public DeserializedObjectFromFile<SMConfig> New(DeserializedObjectFromFile<SMConfig> itemFrom,
			string configurationName)
		{
			try
			{
				if (itemFrom != null)
				{
					string path = GetFullPath(itemFrom.Item.GetConfigurationFileName(configurationName));
					itemFrom.Item.Save(path);

					var newConfig = SerializedTypeProvider.GetObjectAndFileInfoFromFullPath<SMConfig>(path);
					if (newConfig != null)
					{
						newConfig.Item.ConfigurationName = configurationName;
						newConfig.Item.PredefinedParameters.ParameterSortMark =
							itemFrom.Item.PredefinedParameters.ParameterSortMark.CloneObjectByXml();
						newConfig.Item.ConfigurationGUID = Guid.NewGuid().ToString();
						newConfig.Item.Save(path);
						
						return newConfig;
					}
				}
			}
			catch
			{
				//ignore
			}

			return itemFrom;
		}

		public string GetFullPath(string fileName)
		{
			return Path.Combine(_path, fileName);
		}

		/// <summary>
		/// Returns the entry whose name exactly matches the stored default. Otherwise it returns
		/// the first entry that is not the placeholder, or null if there is none.
		/// </summary>
		public DeserializedObjectFromFile<SMConfig> GetDefaultConfig()
		{
			try
			{
				var res = Configurations.FirstOrDefault(x => x.Item.ConfigurationName == _defaultConfigInfo.ConfigurationName);
				if (res != null)
					return res;
			}
			catch
			{
				//ignore
			}

			return Configurations.FirstOrDefault(x => x.Item.ConfigurationGUID != "-1");
		}
        
		/// <summary>
		/// Stores only the configuration name, so the default is found again by name after a
		/// reload.
		/// </summary>
		public void SetDefaultConfig(DeserializedObjectFromFile<SMConfig> item)
		{
			try
			{
				_defaultConfigInfo.ConfigurationName = item.Item.ConfigurationName;
				_defaultConfigInfo.Persist();
			}
			catch
			{
				//ignore
			}
		}

		/// <summary>
		/// The name is changed on the item first, so the new file name comes from it. A failed
		/// delete of the old file is ignored and the save still runs.
		/// </summary>
		public void Rename(DeserializedObjectFromFile<SMConfig> itemFrom, string newName)
		{
			try
			{
				if (itemFrom != null)
				{
					itemFrom.Item.ConfigurationName = newName;

					try
					{
						itemFrom.FileInformation.Delete();
					}
					catch
					{
					}

					var path = GetFullPath(itemFrom.Item.GetConfigurationFileName());
					itemFrom.Item.Save(path);
				}
			}
			catch
			{
				//ignore
			}
		}
	}
}
