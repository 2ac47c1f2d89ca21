/*
 * Holds the sheathing-nailing settings saved with a CNC export configuration and turns them into
 * data for the nailing analysis. InitNew builds a default ordered list of items keyed by offset
 * type. AddMissing patches a loaded list: it drops NailingSpacing entries, inserts absent entries
 * beside their neighbours and moves four types to DoubleOrString storage. GetLayerValue,
 * GetNailersFilterForLayer and GetAsCncNailingConfig read that list. A dialog command edits three
 * stored part filters through PartsFilteringVM, which has to be assigned before the command runs.
 */
using BelveTra.Revit.UnitUtilities;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.Converters;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View;
using Ac.Mui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Input;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Utilities;
using BelveTra.Common.Filtering.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// XmlSerializer stores the public read/write properties that lack XmlIgnore: the item list,
    /// nailing type, layout, rounding, line-drawing flag and PartsFilterRules. Commands, view
    /// models and live filters are not stored.
    /// </summary>
    public class SheatingNailingConfig : UiGroupCaption
    {
        /// <summary>
        /// Live filter object that is not serialized and starts as an EmptyFilter.
        /// </summary>
        [XmlIgnore]
        public IFilter<Element> NailingPartsFiltering { get; set; } = new EmptyFilter<Element>();

        /// <summary>
        /// Persisted form of the three part filters. ExecuteShowPartsFilteringCommand reads and
        /// writes Filters[0] to Filters[2], so this list needs at least three entries when the
        /// dialog opens.
        /// </summary>
        public FilteringRules PartsFilterRules { get; set; } = new FilteringRules();


        private FilteringBy3ViewModel<Element, Parameter, object> _partsFilteringVm;


        /// <summary>
        /// Order matters: AddMissing places new items relative to existing ones, and
        /// GetAsCncNailingConfig keeps the order. Lookups by type take the first matching item.
        /// </summary>
        public List<SheatingNailingConfigItem> ConfigItems
        {
            get { return _configItems; }
            set { _configItems = value; }
        }

        /// <summary>
        /// This setter raises no change notification, like ConfigItems and DrawNailingLines; only
        /// SheatNailsLayout, NailsSpacingRoundingType and PartsFilteringVM notify bindings.
        /// </summary>
        public SheatNailingType SheatNailing
        {
            get { return _sheatNailing; }
            set { _sheatNailing = value; }
        }

        public SheatNailingLayoutType SheatNailsLayout
        {
            get { return _sheatNailsLayout; }
            set
            {
                _sheatNailsLayout = value;
                OnPropertyChanged("SheatNailsLayout");
            }
        }

        public RoundingType NailsSpacingRoundingType
        {
            get { return _nailsSpacingRoundingType; }
            set
            {
                _nailsSpacingRoundingType = value;
                OnPropertyChanged("NailsSpacingRoundingType");
            }
        }

        public bool DrawNailingLines
        {
            get { return _drawNailingLines; }
            set { _drawNailingLines = value; }
        }


        /// <summary>
        /// Field initializers give a new instance its defaults. The item list starts empty, so
        /// InitNew or AddMissing has to fill it.
        /// </summary>
        private List<SheatingNailingConfigItem> _configItems = new List<SheatingNailingConfigItem>();
        private SheatNailingType _sheatNailing = SheatNailingType.Complete;
        private SheatNailingLayoutType _sheatNailsLayout = SheatNailingLayoutType.Default;
        private RoundingType _nailsSpacingRoundingType = RoundingType.Default;
        private bool _drawNailingLines = false;


        #region UI
        
        /// <summary>
        /// Created lazily in the public getter, so every binding gets the same RelayCommandWithRS
        /// instance until a setter replaces it.
        /// </summary>
        private ICommand _showPartsFilteringCommand { get; set; }

        [XmlIgnore]
        public ICommand ShowPartsFilteringCommand
        {
            get
            {
                if (_showPartsFilteringCommand == null)
                    _showPartsFilteringCommand = new RelayCommandWithRS(ExecuteShowPartsFilteringCommand);
                return _showPartsFilteringCommand;
            }
            set { _showPartsFilteringCommand = value; }
        }

        /// <summary>
        /// Filter1 to Filter3 mirror PartsFilterRules.Filters[0] to [2]. This must be assigned
        /// before ShowPartsFilteringCommand runs.
        /// </summary>
        [XmlIgnore]
        public FilteringBy3ViewModel<Element, Parameter, object> PartsFilteringVM
        {
            get => _partsFilteringVm;
            set
            {
                _partsFilteringVm = value;
                OnPropertyChanged("PartsFilteringVM");
            }
        }

        /// <summary>
        /// Candidate filter definitions that GetNailersFilterForLayer uses to build concrete
        /// filters. When this is null or empty, that method returns an EmptyFilter.
        /// </summary>
        [XmlIgnore]
        public List<IFilterBy<Element, Parameter, object>> AvailableNailersFilters { get; set; }

        /// <summary>
        /// Loads the stored rules into the view model and shows ThreeFilterWindow modally. It
        /// writes the three converted filters back only when ShowDialog returns true. After Cancel,
        /// PartsFilterRules is unchanged, and the next opening reloads the view model from the
        /// stored rules.
        /// </summary>
        private void ExecuteShowPartsFilteringCommand(object param)
        {
            try
            {
                var view = new ThreeFilterWindow();

                PersitedFilterWithBooleanOperationManager<Element, Parameter>
                    .SetValuesByConfig(PartsFilteringVM.Filter1, PartsFilterRules.Filters[0]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>
                    .SetValuesByConfig(PartsFilteringVM.Filter2, PartsFilterRules.Filters[1]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>
                    .SetValuesByConfig(PartsFilteringVM.Filter3, PartsFilterRules.Filters[2]);


                view.DataContext = PartsFilteringVM;
                view.Title = Localization.GetString("labelPartsFilter");
                var res = view.ShowDialog();

                if (res == true)
                {

                    PartsFilterRules.Filters[0] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(PartsFilteringVM.Filter1);
                    PartsFilterRules.Filters[1] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(PartsFilteringVM.Filter2);
                    PartsFilterRules.Filters[2] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(PartsFilteringVM.Filter3);
                }
            }
            catch
            {
                // Every exception is swallowed without a message, for example an unset
                // PartsFilteringVM or fewer than three stored filters.
                return;
            }
        }


        #endregion

        /// <summary>
        /// Builds a configuration with fourteen items in a fixed order. Lengths are in Revit
        /// internal feet, e.g. 18 mm / 304.8 = 0.0590551181 ft. NailToStuds, FromSelfEnd_Nr4Studs
        /// and TopHeaderNailedWithStuds are not created here; AddMissing adds them.
        /// </summary>
        public static SheatingNailingConfig InitNew()
        {
            double feetAs10mm = 0.0328083990;
            double feetAs14mm = 0.0459317585;
            double feetAs15mm = 0.0492125984;
            double feetAs16mm = 0.0524934383;
            double feetAs18mm = 0.0590551181;
            double feetAs20mm = 0.0656167979;
            double feetAs22mm = 0.0721784777;
            double feetAs26mm = 0.0853018373;



            var config = new SheatingNailingConfig();

            // Side-edge offsets of 18, 22 and 26 mm stored as Double. ChangeStorageTypeToNew later
            // switches this type to DoubleOrString.
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.FromSideEdge_Nr1, feetAs18mm, feetAs22mm, feetAs26mm, StorageEnum.Double));
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.FromSideEdge_Nr1_Vertical, feetAs18mm, feetAs22mm, feetAs26mm, StorageEnum.Double));
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.FromParallelSplitEdge_Nr2, feetAs10mm, feetAs10mm, feetAs10mm, StorageEnum.Double));
            // FromSelf_Nr3 defaults to zero in every slot.
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.FromSelf_Nr3, 0, 0, 0, StorageEnum.Double));
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.FromSelfEnd_Nr4, feetAs20mm, feetAs20mm, feetAs20mm, StorageEnum.Double));
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.FromSplitingEdge_Nr5, feetAs15mm, feetAs15mm, feetAs15mm, StorageEnum.Double));
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.FromSplitingEdgeVertical_Nr5, feetAs15mm, feetAs15mm, feetAs15mm, StorageEnum.Double));
            config.ConfigItems.Add(new SheatingNailingConfigItem(NailingLineOffsetType.MinimalFromSideEdge_Nr6, feetAs10mm, feetAs14mm, feetAs16mm, StorageEnum.Double));

            // Both center-nailing items default to zero in all three slots.
            config.ConfigItems.Add(CreateDefaultNailingByCenterConfigItem(NailingLineOffsetType.VerticalCenterNailingbyWidth));
            config.ConfigItems.Add(CreateDefaultNailingByCenterConfigItem(NailingLineOffsetType.HorizontalCenterNailingbyLength));

            // Interior and exterior spacing both default to 100 mm, 0.32808399 ft.
            config.ConfigItems.Add(CreateDefaultNailingSpacingConfigItem(NailingLineOffsetType.NailingSpacingInterior));
            config.ConfigItems.Add(CreateDefaultNailingSpacingConfigItem(NailingLineOffsetType.NailingSpacingExterior));

            config.ConfigItems.Add(SheatingNailingConfigItem.CreateDefaultNailingDeviceConfigItem());

            config.ConfigItems.Add(SheatingNailingConfigItem.CreateDefaultNailersFilteringConfigItem());

            return config;
        }

        /// <summary>
        /// Projects each item's NailingConfig into a new list in list order. An item with a null
        /// NailingConfig yields a null entry.
        /// </summary>
        public CncNailingConfiguration GetAsCncNailingConfig()
        {
            var res = new CncNailingConfiguration()
            {
                ConfigItems = _configItems.Select(x => x.NailingConfig).ToList()
            };

            return res;
        }

        /// <summary>
        /// Brings a loaded list up to the full set of items. Every insert is guarded by an Any
        /// check, so a second call adds nothing and leaves the list as it was.
        /// </summary>
        internal void AddMissing()
        {
            // Every NailingSpacing item is removed. Its values are not carried into the Interior
            // and Exterior items, which get the 100 mm defaults.
            if (ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.NailingSpacing))
            {
                ConfigItems.RemoveAll(x => x.NailingOffsetType == NailingLineOffsetType.NailingSpacing);
            }


            // FindIndex returns -1 when the anchor is absent, so ind + 1 inserts at the front. For
            // example, with no FromSideEdge_Nr1 item the vertical item becomes item 0.
            int ind = ConfigItems.FindIndex(x => x.NailingOffsetType == NailingLineOffsetType.FromSideEdge_Nr1);

            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.FromSideEdge_Nr1_Vertical))
                ConfigItems.Insert(ind + 1, SheatingNailingConfigItem.CreateVerticalSideOffsetConfigItem(StorageEnum.DoubleOrString));


            // The center items go right after MinimalFromSideEdge_Nr6, vertical first.
            ind = ConfigItems.FindIndex(x => x.NailingOffsetType == NailingLineOffsetType.MinimalFromSideEdge_Nr6);
            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.VerticalCenterNailingbyWidth))
                ConfigItems.Insert(ind + 1, CreateDefaultNailingByCenterConfigItem(NailingLineOffsetType.VerticalCenterNailingbyWidth));

            // The index is looked up again after the vertical insert, so the horizontal item lands
            // behind the vertical one.
            ind = ConfigItems.FindIndex(x => x.NailingOffsetType == NailingLineOffsetType.VerticalCenterNailingbyWidth);
            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.HorizontalCenterNailingbyLength))
                ConfigItems.Insert(ind + 1,
                    CreateDefaultNailingByCenterConfigItem(NailingLineOffsetType.HorizontalCenterNailingbyLength));


            // Inserted before the current last item, so that item stays last. Example: with 10
            // items, Interior goes to index 9 and the last item moves to 10; Exterior then goes to
            // 10, after Interior.
            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.NailingSpacingInterior))
                ConfigItems.Insert(ConfigItems.Count() - 1,
                    CreateDefaultNailingSpacingConfigItem(NailingLineOffsetType.NailingSpacingInterior));

            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.NailingSpacingExterior))
                ConfigItems.Insert(ConfigItems.Count() - 1,
                    CreateDefaultNailingSpacingConfigItem(NailingLineOffsetType.NailingSpacingExterior));

            // NailToStuds is appended at the end when missing.
            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.NailToStuds))
                ConfigItems.Add(SheatingNailingConfigItem.CreateDefaultNailToStudsConfigItem());

            // Placed directly after FromSelfEnd_Nr4, or at the front if that item is absent.
            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.FromSelfEnd_Nr4Studs))
            {
                var index = ConfigItems.FindIndex(x => x.NailingOffsetType == NailingLineOffsetType.FromSelfEnd_Nr4);
                ConfigItems.Insert(index + 1, CreateDefaultFromSelfEndStudsConfigItem());
            }

            // Defaults to 20 mm, 0.0656167979 ft, in each slot and sits right after
            // FromSplitingEdge_Nr5.
            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.FromSplitingEdgeVertical_Nr5))
            {
                double feetAs20mm = 0.0656167979;
                var index = ConfigItems.FindIndex(x => x.NailingOffsetType == NailingLineOffsetType.FromSplitingEdge_Nr5);
                ConfigItems.Insert(index + 1, new SheatingNailingConfigItem(NailingLineOffsetType.FromSplitingEdgeVertical_Nr5,
                    feetAs20mm, feetAs20mm, feetAs20mm, StorageEnum.Double));
            }

            // Goes after NailToStuds, which the step above has ensured exists.
            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.TopHeaderNailedWithStuds))
            {
                var index = ConfigItems.FindIndex(x => x.NailingOffsetType == NailingLineOffsetType.NailToStuds);
                ConfigItems.Insert(index + 1, SheatingNailingConfigItem.CreateDefaultTopHeaderNailedWithStudsConfigItem());
            }

            if (!ConfigItems.Any(x => x.NailingOffsetType == NailingLineOffsetType.NailersFilteringRules))
            {
                ConfigItems.Add(SheatingNailingConfigItem.CreateDefaultNailersFilteringConfigItem());
            }

            // Runs after all inserts and changes only existing items of four types.
            ChangeStorageTypeToNew();
        }

        /// <summary>
        /// Sets DoubleOrString on every FromSideEdge_Nr1, FromParallelSplitEdge_Nr2, FromSelf_Nr3
        /// and MinimalFromSideEdge_Nr6 item. Other types keep their storage type, such as the
        /// Double given by InitNew.
        /// </summary>
        private void ChangeStorageTypeToNew()
        {
            foreach (var configItem in ConfigItems)
            {
                switch (configItem.NailingOffsetType)
                {
                    case NailingLineOffsetType.FromSideEdge_Nr1:
                    case NailingLineOffsetType.FromParallelSplitEdge_Nr2:
                    case NailingLineOffsetType.FromSelf_Nr3:
                    case NailingLineOffsetType.MinimalFromSideEdge_Nr6:
                        configItem.StorageType = StorageEnum.DoubleOrString;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Used by both InitNew and AddMissing, so spacing items start from the same 100 mm
        /// default.
        /// </summary>
        private static SheatingNailingConfigItem CreateDefaultNailingSpacingConfigItem(NailingLineOffsetType nailingOffsetType)
        {
            double feetAs100mm = 0.32808399;
            return new SheatingNailingConfigItem(nailingOffsetType, feetAs100mm, feetAs100mm, feetAs100mm, StorageEnum.Double);
        }

        private static SheatingNailingConfigItem CreateDefaultNailingByCenterConfigItem(NailingLineOffsetType nailingOffsetType)
        {
            return new SheatingNailingConfigItem(nailingOffsetType, 0, 0, 0, StorageEnum.Double);
        }

        /// <summary>
        /// Returns 20 mm in each slot, the same default AddMissing inserts after FromSelfEnd_Nr4.
        /// </summary>
        public static SheatingNailingConfigItem CreateDefaultFromSelfEndStudsConfigItem()
        {
            double feetAs20mm = 0.0656167979;
            return new SheatingNailingConfigItem(NailingLineOffsetType.FromSelfEnd_Nr4Studs,
                feetAs20mm, feetAs20mm, feetAs20mm, StorageEnum.Double);
        }


        /// <summary>
        /// Returns the first matching item's value for layer 1, 2 or 3. Any other layer number, a
        /// missing type or an exception yields 0, which cannot be told apart from a stored zero
        /// such as the FromSelf_Nr3 default.
        /// </summary>
        public double GetLayerValue(NailingLineOffsetType offsetType, int sheathingLayerNumber)
        {
            try
            {
                var param = ConfigItems.Find(x => x.NailingOffsetType == offsetType);
                if (param != null)
                {
                    if (sheathingLayerNumber == 1)
                        return param.FirstLayer;
                    else if (sheathingLayerNumber == 2)
                        return param.SecondLayer;
                    else if (sheathingLayerNumber == 3)
                        return param.ThirdLayer;
                }
            }
            catch
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Builds the nailer filter for one layer from the NailersFilteringRules item and
        /// AvailableNailersFilters. Returns a new EmptyFilter when the candidates are null or
        /// empty, the item or its NailingConfig is missing, or anything throws.
        /// </summary>
        public IFilter<Element> GetNailersFilterForLayer(int sheathingLayerNumber)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(AvailableNailersFilters))
                {
                    var param = ConfigItems.Find(x => x.NailingOffsetType == NailingLineOffsetType.NailersFilteringRules);
                    if (param?.NailingConfig != null)
                    {
                        var filteringRules = param.NailingConfig.GetFilteringRulesForLayer(sheathingLayerNumber);
                        // ToList passes a separate list, so the converter cannot add to or remove
                        // from AvailableNailersFilters itself.
                        return FilteringRulesConverterToFilter<Element, Parameter>
                            .ConstructFilter(filteringRules, AvailableNailersFilters.ToList());
                    }
                }
            }
            catch
            {
                return new EmptyFilter<Element>();
            }

            return new EmptyFilter<Element>();
        }
    }
}
