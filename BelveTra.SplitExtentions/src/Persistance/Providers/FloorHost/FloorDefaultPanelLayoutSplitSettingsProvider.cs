/*
 * Supplies default panel layout split settings for floor hosts according to the document's display
 * unit system. Imperial and metric each get their own stud spacing, with the maximum stud spacing
 * equal to it and Spacing zero. Other unit systems keep the constructor values for these three.
 * StudSpacingType is Start, DGL1 and DGR1 are zero, and layout curves do not use a family.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.UnitUtilities;
using BelveTra.SplitExtentions.Enums;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Persistance.Providers.FloorHost
{
    public class FloorDefaultPanelLayoutSplitSettingsProvider : IProvider<PanelLayoutSplitSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public FloorDefaultPanelLayoutSplitSettingsProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        #endregion

        #region Provide method region

        public PanelLayoutSplitSettings Provide()
        {
            PanelLayoutSplitSettings settings = new PanelLayoutSplitSettings(_docH.DisplayUnitSystem);

            //PanelSpacing
            if (_docH.DisplayUnitSystem == DisplayUnit.IMPERIAL)
            {
                // The imperial stud spacing is 1200 passed through MillimetersToFeet.
                settings.StudSpacing = MyUnit.MillimetersToFeet(1200);
                settings.MaxStudSpacing = MyUnit.MillimetersToFeet(1200);
                settings.Spacing = 0;
            }
            else if (_docH.DisplayUnitSystem == DisplayUnit.METRIC)
            {
                settings.StudSpacing = 4d;
                settings.MaxStudSpacing = 4d;
                settings.Spacing = 0;
            }

            //Spacing type
            settings.StudSpacingType = SpacingType.Start;

            //DGL, DGR
            settings.SameStartEndOffset = false;
            settings.DGL1 = 0d;
            settings.DGR1 = 0d;

            //StudType
            settings.SameStartEndOffset = false;
            settings.UseFamilyForLayoutCurves = false;

            return settings;
        }

        #endregion
    }
}
