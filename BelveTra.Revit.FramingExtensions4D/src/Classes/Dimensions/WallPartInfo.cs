/*
 * Holds a Part together with a point, both exposed as read-write properties and set by the
 * constructor.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
	public class WallPartInfo
	{
		Part _wallPart;
		public Part WallPart { get => _wallPart; set => _wallPart = value; }
		XYZ _midllePoint;
		public XYZ MidllePoint { get => _midllePoint; set => _midllePoint = value; }
		public WallPartInfo(Part part, XYZ p)
		{
			_wallPart = part;
			MidllePoint = p;
		}
	}
}
