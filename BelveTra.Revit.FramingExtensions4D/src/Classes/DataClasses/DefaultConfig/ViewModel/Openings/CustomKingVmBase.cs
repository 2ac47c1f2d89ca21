/*
 * Configures a custom king-stud join view model. It keeps all base behaviour and only sets the
 * group to "King" and builds a localized caption such as "Custom " + king tab name + " Left" or "
 * Right".
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    public class CustomKingVmBase : CustomJoinVmBase
    {
        /// <summary>
        /// isLeft sets both the base draw direction and the side suffix of the caption.
        /// </summary>
        public CustomKingVmBase(CustomConnectionBase customConnection,bool extendEndsEnabed, StudType studType, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, bool isLeft, IEventAggregator eventAggregator)
            : base(customConnection, extendEndsEnabed, studType, isInstanceConfiguration, typesFilter, doc, isLeft, eventAggregator)
        {
            // The trailing space separates "Custom" from the tab name appended next.
            DisplayName = $"{FramingLocalizationUtils.GetString("labelCustom", "Custom")} ";

            GroupName = "King";
            DisplayName += $"{FramingLocalizationUtils.GetString("globalCaptionKingTabName", "")}";
            if (isLeft)
            {
                DisplayName += $" {FramingLocalizationUtils.GetString("globalCaptionLeftSide", "Left")}";
            }
            else
            {
                DisplayName += $" {FramingLocalizationUtils.GetString("globalCaptionRightSide", "Right")}";
            }
        }

    }
}
