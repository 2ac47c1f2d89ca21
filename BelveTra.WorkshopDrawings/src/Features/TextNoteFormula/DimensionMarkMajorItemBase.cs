/*
 * Holds one dimension-mark entry that a user moves between an available list and a selected list,
 * with optional prefix and suffix text around it. XmlSerializer writes its public fields and
 * settable properties but skips both selection flags. The caption shown to the user comes from the
 * enum value through GetCaption.
 */
using BelveTra.Revit.WPFStyles.Base;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.WorkshopDrawings.Features.TextNoteFormula
{
    public class DimensionMarkMajorItemBase : BindableBase, ISelectableItemBetweenAvailableAndSelected
    {
        public DimensionMarkMajorItemType Parameter;

        public string Prefix { get; set; } = null;
        /// <summary>
        /// Prefix and Suffix default to null, and XmlSerializer writes no element for a null
        /// string.
        /// </summary>
        public string Suffix { get; set; } = null;

        /// <summary>
        /// This is written as the standard xml:space attribute with the value preserve, which tells
        /// XML readers to keep whitespace inside this element.
        /// </summary>
        [XmlAttribute(AttributeName = "space", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Space = "preserve";

        private string _displayName = "";
        /// <summary>
        /// IsSelected flags the item while it is in the available list, and IsSelectedSelected
        /// flags it while it is in the selected list; DimensionMarksBase reads each flag only for
        /// its own list.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected { get; set; } = false;

        [XmlIgnore]
        public bool IsSelectedSelected { get; set; } = false;

        public string DisplayName
        {
            get
            {
                return Parameter.GetCaption();
            }
        }
    }

    public static class DimensionMarkMajorItemTypeUtils
    {
        /// <summary>
        /// Quantity, DimensionName and DimensionComment get fixed captions; any other value falls
        /// back to its enum name.
        /// </summary>
        public static string GetCaption(this DimensionMarkMajorItemType enu)
        {
            switch (enu)
            {
                case DimensionMarkMajorItemType.Quantity:
                    return "Quantity";
                case DimensionMarkMajorItemType.DimensionName:
                    return "Text Note";
                case DimensionMarkMajorItemType.DimensionComment:
                    return "Text Note Parameter";
                default:
                    return enu.ToString();
            }
        }
    }
}
