/*
 * Supplies default panel layout split settings for roof hosts from the document's display unit
 * system. Unlike the floor defaults, Spacing equals the stud spacing and the maximum stud spacing
 * within both imperial and metric, and StudSpacingType is End rather than Start. Other unit
 * systems keep the constructor's spacing values. DGL1 and DGR1 are zero, and layout curves do not
 * use a family.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Enums;
using Autodesk.Revit.DB;
namespace BelveTra.SplitExtentions.Persistance.Providers.RoofHost
{
    public class RoofDefaultPanelLayoutSplitSettingsProvider : IProvider<PanelLayoutSplitSettings>
    {
        #region Private fields region

        private DocumentContainer _docH;

        #endregion

        #region Constructors region

        public RoofDefaultPanelLayoutSplitSettingsProvider(DocumentContainer docH)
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
                // All three imperial values use the same literal; change them together to keep
                // them equal.
                settings.StudSpacing = 7.874015748031495d;
                settings.MaxStudSpacing = 7.874015748031495d;
                settings.Spacing = 7.874015748031495d;
            }
            else if (_docH.DisplayUnitSystem == DisplayUnit.METRIC)
            {
                settings.StudSpacing = 8d;
                settings.MaxStudSpacing = 8d;
                settings.Spacing = 8d;
            }

            //Spacing type
            settings.StudSpacingType = SpacingType.End;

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
