/*
 * Turns parameter descriptions into filter definitions for Revit elements, each pairing a way to
 * read the parameter with comparison criteria, an input checker and converters. Provide is a lazy
 * iterator: it yields an empty filter first, then one filter per parameter in name order, and none
 * of it runs until the result is enumerated. A fixed set of built-in parameters and all element-id
 * parameters other than ID_PARAM are compared as text. Yes/no parameters lose their checking and
 * conversion, and ID_PARAM input is checked as an integer.
 */
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueChecking.Implementations;
using BelveTra.Common.ValueChecking.Interfaces;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.BimCore.Filtering
{
	public class AvailableFiltersByParamInfoProvider : IValueProvider<IEnumerable<ParamInfo>, IEnumerable<IFilterBy<Element, Parameter, object>>>
	{
		private DocumentContainer _docH;
		private List<ICriteriaComparer<Element, Parameter, object>> _emptyCriterias = new List<ICriteriaComparer<Element, Parameter, object>>
		{
			new EmptyCriteriaComparer<Element, Parameter>()
		};
		/// <summary>
		/// This list object is assigned to every filter of the text-compared built-in parameters,
		/// so they all share the same instance.
		/// </summary>
		private List<ICriteriaComparer<Element, Parameter, object>> _stringCriterias = CriteriaProvider<Element, Parameter>.GetAllStringCriteriaComparers();
		private List<ICriteriaComparer<Element, Parameter, object>> _doubleCriterias = CriteriaProvider<Element, Parameter>.GetAllDoubleCriteriaComparers();
		private List<ICriteriaComparer<Element, Parameter, object>> _booleanCriterias = CriteriaProvider<Element, Parameter>.GetAllYesNoCriterias();

		public AvailableFiltersByParamInfoProvider(DocumentContainer docH)
		{
			_docH = docH;
		}

		public IEnumerable<IFilterBy<Element, Parameter, object>> Provide(IEnumerable<ParamInfo> parameters)
		{
			// Yielded even when parameters is null, so the sequence always has at least this
			// entry.
			yield return new EmptyFilterBy<Element, Parameter>();

			// These two instances are shared by every filter that gets the empty converter or
			// checker below.
			IValueConverter<object, object> emptyValueConverter = new EmptyValueConverter();
			IValueCheckForObject emptyCheck = new EmptyValueChecker();
			if (parameters != null)
			{
				// After the leading empty filter, filters come out in Name order.
				parameters = parameters.OrderBy(x => x.Name);
				foreach (var param in parameters)
				{
					ElementFilterBy<Element, Parameter> filter;
					switch (param.BiP)
					{
						// For these built-in parameters the value is read as a string through the
						// inner parameter provider and compared with the string criteria, whatever
						// their storage type, with empty checking and conversion.
						case (BuiltInParameter)(-1152364):
						case (BuiltInParameter)(-1152363):
						case (BuiltInParameter)(-1152362):
						case (BuiltInParameter)(-1017026):
						case (BuiltInParameter)(-1005163):
						case (BuiltInParameter)(-1001550):
						case (BuiltInParameter)(-1001503):
						case (BuiltInParameter)(-1001381):
						case (BuiltInParameter)(-1001119):
						case (BuiltInParameter)(-1001006):
							filter = new ElementFilterBy<Element, Parameter>()
							{
								Name = param.NameSource,
								Guid = param.Guid,
								Criterias = _stringCriterias,
								ValueProvider = new StringAsValueProviders(param.ParameterProvider.ParameterProvider),
								CriteriaValueChecker = emptyCheck,
								CriteriaValueConverterToApi = emptyValueConverter,
								CriteriaValueConverterFromApi = emptyValueConverter,
							};
							break;
						default:
							// Other parameters get criteria chosen from storage and spec type and
							// use the ParamInfo's own provider, checker and converters.
							filter = new ElementFilterBy<Element, Parameter>()
							{
								Name = param.NameSource,
								Guid = param.Guid,
								Criterias = GetAvailableCriterias(param),
								ValueProvider = param.ParameterProvider,
								CriteriaValueChecker = param.ValueChecker,
								CriteriaValueConverterToApi = param.ValueConverterToApi,
								CriteriaValueConverterFromApi = param.ValueConverterFromApi,
							};
							break;
					}
					if (filter != null)
					{
						// These overrides run after the switch in this order, so for a yes/no
						// parameter the checker and converters from either branch are replaced
						// with the empty ones.
						if (param.Type == SpecTypeId.Boolean.YesNo)
						{
							filter.CriteriaValueChecker = emptyCheck;
							filter.CriteriaValueConverterToApi = emptyValueConverter;
							filter.CriteriaValueConverterFromApi = emptyValueConverter;
						}
						// Element-id parameters are read as strings with empty checking and
						// conversion, overriding the branch above; ID_PARAM is excluded because
						// the next block handles it.
						if (param.ParamStorageType == StorageType.ElementId && param.BiP != BuiltInParameter.ID_PARAM)
						{
							filter.ValueProvider = new StringAsValueProviders(param.ParameterProvider.ParameterProvider);
							filter.CriteriaValueChecker = emptyCheck;
							filter.CriteriaValueConverterToApi = emptyValueConverter;
							filter.CriteriaValueConverterFromApi = emptyValueConverter;
						}
						if (param.BiP == BuiltInParameter.ID_PARAM)
						{
							// ID_PARAM keeps its value provider but validates typed criteria as
							// integers.
							filter.CriteriaValueChecker = new IntegerValueChecker();
							filter.CriteriaValueConverterToApi = emptyValueConverter;
							filter.CriteriaValueConverterFromApi = emptyValueConverter;
						}
						yield return filter;
					}
				}
			}
		}

		private List<ICriteriaComparer<Element, Parameter, object>> GetAvailableCriterias(ParamInfo param)
        {
			// ID_PARAM gets Integer-storage criteria instead of those for its own storage type,
			// matching the integer checker that Provide assigns.
			if (param.BiP == BuiltInParameter.ID_PARAM)
				return ElementFilterByFactory.GetCriterias(StorageType.Integer, param.Type);
			else
				return ElementFilterByFactory.GetCriterias(param.ParamStorageType, param.Type);
		}
	}
}
