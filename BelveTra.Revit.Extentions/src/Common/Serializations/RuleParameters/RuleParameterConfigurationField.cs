/*
 * Describes one configured field: name, caption, visibility, serialization flag and field type.
 */
namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
	public class RuleParameterConfigurationField
	{
		public string Name, Caption;
		public bool Hidden;
		public bool Serialize;
		public RuleParameterConfigurationFieldType FieldType;
	}
}
