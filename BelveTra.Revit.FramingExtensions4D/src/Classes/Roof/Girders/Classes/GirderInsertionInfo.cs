/*
 * Holds the settings stored for one inserted girder: the roof and type identifiers as strings, a
 * Position mode, four distance values, the reference level and element identifiers, and a
 * serializable curve LC.
 */
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Enums;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes
{
    public class GirderInsertionInfo
    {
        public string RoofGuid { get; set; }
        public string GirderSymbolGuid { get; set; }
        /// <summary>
        /// A new instance starts in vertical-distance-from-top-ridge mode until another mode is
        /// assigned.
        /// </summary>
        public PositionBy Position { get; set; } = PositionBy.VerticalDistanceFromTopRidge;
        public double VerticalDistanceFromTopRidge { get; set; }
        public double HorizontalDistanceFromTopRidge { get; set; }
        public double VerticalDistanceFromLevel { get; set; }
        public double HorizontalDistanceFromElement { get; set; }
        public string ReferenceLevelGuid { get; set; }
        public string ReferenceElementGuid { get; set; }
        public SerializableCurveGeneral LC { get; set; }
    }
}
