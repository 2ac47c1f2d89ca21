namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation
{
    /// <summary>
    /// Checks a name for a new assembly (type); an invalid name asks the user whether to skip the
    /// host or cancel the whole operation.
    /// </summary>
    public interface IAssemblyNameValidator
    {
        ValidationResult Validate(string name);
    }
}
