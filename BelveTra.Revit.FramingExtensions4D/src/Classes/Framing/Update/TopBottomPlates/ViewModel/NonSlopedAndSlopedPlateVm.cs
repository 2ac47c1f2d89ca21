/*
 * Builds the editing view model for one plate type as two PlateBlockVm blocks: one bound to the
 * non-sloped settings and one to the sloped settings of a shared DefaultFrameInfo.
 * CreateRuleParameters must run first. It creates both blocks and then prepends a boolean symmetry
 * parameter to the non-sloped block, and changes to that parameter switch the sloped block's
 * visibility and the captions. UpdateCustomJoinParameters writes the edited values back into the
 * configuration. When the plates are symmetrical, it also overwrites the sloped settings with a
 * copy of the non-sloped ones.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.CommonControls.Filtering;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms.HelpForms;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.ViewModel
{
    public class NonSlopedAndSlopedPlateVm
    {
        /// <summary>
        /// Selects which pair of settings in the configuration the two blocks edit and which
        /// symmetry flag is written back.
        /// </summary>
        private StudType _plateType;
        public PlateBlockVm NonSlopedVm { get; set; }
        public PlateBlockVm SlopedVm { get; set; }

        /// <summary>
        /// Shared configuration object, changed in place by UpdateCustomJoinParameters.
        /// </summary>
        private DefaultFrameInfo _frameConfiguration;
        private Document _doc;
        private TypesFilter _typesFilter;
        /// <summary>
        /// Optional plate cut type parameter, handed unchanged to both blocks'
        /// CreateRuleParameters; it may be null.
        /// </summary>
        RuleParameterExtended _platePlateCutTypeParameter;

        /// <summary>
        /// Passed as the extend-ends option to every block the factory creates; nothing here sets
        /// it to true.
        /// </summary>
        private bool extendEndsIsEnabled = false;
        private IEventAggregator _eventAggregator;
        public NonSlopedAndSlopedPlateVm(StudType plateType, DefaultFrameInfo frameConfiguration, Document doc, TypesFilter typesFilter, IEventAggregator eventAggregator, RuleParameterExtended platePlateCutTypeParameter = null)
        {
            _platePlateCutTypeParameter = platePlateCutTypeParameter;
            _eventAggregator = eventAggregator;
            _plateType = plateType;
            _typesFilter = typesFilter;
            _frameConfiguration = frameConfiguration;
            _doc = doc;
        }
        /// <summary>
        /// Re-applies visibility and captions; the symmetry parameter's change handler calls it
        /// with the new value.
        /// </summary>
        public void Sync(bool areSymmetrical)
        {
            SetVisibilityAndNames(areSymmetrical);
        }

        /// <summary>
        /// When symmetrical, only the non-sloped block is shown, under the plain plate name.
        /// Otherwise both are shown with "NonSlopedPlate" and "SlopedPlate" suffixes and tagged
        /// CustomDisplayName. The non-symmetrical branch dereferences SlopedVm, so it needs
        /// CreateSlopedNonSlopedVms to have run.
        /// </summary>
        private void SetVisibilityAndNames(bool areSymmetrical)
        {
            if (SlopedVm != null)
                SlopedVm.IsVisible = !areSymmetrical;
            if (areSymmetrical)
                NonSlopedVm.DisplayName = StudTypeUtilities.GetEnumName(_plateType, ConfigurationType.Wood,
                    StructuralMaterialType.Wood, "");
            else
            {

                NonSlopedVm.DisplayName = StudTypeUtilities.GetEnumName(_plateType, ConfigurationType.Wood,
                    StructuralMaterialType.Wood, "NonSlopedPlate");
                SlopedVm.DisplayName = StudTypeUtilities.GetEnumName(_plateType, ConfigurationType.Wood,
                    StructuralMaterialType.Wood, "SlopedPlate");
                NonSlopedVm.TAG = "CustomDisplayName";
                SlopedVm.TAG = "CustomDisplayName";

            }
        }

        private void PlatesAreSymmetricalChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The sender is expected to be the symmetry parameter; if it is another type or yields
            // no boolean, v is null and nothing changes.
            var v = (sender as RuleParameterExtended)?.GetValueBoolean();
            if (v != null)
                Sync(v.Value);

        }

        /// <summary>
        /// Order matters: the blocks must exist before the symmetry parameter can be inserted into
        /// the non-sloped block's list.
        /// </summary>
        public void CreateRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool newFormulaEnabled)
        {
            CreateSlopedNonSlopedVms(beamCache, ct, mt, newFormulaEnabled);
            CreateSlopedNonSlopedSymmetricalParameter();
        }

       

        private void CreateSlopedNonSlopedSymmetricalParameter()
        {
            // The initial toggle value comes from the stored configuration for this plate type.
            bool areSymmetrical = PlatesDifferentBlocksHelper.IsPlatesSymmetrical(_frameConfiguration, _plateType);
            var rpSymmetrical = RuleParameterExtended.CreateBooleanParameter("SlopedAndNonSlopedPlateAreSymmetrical",
                FramingLocalizationUtils.GetString("globalCaptionSlopedAndNonSlopedPlatesAreSymmetrical"),
                areSymmetrical);

            // The handler is wrapped by EventHandlerUtils together with an action that detaches it
            // from rpSymmetrical.PropertyChanged.
            rpSymmetrical.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<System.ComponentModel.PropertyChangedEventHandler>(PlatesAreSymmetricalChanged,
                h => rpSymmetrical.PropertyChanged -= h);            
                // Index 0 puts the symmetry toggle first in the non-sloped block's parameter list;
                // the sloped block does not get it.
                NonSlopedVm.RuleParameters.Insert(0, rpSymmetrical);
            // Applies the initial state now, because the handler only fires on later changes.
            SetVisibilityAndNames(areSymmetrical);
        }

        private void CreateSlopedNonSlopedVms(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool newFormulasEnabledX)
        {
            bool newFormulaEnabled = newFormulasEnabledX;
            // Each case picks the non-sloped and sloped settings for the plate type, e.g.
            // BottomPad uses BottomPadSettings and SlopedBottomPadSettings. Any value not listed
            // falls to default and is built as TopStud with the top plate settings.
            switch (_plateType)
            {
                case StudType.BottomStud:
                    NonSlopedVm = PlateBlockVmFactory.Create(StudType.BottomStud, _frameConfiguration.BottomPlateSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    SlopedVm = PlateBlockVmFactory.Create(StudType.BottomStud, _frameConfiguration.SlopedBottomPlateSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    break;
                case StudType.TopCover:
                    NonSlopedVm = PlateBlockVmFactory.Create(StudType.TopCover, _frameConfiguration.TopCoverSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    SlopedVm = PlateBlockVmFactory.Create(StudType.TopCover, _frameConfiguration.SlopedTopCoverSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    break;
                case StudType.BottomPad:
                    NonSlopedVm = PlateBlockVmFactory.Create(StudType.BottomPad, _frameConfiguration.BottomPadSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    SlopedVm = PlateBlockVmFactory.Create(StudType.BottomPad, _frameConfiguration.SlopedBottomPadSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    break;
                case StudType.TopStud:
                default:
                    NonSlopedVm = PlateBlockVmFactory.Create(StudType.TopStud, _frameConfiguration.TopPlateSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    SlopedVm = PlateBlockVmFactory.Create(StudType.TopStud, _frameConfiguration.SlopedTopPlateSettings, _doc, _typesFilter, extendEndsIsEnabled, newFormulaEnabled, _eventAggregator);
                    break;
            }

            // Both blocks receive the same cut type parameter.
            NonSlopedVm.CreateRuleParameters(beamCache, ct, mt, _platePlateCutTypeParameter);
            SlopedVm.CreateRuleParameters(beamCache, ct, mt, _platePlateCutTypeParameter);
        }

        /// <summary>
        /// The blocks are updated first, so the non-sloped settings hold the edited values before
        /// they may be cloned over the sloped ones.
        /// </summary>
        public void UpdateCustomJoinParameters()
        {
            NonSlopedVm.UpdateFromRuleParameters();
            SlopedVm.UpdateFromRuleParameters();

            UpdateSlopedNonSlopedSymmetricalParameter();
        }

        private void UpdateSlopedNonSlopedSymmetricalParameter()
        {
            // Unlike CreateSlopedNonSlopedVms, there is no default case: any other plate type
            // leaves the configuration's flags and settings untouched.
            switch (_plateType)
            {
                case StudType.BottomStud:
                    // The flag is read from the non-sloped block, where it was inserted, with the
                    // current configuration value passed as the second argument. When true, the
                    // sloped settings are replaced by an XML clone of the non-sloped ones, so
                    // separate edits made in the sloped block are discarded.
                    _frameConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical = NonSlopedVm.RuleParameters.UpdateBoolean("SlopedAndNonSlopedPlateAreSymmetrical", _frameConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical);
                    if (_frameConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical)
                        _frameConfiguration.SlopedBottomPlateSettings = _frameConfiguration.BottomPlateSettings.CloneXML<BottomPlateSettings>();
                    break;
                case StudType.TopCover:
                    _frameConfiguration.SlopedAndNonSlopedTopCoversAreSymmetrical = NonSlopedVm.RuleParameters.UpdateBoolean("SlopedAndNonSlopedPlateAreSymmetrical", _frameConfiguration.SlopedAndNonSlopedTopCoversAreSymmetrical);
                    if (_frameConfiguration.SlopedAndNonSlopedTopCoversAreSymmetrical)
                        _frameConfiguration.SlopedTopCoverSettings = _frameConfiguration.TopCoverSettings.CloneXML<TopPlateSettings>();
                    break;
                case StudType.BottomPad:
                    _frameConfiguration.SlopedAndNonSlopedBottomPadsAreSymmetrical = NonSlopedVm.RuleParameters.UpdateBoolean("SlopedAndNonSlopedPlateAreSymmetrical", _frameConfiguration.SlopedAndNonSlopedBottomPadsAreSymmetrical);
                    if (_frameConfiguration.SlopedAndNonSlopedBottomPadsAreSymmetrical)
                        _frameConfiguration.SlopedBottomPadSettings = _frameConfiguration.BottomPadSettings.CloneXML<BottomPlateSettings>();
                    break;
                case StudType.TopStud:
                    _frameConfiguration.SlopedAndNonSlopedTopPlateAreSymmetrical = NonSlopedVm.RuleParameters.UpdateBoolean("SlopedAndNonSlopedPlateAreSymmetrical", _frameConfiguration.SlopedAndNonSlopedTopPlateAreSymmetrical);
                    if (_frameConfiguration.SlopedAndNonSlopedTopPlateAreSymmetrical)
                        _frameConfiguration.SlopedTopPlateSettings = _frameConfiguration.TopPlateSettings.CloneXML<TopPlateSettings>();
                    break;

            }
        }

    }

    /// <summary>
    /// Tab container grouped under "PlatesDoubleTab" for one stud type; it starts visible with an
    /// empty RuleParameters collection.
    /// </summary>
    public class PlatesDoubleTab : DoubleTabOpeningRuleParameterProviderBase
    {
        public PlatesDoubleTab(StudType studType)
        {
            IsVisible = true;
            GroupName = "PlatesDoubleTab";
            StudsType = studType;
            RuleParameters = new WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended>();
        }
    }
}
