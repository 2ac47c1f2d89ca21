/*
 * View model that turns a TypesFilter's list of filters into UI rule parameters and writes user
 * edits back into those same filter objects. CreateCustomJoinRuleParameters appends one editor
 * rule per filter, places an empty rule and bracket labels between them, and ends with a button.
 * The button handler copies the editors' current values into _typesFilter and then runs the
 * refresh callback. Write-back matches editors to filters purely by their order among the prefixed
 * rule names, so the rule list must keep its creation order. Exceptions in both steps are
 * swallowed, which can leave a partial list or partially updated filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes
{
    public class FilterTypesVm : RuleParameterProviderBase
    {
        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get => _ruleParameters;
            set => _ruleParameters = value;
        }

        /// <summary>
        /// Not read or written anywhere else in this class.
        /// </summary>
        bool _isInstanceConfiguration = true;

        Document _doc;
        CustomConnectionBase _customConnection;

        readonly TypesFilter _typesFilter;
        Action _refreshConfigBinding;


        ObservableCollectionEx<RuleParameterExtended> _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();

        public FilterTypesVm(TypesFilter typesFilter, Action refreshConfigBinding)
        {
            _refreshConfigBinding=refreshConfigBinding;
            _typesFilter = typesFilter;
            TAG = "CustomHeaderSill";
            DisplayName = "Types Filter";
            StudsType = Classes.Mark.StudType.INVALID;
        }

        /// <summary>
        /// Appends to RuleParameters without clearing it, so a second call adds a second set of
        /// rules and another button.
        /// </summary>
        public void CreateCustomJoinRuleParameters(Document doc, BeamTypesCahce beamCache, bool isModifyFrame = false)
        {
            try
            {
                int filterIndex = 0;
                List<Parameter> allParameters = beamCache.GetAllTypeParameters();

                foreach (var filter in _typesFilter.Filters)
                {
                    // The name uses the value before the increment, while the checks after it see
                    // the value after it. So the first filter is named "filterTypesRulesExtended0"
                    // but matches filterIndex == 1. The last argument is false only for the final
                    // filter; with three filters it is true, true, false.
                    RuleParameters.Add(new RuleParameterExtended()
                        { Name = $"filterTypesRulesExtended{filterIndex++}", ValueObject = FilterTypesViewModel.GetDemoModel(doc, allParameters, filter, filterIndex != _typesFilter.Filters.Count), ReadOnly=isModifyFrame});
                    // With three filters the layout becomes filter 0, empty rule, "(", filter 1,
                    // filter 2, ")", button. The brackets group the second and third filters,
                    // which matches the inner group in TypesFilterInstance.AllowElement. With only
                    // one or two filters, the opening bracket has no closing one.
                    if (filterIndex == 1)
                    {
                        RuleParameters.Add(BottomPlateFrameInfoSingle.GetEmptyRule(GroupName));
                        RuleParameters.Add(RuleParameterExtended.CreateLabelTextParameter("roundBracketOpen", "("));
                    }

                    if (filterIndex == 3)
                    {
                        RuleParameters.Add(RuleParameterExtended.CreateLabelTextParameter("roundBracketClose", ")"));
                    }
                }
                
                // isModifyFrame makes the button read-only as well as the filter editors.
                var refreshTypesButton = new RuleParameterExtendedWithCommand()
                {
                    Name = "pickElementToOffsetFrom",
                    Command = new RelayCommandWithRS((object param) => { RefreshTypesInComboboxClicked(); }, (param) => { return true; }),
                    CommandCaption = Ac.Mui.Localization.GetString("labelActivateTypesFilter"),
                    ReadOnly = isModifyFrame,
                };

                RuleParameters.Add(refreshTypesButton);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Without a callback nothing is written back, because UpdateRuleParameters runs only
        /// inside this check.
        /// </summary>
        private void RefreshTypesInComboboxClicked()
        {
            if (_refreshConfigBinding!=null)
            {
                UpdateRuleParameters();
                _refreshConfigBinding.Invoke();
            }
        }

        /// <summary>
        /// The index advances for every prefixed rule, even one whose value is not a
        /// FilterTypesViewModel, so positions stay aligned with _typesFilter.Filters. An index past
        /// the end of Filters throws, and the outer catch ends the loop there.
        /// </summary>
        public void UpdateRuleParameters()
        {
            try
            {
                int index = 0;

                foreach (var parameter in RuleParameters.Where(x => x.Name.StartsWith("filterTypesRulesExtended")))
                {

                    if (parameter.ValueObject is FilterTypesViewModel vm)
                    {
                        _typesFilter.Filters[index].FilterCriteriaGuid = vm.CurrentCriteria.Guid;
                        _typesFilter.Filters[index].FilterByGuid = vm.CurrentFilter.Guid;
                        string stringToConvert = vm.CurrentSearchTerm;

                        // If CurrentFilter or its converter is null, the null-conditional chain
                        // sets CriteriaApi to null. If Convert throws or returns null, the
                        // exception is caught and CriteriaApi keeps its old value.
                        try
                        {
                            _typesFilter.Filters[index].CriteriaApi =
                                vm.CurrentFilter?.CriteriaValueConverterToApi?.Convert(stringToConvert, true)
                                    .ToString();
                        }
                        catch
                        {
                        }

                        // The raw search text is stored whether or not the API conversion
                        // succeeded.
                        _typesFilter.Filters[index].Criteria = stringToConvert;
                        _typesFilter.Filters[index].BooleanOperation = vm.CurrentBooleanOperation;
                    }

                    index++;
                }
            }
            catch
            {
            }
        }
    }
}
