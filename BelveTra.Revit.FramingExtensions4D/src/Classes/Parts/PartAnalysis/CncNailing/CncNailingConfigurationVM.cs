/*
 * Keeps a CNC nailing settings object together with a name, an id string and a predefined flag,
 * and stores it as XML files in a "CNC Configurations" folder under the application data folder.
 * GetPath builds that folder and is used by both saving and loading. Persist writes the whole
 * object to a file named after the configuration, and Get reads one back by name, then calls
 * AddMissingConfigItems to complete its item list. Errors are swallowed: Persist reports false and
 * Get returns null.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Utilities;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing
{
	public class CncNailingConfigurationVM : INotifyPropertyChanged ,BelveTra.Repository.Configuration.IXmlConfiguration, BelveTra.Repository.Configuration.Interfaces.IConfiguration
	{
		#region Variables
		/// <summary>
		/// Starts with a default settings object, so a new instance already has items before
		/// anything is loaded.
		/// </summary>
		private CncNailingConfiguration _cncNailingSettings = CncNailingConfiguration.InitNew();
		public CncNailingConfiguration CncNailingSettings
		{
			get { return _cncNailingSettings; }
			set { _cncNailingSettings = value; }
		}

		/// <summary>
		/// A new random id is made per instance; the public GUID setter lets it be replaced.
		/// </summary>
		string _GUID = System.Guid.NewGuid().ToString();
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion Variables
		#region Methods
		public CncNailingConfigurationVM()
		{

		}


		#endregion Methods

		#region Interface Methods
		public string GUID
		{
			get
			{
				return this._GUID;
			}
			set
			{
				this._GUID = value;
			}
		}


		string _configurationName = "";
		public string ConfigurationName
		{
			get { return _configurationName; }
			set { _configurationName = value; }
		}

		bool _IsPedefinedConfig = false;
		public bool IsPedefinedConfig
		{
			get { return _IsPedefinedConfig; }
			set { _IsPedefinedConfig = value; }
		}



		internal bool Persist(string name="")
		{
			try
			{
				string configDir = GetPath();
				#region App-Data Settings
				if (!Directory.Exists(configDir))
				{
					Directory.CreateDirectory(configDir);
				}

				// A blank name falls back to ConfigurationName as the file name. A failed
				// save returns false.
				if(string.IsNullOrWhiteSpace(name))
					AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, Path.Combine(configDir, ConfigurationName + ".xml"));
				else
					AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, Path.Combine(configDir, name + ".xml"));
				#endregion
			}
			catch
			{
				return false;

			}
			return true;
		}

		/// <summary>
		/// Builds a predefined default configuration named "Test" in memory, without reading or
		/// writing any file.
		/// </summary>
		public static CncNailingConfigurationVM GetConfig()
		{
			var config = new CncNailingConfigurationVM();
			config.CncNailingSettings = CncNailingConfiguration.InitNew();
			config.ConfigurationName = "Test";
			config.IsPedefinedConfig = true;
			return config;
		}

		internal static CncNailingConfigurationVM Get(string name)
		{
			try
			{
				// Appends ".xml" to the name, as Persist does; a file that fails to read or is not
				// this type gives null.
				var result = AppDomainUtils.ApplicationData.DeserializeXmlFromPath(typeof(CncNailingConfigurationVM), Path.Combine(GetPath(), name + ".xml"), false) as CncNailingConfigurationVM;
				if (result != null)
				{
					result.AddMissingConfigItems();
				}
				return result;
			}
			catch { }
			return null;
		}

		public void AddMissingConfigItems()
		{
			try
			{
				// A null or empty item list is replaced by a whole default configuration.
				if (CncNailingSettings != null && (CncNailingSettings.ConfigItems == null || CncNailingSettings.ConfigItems.Count == 0))
				{
					CncNailingSettings = CncNailingConfiguration.InitNew();
				}
				else
				{
					// Otherwise existing items are kept, and a single default nailing-device item
					// is added only when none is present.
					if (!CncNailingSettings.ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.NailingDeviceIndex))
					{
						CncNailingSettings.ConfigItems.Add(CncNailingConfigItem.CreateDefaultNailingDeviceConfigItem());
					}
				}
				
			}
			catch 
			{
			}
		}

		public static string GetPath()
		{
			// If the folder cannot be created, the error is ignored and the path is still
			// returned, so the later read or write fails instead.
			var configDir = Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "CNC Configurations");
			try
			{
				if (!Directory.Exists(configDir))
				{
					Directory.CreateDirectory(configDir);
				}
			}
			catch
			{
			}
			return configDir;
		}
	}
	#endregion Interface Methods
}
