/*
 * Assembles the full host layout split settings for roofs, building a new object on every call.
 * The main, panel and offset settings providers each get the document container plus the roof
 * default provider of their kind. The three then go with the container into a new
 * HostLayoutSplitSettings, in the same way as the floor factory.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Persistance.Providers;

namespace BelveTra.SplitExtentions.Persistance.Providers.RoofHost
{
    public class RoofSplitSettingFactory : IProvider<HostLayoutSplitSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public RoofSplitSettingFactory(DocumentContainer docH)
        {
            this._docH = docH;
        }

        #endregion

        #region  Provide method region
        public HostLayoutSplitSettings Provide()
        {
            return new HostLayoutSplitSettings(_docH,
                       new MainLayoutSplitSettingsProvider(_docH, new RoofDefaultMainLayoutSplitSettingsProvider(_docH)),
                       new PanelLayoutSplitSettingsProvider(_docH, new RoofDefaultPanelLayoutSplitSettingsProvider(_docH)),
                       new OffsetSplitSettingsProvider(_docH, new RoofDefaultOffsetSplitSettingsProvider(_docH)));
        }

        #endregion
    }
}
