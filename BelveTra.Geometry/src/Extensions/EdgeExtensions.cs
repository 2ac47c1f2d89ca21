/*
 * Extension methods on Revit edges that pass point and curve conversion to EdgeUtils, plus an
 * equality check that compares the edges' curves within a tolerance.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Geometry.Extensions
{
	public static class EdgeExtensions
	{
		public static List<XYZ> GetPoints(this IEnumerable<Edge> edges)
		{
			return EdgeUtils.GetPoints(edges);
		}

		public static List<Curve> AsCurves(this IEnumerable<Edge> edges)
		{
			return EdgeUtils.ConvertToCurveList(edges);
		}

		/// <summary>
		/// Needs its own overload because EdgeArray is not an IEnumerable&lt;Edge&gt;, so the
		/// method above cannot take it.
		/// </summary>
		public static List<Curve> AsCurves(this EdgeArray edges)
		{
			return EdgeUtils.ConvertToCurveList(edges);
		}

		/// <summary>
		/// Compares curves in either direction within 0.0001; false for null edges or API failure.
		/// </summary>
		public static bool AreEqual(this Edge edge, Edge other)
		{
			try
			{
				if (edge != null && other != null)
				{
					return edge.AsCurve()
						.AreEqual(
							other.AsCurve(),
							true,
							0.0001);
				}
			}
			catch
			{
				/* ignore */
			}

			return false;
		}
	}
}
