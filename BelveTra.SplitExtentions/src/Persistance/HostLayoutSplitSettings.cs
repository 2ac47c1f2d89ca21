/*
 * Groups the three split settings with the document container. DocH is left out of the XML, so
 * only the three parts are written. The constructor asks each provider once, and a null provider
 * leaves that part null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Persistance
{
    /// <summary>
    /// The three parts of a host's split settings, each taken from its provider. Kept with the
    /// panels it was applied to.
    /// </summary>
    public class HostLayoutSplitSettings
    {
        [XmlIgnore]
        public DocumentContainer DocH { get; set; }

        public MainLayoutSplitSettings MainSplit { get; set; }
        public PanelLayoutSplitSettings PanelSplit { get; set; }
        public OffsetSplitSettings OffsetSplit { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it leaves every part null.
        /// </summary>
        public HostLayoutSplitSettings()
        {
        }

        public HostLayoutSplitSettings(DocumentContainer docH,
            IProvider<MainLayoutSplitSettings> mainSplitProvider,
            IProvider<PanelLayoutSplitSettings> panelSplitProvider,
            IProvider<OffsetSplitSettings> offsetSplitProvider)
        {
            DocH = docH;
            MainSplit = mainSplitProvider?.Provide();
            PanelSplit = panelSplitProvider?.Provide();
            OffsetSplit = offsetSplitProvider?.Provide();
        }

        public HostLayoutSplitSettings Dupblicate()
        {
            // Each part is copied with its own Dupblicate, so editing the copy leaves these parts
            // unchanged; null parts stay null and DocH is the same reference.
            return new HostLayoutSplitSettings()
            {
                DocH = DocH,
                MainSplit = MainSplit?.Dupblicate(),
                PanelSplit = PanelSplit?.Dupblicate(),
                OffsetSplit = OffsetSplit?.Dupblicate()
            };
        }
    }
}
