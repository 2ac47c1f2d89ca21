/*
 * Holds the placement settings of a tag rule. The plain properties round-trip through
 * XmlSerializer, and the XmlIgnore ones only serve the editing UI.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums
{
    /// <summary>Where a tag goes on the tagged element, its offsets and whether it avoids other tags.</summary>
    public class PreferredPosition
    {
        /// <summary>
        /// A new position is centred both ways, has no offsets and avoids overlap. Because
        /// initializers also run on deserialization, XML lacking AvoidTagOverlap gives true.
        /// </summary>
        public TagginRulePositionHorizontal TagginRulePositionHorizontal { get; set; } = TagginRulePositionHorizontal.Centered;
        public TagginRulePositionVertical TagginRulePositionVertical { get; set; } = TagginRulePositionVertical.Center;
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public double VerticalOffsetByElementFace { get; set; }
        public bool AvoidTagOverlap { get; set; } = true;

        /// <summary>
        /// Not saved: after loading, the two value dictionaries are null and the visibility is
        /// Visible, its default value.
        /// </summary>
        [XmlIgnore]
        public Visibility VerticalOffsetByElementFaceVisibility { get; set; }
        [XmlIgnore]
        public Dictionary<TagginRulePositionHorizontal, string> TagginRulePositionHorizontalValues { get; set; }
        [XmlIgnore]
        public Dictionary<TagginRulePositionVertical, string> TagginRulePositionVerticalValues { get; set; }
    }
}
