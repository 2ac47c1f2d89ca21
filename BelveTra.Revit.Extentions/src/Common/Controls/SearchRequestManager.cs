/*
 * Holds one search's text, type and condition, plus an optional And criterion. The search controls
 * fill it, and it is passed to SearchManager and the callback.
 */
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public class SearchRequestManager
    {
        public string SearchText { get; set; }
        public string SearchType { get; set; }
        public string SearchCondition { get; set; }

        public string SearchTextAnd { get; set; }
        public string SearchTypeAnd { get; set; }
        public string SearchConditionAnd { get; set; }
    }
}
