/*
 * Supplies the default configuration for inserting a girder. It reuses the frame-layer hip/valley
 * defaults: the repository's default config item together with the frame mark configuration.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Config {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementExtentions;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
	using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

	public class GirderDefaultInsertionConfigurationProvider : IProvider<RafterInsertionConfig> {
		private DocumentContainer _docH;
		private string _caption;

		public GirderDefaultInsertionConfigurationProvider(DocumentContainer docH) {
			_docH = docH;
		}

		public RafterInsertionConfig Provide() {
			try {
				HipValleyConfigRepository hipValleyConfigRepository = HipValleyConfigRepository.GetRepository(_docH.Doc, FrameLayerType.Frame);
				HipValleyConfigVm hipValleyConfigVm = hipValleyConfigRepository.GetDefaultConfigItem();
				// Null is returned when the repository has no default item or when reading the
				// repositories throws.
				if (hipValleyConfigVm != null) {
					return new RafterInsertionConfig() { Config = hipValleyConfigVm, MarkConfig = HipValleyMarkRepository.GetRepository().GetConfiguration(FrameLayerType.Frame) };
				}
			} catch { }

			return null;
		}
	}
}
