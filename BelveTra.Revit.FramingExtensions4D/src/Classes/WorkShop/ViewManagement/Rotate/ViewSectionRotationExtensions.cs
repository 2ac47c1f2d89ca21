/*
 * Classifies section rotation values as quarter turns, half turns, counter-clockwise variants or
 * any rotation at all, so callers pick angle and sign without listing enum members.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate
{
	public static class ViewSectionRotationExtensions
	{
		public static bool IsSomeTypeOf90DegreeRotation(this ViewSectionRotation enu)
		{


			return (enu == ViewSectionRotation.Rotate90 || enu == ViewSectionRotation.Rotate90CounterClockwise);

		}

		public static bool IsSomeTypeOf180DegreeRotation(this ViewSectionRotation enu)
		{

			return (enu == ViewSectionRotation.Rotate180 || enu == ViewSectionRotation.Rotate180CounterClockwise);
		}

		public static bool IsSomeTypeOfCounterClockwiseRotation(this ViewSectionRotation enu)
		{
			return (enu == ViewSectionRotation.Rotate90CounterClockwise || enu == ViewSectionRotation.Rotate180CounterClockwise);
		}

		public static bool IsSomeKindOfRotation(this ViewSectionRotation enu)
		{
			return enu != ViewSectionRotation.NoRotate;
		}

		public static ViewSectionRotation MigrateMinusRotate180IfNeeded(this ViewSectionRotation enu)
		{
			// A half turn gives the same result in either sense, so the counter-clockwise 180
			// value is folded into Rotate180; all other values pass through.
			if(enu == ViewSectionRotation.Rotate180CounterClockwise)
			{
				return ViewSectionRotation.Rotate180;
			}
			return enu;
		}


	}
}
