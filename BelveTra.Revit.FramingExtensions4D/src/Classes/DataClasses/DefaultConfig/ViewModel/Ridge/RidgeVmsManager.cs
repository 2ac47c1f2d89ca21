/*
 * Builds and syncs the ridge pages of the framing settings window, one view model per ridge kind
 * of FrameRidgeSettings, in a fixed order. RidgeVmsManager.Create fills every missing ridge block
 * with an empty one and builds each page. Each page lists its two switches first and then its
 * custom join parameters. The top-plates-connected switch is inserted at the head of the first
 * page. The pages hold the same RidgeBlock objects that the settings hold, so
 * UpdateFromRuleParameters writes the edited values straight into FrameRidgeSettings. Create must
 * run first; before it the page list is empty and the other methods do nothing.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Ridge
{
    /// <summary>
    /// One ridge page of the framing window: the custom join of one ridge kind
    /// (FrameRidgeSettings block) and its two switches.
    /// </summary>
    public class RidgeBlockVm : CustomJoinVmBase
    {
        /// <summary>
        /// Key of the rotate-facing switch; CreateRuleParameters adds it and
        /// UpdateFromRuleParameters reads it back under the same name, so both must use this
        /// constant.
        /// </summary>
        public const string RotateFacingParameterName = "RidgeRotateFacingOfStudToOutsideOfFrame";
        /// <summary>
        /// Key of the one-highest-ridge switch, shared in the same way by creation and update.
        /// </summary>
        public const string OnlyOneHighestParameterName = "RidgeAllowOnlyOneHighestRidge";

        private readonly RidgeBlock _ridgeBlock;

        public RidgeBlock RidgeBlock => _ridgeBlock;

        /// <summary>
        /// EnsureBlock runs inside the base call, before the constructor body, so the null check
        /// and the defaulting of BlockSettings and Block happen before the base view model sees the
        /// join.
        /// </summary>
        public RidgeBlockVm(RidgeBlock ridgeBlock, StudType studType, string displayName, TypesFilter typesFilter, Document doc, IEventAggregator eventAggregator)
            : base(EnsureBlock(ridgeBlock), false, studType, false, typesFilter, doc, false, eventAggregator)
        {
            // By now the block is known to be non-null and to have BlockSettings, because
            // EnsureBlock has already run on it.
            _ridgeBlock = ridgeBlock;
            GroupName = "";
            TAG = "Ridge";
            DisplayName = displayName;
            IsVisible = true;
        }

        /// <summary>
        /// A ridge kind that was never set has no join yet; it gets an empty one (no beams, so no
        /// ridges are placed until the user sets some).
        /// </summary>
        private static CustomConnectionBase EnsureBlock(RidgeBlock ridgeBlock)
        {
            if (ridgeBlock == null)
            {
                throw new ArgumentNullException(nameof(ridgeBlock));
            }
            // ??= only fills a missing value, so settings that already exist are kept as they are.
            ridgeBlock.BlockSettings ??= new RidgeBlockSettings();
            // The join is stored back on the block before it is returned, so the base view model
            // edits the block's own join and not a detached copy.
            return ridgeBlock.Block ??= new CustomConnectionBase();
        }

        public void CreateRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt)
        {
            // A new collection replaces the old one on every call, so values edited but not yet
            // written back by UpdateFromRuleParameters are lost if this runs again.
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();

            RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter(RotateFacingParameterName,
                FramingLocalizationUtils.GetString("globalCaptionRidgeRotateFacingOfStudToOutsideOfFrame", "Rotate facing of studs to outside of frame"),
                _ridgeBlock.BlockSettings.RotateFacingOfStudToOutsideOfFrame));
            RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter(OnlyOneHighestParameterName,
                FramingLocalizationUtils.GetString("globalCaptionRidgeAllowOnlyOneHighestRidge", "Only one ridge at the highest point"),
                _ridgeBlock.BlockSettings.AllowOnlyOneHighestRidge));

            // The custom join parameters are appended after the two switches, so the switches
            // always lead the page.
            CreateCustomJoinRuleParameters(beamCache, ct, mt, false);
        }

        public void UpdateFromRuleParameters()
        {
            // The join parameters are written back first, then each switch is read under the same
            // key it was created with and stored on the shared BlockSettings.
            UpdateCustomJoinParameters();
            _ridgeBlock.BlockSettings.RotateFacingOfStudToOutsideOfFrame =
                RuleParameters.UpdateBoolean(RotateFacingParameterName, _ridgeBlock.BlockSettings.RotateFacingOfStudToOutsideOfFrame);
            _ridgeBlock.BlockSettings.AllowOnlyOneHighestRidge =
                RuleParameters.UpdateBoolean(OnlyOneHighestParameterName, _ridgeBlock.BlockSettings.AllowOnlyOneHighestRidge);
        }
    }

    /// <summary>
    /// The ridge pages of the framing window, one per ridge kind of FrameRidgeSettings (simple,
    /// stepped and cripple ridges on top and on bottom plates, middle stud). The first page also
    /// holds the "top plates connected" switch (no gap in the top plates at a ridge).
    /// </summary>
    public class RidgeVmsManager
    {
        public const string TopPlatesConnectedParameterName = "RidgeTopPlatesConnected";

        private readonly Document _doc;
        private readonly FrameRidgeSettings _settings;
        private readonly IEventAggregator _eventAggregator;
        private readonly List<RidgeBlockVm> _vms = new List<RidgeBlockVm>();

        public RidgeVmsManager(Document doc, FrameRidgeSettings settings, IEventAggregator eventAggregator)
        {
            _doc = doc;
            // A null settings argument is replaced by a new object that only this manager holds.
            _settings = settings ?? new FrameRidgeSettings();
            _eventAggregator = eventAggregator;
        }

        public IReadOnlyList<RidgeBlockVm> ViewModels => _vms;

        public void Create(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, TypesFilter typesFilter)
        {
            // Clearing first lets Create run again and rebuild the pages instead of appending a
            // second set.
            _vms.Clear();
            // Each missing ridge kind gets an empty block so that every page has a block to bind
            // to; RidgeSettings is needed below for the top-plates switch.
            _settings.SimpleTopPlateRidge ??= new RidgeBlock();
            _settings.SteppedTopPlateRidge ??= new RidgeBlock();
            _settings.CrippleTopPlateRidge ??= new RidgeBlock();
            _settings.SimpleBottomPlateRidge ??= new RidgeBlock();
            _settings.SteppedBottomPlateRidge ??= new RidgeBlock();
            _settings.CrippledBottomPlateRidge ??= new RidgeBlock();
            _settings.MiddleStudRidge ??= new RidgeBlock();
            _settings.RidgeSettings ??= new InsertRidgeStudsSettings();

            // The call order sets the page order, and index 0 (the top plate ridge page) is where
            // the top-plates switch is inserted. Both cripple kinds use TopCrippleRidgeStud,
            // including the bottom plate one; the others use RidgeStud.
            Add(_settings.SimpleTopPlateRidge, StudType.RidgeStud, "globalCaptionSimpleTopPlateRidge", "Ridge on top plate", beamCache, ct, mt, typesFilter);
            Add(_settings.SteppedTopPlateRidge, StudType.RidgeStud, "globalCaptionSteppedTopPlateRidge", "Stepped ridge on top plate", beamCache, ct, mt, typesFilter);
            Add(_settings.CrippleTopPlateRidge, StudType.TopCrippleRidgeStud, "globalCaptionCrippleTopPlateRidge", "Cripple ridge on top plate", beamCache, ct, mt, typesFilter);
            Add(_settings.SimpleBottomPlateRidge, StudType.RidgeStud, "globalCaptionSimpleBottomPlateRidge", "Ridge on bottom plate", beamCache, ct, mt, typesFilter);
            Add(_settings.SteppedBottomPlateRidge, StudType.RidgeStud, "globalCaptionSteppedBottomPlateRidge", "Stepped ridge on bottom plate", beamCache, ct, mt, typesFilter);
            Add(_settings.CrippledBottomPlateRidge, StudType.TopCrippleRidgeStud, "globalCaptionCrippleBottomPlateRidge", "Cripple ridge on bottom plate", beamCache, ct, mt, typesFilter);
            Add(_settings.MiddleStudRidge, StudType.RidgeStud, "globalCaptionMiddleStudRidge", "Middle stud", beamCache, ct, mt, typesFilter);

            // This runs after that page's CreateRuleParameters, which replaces the collection, so
            // the switch survives; inserting at 0 puts it ahead of the page's own switches.
            _vms[0].RuleParameters.Insert(0, RuleParameterExtended.CreateBooleanParameter(TopPlatesConnectedParameterName,
                FramingLocalizationUtils.GetString("globalCaptionRidgeTopPlatesConnected", "Top plates connected at ridge"),
                _settings.RidgeSettings.TopPlatesConnected));
        }

        private void Add(RidgeBlock block, StudType studType, string captionKey, string defaultCaption,
            BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, TypesFilter typesFilter)
        {
            // The caption is resolved through the localization key, with the English text passed
            // along as its default.
            var vm = new RidgeBlockVm(block, studType, FramingLocalizationUtils.GetString(captionKey, defaultCaption), typesFilter, _doc, _eventAggregator);
            vm.CreateRuleParameters(beamCache, ct, mt);
            _vms.Add(vm);
        }

        /// <summary>
        /// Each call builds a new collection, but it holds the same view model objects as
        /// ViewModels.
        /// </summary>
        public ObservableCollectionEx<IRuleParameterExtendedProvider> GetTabs()
        {
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            foreach (var vm in _vms)
            {
                tabs.Add(vm);
            }
            return tabs;
        }

        /// <summary>
        /// The action receives each page's live collection in page order, so any change it makes is
        /// what UpdateFromRuleParameters later reads.
        /// </summary>
        public void ExecuteOnRuleParameters(Action<ObservableCollectionEx<RuleParameterExtended>> action)
        {
            foreach (var vm in _vms)
            {
                action(vm.RuleParameters);
            }
        }

        public void UpdateFromRuleParameters(Document doc)
        {
            foreach (var vm in _vms)
            {
                vm.UpdateFromRuleParameters();
            }

            // With no pages, Create has not run, so the top-plates value is left as it is;
            // otherwise it is read from page 0, where Create inserted it.
            if (_vms.Count > 0)
            {
                _settings.RidgeSettings.TopPlatesConnected =
                    _vms[0].RuleParameters.UpdateBoolean(TopPlatesConnectedParameterName, _settings.RidgeSettings.TopPlatesConnected);
            }
        }
    }
}
