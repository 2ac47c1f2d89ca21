/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace BelveTra.Utilities.Regression
{
    public class ReggresionType
    {
        public ReggresionType()
        {
        }
    }
}
