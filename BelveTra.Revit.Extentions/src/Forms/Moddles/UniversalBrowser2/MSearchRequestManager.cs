/*
 * Carries one search's chosen type, condition and text between the search control, MSearchManager
 * and the result callback.
 */
namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{
    public class MSearchRequestManager
    {
        public string SearchText { get; set; }
        public string SearchType { get; set; }
        public string SearchCondition { get; set; }
        public string SearchTextAnd { get; set; }
        public string SearchTypeAnd { get; set; }
        public string SearchConditionAnd { get; set; }
    }
}
