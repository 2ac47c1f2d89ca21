/*
 * Holds a curve and an offset, both freely settable and unchecked.
 */
namespace BelveTra.ElementUtils
{
	using Autodesk.Revit.DB;

	public class ConcreteCantilever
	{
		public ConcreteCantilever()
		{
		}

		public Curve Line { get; set; }

		public double Offset { get; set; }
	}
}
