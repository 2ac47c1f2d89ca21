namespace BelveTra.Revit.Extentions
{
    /// <summary>
    /// Where a field stands within one group of the element browser: the group it appears in and
    /// its place there.
    /// </summary>
    public class FieldOrderParameter
    {
        public string fieldGroupAppearance;
        public int orderIndexInGroup;
    }
}
