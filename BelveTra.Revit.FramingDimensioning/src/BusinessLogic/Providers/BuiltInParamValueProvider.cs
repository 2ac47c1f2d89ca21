/*
 * Reads one built-in parameter, fixed at construction, from the element behind a face measure and
 * returns its string value; a parameter the element lacks yields an empty string instead of null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
	public class BuiltInParamValueProvider : IValueAsObjectProvider<ElementWithFaceMeasure>
	{
		private BuiltInParameter _parameter;

		public BuiltInParamValueProvider(BuiltInParameter parameter)
		{
			_parameter = parameter;
		}

		public object Provide(ElementWithFaceMeasure item)
		{
			var parameter = ParameterUtilsAc.GetParameter(item.Element.Instance, _parameter);
			if (parameter == null)
			{
				return string.Empty;
			}

			return parameter.AsString();
		}
	}
}
