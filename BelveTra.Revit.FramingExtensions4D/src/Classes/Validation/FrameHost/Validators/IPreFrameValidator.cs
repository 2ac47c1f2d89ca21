namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators
{
    /// <summary>
    /// One check of a framing host made before it is framed.
    /// </summary>
    public interface IPreFrameValidator
    {
        ValidationResult Validate();
    }
}
