/*
 * Pairs two bounds into one span and tests points against the region between their planes.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings
{
	public  class StudBounds
	{
		public StudBound Bound1;
		public StudBound Bound2;

		public StudBounds(StudBound plane1, StudBound plane2)
		{
			Bound1 = plane1;
			Bound2 = plane2;
		}

		/// <summary>
		/// The on-plane flag is passed straight to TwoBoundingPlanes, and a new instance is built
		/// on every call.
		/// </summary>
		public bool IsPointBetweenBounds(XYZ point, bool pointOnBoundPlaneShouldBeConsideredAsInsideBounds = true)
		{
			return new TwoBoundingPlanes(Bound1.Plane, Bound2.Plane).IsPointBetweenBounds(point, pointOnBoundPlaneShouldBeConsideredAsInsideBounds);
		}
	}
}
