/*
 * Loads offset split settings from an XML file in application data, chosen by the document's
 * display unit system. When the file gives nothing, it falls back to the injected default
 * provider, or to a fresh settings object when there is none. A loaded object always gets the
 * current document's display unit system, so a value stored in the file never wins.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Utilities.AppDomainUtils;
using System.Windows.Controls;

namespace BelveTra.SplitExtentions.Persistance.Providers
{
    public class OffsetSplitSettingsProvider : IProvider<OffsetSplitSettings>
    {
        DocumentContainer _docH;
        IProvider<OffsetSplitSettings> _defaultSettingsProvider;

        public OffsetSplitSettingsProvider(
            DocumentContainer docH,
            IProvider<OffsetSplitSettings> defaultSettingsProvider)
        {
            _docH = docH;
            _defaultSettingsProvider = defaultSettingsProvider;
        }

        public OffsetSplitSettings Provide()
        {
            // The file name depends on the unit system, so metric and imperial settings are read
            // from separate files.
            OffsetSplitSettings returnInfo = ApplicationData.DeserializeXml(typeof(OffsetSplitSettings), OffsetSplitSettings.GetFileName(_docH.DisplayUnitSystem)) as OffsetSplitSettings;
            if (returnInfo == null)
            {
                if (_defaultSettingsProvider != null)
                {
                    // The default provider's result is returned as it comes, without setting its
                    // display unit system.
                    returnInfo = _defaultSettingsProvider.Provide();
                }
                else
                {
                    returnInfo = new OffsetSplitSettings(_docH.DisplayUnitSystem);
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
