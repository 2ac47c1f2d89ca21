/*
 * Assembles the full host layout split settings for floors, building a new object on every call.
 * Each of the main, panel and offset settings providers receives the document container and the
 * matching floor default provider. All three go with the container into a new
 * HostLayoutSplitSettings. The split-by-elements defaults arrive through the floor main layout
 * default provider.
 */
using BelveTra.SplitExtentions.Persistance.Providers;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;

namespace BelveTra.SplitExtentions.Persistance.Providers.FloorHost
{
    public class FloorSplitSettingFactory : IProvider<HostLayoutSplitSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public FloorSplitSettingFactory(DocumentContainer docH)
        {
            this._docH = docH;
        }

        #endregion

        #region  Provide method region
        public HostLayoutSplitSettings Provide()
        {
            return new HostLayoutSplitSettings(_docH,
                       new MainLayoutSplitSettingsProvider(_docH, new FloorDefaultMainLayoutSplitSettingsProvider(_docH)),
                       new PanelLayoutSplitSettingsProvider(_docH, new FloorDefaultPanelLayoutSplitSettingsProvider(_docH)),
                       new OffsetSplitSettingsProvider(_docH, new FloorDefaultOffsetSplitSettingsProvider(_docH)));
        }

        #endregion
    }
}
