namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// The tag of a grouping node in the element browser tree: the field grouped by and the value
    /// of the node, which become a row filter of the browser's table.
    /// </summary>
    public class BidBrowserTreeViewTag
    {
        public string FieldName;
        public object FieldValue;
        public string Caption;

        public BidBrowserTreeViewTag(string fieldName, object fieldValue, string caption = null)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            Caption = caption;
        }
    }
}
