/*
 * Four creation scopes, declared on one line. None is the zero default.
 */
namespace BelveTra.SplitExtentions.Enums
{
    public enum CreateForType
    {
        None, One, OneSide, All
    }
}
