/*
 * Holds identifying data for one child element: id, mark, type, family and category.
 */
namespace BelveTra.ElementExtentions.StorageClasses
{
    public class Child
    {
        public int ChildID;
        public string ChildMark;
        public string ChildType;
        public string ChildFamily;
        public string ChildCategory;
    }
}
