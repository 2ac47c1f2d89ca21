/*
 * Pairs one host naming layer with the kind of identifier used to name its elements, and supplies
 * the localized caption shown for each layer. LayerTypeCaption is computed on every read from
 * HostLayerType through the GetCaption extension method. Only the layer and the name type are
 * stored when the item is serialized to XML.
 */
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class ElementIdNameConfigItem
    {
        private HostNamingLayerType _hostLayerType;


        /// <summary>
        /// This parameterless constructor lets XmlSerializer create instances when loading.
        /// HostLayerType and NameType keep their enum defaults until the serializer sets them.
        /// </summary>
        public ElementIdNameConfigItem()
        {
        }
        public ElementIdNameType NameType { get; set; }

        public HostNamingLayerType HostLayerType
        {
            get => _hostLayerType;
            set => _hostLayerType = value;
        }

        /// <summary>
        /// Marked XmlIgnore because the value is derived. After deserialization it follows whatever
        /// HostLayerType was read.
        /// </summary>
        [XmlIgnore]
        public string LayerTypeCaption => HostLayerTypeUtils.GetCaption(HostLayerType);

        public ElementIdNameConfigItem(HostNamingLayerType hostLayerType, ElementIdNameType nameType)
        {
            _hostLayerType = hostLayerType;
            NameType = nameType;
        }
    }

    public static class HostLayerTypeUtils
    {
        /// <summary>
        /// Maps each of the eleven handled layer types to a localization key plus an English
        /// caption, both passed to FramingLocalizationUtils.GetString. Sheeting is given the text
        /// "Sheathing". Any value without a case, including an out-of-range cast, returns the
        /// literal "--No Translation--" with no lookup.
        /// </summary>
        public static string GetCaption(this HostNamingLayerType offsetType)
        {
            switch (offsetType)
            {
                case HostNamingLayerType.MainFrame:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeMainFrame",
                        "Main Frame");

                case HostNamingLayerType.SecondaryFrame:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeSecondaryFrame",
                        "Secondary Frame");

                case HostNamingLayerType.VerticalNailer:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeVerticalNailer",
                        "Vertical Nailer");

                case HostNamingLayerType.HorizontalNailer:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeHorizontalNailer",
                        "Horizontal Nailer");

                case HostNamingLayerType.Siding:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeSiding",
                        "Siding");

                case HostNamingLayerType.VerticalSiding:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeVerticalSiding",
                        "Vertical Siding");

                case HostNamingLayerType.HorizontalSiding:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeHorizontalSiding",
                        "Horizontal Siding");

                case HostNamingLayerType.Sheeting:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeSheeting",
                        "Sheathing");

                case HostNamingLayerType.Membrane:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeMembrane",
                        "Membrane");

                case HostNamingLayerType.NailersMarking:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypeNailersMarking",
                        "Nailer Marking Layer");

                case HostNamingLayerType.Panel:

                    return FramingLocalizationUtils.GetString("globalCaptionCncLayerTypePanel",
                        "Panel");
            }

            return "--No Translation--";
        }
    }
}
