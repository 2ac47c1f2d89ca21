/*
 * Turns girder insertion data into a storable form. Elements are kept only as unique ids, the
 * location curve is wrapped in a serializable curve, and the distances and position mode are
 * copied as they are.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Persistance {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementUtils.StorageClasses;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;

	public class GirderInsertionInfoFromDataProvider : IValueProvider<GirderInsertionData, GirderInsertionInfo> {
		public GirderInsertionInfo Provide(GirderInsertionData insertionData) {
			// A null Roof, ReferenceElement or ReferenceLevel gives a null id, but GirderSymbol is
			// dereferenced directly and so must be set. SideBeams, Datum, RidgeBoundary and Config
			// are not stored.
			return new GirderInsertionInfo() {
				RoofGuid = insertionData.Roof?.UniqueId,
				GirderSymbolGuid = insertionData.GirderSymbol.UniqueId,
				Position = insertionData.Position,
				LC = new SerializableCurveGeneral() { SerializableCurve = SerializableCurveFactory.Create(insertionData.LC) },
				ReferenceElementGuid = insertionData.ReferenceElement?.UniqueId,
				ReferenceLevelGuid = insertionData.ReferenceLevel?.UniqueId,
				VerticalDistanceFromTopRidge = insertionData.VerticalDistanceFromTopRidge,
				HorizontalDistanceFromTopRidge = insertionData.HorizontalDistanceFromTopRidge,
				VerticalDistanceFromLevel = insertionData.VerticalDistanceFromLevel,
				HorizontalDistanceFromElement = insertionData.HorizontalDistanceFromElement
			};
		}
	}
}
