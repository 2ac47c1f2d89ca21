/*
 * Pairs left and right trimmer view models for the top or bottom trimmers of an opening, joined by
 * one symmetry toggle. CreateRuleParameters builds both from the Left and Right parts of a
 * CustomTopBottomTrimmerType and inserts the toggle first in the left list. Toggling hides the
 * right view model and renames the left one to cover both sides. UpdateCustomJoinParameters writes
 * back both sides and the flag. When the trimmers are symmetrical and this is not a preview, Right
 * is replaced by a clone of Left.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Prism.Events;

using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    public class CustomTopBottomTrimmerLeftAndRightVm
    {
        /// <summary>
        /// Chooses only the caption prefix, top trimmer or bottom trimmer; the stud type passed to
        /// the children does not depend on it.
        /// </summary>
        bool _isTop;

        CustomTopBottomTrimmerType _customTopBottomTrimmerType;

        IEventAggregator _eventAggregator;

        public CustomTopBottomTrimmerVmBase LeftVm { get; set; }
        public CustomTopBottomTrimmerVmBase RightVm { get; set; }

        /// <summary>
        /// Passed to both child view models whether _isTop is true or false.
        /// </summary>
        StudType _studTypeForCustomConnectionUI = StudType.TopTrimmerStud;

        public CustomTopBottomTrimmerLeftAndRightVm(DefaultOpeningFrameInfoBase openingConfig, CustomTopBottomTrimmerType customTopBottomTrimmerType, bool isTop, IEventAggregator eventAggregator) 
        {
            _eventAggregator = eventAggregator;

            _isTop = isTop;
            _customTopBottomTrimmerType = customTopBottomTrimmerType;
        }

        public void Sync(bool trimmersAreSymmetrical)
        {
            SetVisibilityAndNames(trimmersAreSymmetrical);
        }

        void SetVisibilityAndNames(bool trimmersAreSymmetrical)
        {
            // With symmetrical trimmers only the left view model is shown, and its settings stand
            // for both sides.
            if(RightVm != null)
            {
                RightVm.IsVisible = !trimmersAreSymmetrical;
            }

            // Example: for bottom trimmers that are not symmetrical, the left caption is the
            // bottom trimmer caption, a space, then the left-side caption ("Left" if no
            // translation exists).
            var firstCaptionPart = FramingLocalizationUtils.GetString("globalCaptionTopTrimmer", "");

            if (!_isTop)
            {
                firstCaptionPart = FramingLocalizationUtils.GetString("globalCaptionBottomTrimmer", "");
            }

            if (trimmersAreSymmetrical)
            {
                if (LeftVm != null)
                {
                    LeftVm.DisplayName = firstCaptionPart + " " + FramingLocalizationUtils.GetString("globalCaptionLeftAndRight", "Left & Right");
                }
            }
            else
            {
                if(LeftVm != null)
                {
                    LeftVm.DisplayName = firstCaptionPart + " " + FramingLocalizationUtils.GetString("globalCaptionLeftSide", "Left");
                }

                if (RightVm != null)
                {
                    RightVm.DisplayName = firstCaptionPart + " " + FramingLocalizationUtils.GetString("globalCaptionRightSide", "Right");
                }
            }
        }

        /// <summary>
        /// Called when the symmetry parameter changes; a sender that is not a RuleParameterExtended
        /// yields null and is ignored.
        /// </summary>
        void TrimmersAreSymmetricalChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var trimmsersAreSymmetrical = (sender as RuleParameterExtended)?.GetValueBoolean();

            if (trimmsersAreSymmetrical != null)
            {
                Sync((bool)trimmsersAreSymmetrical);
            }
        }

        public void CreateRuleParameters(Document doc, BeamTypesCahce beamCache, 
            ConfigurationType ct, StructuralMaterialType mt, bool isInstanceConfiguration, TypesFilter typesFilter, bool extendEndsEnabled)
        {
            // The left side is built with isLeft false and the right side with isLeft true; both
            // get the same stud type and filters.
            LeftVm = new CustomTopBottomTrimmerVmBase(_customTopBottomTrimmerType.Left, extendEndsEnabled, _studTypeForCustomConnectionUI, isInstanceConfiguration, typesFilter, doc, false, _eventAggregator);
            LeftVm.CreateCustomJoinRuleParameters(beamCache, ct, mt, true);

            RightVm = new CustomTopBottomTrimmerVmBase(_customTopBottomTrimmerType.Right, extendEndsEnabled, _studTypeForCustomConnectionUI, isInstanceConfiguration, typesFilter, doc, true, _eventAggregator);
            RightVm.CreateCustomJoinRuleParameters(beamCache, ct, mt, true);

            // The toggle's initial value is CustomTopBottomTrimmerType.IsSymetrical; it is read
            // back under the name "rpAreSymetrical".
            var rpTrimmersAreSymetrical = RuleParameterExtended.CreateBooleanParameter("rpAreSymetrical", FramingLocalizationUtils.GetString("globalCaptionTrimmersAreSymetrical", ""),
                _customTopBottomTrimmerType.IsSymetrical, true, null, false);

            rpTrimmersAreSymetrical.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(TrimmersAreSymmetricalChanged,
                h => rpTrimmersAreSymetrical.PropertyChanged -= h);

            // Placed first in the left list; UpdateCustomJoinParameters looks it up there.
            LeftVm.RuleParameters.Insert(0, rpTrimmersAreSymetrical);
            // Applies the initial visibility and captions, since no change event fires for the
            // initial value.
            SetVisibilityAndNames(_customTopBottomTrimmerType.IsSymetrical);
        }

        /// <summary>
        /// Must follow CreateRuleParameters; LeftVm and RightVm are dereferenced without null
        /// checks.
        /// </summary>
        public void UpdateCustomJoinParameters(bool isPreview)
        {
            LeftVm.UpdateCustomJoinParameters();
            RightVm.UpdateCustomJoinParameters();

            // Read directly from the parameter with FindParameter, unlike the cripple toggle,
            // which goes through UpdateBoolean.
            _customTopBottomTrimmerType.IsSymetrical = LeftVm.RuleParameters.FindParameter("rpAreSymetrical").GetValueBoolean();

            if (_customTopBottomTrimmerType.IsSymetrical && !isPreview)
            {
                // Right receives ObjectCopier.CloneXML of Left, discarding whatever the right view
                // model just wrote. In preview this step is skipped, so Right keeps its own edits.
                _customTopBottomTrimmerType.Right = ObjectCopier.CloneXML(_customTopBottomTrimmerType.Left);
            }
        }
    }
}
