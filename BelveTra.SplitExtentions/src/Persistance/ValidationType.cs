/*
 * Two comparison modes, LessOrEqual and Less. LessOrEqual is the zero default.
 */
namespace BelveTra.SplitExtentions.Persistance
{
    public enum ValidationType
    {
        LessOrEqual,
        Less
    }
}
