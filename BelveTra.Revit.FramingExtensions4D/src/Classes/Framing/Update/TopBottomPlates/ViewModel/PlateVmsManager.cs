using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.ViewModel
{
    /// <summary>
    /// The plate pages of the framing window: for each plate kind (top plate, top cover, bottom
    /// plate, bottom pad) the non-sloped and the sloped block (NonSlopedAndSlopedPlateVm). The
    /// plate-to-plate cut switch (DefaultFrameInfo.PlatePlateCutType) is one parameter shown in
    /// every top plate and bottom plate block.
    /// </summary>
    public class PlateVmsManager
    {
        public const string PlatePlateCutTypeParameterName = "PlatePlateCutType";

        private static readonly StudType[] PlateTypes =
        {
            StudType.TopStud, StudType.TopCover, StudType.BottomStud, StudType.BottomPad
        };

        private readonly Document _doc;
        private readonly DefaultFrameInfo _frameConfiguration;
        private readonly IEventAggregator _eventAggregator;
        private readonly bool _newFormulaEnabled;
        private readonly List<NonSlopedAndSlopedPlateVm> _plateVms = new List<NonSlopedAndSlopedPlateVm>();
        private RuleParameterExtended _platePlateCutTypeParameter;

        public PlateVmsManager(Document doc, DefaultFrameInfo frameConfiguration, IEventAggregator eventAggregator, bool newFormulaEnabled)
        {
            _doc = doc;
            _frameConfiguration = frameConfiguration;
            _eventAggregator = eventAggregator;
            _newFormulaEnabled = newFormulaEnabled;
        }

        public IReadOnlyList<NonSlopedAndSlopedPlateVm> PlateVms => _plateVms;

        /// <summary>
        /// Builds the blocks of all plate kinds; a second call rebuilds them.
        /// </summary>
        public void Create(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, TypesFilter typesFilter)
        {
            _plateVms.Clear();
            _platePlateCutTypeParameter = CreatePlatePlateCutTypeParameter(_frameConfiguration.PlatePlateCutType);

            foreach (StudType plateType in PlateTypes)
            {
                // The top plate and the bottom plate are the two cut by each other.
                RuleParameterExtended sharedCutParameter =
                    plateType == StudType.TopStud || plateType == StudType.BottomStud ? _platePlateCutTypeParameter : null;

                var vm = new NonSlopedAndSlopedPlateVm(plateType, _frameConfiguration, _doc, typesFilter, _eventAggregator, sharedCutParameter);
                vm.CreateRuleParameters(beamCache, ct, mt, _newFormulaEnabled);
                _plateVms.Add(vm);
            }
        }

        private static RuleParameterExtended CreatePlatePlateCutTypeParameter(PlatePlateCutType value)
        {
            var rp = new RuleParameterExtended
            {
                Name = PlatePlateCutTypeParameterName,
                Caption = FramingLocalizationUtils.GetString("globalCaptionPlatePlateCutType", "Top plate / bottom plate cut"),
                IsVisible = true,
            };
            rp.AddKeyValue(nameof(PlatePlateCutType.None), FramingLocalizationUtils.GetString("globalCaptionPlatePlateCutTypeNone", "None"));
            rp.AddKeyValue(nameof(PlatePlateCutType.TopPlateCutsBottomPlate), FramingLocalizationUtils.GetString("globalCaptionTopPlateCutsBottomPlate", "Top plate cuts bottom plate"));
            rp.AddKeyValue(nameof(PlatePlateCutType.BottomPlateCutsTopPlate), FramingLocalizationUtils.GetString("globalCaptionBottomPlateCutsTopPlate", "Bottom plate cuts top plate"));
            rp.ValueString = Enum.GetName(typeof(PlatePlateCutType), value);
            rp.SetDataType(typeof(string));
            return rp;
        }

        /// <summary>
        /// The pages in window order: for each plate kind its non-sloped block, then its sloped
        /// block (hidden while both are the same).
        /// </summary>
        public ObservableCollectionEx<IRuleParameterExtendedProvider> GetTabs()
        {
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            foreach (var vm in _plateVms)
            {
                if (vm.NonSlopedVm != null) tabs.Add(vm.NonSlopedVm);
                if (vm.SlopedVm != null) tabs.Add(vm.SlopedVm);
            }
            return tabs;
        }

        /// <summary>
        /// Runs the action on the rule parameters of every block (used to copy values between
        /// groups and to lock them).
        /// </summary>
        public void ExecuteOnRuleParameters(Action<ObservableCollectionEx<RuleParameterExtended>> action)
        {
            foreach (var vm in _plateVms)
            {
                if (vm.NonSlopedVm != null) action(vm.NonSlopedVm.RuleParameters);
                if (vm.SlopedVm != null) action(vm.SlopedVm.RuleParameters);
            }
        }

        /// <summary>
        /// Writes the blocks and the plate-to-plate cut back into the configuration.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            foreach (var vm in _plateVms)
            {
                vm.UpdateCustomJoinParameters();
            }

            if (_platePlateCutTypeParameter != null
                && Enum.TryParse(_platePlateCutTypeParameter.ValueString, out PlatePlateCutType cutType))
            {
                _frameConfiguration.PlatePlateCutType = cutType;
            }
        }
    }
}
