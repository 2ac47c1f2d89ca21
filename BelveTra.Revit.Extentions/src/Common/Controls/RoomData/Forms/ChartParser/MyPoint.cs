namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.Forms.ChartParser
{
    /// <summary>
    /// A point of a chart: its X and Y value.
    /// </summary>
    public class MyPoint
    {
        public double X;
        public double Y;
    }
}
