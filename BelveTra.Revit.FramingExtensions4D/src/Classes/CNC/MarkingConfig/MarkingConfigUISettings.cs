/*
 * Holds the switches that decide which tabs and nodes a marking configuration UI includes. It also
 * keeps per-category tab visibility settings in a dictionary that starts empty.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
	public class MarkingConfigUISettings
	{
		/// <summary>
		/// These three flags have no initializer, so they start as false.
		/// </summary>
		public bool AddMaterialTab { get; set; }
		public bool AddMemberTypeNameTab { get; set; }
		public bool AddMemberTypeIdNameTab { get; set; }

		public bool AddFrameNamingNode { get; set; } = false;
		public bool AddCommonSettingsTab { get; set; } = true;
		public bool AddDetailsNode { get; set; } = true;
		public bool AddFiltersNode { get; set; } = true;
		/// <summary>
		/// Frame naming and part filters start off, while every other node or tab flag starts on.
		/// </summary>
		public bool AddPartFiltersTab { get; set; } = false;
		public bool AddPlatesMarkingNode { get; set; } = true;
		public bool AddStudsMarkingNode { get; set; } = true;
		public bool AddCltPanelsMarkingNode { get; set; } = true;
		public bool AddModuleMarkingNode { get; set; } = true;

		// TABS UI SETTINGS
		public Dictionary<MarkingUiCategory, MarkingTabUISettings> TabsUiSettings = new Dictionary<MarkingUiCategory, MarkingTabUISettings>();
	}
}
