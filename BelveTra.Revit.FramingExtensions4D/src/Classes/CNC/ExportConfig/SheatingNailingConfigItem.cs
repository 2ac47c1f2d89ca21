/*
 * Wraps a CncNailingConfigItem as a bindable row for the sheathing nailing settings. Most
 * properties forward straight to the wrapped NailingConfig, so the values live there. Of the
 * properties shown, only NailingConfig lacks XmlIgnore, so XML serialization of these members goes
 * through the wrapped item. For each of three layers, a DoubleOrString property merges a numeric
 * value and a NailingLinePosition layout into one bindable object. For each layer, a lazily
 * created command opens a ThreeFilterWindow: the layer's three persisted filters are loaded into
 * the shared NailersFilteringVM, and are written back only when the dialog is confirmed. Static
 * factories build default items for several offset types.
 */
using BelveTra.Revit.UnitUtilities;
using System.Windows.Input;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Forms.Converters;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using Ac.Mui;
using BelveTra.Common.Filtering.Model;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class SheatingNailingConfigItem : BindableBase
    {
        #region Fields
        private CncNailingConfigItem _nailingConfig;
        private FilteringBy3ViewModel<Element, Parameter, object> _nailersFilteringVm;
        #endregion

        #region Properties

        /// <summary>
        /// Assigned directly without SetProperty, so replacing the wrapped item raises no change
        /// notification for the forwarding properties.
        /// </summary>
        public CncNailingConfigItem NailingConfig { get => _nailingConfig;
            set => _nailingConfig = value;
        }

        /// <summary>
        /// Every forwarding property dereferences NailingConfig, so it must be assigned first; the
        /// parameterless constructor leaves it unset.
        /// </summary>
        [XmlIgnore]
        public StorageEnum StorageType
        {
            get => NailingConfig.StorageType;
            set => NailingConfig.StorageType = value;
        }
        

        [XmlIgnore]
        public NailingLineOffsetType NailingOffsetType
        {
            get => NailingConfig.NailingOffsetType;
            set => NailingConfig.NailingOffsetType = value;
        }

        [XmlIgnore]
        public double FirstLayer
        {
            get => NailingConfig.FirstLayer;
            set => NailingConfig.FirstLayer = value;
        }

        [XmlIgnore]
        public double SecondLayer
        {
            get => NailingConfig.SecondLayer;
            set => NailingConfig.SecondLayer = value;
        }

        [XmlIgnore]
        public double ThirdLayer
        {
            get => NailingConfig.ThirdLayer;
            set => NailingConfig.ThirdLayer = value;
        }

        [XmlIgnore]
        public CommonControls.Filtering.Implementations.Persistance.FilteringRules FirstLayerNailersFilterRules
        {
            get => NailingConfig.FirstLayerNailersFilterRules;
            set => NailingConfig.FirstLayerNailersFilterRules = value;
        }

        [XmlIgnore]
        public CommonControls.Filtering.Implementations.Persistance.FilteringRules SecondLayerNailersFilterRules
        {
            get => NailingConfig.SecondLayerNailersFilterRules;
            set => NailingConfig.SecondLayerNailersFilterRules = value;
        }

        [XmlIgnore]
        public CommonControls.Filtering.Implementations.Persistance.FilteringRules ThirdLayerNailersFilterRules
        {
            get => NailingConfig.ThirdLayerNailersFilterRules;
            set => NailingConfig.ThirdLayerNailersFilterRules = value;
        }

        [XmlIgnore]
        public string NailingOffsetTypeCaption
        {
            // Derived on every read from the current NailingOffsetType, so it has no setter and no
            // backing field.
            get => NailingLineOffsetTypeUtils.GetCaption(NailingOffsetType);
        }

        [XmlIgnore]
        public string NailingOffsetTypePosition {
            get => NailingLineOffsetTypeUtils.GetPossition(NailingOffsetType);
        }
        
        /// <summary>
        /// Returns a double when the layout is NailingLinePosition.None, and the layout enum
        /// otherwise. When set, any value whose ToString parses as a double clears the layout to
        /// None and stores the number. For example, "12.5" gives a layout of None and FirstLayer
        /// 12.5. Any other value is cast to NailingLinePosition, so it must be a boxed value of
        /// that enum.
        /// </summary>
        [XmlIgnore]
        public object FirstLayerDoubleOrString
        {
            get
            {
                if (NailingConfig.FirstLayerLayout == NailingLinePosition.None)
                {
                    return NailingConfig.FirstLayer;
                }
                else
                {
                    return NailingConfig.FirstLayerLayout;
                }                
            }
            set
            {
                if (double.TryParse(value.ToString(), out double result))
                {
                    NailingConfig.FirstLayerLayout = NailingLinePosition.None;
                    NailingConfig.FirstLayer = result;
                }
                else
                {
                    NailingConfig.FirstLayerLayout = (NailingLinePosition)value;
                }
            }
        }

        /// <summary>
        /// Works like FirstLayerDoubleOrString, but uses SecondLayerLayout and SecondLayer.
        /// </summary>
        [XmlIgnore]
        public object SecondLayerDoubleOrString
        {
            get
            {
                if (NailingConfig.SecondLayerLayout == NailingLinePosition.None)
                {
                    return NailingConfig.SecondLayer;
                }
                else
                {
                    return NailingConfig.SecondLayerLayout;
                }
            }
            set
            {
                if (double.TryParse(value.ToString(), out double result))
                {
                    NailingConfig.SecondLayerLayout = NailingLinePosition.None;
                    NailingConfig.SecondLayer = result;
                }
                else
                {
                    NailingConfig.SecondLayerLayout = (NailingLinePosition)value;
                }
            }
        }

        /// <summary>
        /// Works like FirstLayerDoubleOrString, but uses ThirdLayerLayout and ThirdLayer.
        /// </summary>
        [XmlIgnore]
        public object ThirdLayerDoubleOrString
        {
            get
            {
                if (NailingConfig.ThirdLayerLayout == NailingLinePosition.None)
                {
                    return NailingConfig.ThirdLayer;
                }
                else
                {
                    return NailingConfig.ThirdLayerLayout;
                }
            }
            set
            {
                if (double.TryParse(value.ToString(), out double result))
                {
                    NailingConfig.ThirdLayerLayout = NailingLinePosition.None;
                    NailingConfig.ThirdLayer = result;
                }
                else
                {
                    NailingConfig.ThirdLayerLayout = (NailingLinePosition)value;
                }
            }
        }

        /// <summary>
        /// Backing property for the command below. The getter creates the RelayCommand on first
        /// access, and the setter can replace it.
        /// </summary>
        private ICommand _showFirstLayerNailersFilteringCommand { get; set; }
        [XmlIgnore]
        public ICommand ShowFirstLayerNailersFilteringCommand
        {
            get
            {
                if (_showFirstLayerNailersFilteringCommand == null)
                {
                    _showFirstLayerNailersFilteringCommand = new RelayCommand(ExecuteShowFirstLayerNailersFilteringCommand);
                }
                return _showFirstLayerNailersFilteringCommand;
            }
            set
            {
                _showFirstLayerNailersFilteringCommand = value;
            }
        }



        /// <summary>
        /// Works like the first-layer command, but runs the second-layer handler.
        /// </summary>
        private ICommand _showSecondLayerNailersFilteringCommand { get; set; }
        [XmlIgnore]
        public ICommand ShowSecondLayerNailersFilteringCommand
        {
            get
            {
                if (_showSecondLayerNailersFilteringCommand == null)
                {
                    _showSecondLayerNailersFilteringCommand = new RelayCommand(ExecuteShowSecondLayerNailersFilteringCommand);
                }
                return _showSecondLayerNailersFilteringCommand;
            }
            set
            {
                _showSecondLayerNailersFilteringCommand = value;
            }
        }

        /// <summary>
        /// Works like the first-layer command, but runs the third-layer handler.
        /// </summary>
        private ICommand _showThirdLayerNailersFilteringCommand { get; set; }
        [XmlIgnore]
        public ICommand ShowThirdLayerNailersFilteringCommand
        {
            get
            {
                if (_showThirdLayerNailersFilteringCommand == null)
                {
                    _showThirdLayerNailersFilteringCommand = new RelayCommand(ExecuteShowThirdLayerNailersFilteringCommand);
                }
                return _showThirdLayerNailersFilteringCommand;
            }
            set
            {
                _showThirdLayerNailersFilteringCommand = value;
            }
        }

        /// <summary>
        /// One filtering view model is shared by all three layer commands, and each dialog reloads
        /// it from that layer's rules. If it is null when a command runs, the resulting exception
        /// is caught and the rules stay unchanged.
        /// </summary>
        [XmlIgnore]
        public FilteringBy3ViewModel<Element, Parameter, object> NailersFilteringVM
        {
            get => _nailersFilteringVm;
            set => SetProperty(ref _nailersFilteringVm, value);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves NailingConfig null; a serializer or the caller must fill it in before the
        /// forwarding properties are used.
        /// </summary>
        public SheatingNailingConfigItem()
        {
        }

        /// <summary>
        /// Builds numeric per-layer settings; storageType defaults to Double.
        /// </summary>
        public SheatingNailingConfigItem(NailingLineOffsetType nailingOffsetType, double firstLayer, 
            double secondLayer, double thirdLayer, StorageEnum storageType = StorageEnum.Double)
        {
            NailingConfig = new CncNailingConfigItem(nailingOffsetType, 
                firstLayer, secondLayer, thirdLayer, storageType);
        }

        /// <summary>
        /// Builds per-layer filter rules instead of numeric values; no storage type is passed here.
        /// </summary>
        public SheatingNailingConfigItem(NailingLineOffsetType nailingOffsetType, FilteringRules firstLayer, 
            FilteringRules secondLayer, FilteringRules thirdLayer)
        {
            NailingConfig = new CncNailingConfigItem(nailingOffsetType,
               firstLayer, secondLayer, thirdLayer);
        }
        #endregion

        #region Create Defaults

        /// <summary>
        /// Stores 20 for each layer with Integer storage.
        /// </summary>
        public static SheatingNailingConfigItem CreateDefaultNailingDeviceConfigItem()
        {
            return new SheatingNailingConfigItem(
                NailingLineOffsetType.NailingDeviceIndex
                , 20, 20, 20, StorageEnum.Integer
            );
        }

        /// <summary>
        /// Stores 1 for each layer with Boolean storage.
        /// </summary>
        public static SheatingNailingConfigItem CreateDefaultNailToStudsConfigItem()
        {
            return new SheatingNailingConfigItem(
                NailingLineOffsetType.NailToStuds
                , 1, 1, 1, StorageEnum.Boolean
            );
        }

        /// <summary>
        /// Stores 0 for each layer with Boolean storage.
        /// </summary>
        public static SheatingNailingConfigItem CreateDefaultTopHeaderNailedWithStudsConfigItem()
        {
            return new SheatingNailingConfigItem(
                NailingLineOffsetType.TopHeaderNailedWithStuds
                , 0, 0, 0, StorageEnum.Boolean
            );
        }

        /// <summary>
        /// The storage type comes from the caller, while the three layer distances are fixed in
        /// feet.
        /// </summary>
        public static SheatingNailingConfigItem CreateVerticalSideOffsetConfigItem(StorageEnum storageType)
        {
            double d1 = 0.0590551181;  // 18 mm in feet
            double d2 = 0.0721784777;  // 22 mm in feet
            double d3 = 0.0853018373;  // 26 mm in feet
                
            return new SheatingNailingConfigItem(
                NailingLineOffsetType.FromSideEdge_Nr1_Vertical
                ,d1, d2, d3, storageType
            );
        }

        /// <summary>
        /// ExecuteShowFilteringCommand reads Filters[0] to Filters[2]. A rules object with fewer
        /// entries throws there, and the exception is caught, so the rules come back unchanged.
        /// </summary>
        public static SheatingNailingConfigItem CreateDefaultNailersFilteringConfigItem()
        {
            return new SheatingNailingConfigItem(
                NailingLineOffsetType.NailersFilteringRules
                , new FilteringRules(), new FilteringRules(), new FilteringRules()
            );
        }

        #endregion

        #region Action Commands

        /// <summary>
        /// The command parameter is cast to string and used in the dialog title. The result is
        /// stored back through the forwarding property into NailingConfig.
        /// </summary>
        private void ExecuteShowFirstLayerNailersFilteringCommand(object layerName)
        {
            FirstLayerNailersFilterRules = 
                ExecuteShowFilteringCommand((string)layerName, FirstLayerNailersFilterRules);
        }

        private void ExecuteShowSecondLayerNailersFilteringCommand(object layerName)
        {
            SecondLayerNailersFilterRules =
                ExecuteShowFilteringCommand((string)layerName, SecondLayerNailersFilterRules);
        }

        private void ExecuteShowThirdLayerNailersFilteringCommand(object layerName)
        {
            ThirdLayerNailersFilterRules = 
                ExecuteShowFilteringCommand((string)layerName, ThirdLayerNailersFilterRules);
        }

        /// <summary>
        /// Loads rules.Filters[0..2] into the shared view model's three filters, shows the dialog
        /// modally, and on confirmation converts the three filters back into the same slots. The
        /// rules instance passed in is edited in place and then returned.
        /// </summary>
        private FilteringRules ExecuteShowFilteringCommand(string layerName, FilteringRules rules)
        {
            try
            {
                var filterWin = new ThreeFilterWindow();
                // This reload is needed on every call because NailersFilteringVM may still hold
                // another layer's filters from an earlier dialog.
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(NailersFilteringVM.Filter1, rules.Filters[0]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(NailersFilteringVM.Filter2, rules.Filters[1]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(NailersFilteringVM.Filter3, rules.Filters[2]);
                filterWin.DataContext = NailersFilteringVM;
                filterWin.Title = layerName + " - " + Localization.GetString("labelNailersFilter");
                // ShowDialog returns true only on confirmation. Otherwise rules keep their values,
                // even though the shared view model may have been edited.
                if (filterWin.ShowDialog() == true)
                {
                    rules.Filters[0] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(NailersFilteringVM.Filter1);
                    rules.Filters[1] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(NailersFilteringVM.Filter2);
                    rules.Filters[2] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(NailersFilteringVM.Filter3);
                }
            }
            catch { }            

            // Callers assign this value back, which is the same instance they passed in.
            return rules;
        }
        #endregion Action Commands
    }
}
