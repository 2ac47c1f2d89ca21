/*
 * Supplies the default offset split settings for floor hosts, built for the document's display
 * unit system. Imperial and metric units get different offset values. Any other unit system keeps
 * whatever offset the OffsetSplitSettings constructor sets. Every call returns a new object.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Persistance.Providers.FloorHost
{
    public class FloorDefaultOffsetSplitSettingsProvider : IProvider<OffsetSplitSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public FloorDefaultOffsetSplitSettingsProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        #endregion

        #region Provide method region

        public OffsetSplitSettings Provide()
        {
            OffsetSplitSettings settings = new OffsetSplitSettings(_docH.DisplayUnitSystem);

            //Offset
            if (_docH.DisplayUnitSystem == DisplayUnit.IMPERIAL)
            {
                settings.Offset = 1.968503937007874d;
            }
            else if (_docH.DisplayUnitSystem == DisplayUnit.METRIC)
            {
                settings.Offset = 2d;
            }

            return settings;
        }
        #endregion
    }
}
