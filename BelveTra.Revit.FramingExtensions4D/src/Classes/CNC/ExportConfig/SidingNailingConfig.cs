/*
 * Holds siding nailing settings that are saved as XML and edited through bound UI. Two
 * FilteringRules sets, one for nailers and one for siding, are saved. Their view models and the
 * commands that open a three-filter dialog are XmlIgnore and live only at runtime. Each command
 * copies the saved filters into its view model, shows the dialog, and writes the edited filters
 * back only when the user confirms. The layout, device, blocked-area and command choices raise
 * property change notices, so bound controls refresh.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Serialization;
using Ac.Mui;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View;
using BelveTra.Common.Filtering.Model;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Siding nailing settings holding two independent filter sets, one for nailers and one for
    /// siding, plus layout, device and command options.
    /// </summary>
    public class SidingNailingConfig : Forms.PartConfiguration.View.UiGroupCaption
    {
        #region Fields
        /// <summary>
        /// Backing field for Guid; it stays empty until Guid is first read or set.
        /// </summary>
        private string _guid;

        #endregion

        #region Properties
        /// <summary>
        /// Assigned lazily on first read when empty or blank, then kept, so an item loaded without
        /// an id gets a fresh one that stays stable.
        /// </summary>
        public string Guid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_guid))
                    _guid = System.Guid.NewGuid().ToString();
                return _guid;
            }
            set => _guid = value;
        }

        /// <summary>
        /// Saved filters for nailers. The nailers dialog reads entries 0 to 2 and replaces them at
        /// the same indexes.
        /// </summary>
        public FilteringRules FilterRules { get; set; } =
            new FilteringRules();

        /// <summary>
        /// Created on the first read of ShowFilteringCommand; the setter can replace it.
        /// </summary>
        private ICommand _showNailersFilterCommand { get; set; }
        [XmlIgnore]
        public ICommand ShowFilteringCommand
        {
            get
            {
                if (_showNailersFilterCommand == null)
                {
                    // Binds the command to ExecuteShowFilteringCommand, so invoking it opens the
                    // nailers filter dialog.
                    _showNailersFilterCommand = new RelayCommandWithRS(ExecuteShowFilteringCommand);
                }
                return _showNailersFilterCommand;
            }
            set
            {
                _showNailersFilterCommand = value;
            }
        }
        /// <summary>
        /// Runtime-only view model, excluded from XML; it must be set before ShowFilteringCommand
        /// runs.
        /// </summary>
        private FilteringBy3ViewModel<Element, Parameter, object> _filteringVm;
        [XmlIgnore]
        public FilteringBy3ViewModel<Element, Parameter, object> FilteringVM
        {
            get => _filteringVm;
            set
            {
                _filteringVm = value;
                // The change notice lets bindings pick up a replaced view model.
                OnPropertyChanged(nameof(FilteringVM));
            }
        }
        /// <summary>
        /// Kept apart from FilterRules, so the two dialogs never overwrite each other's entries.
        /// </summary>
        public FilteringRules SidingFilterRules { get; set; } =
            new FilteringRules();

        private ICommand _showSidingFilteringCommand { get; set; }
        [XmlIgnore]
        public ICommand ShowSidingFilteringCommand
        {
            get
            {
                if (_showSidingFilteringCommand == null)
                {
                    // Binds the command to ExecuteShowSidingFilteringCommand.
                    _showSidingFilteringCommand = new RelayCommandWithRS(ExecuteShowSidingFilteringCommand);
                }
                return _showSidingFilteringCommand;
            }
            set
            {
                _showSidingFilteringCommand = value;
            }
        }
        /// <summary>
        /// Runtime-only view model for the siding filter; it must be set before
        /// ShowSidingFilteringCommand runs.
        /// </summary>
        private FilteringBy3ViewModel<Element, Parameter, object> _sidingFilteringVm;
        [XmlIgnore]
        public FilteringBy3ViewModel<Element, Parameter, object> SidingFilteringVM
        {
            get => _sidingFilteringVm;
            set
            {
                _sidingFilteringVm = value;
                OnPropertyChanged(nameof(SidingFilteringVM));
            }
        }

        /// <summary>
        /// Every new config starts with the layout from CreateDefaultLayout; a value read from XML
        /// replaces it through the setter.
        /// </summary>
        private XAxisSettings _layoutSetting = CreateDefaultLayout();
        public XAxisSettings LayoutSetting
        {
            get => _layoutSetting;
            set
            {
                _layoutSetting = value;
                OnPropertyChanged(nameof(LayoutSetting));
            }
        }

        /// <summary>
        /// Defaults match CreateDefaultNailingDeviceConfigItem: device 20.
        /// </summary>
        private int _nailingDeviceIndex = 20;
        /// <summary>
        /// Any int is accepted and stored as given.
        /// </summary>
        public int NailingDeviceIndex
        {
            get => _nailingDeviceIndex;
            set
            {
                _nailingDeviceIndex = value;
                OnPropertyChanged(nameof(NailingDeviceIndex));
            }
        }

        /// <summary>
        /// New configs avoid nailing in blocked areas unless this is turned off.
        /// </summary>
        private bool _noNailsInBlockedAreas = true;
        public bool NoNailsInBlockedAreas
        {
            get => _noNailsInBlockedAreas;
            set
            {
                _noNailsInBlockedAreas = value;
                OnPropertyChanged(nameof(NoNailsInBlockedAreas));
            }
        }


        /// <summary>
        /// Defaults to Both, the first entry of AvailableNailingCommands.
        /// </summary>
        private SidingNailingCommand _nailingCommand = SidingNailingCommand.Both;
        public SidingNailingCommand NailingCommand
        {
            get => _nailingCommand;
            set
            {
                _nailingCommand = value;
                OnPropertyChanged(nameof(NailingCommand));
            }
        }


        /// <summary>
        /// Fixed choice list built on first read and excluded from XML.
        /// </summary>
        private List<SidingNailingCommand> _availableNailingCommands;
        [XmlIgnore]
        public List<SidingNailingCommand> AvailableNailingCommands
        {
            get
            {
                // The list is not saved, so after loading it is rebuilt with Both, FST and NPA in
                // that order.
                if (_availableNailingCommands == null)
                {
                    _availableNailingCommands = new List<SidingNailingCommand>()
                        { SidingNailingCommand.Both, SidingNailingCommand.FST, SidingNailingCommand.NPA };
                }
                return _availableNailingCommands;
            }
            set
            {
                _availableNailingCommands = value;
                OnPropertyChanged(nameof(AvailableNailingCommands));
            }
        }


        #endregion

        #region Action Commands

        /// <summary>
        /// Filters are edited in place on FilterRules and kept only when the dialog returns true.
        /// Errors, such as a null FilteringVM or fewer than three filters, are swallowed.
        /// </summary>
        private void ExecuteShowFilteringCommand(object param)
        {

            try
            {
                var filterWin = new ThreeFilterWindow();
                // Stored entries 0, 1 and 2 go to Filter1, Filter2 and Filter3, so each index
                // matches its filter slot in both directions.
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilteringVM.Filter1, FilterRules.Filters[0]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilteringVM.Filter2, FilterRules.Filters[1]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilteringVM.Filter3, FilterRules.Filters[2]);
                // The window edits the view model, not FilterRules, so nothing saved changes until
                // the user confirms.
                filterWin.DataContext = FilteringVM;
                filterWin.Title = Localization.GetString("labelNailersFilter");
                // ShowDialog returns a nullable bool, and only an explicit true saves; cancelling
                // or closing leaves FilterRules as it was.
                if (filterWin.ShowDialog() == true)
                {
                    // Each edited filter is turned back into its saved form and replaces the entry
                    // at the same index.
                    FilterRules.Filters[0] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilteringVM.Filter1);
                    FilterRules.Filters[1] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilteringVM.Filter2);
                    FilterRules.Filters[2] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilteringVM.Filter3);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same flow as ExecuteShowFilteringCommand, but for SidingFilterRules and
        /// SidingFilteringVM.
        /// </summary>
        private void ExecuteShowSidingFilteringCommand(object param)
        {

            try
            {
                var filterWin = new ThreeFilterWindow();
                // Loads the siding view model from SidingFilterRules; the nailers filters are not
                // touched.
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(SidingFilteringVM.Filter1, SidingFilterRules.Filters[0]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(SidingFilteringVM.Filter2, SidingFilterRules.Filters[1]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(SidingFilteringVM.Filter3, SidingFilterRules.Filters[2]);
                filterWin.DataContext = SidingFilteringVM;
                // The localized title is the only visible difference from the nailers dialog.
                filterWin.Title = Localization.GetString("labelSidingFilter");
                if (filterWin.ShowDialog() == true)
                {
                    // Only SidingFilterRules is updated when the user confirms.
                    SidingFilterRules.Filters[0] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(SidingFilteringVM.Filter1);
                    SidingFilterRules.Filters[1] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(SidingFilteringVM.Filter2);
                    SidingFilterRules.Filters[2] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(SidingFilteringVM.Filter3);
                }
            }
            catch { }
        }
        #endregion

        #region Inits

        public static SidingNailingConfig InitNew()
        {
            // The initializer is empty, so every default comes from the field initializers,
            // including the command Both, blocked areas on and the default layout.
            return new SidingNailingConfig
            {
            };
        }

        /// <summary>
        /// Distances are in feet; 0.0328083989501 ft = 10 mm. A single nail is centered.
        /// </summary>
        public static XAxisSettings CreateDefaultLayout()
        {
            // FixedNumber and FixedMaximalDistance carry the same length, and the rule combines a
            // fixed count with a fixed distance.
            return new XAxisSettings()
            {
                FixedNumber = 0.032808398950131233,
                FixedMaximalDistance = 0.03280839895013123,
                FixedNumberInteger = 1,
                LayoutDirection = LayoutDirection.Center,
                LayoutRule = LayoutRule.fixednumberAndfixeddistance
            };
        }

        #endregion Inits
    }
}
