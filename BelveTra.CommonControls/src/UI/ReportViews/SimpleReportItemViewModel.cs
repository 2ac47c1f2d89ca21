using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.ReportViews
{
    /// <summary>
    /// One processed item (row) of the report; no caller reads or fills a row yet.
    /// </summary>
    public class SimpleReportItemViewModel : BindableBase
    {
    }
}
