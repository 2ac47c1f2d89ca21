/*
 * Builds the default main layout split settings for floor hosts from the document's display unit
 * system. Layout curves are set not to use a family. The split-by-elements part comes from a new
 * FloorDefaultSplitByElementsSettingsProvider for the same document, so the floor defaults for
 * splitting by doors, windows and other inserts are set there.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Persistance.Providers;

namespace BelveTra.SplitExtentions.Persistance.Providers.FloorHost
{
    public class FloorDefaultMainLayoutSplitSettingsProvider : IProvider<MainLayoutSplitSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public FloorDefaultMainLayoutSplitSettingsProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        #endregion

        #region Provide method region
        public MainLayoutSplitSettings Provide()
        {
            MainLayoutSplitSettings settings = new MainLayoutSplitSettings(_docH.DisplayUnitSystem);

            //StudType
            settings.UseFamilyForLayoutCurves = false;

            //Split By Elements config
            settings.SplitByElementsConfig = new FloorDefaultSplitByElementsSettingsProvider(_docH).Provide();

            return settings;
        }
        #endregion
    }
}
