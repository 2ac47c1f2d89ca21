/*
 * Serializable snapshot of a Revit element's identity, with every value stored as an XML
 * attribute, plus an equality comparer that treats two snapshots as the same element when their
 * UniqueId strings match.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelveTra.ElementUtils.StorageClasses {
    public class ElementDto : IEqualityComparer<ElementDto> {
        [XmlAttribute]
        public string FamilyAndType { get; set; } = null!;
        [XmlAttribute]
        public string Category { get; set; } = null!;
        [XmlAttribute]
        public string UniqueId { get; set; } = null!;
        [XmlAttribute]
        public int CategoryId { get; set; } = -1;
        [XmlAttribute]
        public int Id { get; set; } = -1;

        [XmlAttribute]
        public string RvtFileName { get; set; } = null!;



        [XmlAttribute]
        public string LinkedDocInstancesGUID { get; set; } = null!;

        public ElementDto() { }

        /// <summary>
        /// Fills names and ids from a live element. CategoryId and Category keep their defaults
        /// when the element has no valid category, and RvtFileName and LinkedDocInstancesGUID are
        /// left for the caller to set.
        /// </summary>
        public ElementDto(Element e) {
            FamilyAndType = e.GetFamilyAndTypeName(true);

            if (e.Category != null && e.Category.Id != null && e.Category.Id != ElementId.InvalidElementId) {
                CategoryId = e.Category.Id.IntegerValue;
                Category = LabelUtils.GetLabelFor((BuiltInCategory)e.Category.Id.IntegerValue)!;
            }

            Id = e.Id.IntegerValue;
            UniqueId = e.UniqueId;
        }

        public bool Equals(ElementDto x, ElementDto y) {
            return x?.UniqueId == y?.UniqueId;
        }

        /// <summary>
        /// A null object and an object with no UniqueId both hash as the text "-1", which stays
        /// consistent with Equals treating two null UniqueIds as equal.
        /// </summary>
        public int GetHashCode(ElementDto obj) {
            return (obj?.UniqueId ?? "-1").GetHashCode();
        }
    }
}
