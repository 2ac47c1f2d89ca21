/*
 * Declares an empty generic model class with no members.
 */
namespace BelveTra.Revit.InsertExtensions.Common.Models
{
    public class ItemWithTransform<T>
    {
    }
}
