/*
 * Two display modes; Grouping is value 0 and so the default.
 */
namespace BelveTra.BimCore.Enumerations
{
    public enum DisplayGroupType
    {
        Grouping,
        Column,
    }
}
