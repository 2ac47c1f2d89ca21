/*
 * Concrete workshop configuration that backs the base-class settings with fields and, when built
 * from a Revit document, loads every template configuration from that document. The parameterless
 * constructor serves XML deserialization, and Doc is not restored from the file because it is
 * excluded from XML. Property-change notifications from assembly view items trigger a uniqueness
 * check of the view configuration against the current document and configuration name.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using Autodesk.Revit.DB;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
	[Serializable]
	public class DefaultWorkShopmanager : WorkShopmanagerBase, IWorkShopmanager
	{
		public DefaultWorkShopmanager() { }



		public DefaultWorkShopmanager(Document doc)
		{
			Doc = doc;

			_sheetConfig = SheetTemplateConfigItem.GetConfig(Doc);
			_tagConfig = TagTemplateConfigItem.GetConfig(Doc);
			_takeOffConfig = MaterialTakeOffTemplateConfigItem.GetConfig(Doc);
			// The same item type is loaded twice from different template files: the part list goes
			// to ScheduleConfig and the single schedule to SingleScheduleConfig.
			_scheduleConfig = ScheduleTemplateConfigItem.GetConfig(Doc, "PartListTemplate.xml");
			_singleScheduleConfig = ScheduleTemplateConfigItem.GetConfig(Doc, "ScheduleTemplate.xml");
			_assemblyViewsConfig = AssemblyViewConfig.GetConfig(doc);

			// Called after all fields are assigned, and receives this manager itself as the
			// general configuration.
			AssemblyViewConfigRepository.RefreshConfigValuesAfterReadFromFile
				(doc: doc, addBlankItems: false, generalConfig: this);

		}

		private ScheduleTemplateConfigItem _scheduleConfig;
		private ScheduleTemplateConfigItem _singleScheduleConfig;
		private AssemblyViewConfig _assemblyViewsConfig;

		public ScheduleTemplateConfigItem SingleScheduleConfig
		{
			get => _singleScheduleConfig;
			set => _singleScheduleConfig = value;
		}
		public AssemblyViewConfig AssemblyViewsConfig
		{
			get => _assemblyViewsConfig;
			set => _assemblyViewsConfig = value;
		}


		/// <summary>
		/// Same object as AssemblyViewsConfig, seen through IViewConfig; excluded from XML.
		/// </summary>
		[XmlIgnore]
		public IViewConfig ViewsConfig => _assemblyViewsConfig;

		public override ScheduleTemplateConfigItem ScheduleConfig
		{
			get => _scheduleConfig;
			set => _scheduleConfig = value;
		}

		public override MaterialTakeOffTemplateConfigItem TakeOffConfig
		{
			get => _takeOffConfig;
			set => _takeOffConfig = value;
		}
		public override TagTemplateConfigItem TagConfig
		{
			get => _tagConfig;
			set => _tagConfig = value;
		}

		public override SheetTemplateConfigItem SheetConfig
		{
			get => _sheetConfig;
			set => _sheetConfig = value;
		}

		private Document _doc;

		/// <summary>
		/// Always null for this manager.
		/// </summary>
		[XmlIgnore]
		public SmartAssembliesSettingsVM Settings => null;

		[XmlIgnore]
		public Document Doc { get => _doc; set => _doc = value; }

		private SheetTemplateConfigItem _sheetConfig;
		private TagTemplateConfigItem _tagConfig;
		private MaterialTakeOffTemplateConfigItem _takeOffConfig;

		/// <summary>
		/// Only changes to view type, view template, create flag, layer type, view number or sheet
		/// number prefix or postfix re-run the uniqueness check; other property names are ignored
		/// and any exception from the check is swallowed. The check uses Doc and ConfigurationName,
		/// so a manager read from XML needs Doc assigned first for it to have a document.
		/// </summary>
		public void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{

				if (e.PropertyName == nameof(AssemblyViewConfigItem.AssemblieViewType) ||
					   e.PropertyName == nameof(ViewTemplateConfigItem.ViewTemplateId) ||
					   e.PropertyName == nameof(AssemblyViewConfigItem.CreateView) ||
					   e.PropertyName == nameof(AssemblyViewConfigItem.LayerType) ||
					   e.PropertyName == nameof(AssemblyViewConfigItem.ViewNumber) ||
					   e.PropertyName == nameof(AssemblyViewSheetConfigItem.SheetNumberPostfix) ||
					   e.PropertyName == nameof(AssemblyViewSheetConfigItem.SheetNumberPrefix)

					   )
					AssemblyViewsConfig.IsAllItemsUniquelyComparable(Doc, ConfigurationName);
			}
			catch { }
		}

		/// <summary>
		/// Pairs the persisted GUID with the name, letting callers identify a configuration without
		/// the full object.
		/// </summary>
		public GuidAndName GetConfigurationData()
		{

			return new GuidAndName(GUID, ConfigurationName);


		}
	}
}
