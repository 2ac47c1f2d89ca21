using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// Lets only model curves not yet picked as sort curves of the configuration be selected.
    /// </summary>
    public class SMModelCurvesFilter : ISelectionFilter
    {
        private readonly SMConfig _config;

        public SMModelCurvesFilter(SMConfig config)
        {
            _config = config;
        }

        public bool AllowElement(Element elem)
        {
            return elem is ModelCurve && _config.GetPickSortCurvesDataItem(elem) == null;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
