/*
 * Pairs a line with a Proceeded flag, initially false, used to skip it in neighbour searches.
 */
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
	public class ProceedLinesDataItem
	{
		public Autodesk.Revit.DB.Line Line;
		public bool Proceeded;

		public ProceedLinesDataItem(Autodesk.Revit.DB.Line Line)
		{
			this.Line = Line;
			Proceeded = false;
		}
	}
}
