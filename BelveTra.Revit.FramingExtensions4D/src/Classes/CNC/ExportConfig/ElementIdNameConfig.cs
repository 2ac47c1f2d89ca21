/*
 * Holds, for each host naming layer, which kind of identifier names its elements, as a list of
 * ElementIdNameConfigItem pairs. InitNew builds the default list. GetIdNameType looks up a layer
 * in that list and returns ElementIdNameType.None when nothing matches.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class ElementIdNameConfig : UiGroupCaption
    {
        private List<ElementIdNameConfigItem> _configItems = new List<ElementIdNameConfigItem>();

        public ElementIdNameConfig()
        {
        }

        public List<ElementIdNameConfigItem> ConfigItems
        {
            get => _configItems;
            set => _configItems = value;
        }

        /// <summary>
        /// Builds the default mapping for seven layers. Both frame layers use CNCMark; the two
        /// nailer layers, Sheeting and Siding use FMSortMark; Membrane uses MaterialName. Any other
        /// HostNamingLayerType gets no entry, so GetIdNameType returns None for it.
        /// </summary>
        public static ElementIdNameConfig InitNew()
        {
            var result = new ElementIdNameConfig();
            result.ConfigItems.Add(new ElementIdNameConfigItem(HostNamingLayerType.MainFrame, ElementIdNameType.CNCMark));
            result.ConfigItems.Add(new ElementIdNameConfigItem(HostNamingLayerType.SecondaryFrame, ElementIdNameType.CNCMark));
            result.ConfigItems.Add(new ElementIdNameConfigItem(HostNamingLayerType.VerticalNailer, ElementIdNameType.FMSortMark));
            result.ConfigItems.Add(new ElementIdNameConfigItem(HostNamingLayerType.HorizontalNailer, ElementIdNameType.FMSortMark));
            result.ConfigItems.Add(new ElementIdNameConfigItem(HostNamingLayerType.Sheeting, ElementIdNameType.FMSortMark));
            result.ConfigItems.Add(new ElementIdNameConfigItem(HostNamingLayerType.Siding, ElementIdNameType.FMSortMark));
            result.ConfigItems.Add(new ElementIdNameConfigItem(HostNamingLayerType.Membrane, ElementIdNameType.MaterialName));
            return result;
        }

        /// <summary>
        /// Find returns the first matching item, so if a layer appears twice the earlier entry
        /// wins. If ConfigItems has been set to null, the thrown exception is swallowed and the
        /// method falls through to None, just as it does for an unlisted layer.
        /// </summary>
        public ElementIdNameType GetIdNameType(HostNamingLayerType hostLayerType)
        {
            try
            {
                var item = this.ConfigItems.Find(x => x.HostLayerType == hostLayerType);
                if (item != null)
                    return item.NameType;
            }
            catch
            {

            }

            return ElementIdNameType.None;
        }
    }
}
