namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
    /// <summary>
    /// The editor a rule parameter configuration field is shown with.
    /// </summary>
    public enum RuleParameterConfigurationFieldType
    {
        Text,
        Boolean,
        ComboBox,
        ComboBoxCell,
    }
}
