/*
 * Describes one catalogue group by its Name and mlCode.
 */
namespace BelveTra.Revit.Extentions.Common.Controls.DataSerializations
{
    public class Group
    {
        public string Name;
        public string mlCode;
    }
}
