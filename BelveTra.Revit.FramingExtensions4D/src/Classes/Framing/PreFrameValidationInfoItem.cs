/*
 * Collects the framing hosts affected by one validation error, optionally tied to a configuration
 * name. Each host is stored once with a list of its layer configurations, and AddFrameHost merges
 * entries by the element Id of the direct frame host.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    class PreFrameValidationInfoItem
    {
        public PreFrameValidationError PreFrameValidationError { get; set; }
        /// <summary>
        /// Starts as null, unlike FrameHosts, which starts as an empty list.
        /// </summary>
        public List<ElementType> FrameHostTypes { get; set; }
        public string ConfigurationName { get; set; }
        public List<FramingHostAndFramedLayerConfig> FrameHosts { get; set; } = new List<FramingHostAndFramedLayerConfig>();
        public PreFrameValidationInfoItem(PreFrameValidationError error)
        {
            PreFrameValidationError = error;
        }

        public PreFrameValidationInfoItem(PreFrameValidationError error, string configurationName) : this(error)
        {
            ConfigurationName = configurationName;
        }

        /// <summary>
        /// Appends the layer config to an existing entry for the same direct host Id, or creates a
        /// new entry. If the lookup or the add throws, the exception is swallowed and nothing is
        /// recorded.
        /// </summary>
        internal void AddFrameHost(FramingHost frameHost, HostObjectLayerConfigVM layerConfig)
        {
            try
            {
                var hostItem = FrameHosts.Find(x => x.FrameHost.DirectFrameHost.Id == frameHost?.DirectFrameHost?.Id);
                if (hostItem != null)
                {
                    hostItem.AddLayerConfig(layerConfig);
                }
                else
                {
                    FrameHosts.Add(new FramingHostAndFramedLayerConfig(frameHost, layerConfig));
                }
            }
            catch { }
        }

        internal class FramingHostAndFramedLayerConfig
        {
            public FramingHost FrameHost;
            public List<HostObjectLayerConfigVM> LayerConfigs = new List<HostObjectLayerConfigVM>();
            public FramingHostAndFramedLayerConfig(FramingHost frameHost, HostObjectLayerConfigVM layerConfig)
            {
                FrameHost = frameHost;
                LayerConfigs.Add(layerConfig);
            }

            /// <summary>
            /// Appends without checking for duplicates, so adding the same config twice stores it
            /// twice.
            /// </summary>
            public void AddLayerConfig(HostObjectLayerConfigVM layerConfig)
            {
                LayerConfigs.Add(layerConfig);
            }
        }
    }
}
