/*
 * Supplies the default split-by-elements settings for roof hosts, with values identical to the
 * floor defaults. Under imperial or metric display units, doors, windows, generic and system
 * inserts share one split distance and one minimum splitting width. Any other unit system keeps
 * the values a new SplitByElementsSettings starts with. Intersecting splits use MoveAndCreate, and
 * splitting by windows, generic and system inserts is enabled while splitting by doors is not.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Enums;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Persistance.Providers.RoofHost
{
    public class RoofDefaultSplitByElementsSettingsProvider : IProvider<SplitByElementsSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public RoofDefaultSplitByElementsSettingsProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        #endregion

        #region Provide method region

        public SplitByElementsSettings Provide()
        {
            SplitByElementsSettings settings = new SplitByElementsSettings();

            // The imperial width is twice the imperial split distance, while metric pairs a
            // distance of 1 with a width just over 3.
            if (_docH.DisplayUnitSystem == DisplayUnit.IMPERIAL)
            {
                settings.DoorSplitDistance = 0.8202099737532809d;
                settings.WindowSplitDistance = 0.8202099737532809d;
                settings.GenericSplitDistance = 0.8202099737532809d;
                settings.SystemSplitDistance = 0.8202099737532809d;
                settings.MinSplittingWindowWidth = 1.6404199475065617d;
                settings.MinSplittingDoorWidth = 1.6404199475065617d;
                settings.MinSplittingGenericWidth = 1.6404199475065617d;
                settings.MinSplittingSystemWidth = 1.6404199475065617d;
            }
            else if (_docH.DisplayUnitSystem == DisplayUnit.METRIC)
            {
                settings.DoorSplitDistance = 1d;
                settings.WindowSplitDistance = 1d;
                settings.GenericSplitDistance = 1d;
                settings.SystemSplitDistance = 1d;
                settings.MinSplittingWindowWidth = 3.0000000000000004d;
                settings.MinSplittingDoorWidth = 3.0000000000000004d;
                settings.MinSplittingGenericWidth = 3.0000000000000004d;
                settings.MinSplittingSystemWidth = 3.0000000000000004d;
            }

            // These five settings are assigned after the unit branches, so they hold for every
            // unit system.
            settings.IntersectingSplitAction = IntersectingSplitAction.MoveAndCreate;
            settings.IsSplittingByWindowEnabled = true;
            settings.IsSplittingByDoorEnabled = false;
            settings.IsSplittingByGenericEnabled = true;
            settings.IsSplittingBySystemEnabled = true;

            return settings;
        }
        #endregion
    }
}
