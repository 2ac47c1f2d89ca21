/*
 * View model behind the validation report window. It holds the general results, the area and
 * compound-structure sub-reports, the commands they share, and a three-slot wall parameter filter
 * that is restored from and saved to the model's settings. The four-argument constructor first
 * runs the two-argument one, which sets up the document holder and the filters, then wires the
 * result collections into the sub-view-models and the CSV export command. Tab changes on the
 * supplied TabControl keep the export command and the Type Properties visibility matched to the
 * visible tab.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BelveTra.BimCore.Filtering;
using BelveTra.BimCore.Services.ElementFilterProviders;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.WPFStyles.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.Model;
using BelveTra.Common.ValueProviders;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.AreaReport;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public class ValidationResultsVm : SimpleModelWrapper<PreFrameValidationSettings>
    {
        public ValidationResultsVm(PreFrameValidationSettings model, ValidationResultsModel results, TabControl tabControl, Document doc) : this(model, doc)
        {
            Items
                = new ObservableCollectionEx<IValidationResultBase>(results.ValidationResults);

            // The property initializer has already created SelectElementInViewCommand, so the area
            // report shares the same instance that SelectedItem updates.
            Area = new AreaReportVm(results.AreaReportItems, doc, SelectElementInViewCommand);

            CompoundStructure = new CompoundStructureReportVm(results.CompoundStructureValidationResults, doc);

            // Replaces the default ExportToCSVCommand. Both flags start false, so the general
            // validation results are exported until a tab change.
            ExportToCsvCommand = new ExportToCSVCommand
            {
                AreaItems = results.AreaReportItems,
                ValidationItems = results.ValidationResults,
                Doc = doc,
                CompoundStructure = CompoundStructure,
            };

            tabControl.SelectionChanged += TabControlOnSelectionChanged;
        }

        /// <summary>
        /// SelectedIndex 1 selects the area export and 2 selects the compound-structure export with
        /// Type Properties shown; any other index exports the general validation results.
        /// SelectionChanged bubbles, so selection changes in lists inside the tabs also arrive
        /// here, and the flags are then recomputed from the unchanged SelectedIndex.
        /// </summary>
        private void TabControlOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;

            if (tabControl != null)
            {
                ExportToCsvCommand.ExportArea = tabControl.SelectedIndex == 1;
                ExportToCsvCommand.ExportCompoundStructure = tabControl.SelectedIndex == 2;

                CompoundStructure.IsOpenTypePropertiesVisible = tabControl.SelectedIndex == 2;
            }
        }

        public ExportToCSVCommand ExportToCsvCommand { get; set; } = new ExportToCSVCommand();
        public SelectElementInViewCommand SelectElementInViewCommand { get; set; } = new SelectElementInViewCommand();

        private IValidationResultBase _selectedItem;

        public ObservableCollectionEx<IValidationResultBase> Items { get; set; }

        public IValidationResultBase SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
                // A row with no Element clears the command's element,
                // which disables it.
                SelectElementInViewCommand.SelectedElement = value?.Element;
            }
        }

        public ValidationSummaryInfo Summary { get; set; }

        public List<IFilterBy<Element, Parameter, object>> AvailableParameterFilters;

        public DocumentContainer DocHolder { get; set; }

        public bool IsAreaValidationTabVisible
        {
            // Read from global state on each get with no change notification, so a binding sees
            // only the value present when it reads.
            get { return GLOBAL_STATE.IsRalvolixTool; }
        }

        public AreaReportVm Area { get; set; }
        public CompoundStructureReportVm CompoundStructure { get; set; }

        public FilteringBy3ViewModel<Element, Parameter, object> FilterVm { get; set; }

        public ValidationResultsVm(PreFrameValidationSettings model, Document doc) : base(model)
        {
            DocHolder = new DocumentContainer(new UIApplication(doc.Application));
            InitFilters();
        }

        private void InitFilters()
        {
            try
            {
                var parFiltersProvider = new AvailableFiltersByParamInfoFromCategoriesProvider(DocHolder, new CategoryNotTypeElementsFilterProvider(false, null), new EmptyFilter<Element>());
                // Only the Walls category supplies the parameters offered in the filters.
                AvailableParameterFilters = parFiltersProvider.Provide(new List<BuiltInCategory> { BuiltInCategory.OST_Walls });
                FilterVm = FilteringBy3ViewModel<Element, Parameter, object>.ConstructFilteringViewModel(AvailableParameterFilters);

                // Persisted slots 0 to 2 fill Filter1 to Filter3 in order. With fewer than three
                // saved entries this throws, and the empty catch leaves the later slots and the
                // collapse below unapplied.
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilterVm.Filter1, Model.HostSettings.Filter.Filters[0]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilterVm.Filter2, Model.HostSettings.Filter.Filters[1]);
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilterVm.Filter3, Model.HostSettings.Filter.Filters[2]);
                FilterVm.Filter1.BooleanOperationVisibility = Visibility.Collapsed;
            }
            catch
            {

            }
        }
    
        /// <summary>
        /// Writes the three filter slots back into the model settings in order. If a conversion
        /// throws, the earlier slots are already overwritten and the rest keep their old values.
        /// </summary>
        public void UpdateParameters()
        {
            try
            {
                Model.HostSettings.Filter.Filters[0] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilterVm.Filter1);
                Model.HostSettings.Filter.Filters[1] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilterVm.Filter2);
                Model.HostSettings.Filter.Filters[2] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilterVm.Filter3);
            }
            catch
            {

            }
        }
    }

    public class ValidationSummaryInfo
    {
        public int TotalCount { get; set; }

        public int OkCount { get; set; }

        public int WarningCount { get; set; }
    }
}
