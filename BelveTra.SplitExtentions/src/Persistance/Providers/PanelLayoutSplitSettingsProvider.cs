/*
 * Loads panel layout split settings from an XML file in application data, chosen by the document's
 * display unit system. When nothing can be read, it uses the injected default provider, or builds
 * new settings for that unit system when there is none. A loaded object has its display unit
 * system replaced by the document's, so the stored value is never used.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Utilities.AppDomainUtils;
using System.Windows.Controls;

namespace BelveTra.SplitExtentions.Persistance.Providers
{
    public class PanelLayoutSplitSettingsProvider : IProvider<PanelLayoutSplitSettings>
    {
        DocumentContainer _docH;
        IProvider<PanelLayoutSplitSettings> _defaultSettingsProvider;

        public PanelLayoutSplitSettingsProvider(
            DocumentContainer docH,
            IProvider<PanelLayoutSplitSettings> defaultSettingsProvider)
        {
            _docH = docH;
            _defaultSettingsProvider = defaultSettingsProvider;
        }

        public PanelLayoutSplitSettings Provide()
        {
            // Metric and imperial documents read different files because the file name comes from
            // the unit system.
            PanelLayoutSplitSettings returnInfo = ApplicationData.DeserializeXml(typeof(PanelLayoutSplitSettings), PanelLayoutSplitSettings.GetFileName(_docH.DisplayUnitSystem)) as PanelLayoutSplitSettings;
            if (returnInfo == null)
            {
                if (_defaultSettingsProvider != null)
                {
                    // Settings from the default provider are not given the document's display unit
                    // system here.
                    returnInfo = _defaultSettingsProvider.Provide();
                }
                else
                {
                    returnInfo = new PanelLayoutSplitSettings(_docH.DisplayUnitSystem);
                }
            }
            else
            {
                returnInfo.DisplayUnitSystem = this._docH.DisplayUnitSystem;
            }

            return returnInfo;
        }
    }
}
