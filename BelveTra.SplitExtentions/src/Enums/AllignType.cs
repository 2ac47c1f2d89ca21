/*
 * Three alignment modes. OneByOne is declared first, so it is the zero default.
 */
namespace BelveTra.SplitExtentions.Enums
{
    public enum AllignType
    {
        OneByOne,
        ByOne,
        ByTwo
    }
}
