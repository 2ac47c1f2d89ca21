using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.AreaReport
{
    /// <summary>
    /// One host in the area report of the pre-frame validation: its gross area, its area without
    /// the openings, the openings' area and what share of the gross area the openings take.
    /// </summary>
    public class AreaReportLine
    {
        public Element Element { get; set; }
        public string ElementId { get; set; }
        public string ElementName { get; set; }
        public string HostFunction { get; set; }
        public double GrossArea { get; set; }
        public double AreaWithOpenings { get; set; }
        public double OpeningsArea { get; set; }
        public double Percentage { get; set; }

        public AreaReportLine()
        {
        }
    }
}
