/*
 * Two-state outcome enums, one for reading and one for validation.
 */
namespace BelveTra.Utilities.XMLUtils
{
    public enum ReadResult
    {
        Success,
        Failed,
    }

    public enum ValidationResult
    {
        Success,
        Failed,
    }
}
