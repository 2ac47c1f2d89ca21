/*
 * Reads the insertion info stored on a girder element, using the girder schema supplied by the
 * injected schema provider.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Persistance {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementUtils.PersistanceUtils;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
	using Autodesk.Revit.DB;

	public class GirderInsertionInfoProvider : IValueProvider<Element, GirderInsertionInfo> {
		private IProvider<GeneralElementSchema<GirderInsertionInfo>> _girderPersistanceSchemaProvider;

		public GirderInsertionInfoProvider(IProvider<GeneralElementSchema<GirderInsertionInfo>> girderPersistanceSchemaProvider) {
			_girderPersistanceSchemaProvider = girderPersistanceSchemaProvider;
		}

		public GirderInsertionInfo Provide(Element girder) {
			// A schema is requested from the provider on every call and is then asked for the info
			// saved on this element.
			return _girderPersistanceSchemaProvider.Provide().GetInfo(girder);
		}
	}
}
