/*
 * Builds the view model behind the numbering setup window. It wraps the chosen configuration in
 * one NumberingSetupConfigurationVm, then creates one tree node named "Numbering Setup" holding
 * three tabs that all share that view model.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View
{

	public class NumberingSetupTreeWindowVm : TreeWindowVM
	{
		public NumberingSetupConfigurationVm SAS { get; set; }

		public NumberingSetupTreeWindowVm(NumberingSetupConfiguration sas, Document doc)
		{
			// A new event aggregator is created per window view model, so events published through
			// it reach only subscribers holding this same instance.
			SAS = new NumberingSetupConfigurationVm(sas, doc, new EventAggregator());
			InitTabs();
		}

		/// <summary>
		/// Tabs are added in this order: frame host, parts, then the general numbering tab at index
		/// 2. The node's Data is the same view model the tabs share.
		/// </summary>
		void InitTabs()
		{
			var numerationTab = new NumberingSetupConfigurationTab() { Data = SAS };
			var numerationFrameHostTab = new NumberingSetupFrameHostConfigurationTab() { Data = SAS };
			var numerationPartsTab = new NumberingSetupPartsConfigurationTab() { Data = SAS };
			var nodeName = "Numbering Setup";
			var numberingSetupTabs = new ObservableCollectionEx<BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces.ITreeViewTabProvider>();
			numberingSetupTabs.Add(numerationFrameHostTab);
			numberingSetupTabs.Add(numerationPartsTab);
			numberingSetupTabs.Add(numerationTab);
			var settingsNode = new TreeViewNodeProvider(nodeName, numberingSetupTabs, "NumberingSetup") { Data = SAS };
			TreeNodes.Add(settingsNode);
		}
	}

}
