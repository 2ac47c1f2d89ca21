/*
 * Pairs a top and a bottom cripple view model with one "top and bottom cripples are the same"
 * toggle. The toggle is inserted as the first parameter of the top view model. Changing it hides
 * or shows the bottom view model and renames the top one to cover both. CreateRuleParameters must
 * run before UpdateRuleParameters, because it creates both child view models. On update, each
 * child writes its own settings, then the toggle is stored. If it is on and this is not a preview,
 * the top block's custom connection is copied onto the bottom block.
 */
using BelveTra.Common;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Repository;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using System.Windows;
using System.ComponentModel;


using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    public class CustomTopBottomCrippleVm
    {
        readonly TopCrippleBlock _topCrippleBlock;
        readonly BottomCrippleBlock _bottomCrippleBlock;

        /// <summary>
        /// Passed unchanged to both child view models.
        /// </summary>
        IEventAggregator _eventAggregator;

        /// <summary>
        /// Stay null until CreateRuleParameters runs, which is why SetVisibilityAndNames checks
        /// them for null.
        /// </summary>
        public CustomTopCrippleVm TopCrippleVM { get; set; }
        public CustomBottomCrippleVm BottomCrippleVM { get; set; }

        public CustomTopBottomCrippleVm(TopCrippleBlock topCrippleBlock, BottomCrippleBlock bottomCrippleBlock, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            _bottomCrippleBlock = bottomCrippleBlock;
            _topCrippleBlock = topCrippleBlock;
        }

        public void Sync(bool topAndBottomCripplesAreSame)
        {
            SetVisibilityAndNames(topAndBottomCripplesAreSame);
        }

        void SetVisibilityAndNames(bool topAndBottomCripplesAreSame)
        {
            if (BottomCrippleVM != null)
            {
                // When the cripples are the same, only the top view model is shown, and its
                // settings stand for both.
                BottomCrippleVM.IsVisible = !topAndBottomCripplesAreSame;
            }

            if (topAndBottomCripplesAreSame)
            {
                // The top view model takes the combined caption, since it now edits both sets of
                // cripples.
                if (TopCrippleVM != null) TopCrippleVM.DisplayName = FramingLocalizationUtils.GetString("globalCaptionTopBottomCripples", "");
            }
            else
            {
                if (TopCrippleVM != null) TopCrippleVM.DisplayName = FramingLocalizationUtils.GetString("globalCaptionTopCripple", "");
                if (BottomCrippleVM != null) BottomCrippleVM.DisplayName = FramingLocalizationUtils.GetString("globalCaptionBottomCripple", "");
            }
        }

        /// <summary>
        /// Called when the toggle parameter changes; a sender that is not a RuleParameterExtended
        /// yields null and is ignored.
        /// </summary>
        void CripplesAreSameChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var cripplesAreSame = (sender as RuleParameterExtended)?.GetValueBoolean();

            if (cripplesAreSame != null)
            {
                Sync((bool)cripplesAreSame);
            }
        }

        public void CreateRuleParameters(bool extendEndsEnabled, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, BeamTypesCahce beamCache,
            ConfigurationType ct, StructuralMaterialType mt)
        {
            // Top is created before bottom; each builds and initializes its own parameter list.
            TopCrippleVM = new CustomTopCrippleVm(_topCrippleBlock, extendEndsEnabled, isInstanceConfiguration, typesFilter, doc, _eventAggregator);
            TopCrippleVM.CreateRuleParameters(beamCache, ct, mt);

            BottomCrippleVM = new CustomBottomCrippleVm(_bottomCrippleBlock, extendEndsEnabled, isInstanceConfiguration, typesFilter, doc, _eventAggregator);
            BottomCrippleVM.CreateRuleParameters(beamCache, ct, mt);


            // The toggle's initial value is read from the top block's settings, so the flag is
            // stored on the top cripples only.
            var rpTopAndBottomCripplesAreSame = RuleParameterExtended.CreateBooleanParameter("TopAndBottomCripplesAreSame", "    " + FramingLocalizationUtils.GetString("globalCaptionTopBottomCripplesAreEqual", ""),
                _topCrippleBlock.Settings.TopAndBottomCripplesAreSame, true, null, false);

            // Wrapped by EventHandlerUtils.MakeWeakSpecial, together with a lambda that removes
            // the wrapped handler from the parameter's PropertyChanged.
            rpTopAndBottomCripplesAreSame.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(CripplesAreSameChanged,
                h => rpTopAndBottomCripplesAreSame.PropertyChanged -= h);

            // Placed first in the top list; UpdateRuleParameters reads the toggle back from this
            // same list.
            TopCrippleVM.RuleParameters.Insert(0, rpTopAndBottomCripplesAreSame);
            // Applies the initial visibility and captions from the stored flag, since no change
            // event fires for the initial value.
            SetVisibilityAndNames(_topCrippleBlock.Settings.TopAndBottomCripplesAreSame);
        }

        /// <summary>
        /// Throws if called before CreateRuleParameters, because both child view models are
        /// dereferenced without a check.
        /// </summary>
        public void UpdateRuleParameters(bool isPreview)
        {
            TopCrippleVM.UpdateRuleParameters();
            BottomCrippleVM.UpdateRuleParameters();

            _topCrippleBlock.Settings.TopAndBottomCripplesAreSame = TopCrippleVM.RuleParameters.UpdateBoolean("TopAndBottomCripplesAreSame", _topCrippleBlock.Settings.TopAndBottomCripplesAreSame);

            // In preview the bottom block keeps its own connection, and only the flag is stored.
            if (_topCrippleBlock.Settings.TopAndBottomCripplesAreSame && !isPreview)
            {
                // The bottom block receives ObjectCopier.CloneXML of the top connection, so a
                // later save holds matching joins for both.
                _bottomCrippleBlock.CustomConnection = ObjectCopier.CloneXML(_topCrippleBlock.CustomConnection);
                // Also forces the bottom cripples to align with the top ones, overriding the
                // bottom view model's value written just above.
                _bottomCrippleBlock.Settings.AlignBottomCripplesWithTopCripples = true;
            }
        }
    }
}
