using System;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.ViewModel
{
    /// <summary>
    /// Settings block of one plate kind (top plate, bottom plate, top cover or bottom pad, sloped
    /// or not). It shows the plate's joint block and the plate's additional settings (cut type,
    /// count of plates running uncut through openings) as one parameter list.
    /// </summary>
    public class PlateBlockVm : CustomJoinVmBase
    {
        public const string CutTypeParameterName = "PlateCutType";
        public const string CountOfUncutPlatesParameterName = "CountOfUncutPlatesThroughOpening";

        private readonly PlateSettings _settings;
        private readonly bool _newFormulaEnabled;

        public PlateSettings PlateSettings => _settings;

        public PlateBlockVm(PlateSettings settings, StudType plateType, Document doc, TypesFilter typesFilter, bool extendEndsEnabled, bool newFormulaEnabled, IEventAggregator eventAggregator)
            : base(settings.Block, extendEndsEnabled, plateType, false, typesFilter, doc, false, eventAggregator)
        {
            _settings = settings;
            _newFormulaEnabled = newFormulaEnabled;
            GroupName = "PlateBlock";
            TAG = "Plate";
            IsVisible = true;
        }

        /// <summary>
        /// Rebuilds the list: the joint parameters first, then the cut type, the uncut count and,
        /// when given, the plate-plate cut parameter shared by the sloped and non-sloped blocks.
        /// </summary>
        public void CreateRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, RuleParameterExtended platePlateCutTypeParameter = null)
        {
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();

            // Plates are joined like a T connection, as blocking rows are.
            _connectionType = WallJoinType.T;
            CreateCustomJoinRuleParameters(beamCache, ct, mt, false);

            var settings = _settings.Settings ?? (_settings.Settings = new PlateAdditionalSettings());

            var cutType = new RuleParameterExtended
            {
                Name = CutTypeParameterName,
                Caption = FramingLocalizationUtils.GetString("globalCaptionPlateCutType", "Cut type"),
                IsVisible = true,
            };
            foreach (BridgingCutType value in Enum.GetValues(typeof(BridgingCutType)))
            {
                cutType.AddKeyValue(Enum.GetName(typeof(BridgingCutType), value), BridgingCutTypeUtils.GetCutTypeCaption(value, BridgingCutTypeSubTypes.PlateWithStuds));
            }
            cutType.ValueString = Enum.GetName(typeof(BridgingCutType), settings.CutType);
            cutType.SetDataType(typeof(string));
            RuleParameters.Add(cutType);

            RuleParameters.Add(RuleParameterExtended.CreateIntParameter(
                CountOfUncutPlatesParameterName,
                FramingLocalizationUtils.GetString("globalCaptionCountOfUncutPlatesThroughOpening", "Count of uncut plates through opening"),
                settings.CountOfUncutPlatesThroughOpening,
                StudsType == StudType.BottomStud || StudsType == StudType.BottomPad));

            if (platePlateCutTypeParameter != null && !RuleParameters.Contains(platePlateCutTypeParameter))
            {
                RuleParameters.Add(platePlateCutTypeParameter);
            }
        }

        /// <summary>
        /// Writes the joint and the additional settings back. A missing or unparsable parameter
        /// keeps the stored value.
        /// </summary>
        public void UpdateFromRuleParameters()
        {
            UpdateCustomJoinParameters();

            var settings = _settings.Settings ?? (_settings.Settings = new PlateAdditionalSettings());
            settings.CutType = RuleParameters.UpdateEnum(CutTypeParameterName, settings.CutType);
            settings.CountOfUncutPlatesThroughOpening = Math.Max(0, RuleParameters.UpdateInt(CountOfUncutPlatesParameterName, settings.CountOfUncutPlatesThroughOpening));
        }
    }

    public static class PlateBlockVmFactory
    {
        public static PlateBlockVm Create(StudType plateType, PlateSettings settings, Document doc, TypesFilter typesFilter, bool extendEndsEnabled, bool newFormulaEnabled, IEventAggregator eventAggregator)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            return new PlateBlockVm(settings, plateType, doc, typesFilter, extendEndsEnabled, newFormulaEnabled, eventAggregator);
        }
    }
}
