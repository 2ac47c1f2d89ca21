/*
 * Builds the localized title and the group name of one side of a top or bottom trimmer custom
 * join. All join behaviour comes from the base view model, which receives every constructor
 * argument unchanged. The title is built by appending parts in a fixed order: a custom label, a
 * king caption with the text TB, and then the side.
 */
using System.ComponentModel;

using BelveTra.Common;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Repository;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;

using Prism.Events;


namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    /// <summary>
    /// View model for one side of a top or bottom trimmer custom join. The title it builds here is
    /// replaced by CustomTopBottomTrimmerLeftAndRightVm whenever that class sets the names.
    /// </summary>
    public class CustomTopBottomTrimmerVmBase : CustomJoinVmBase
    {
        public CustomTopBottomTrimmerVmBase(CustomConnectionBase customConnection, bool extendEndsEnabed, StudType studType, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, bool isLeft, IEventAggregator eventAggregator) :
            base(customConnection, extendEndsEnabed, studType, isInstanceConfiguration, typesFilter, doc, isLeft, eventAggregator)
        {
            DisplayName = FramingLocalizationUtils.GetString("labelCustom", "Custom") + " ";
            // The group name is the same for the left and the right side, so only the title tells
            // the two apart.
            GroupName = "TB Trimmer";

            // The king caption falls back to an empty text. With the fallback texts, the title so
            // far reads "Custom TB".
            DisplayName = DisplayName + FramingLocalizationUtils.GetString("globalCaptionKingTabName", "") + "TB";

            // isLeft only picks the side suffix here. With the fallback texts, a left side ends as
            // "Custom TB Left" and a right side as "Custom TB Right".
            if (isLeft)
            {
                DisplayName = DisplayName + " " + FramingLocalizationUtils.GetString("globalCaptionLeftSide", "Left");
            }
            else
            {
                DisplayName = DisplayName + " " + FramingLocalizationUtils.GetString("globalCaptionRightSide", "Right");
            }
        }
    }
}
