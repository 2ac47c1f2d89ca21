namespace BelveTra.Geometry
{
    /// <summary>
    /// Holds end point indexes, 0 or 1, as passed to CurveUtils.GetEndPoint.
    /// </summary>
    public class CurveConnectionInfo
    {
        /// <summary>
        /// Индекс конечной точки, в котором первая кривая соединяется со второй кривой
        /// </summary>
        public int FirstCurveEndPointInConnection { get; set; }

        /// <summary>
        /// Индекс конечной точки, в котором вторая кривая соединяется с первой кривой
        /// </summary>
        public int SecondCurveEndPointInConnection { get; set; }

        /// <summary>
        /// Индексы конечных точек, в которых пересекаются кривые
        /// </summary>
        /// <param name="firstCurveEndPointInConnection">Индекс конечной точки, в котором первая кривая соединяется со второй кривой</param>
        /// <param name="secondCurveEndPointInConnection">Индекс конечной точки, в котором вторая кривая соединяется с первой кривой</param>
        public CurveConnectionInfo(int firstCurveEndPointInConnection, int secondCurveEndPointInConnection)
        {
            // Each index belongs to its own curve, so the order of the two arguments matters.
            this.FirstCurveEndPointInConnection = firstCurveEndPointInConnection;
            this.SecondCurveEndPointInConnection = secondCurveEndPointInConnection;
        }
    }
}
