namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation
{
    /// <summary>
    /// Outcome of an assembly name validation.
    /// </summary>
    public enum ValidationResult
    {
        Valid,
        InvalidSkipAndContinueOperation,
        InvalidAndCancelOperation
    }
}
