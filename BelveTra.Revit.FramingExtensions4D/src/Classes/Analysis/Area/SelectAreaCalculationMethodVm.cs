/*
 * View model for choosing how frame area is calculated and which elements the calculation applies
 * to. It loads persisted settings, offers every FrameAreaCalculationType value as an item, and
 * builds three parameter filters from the tool's category plus parts, structural framing and
 * structural connections. UpdateModel writes the selected type and filters back and persists them.
 * GetFilterPredicate builds a predicate from the model's stored filters, so it reflects the last
 * UpdateModel or the loaded settings, not unsaved edits in FilterVm.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Filtering;
using BelveTra.BimCore.Services.ElementFilterProviders;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Common.Filtering.Model;
using BelveTra.Common.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;

public class SelectAreaCalculationMethodVm
{
    private FrameAreaCalculationSettings _model;
    private List<BelveTra.Common.Filtering.Interfaces.IFilterBy<Element, Parameter, object>> _availableParameterFilters;


    public SelectItemVm SelectMethodVm { get; set; }
    /// <summary>
    /// Forwards to the settings model and reads false when no model is loaded.
    /// </summary>
    public bool IsFilteringExpanded
    {
        get
        {
            if (_model != null) return _model.IsFilteringExpanded;
            return false;
        }
        set
        {
            if (_model != null)
            {
                _model.IsFilteringExpanded = value;
            }
        }
    }

    public FilteringBy3ViewModel<Element, Parameter, object> FilterVm { get; set; }


    public SelectAreaCalculationMethodVm(Document doc)
    {
       Init(doc);
    }

    #region Init

    private void Init(Document doc)
    {
        _model = FrameAreaCalculationSettings.Get();

        SelectMethodVm = InitSelectMethodVm(_model);
        InitFilters(_model, doc);
    }

    /// <summary>
    /// The three filter view models are loaded from entries 0 to 2 of the persisted filter list, so
    /// that list must hold at least three entries.
    /// </summary>
    private  void InitFilters(FrameAreaCalculationSettings settings, Document doc)
    {
        var availableFilters = new AvailableFiltersByParamInfoFromCategoriesProvider(
            new DocumentContainer(new Autodesk.Revit.UI.UIApplication(doc.Application)),
            new CategoryNotTypeElementsFilterProvider(false),
            new EmptyFilter<Element>());
        _availableParameterFilters = availableFilters.Provide(new List<BuiltInCategory>{GLOBAL_STATE.GetBuiltinCategoryOfTool(),
            BuiltInCategory.OST_Parts,
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_StructConnections});
        FilterVm = FilteringBy3ViewModel<Element, Parameter, object>.ConstructFilteringViewModel(_availableParameterFilters);
        PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilterVm.Filter1, settings.Filter.Filters[0]);
        PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilterVm.Filter2, settings.Filter.Filters[1]);
        PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(FilterVm.Filter3, settings.Filter.Filters[2]);
    }

    /// <summary>
    /// Each item's id is the enum member's name and its text is the localized caption. The saved
    /// default type is preselected by name.
    /// </summary>
    private  SelectItemVm InitSelectMethodVm(FrameAreaCalculationSettings settings)
    {
       var res = new SelectItemVm { Items = new List<DisplayModel>() };
       foreach (var value in Enum.GetValues(typeof(FrameAreaCalculationType)))
       {
           res.Items.Add(new DisplayModel(value.ToString(), MultilangEnumerationConv.GetMultilanguageString((FrameAreaCalculationType)value)));
       }


       res.SelectedId = settings.DefaultCalculationType.ToString();
       return res;
    }

    #endregion

    public FrameAreaCalculationSettings UpdateModel()
    {
        // If the selected id is not a member name, TryParse leaves value at the enum's zero
        // member, and that value is stored.
        Enum.TryParse(SelectMethodVm.SelectedId,  out FrameAreaCalculationType value);
        _model.DefaultCalculationType = value;
        UpdateFilters();
        _model.Persist();
        return _model;
    }

    /// <summary>
    /// The filters are converted one by one. If a conversion throws, the entries written before it
    /// keep their new values, the later entries keep their old ones, and UpdateModel still persists
    /// the result.
    /// </summary>
    private void UpdateFilters()
    {
        try
        {
            _model.Filter.Filters[0] =
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilterVm.Filter1);
            _model.Filter.Filters[1] =
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilterVm.Filter2);
            _model.Filter.Filters[2] =
                PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(FilterVm.Filter3);
        }
        catch
        {
 
        }
    }
    /// <summary>
    /// With no stored filters the predicate accepts every element. Otherwise the stored rules are
    /// turned into a filter over the parameter filters built in InitFilters.
    /// </summary>
    public Predicate<Element> GetFilterPredicate()
    {

        if (_model.Filter.HasFilters())
        {
            var totalFilter =
                FilteringRulesConverterToFilter<Element, Parameter>.ConstructFilter(
                    _model.Filter,
                    _availableParameterFilters);
            return e => totalFilter.Belongs(e);
        }

        return new Predicate<Element>(_ => true);

    }


}
