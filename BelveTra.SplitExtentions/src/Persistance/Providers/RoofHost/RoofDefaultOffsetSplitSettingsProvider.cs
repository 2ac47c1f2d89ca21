/*
 * Supplies the default offset split settings for roof hosts, built for the document's display unit
 * system. The imperial and metric offsets are the same values as the floor defaults. Any other
 * unit system keeps the offset the OffsetSplitSettings constructor sets. Each call returns a new
 * object.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Persistance.Providers;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Persistance.Providers.RoofHost
{
    public class RoofDefaultOffsetSplitSettingsProvider : IProvider<OffsetSplitSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public RoofDefaultOffsetSplitSettingsProvider(DocumentContainer docH)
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
