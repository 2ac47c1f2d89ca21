/*
 * Builds parameter filters that match elements whose built-in parameter equals a given yes/no
 * value or element id.
 */
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
	public static class ParameterFilterUtils
	{
		public static ElementParameterFilter CreateEqualsFilter(BuiltInParameter bic, bool value)
		{
			// The bool is stored as 1 or 0, the integer form Revit uses for yes/no parameters.
			FilterRule rule0118 = ParameterFilterRuleFactory.CreateEqualsRule(
				new ElementId(bic), GetIntFromBool(value));

			ElementParameterFilter filter0118 =
						new ElementParameterFilter(rule0118);

			return filter0118;
		}

		public static ElementParameterFilter CreateEqualsFilter(BuiltInParameter bic, ElementId value)
		{
			FilterRule rule0118 = ParameterFilterRuleFactory.CreateEqualsRule(
				new ElementId(bic), value);

			ElementParameterFilter filter0118 =
						new ElementParameterFilter(rule0118);

			return filter0118;
		}

		/// <summary>
		/// Maps true to 1 and false to 0.
		/// </summary>
		private static int GetIntFromBool(bool value)
		{
			if (value)
				return 1;

			return 0;
		}
	}
}
