/*
 * Finds which end points of two curves touch and records the pair of end indices in a
 * CurveConnectionData. Both overloads compare all four end-point pairings. The first uses
 * XYZ.IsAlmostEqualTo and the second uses a caller-given tolerance through PointUtils.
 * CurveConnectionData.GetVectorsFromConnectionPoint reads the result and returns vectors only when
 * IsConnected and ConnectionInfo are both set.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using Line = Autodesk.Revit.DB.Line;

namespace BelveTra.Geometry
{
	public static class CurveConnectionUtils
	{
		/// <summary>
		/// Получение данных о соединении двух кривых
		/// </summary>
		/// <param name="firstCurve"></param>
		/// <param name="secondCurve"></param>
		/// <returns>Данные о соединении кривых</returns>
		public static CurveConnectionData GetCurvesConnectionData(this Curve firstCurve, Curve secondCurve)
		{
			// Made before any check, so a null curve still gets an object back, with IsConnected
			// false and ConnectionInfo null. An exception in the checks returns whatever was
			// recorded before it.
			CurveConnectionData curveConnection = new CurveConnectionData(firstCurve, secondCurve);

			try
			{

				if(firstCurve != null && secondCurve != null)
				{
					XYZ fc0 = CurveUtils.GetEndPoint(firstCurve, 0);
					XYZ fc1 = CurveUtils.GetEndPoint(firstCurve, 1);

					XYZ sc0 = CurveUtils.GetEndPoint(secondCurve, 0);
					XYZ sc1 = CurveUtils.GetEndPoint(secondCurve, 1);

					// The four checks are independent, so when several pairs match, the last one
					// wins, in the order (0,0), (0,1), (1,0), (1,1). Example: arc A→B and arc B→A
					// match at fc0-sc1 and fc1-sc0, and the result is (1,0).
					if(fc0.IsAlmostEqualTo(sc0))
					{
						curveConnection.IsConnected = true;
						curveConnection.ConnectionInfo = new CurveConnectionInfo(0, 0);
					}

					if(fc0.IsAlmostEqualTo(sc1))
					{
						curveConnection.IsConnected = true;
						curveConnection.ConnectionInfo = new CurveConnectionInfo(0, 1);
					}

					if(fc1.IsAlmostEqualTo(sc0))
					{
						curveConnection.IsConnected = true;
						curveConnection.ConnectionInfo = new CurveConnectionInfo(1, 0);
					}

					if(fc1.IsAlmostEqualTo(sc1))
					{
						curveConnection.IsConnected = true;
						curveConnection.ConnectionInfo = new CurveConnectionInfo(1, 1);
					}
				}
			}
			catch
			{
			}

			return curveConnection;
		}

        /// <summary>
        /// Получение данных о соединении двух кривых
        /// </summary>
        /// <param name="tolerance">
        /// Тolerance сравнения точек (для случаев когда точки отличаются на небольшую дробь типа 1E-10 или 1E-11)
        /// </param>
        /// <returns>Данные о соединении кривых</returns>
        public static CurveConnectionData GetCurvesConnectionData(this Curve firstCurve, Curve secondCurve, double tolerance)
        {
	        CurveConnectionData curveConnection = new CurveConnectionData(firstCurve, secondCurve);

	        try
	        {

                if (firstCurve != null && secondCurve != null)
		        {
			        XYZ fc0 = CurveUtils.GetEndPoint(firstCurve, 0);
			        XYZ fc1 = CurveUtils.GetEndPoint(firstCurve, 1);

			        XYZ sc0 = CurveUtils.GetEndPoint(secondCurve, 0);
			        XYZ sc1 = CurveUtils.GetEndPoint(secondCurve, 1);

			        // Same order and last-match-wins rule as the overload without a tolerance;
			        // only the point test differs.
			        if (PointUtils.IsTwoPointsEqualByDoubleComparison(fc0, sc0, tolerance))
			        {
				        curveConnection.IsConnected = true;
				        curveConnection.ConnectionInfo = new CurveConnectionInfo(0, 0);
			        }

			        if (PointUtils.IsTwoPointsEqualByDoubleComparison(fc0, sc1, tolerance))
			        {
				        curveConnection.IsConnected = true;
				        curveConnection.ConnectionInfo = new CurveConnectionInfo(0, 1);
			        }

			        if (PointUtils.IsTwoPointsEqualByDoubleComparison(fc1, sc0, tolerance))
			        {
				        curveConnection.IsConnected = true;
				        curveConnection.ConnectionInfo = new CurveConnectionInfo(1, 0);
			        }

			        if (PointUtils.IsTwoPointsEqualByDoubleComparison(fc1, sc1, tolerance))
			        {
				        curveConnection.IsConnected = true;
				        curveConnection.ConnectionInfo = new CurveConnectionInfo(1, 1);
			        }
		        }
	        }
	        catch
	        {
	        }

	        return curveConnection;
        }
    }
}
