using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Forms
{
    /// <summary>
    /// The sort-mark dialog. Only the filter list the numbering needs is written here.
    /// </summary>
    public partial class FormSortMark : Form
    {
        /// <summary>
        /// One filter per parameter read from the elements (calculated ones are left out), found by the
        /// parameter's guid and reading the parameter from the element it comes from.
        /// </summary>
        public static List<IFilterBy<Element, Parameter, object>> FillAvailableFiltersCollection(SMParameters parameters, Document doc)
        {
            var filters = new List<IFilterBy<Element, Parameter, object>> { new EmptyFilterBy<Element, Parameter>() };
            foreach (var param in parameters.Where(x => x.Type != SMParameter.ParameterType.Calculated))
            {
                var parameterProvider = new SMParameterProvider(param);
                IValueGeterAndSetter<Element, Parameter, object> valueProvider;
                List<ICriteriaComparer<Element, Parameter, object>> criterias;
                switch (param.StorageType)
                {
                    case SMParameter.ParameterStorageType.Double:
                        valueProvider = new DoubleByParamValueProvider { ParameterProvider = parameterProvider };
                        criterias = CriteriaProvider<Element, Parameter>.GetAllDoubleCriteriaComparers();
                        break;
                    case SMParameter.ParameterStorageType.Integer:
                        valueProvider = new IntegerByParamValueProvider { ParameterProvider = parameterProvider };
                        criterias = CriteriaProvider<Element, Parameter>.GetAllDoubleCriteriaComparers();
                        break;
                    default:
                        valueProvider = new StringAsValueProviders(parameterProvider);
                        criterias = CriteriaProvider<Element, Parameter>.GetAllStringCriteriaComparers();
                        break;
                }
                filters.Add(new ElementFilterBy<Element, Parameter>
                {
                    Name = param.DisplayName,
                    Guid = param.FullGuid,
                    ValueProvider = valueProvider,
                    Criterias = criterias,
                });
            }
            return filters;
        }

        private class SMParameterProvider : IValueProvider<Element, Parameter>
        {
            private readonly SMParameter _param;

            public SMParameterProvider(SMParameter param)
            {
                _param = param;
            }

            public Parameter Provide(Element item)
            {
                bool shared = _param.Source == SMParameter.ParameterSource.InstanceShared || _param.Source == SMParameter.ParameterSource.TypeShared;
                return _param[item, true, shared, shared];
            }
        }
    }
}
