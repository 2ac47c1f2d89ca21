/*
 * Stores the name of the default configuration in an XML file, DefaultConfig.xml unless FileName
 * is changed, and turns that name back into a FrameConfigurationInfo. Persist and GetConfig pick
 * the same folder by FrameConfigurationInfo.USE_LIBRARY. When it is set they use the library
 * repository path, and otherwise a "configs" folder under the application data tool folder. A
 * saved name is therefore found again only while that flag keeps its value. GetCurrentConfig looks
 * up the name first in the cached repository and then in the repository by name. It falls back to
 * the first cached configuration or to a new, empty one.
 */
using System.Linq;
using System.IO;



using Autodesk.Revit.DB;

using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Repository.Common;

using BelveTra.Repository.Configuration;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
	public class DefaultConfigurationName
	{
		/// <summary>
		/// This static name is shared by every instance, so changing it moves both the read and the
		/// write.
		/// </summary>
		static string _fileName = "DefaultConfig.xml";

		/// <summary>
		/// Gets the file in which default configuration name is serialized
		/// </summary>
		public static string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		/// <summary>
		/// Default configuration name
		/// </summary>
		public string ConfigurationName { get { return _configurationName; } set { _configurationName = value; } }

		private string _configurationName = "";

		public DefaultConfigurationName()
		{

		}


		/// <summary>
		/// Saves default configuration name to disk
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="configurationName"></param>
		public void Persist(Document doc, string configurationName = "")
		{
            // A blank argument keeps the current ConfigurationName, and any error during the write
            // is ignored.
            try
            {
                // The instance's own ConfigurationName is what gets serialized. A non-empty
                // argument replaces it before writing.
                if (!string.IsNullOrWhiteSpace(configurationName))
                    ConfigurationName = configurationName;

                {
					string repositoryPath;

                    if (FrameConfigurationInfo.USE_LIBRARY)
                    {
                          repositoryPath = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);



						 var parh = System.IO.Path.Combine(repositoryPath, FileName);


                        ApplicationData.SerializeXmlWithPath(this, parh);
                    }
                    else
                    {
                        var repositoryPath2 = ApplicationData.GetFolderNameInFolder("configs", ApplicationData.GetApplicationDataAndToolFolder(), ApplicationData.FileExistsAction.AddSuffix);

                        var parh = Path.Combine(repositoryPath2, FileName);


						ApplicationData.SerializeXmlWithPath(this, parh);
                    }
                }
            }
            catch
            {
                // ignored
            }


		}

		/// <summary>
		///  Gets just the default configuration name, deserialized from disk.
		/// </summary>
		/// <returns></returns>
		public static DefaultConfigurationName GetConfig()
		{

			try
			{

                string repositoryPath;

                if (FrameConfigurationInfo.USE_LIBRARY)
                {
                    repositoryPath = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);
                }
                else
                {
                    repositoryPath = ApplicationData.GetFolderNameInFolder("configs", ApplicationData.GetApplicationDataAndToolFolder(), ApplicationData.FileExistsAction.AddSuffix);

                    
                }
				var parh = System.IO.Path.Combine(repositoryPath, FileName);

                // A file that is missing or of the wrong type, or any exception, returns a new
                // instance with an empty name. GetCurrentConfig treats that empty name as "no
                // default".
                if (ApplicationData.DeserializeXmlFromPath(typeof(DefaultConfigurationName), parh, false) is DefaultConfigurationName name)
				{
					return name;
				}
			}
			catch
			{
			// ignored
			}

			return new DefaultConfigurationName();
		}

		/// <summary>
		///  Gets the default configuration details.
		/// </summary>
		/// <returns></returns>
		public static DefaultFrameInfo GetCurrentConfig()
		{
			var configurationName = GetConfig();

			// A name made only of whitespace counts as empty.
			var emptyConfig = string.IsNullOrWhiteSpace(configurationName.ConfigurationName);

			var cachedRepo = WallPlusConfigRepository.GetCachedConfigurationsRepository(false);

			if (emptyConfig)
			{
				return GetFrameConfiguration(cachedRepo);
			}

			FrameConfigurationInfo config = null;
			
			
			// The cached repository may be null, and in that case the "?." gives null and the
			// lookup by name runs.
			var cachedConfig = cachedRepo?.GetConfiguration(configurationName.ConfigurationName);
			if (cachedConfig !=null)
				return cachedConfig;



			config = WallPlusConfigRepository.GetConfigurationByName(configurationName.ConfigurationName);
			if (config==null)
			{
				 // A name that can't be found in either repository falls back to the first cached
				 // configuration, so a stale name still gives a usable result.
				 config = GetFrameConfiguration(cachedRepo);
			}
		
			return config;
		}


		private static FrameConfigurationInfo GetFrameConfiguration(WallPlusConfigRepository cachedRepo)
		{
			FrameConfigurationInfo config = null;
			if (cachedRepo?.Configurations != null && cachedRepo.Configurations.Any())
			{

				// The first cached entry is used. If its Item is null, the check below replaces it
				// with a new FrameConfigurationInfo, so the method never returns null.
				config = cachedRepo.Configurations.FirstOrDefault().Item;
			}

			if (config == null)
			{
				config = new FrameConfigurationInfo();
			}

			return config;
		}
	}
}
