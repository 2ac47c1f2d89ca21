namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    /// <summary>
    /// Compass points, clockwise from north in steps of 22.5 degrees; the numbers are the steps
    /// OrientationServices counts (1 = N, 16 = NNW).
    /// </summary>
    public enum Orientation
    {
        INVALID = 0,
        N, NNE, NE, ENE, E, ESE, SE, SSE, S, SSW, SW, WSW, W, WNW, NW, NNW
    }
}
