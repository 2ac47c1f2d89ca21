using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Pairs two curves with the end points at which they meet, if they meet.
    /// </summary>
    public class CurveConnectionData
    {
        /// <summary>
        /// Первая кривая
        /// </summary>
        public Curve FirstCurve { get; set; } = null;

        /// <summary>
        /// Вторая кривая
        /// </summary>
        public Curve SecondCurve { get; set; } = null;

        /// <summary>
        /// Есть ли пересечение данных кривых
        /// </summary>
        public bool IsConnected { get; set; } = false;

        /// <summary>
        /// Индексы конечных точек, в которых пересекаются кривые
        /// </summary>
        public CurveConnectionInfo ConnectionInfo { get; set; } = null;

        /// <summary>
        /// Данные о соединении кривых
        /// </summary>
        /// <param name="firstCurve">Первая кривая</param>
        /// <param name="secondCurve">Вторая кривая</param>
        public CurveConnectionData(Curve firstCurve, Curve secondCurve)
        {
            this.FirstCurve = firstCurve;
            this.SecondCurve = secondCurve;
        }

        /// <summary>
        /// Получение векторов от точки пересечения
        /// </summary>
        /// <param name="firstCurveVector">Вектор первой кривой</param>
        /// <param name="secondCurveVector">Вектор второй кривой</param>
        public void GetVectorsFromConnectionPoint(out XYZ firstCurveVector, out XYZ secondCurveVector)
        {
            // Both vectors stay null unless a connection was recorded, or if the calculation
            // throws.
            firstCurveVector = null;
            secondCurveVector = null;

            try
            {
                if (IsConnected && ConnectionInfo != null)
                {
                    // Each vector is taken from the end point recorded for that curve at the
                    // joint.
                    firstCurveVector = VectorUtils.GetVectorOfCurveFromEndPoint(FirstCurve, ConnectionInfo.FirstCurveEndPointInConnection);
                    secondCurveVector = VectorUtils.GetVectorOfCurveFromEndPoint(SecondCurve, ConnectionInfo.SecondCurveEndPointInConnection);
                }
            }
            catch
            {
                // This is OK
            }
        }
    }
}
