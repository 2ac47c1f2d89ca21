/*
 * Holds one named workshop drawing configuration (sheet, tag, take-off, schedule and assembly view
 * settings) and reads and writes it as an XML file. Persist stamps the save time, picks the folder
 * by concrete type, creates the folder if needed and serializes the whole object. Get reads a file
 * back from the general folder by name. The XmlInclude attribute lets the serializer handle the
 * derived manager type through this base.
 */
using System;
using DefaultWorkShopmanager = BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx.DefaultWorkShopmanager;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers
{
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(DefaultWorkShopmanager))]
	[System.Xml.Serialization.XmlInclude(typeof(DefaultWorkShopmanager))]
	public class WorkShopmanagerBase
	{

		private string _configurationName;
		private bool _isPedefinedConfig = false;
		public DateTime Date = DateTime.Now;
		/// <summary>
		/// A new random GUID is made for each instance; the public setter lets XML deserialization
		/// replace it with the stored value, so a loaded configuration keeps its identity across
		/// saves.
		/// </summary>
		private string _GUID = Guid.NewGuid().ToString();

		public WorkShopmanagerBase()
		{
		}

		public bool IsPedefinedConfig
		{
			get => _isPedefinedConfig;
			set => _isPedefinedConfig = value;
		}
		public string ConfigurationName
		{
			get => _configurationName;
			set => _configurationName = value;
		}

		public string GUID { get => _GUID; set => _GUID = value; }

		public virtual SheetTemplateConfigItem SheetConfig { get; set; }
		public virtual TagTemplateConfigItem TagConfig { get; set; }
		public virtual MaterialTakeOffTemplateConfigItem TakeOffConfig { get; set; }
		public virtual ScheduleTemplateConfigItem ScheduleConfig { get; set; }
		public virtual AssemblyViewConfig AssemblyViewsConfig { get; set; }


		/// <summary>
		/// Returns false when an IO or serialization error stops the write. Smart-view managers are
		/// saved to a separate folder. An empty or whitespace name falls back to ConfigurationName
		/// as the file name.
		/// </summary>
		public bool Persist(string name = "")
		{
			try
			{

				// Stamped before serializing so the written file carries the time of this save.
				this.Date = DateTime.Now;
				var currentpath = GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath();
				if (this is Managers.xx.SmartViewsWorkShopmanager)
				{
					currentpath = GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPathForSmartViews();
				}

				if (!System.IO.Directory.Exists(currentpath))
				{
					System.IO.Directory.CreateDirectory(currentpath);


				}


				// Example: Persist() with ConfigurationName "Beams" writes Beams.xml, while
				// Persist("Copy") writes Copy.xml in the same folder.
				if (string.IsNullOrWhiteSpace(name))
				{

					Utilities.AppDomainUtils.ApplicationData
						.SerializeXmlWithPath(this, System.IO.Path.Combine(currentpath, ConfigurationName + ".xml"));

				}
				else
				{
					Utilities.AppDomainUtils.ApplicationData
						.SerializeXmlWithPath(this, System.IO.Path.Combine(currentpath, name + ".xml"));


				}
			}
			catch (Exception ex)
			{
				// Any failure, including directory creation, is reported only through the false
				// result; the exception is not rethrown.
				return false;
			}

			return true;
		}


		/// <summary>
		/// Always looks in the general configuration folder, never the smart-views one, and always
		/// deserializes as DefaultWorkShopmanager; any exception yields null.
		/// </summary>
		public static DefaultWorkShopmanager Get(string name)
		{

			try
			{
				string folder = System.IO.Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath());



				string filePath = System.IO.Path.Combine(folder, name + ".xml");


				return Utilities.AppDomainUtils.ApplicationData
						.DeserializeXmlFromPath(typeof(DefaultWorkShopmanager), filePath, false) as DefaultWorkShopmanager;



			}
			catch { return null; }

		}
	}
}
