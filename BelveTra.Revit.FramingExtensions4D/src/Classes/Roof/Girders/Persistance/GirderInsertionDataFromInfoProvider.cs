/*
 * Rebuilds live girder insertion data from its stored form. Each saved unique id is resolved
 * against the current document, and the position mode, curve and distances are copied unchanged.
 * It works in the reverse direction to GirderInsertionInfoFromDataProvider.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Persistance {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementExtentions;
	using BelveTra.ElementUtils;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
	using Autodesk.Revit.DB;

	public class GirderInsertionDataFromInfoProvider : IValueProvider<GirderInsertionInfo, GirderInsertionData> {
		private DocumentContainer _docH;

		public GirderInsertionDataFromInfoProvider(DocumentContainer docH) {
			_docH = docH;
		}

		public GirderInsertionData Provide(GirderInsertionInfo insertionInfo) {
			// GirderInstance, SideBeams, Datum, RidgeBoundary and Config are not filled in here,
			// so they keep their default values.
			GirderInsertionData ret = new GirderInsertionData();
			// Each id is looked up in _docH.Doc. The symbol and the level are cast with as, so an
			// element of another kind gives null instead of throwing.
			ret.Roof = CollectorUtils.GetElement(_docH.Doc, insertionInfo.RoofGuid);
			ret.GirderSymbol = CollectorUtils.GetElement(_docH.Doc, insertionInfo.GirderSymbolGuid) as ElementType;
			ret.Position = insertionInfo.Position;
			ret.LC = insertionInfo.LC.Curve;
			ret.ReferenceElement = CollectorUtils.GetElement(_docH.Doc, insertionInfo.ReferenceElementGuid);
			ret.ReferenceLevel = CollectorUtils.GetElement(_docH.Doc, insertionInfo.ReferenceLevelGuid) as Level;
			ret.VerticalDistanceFromTopRidge = insertionInfo.VerticalDistanceFromTopRidge;
			ret.HorizontalDistanceFromTopRidge = insertionInfo.HorizontalDistanceFromTopRidge;
			ret.VerticalDistanceFromLevel = insertionInfo.VerticalDistanceFromLevel;
			ret.HorizontalDistanceFromElement = insertionInfo.HorizontalDistanceFromElement;
			return ret;
		}
	}
}
