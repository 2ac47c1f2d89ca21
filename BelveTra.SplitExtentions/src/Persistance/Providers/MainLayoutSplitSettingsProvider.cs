/*
 * Provides main layout split settings by deserializing the XML file for the document's display
 * unit system from application data. When that yields nothing, it falls back to the injected
 * default provider, or to fresh settings for the unit system if none was given. Loaded settings
 * get the current unit system assigned. Each call also copies UseFamilyForLayoutCurves into
 * LayoutCurve's static flags.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Persistance.Providers
{
    public class MainLayoutSplitSettingsProvider : IProvider<MainLayoutSplitSettings>
    {
        private DocumentContainer _docH;
        private IProvider<MainLayoutSplitSettings> _defaultSettingsProvider;

        public MainLayoutSplitSettingsProvider(DocumentContainer docH, IProvider<MainLayoutSplitSettings> defaultSettingsProvider)
        {
            _docH = docH;
            _defaultSettingsProvider = defaultSettingsProvider;
        }

        public MainLayoutSplitSettings Provide()
        {
            // The as cast also turns an object of another type into null, which triggers the
            // fallback.
            var result = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(MainLayoutSplitSettings), MainLayoutSplitSettings.GetFileName(_docH.DisplayUnitSystem)) as MainLayoutSplitSettings;
            
            if (result == null) 
            {
                if (_defaultSettingsProvider != null)
                    result = _defaultSettingsProvider.Provide();
                else
                    result = new MainLayoutSplitSettings(_docH.DisplayUnitSystem);
            }
            else
                result.DisplayUnitSystem = _docH.DisplayUnitSystem;

            // Both static flags take the same value and are overwritten on every Provide call.
            LayoutCurve.UseFamilyForLayoutCurves = result.UseFamilyForLayoutCurves;
            LayoutCurve.UseFamilyForPanelLayoutCurves = result.UseFamilyForLayoutCurves;

            return result;
        }
    }
}
