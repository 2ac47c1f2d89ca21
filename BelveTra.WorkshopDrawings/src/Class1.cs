/*
 * Declares an empty public class that has no members or behavior.
 */
namespace BelveTra.WorkshopDrawings
{
    public class Class1
    {
    }
}
