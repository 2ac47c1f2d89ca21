using Autodesk.Revit.DB;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    /// <summary>
    /// The custom join of the bottom trimmers of two joined openings: the door or first window
    /// side and the other side as one two-sided join.
    /// </summary>
    public class JoinedBottomTrimmerCustomVm : CustomJoinVmBase
    {
        public JoinedBottomTrimmerCustomVm(JoinedBottomTrimmer bottomTrimmer, bool extendEndsEnabled, StudType studType, bool isInstanceConfiguration,
            TypesFilter typesFilter, Document doc, IEventAggregator eventAggregator, bool isWindowWindow)
            : base(bottomTrimmer.DoublePositionJoin.Block, extendEndsEnabled, studType, isInstanceConfiguration, typesFilter, doc, false, eventAggregator,
                isJoinedBottomTrimmerWindowWindow: isWindowWindow)
        {
            GroupName = "JoinedBottomTrimmerCustom";
            DisplayName = FramingLocalizationUtils.GetString("labelCustom", "Custom") + " "
                + FramingLocalizationUtils.GetString("globalCaptionJoinedBottomTrimmer", "Bottom Trimmer");
        }
    }
}
