/*
 * Names one built-in category listed for a serialized parameter definition.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions
{
	public class Category
	{
		public BuiltInCategory Id;
	}
}
