/*
 * Holds the area calculation dialog's stored choices and loads or saves them as XML through
 * AppDomainUtils.ApplicationData under a fixed file name; both directions swallow errors.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area {
	public class FrameAreaCalculationSettings {
		private const string _fileName = "FrameAreaCalculationSettings.xml";

		public bool IsFilteringExpanded { get; set; }
		public FrameAreaCalculationType DefaultCalculationType { get; set; } = FrameAreaCalculationType.AreaByLengthAndHeight;
		public FilteringRules Filter { get; set; } = new FilteringRules();

		public static FrameAreaCalculationSettings Get() {
			try {
				var data = AppDomainUtils.ApplicationData.DeserializeXml(typeof(FrameAreaCalculationSettings), _fileName) as FrameAreaCalculationSettings;
				if (data != null) {
					return data;
				}
			}
			catch {
			}
			// A missing, unreadable or wrongly typed file falls back to defaults: area by length
			// and height, and empty filter rules.
			return new FrameAreaCalculationSettings();
		}

		public void Persist() {
			try {
				AppDomainUtils.ApplicationData.SerializeXml(this, _fileName);
			}
			catch {
			}
		}
	}
}
