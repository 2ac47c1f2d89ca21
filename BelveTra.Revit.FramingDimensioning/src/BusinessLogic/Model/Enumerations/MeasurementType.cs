/*
 * Lists the orientations and kinds of a measurement: horizontal, vertical, three diagonal
 * variants, ExterLine and HeightLine.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations
{
    public enum MeasurementType
    {
        Horizontal,
        Vertical,
        Diagonal,
        DiagonalAcross,
        TotalDiagonal,
        ExterLine,
        HeightLine
    }
}
