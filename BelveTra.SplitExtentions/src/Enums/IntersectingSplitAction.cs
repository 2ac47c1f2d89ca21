/*
 * Two responses to an intersecting split. MoveAndCreate is the zero default.
 */
namespace BelveTra.SplitExtentions.Enums
{
    public enum IntersectingSplitAction
    {
        MoveAndCreate,
        DoNothing
    }
}
