/*
 * Holds one bounding plane of a stud span, together with the stud type that produced it and the
 * frame side it belongs to.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings
{
	public class StudBound
	{
		public Plane Plane;
		public Classes.Mark.StudType BoundStudType;
		public FrameSide Side;

		public StudBound(Plane plane, Classes.Mark.StudType boundStudType, FrameSide side)
		{
			Plane = plane;
			BoundStudType = boundStudType;
			Side = side;
		}


		public bool BoundIsFrameEnd()
		{
			return BoundStudType == StudType.WallEndStud;
		}

		/// <summary>
		/// Any stud type other than WallEndStud counts as an opening bound.
		/// </summary>
		public bool BoundIsOpening()
		{
			return !BoundIsFrameEnd();
		}
	}
}
