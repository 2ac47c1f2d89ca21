/*
 * Declares an empty public class that has no members, fields or behavior.
 */
namespace BelveTra.Revit.Extentions.Common.Controls.AssignSpaceToZone
{
    public class AssignSpace
    {
    }
}
