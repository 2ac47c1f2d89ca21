/*
 * Pairs a Revit XYZ point with an integer end index; both properties stay settable after
 * construction.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
	public class EndPoint
	{
		public int EndIndex { get; set; }
		public Autodesk.Revit.DB.XYZ Point { get; set; }

		public EndPoint(int endIndex, Autodesk.Revit.DB.XYZ point) { EndIndex = endIndex; Point = point; }
	}
}
