/*
 * Extension methods that report the flip state of panels, family instances and walls; null or any
 * other element type reports false.
 */
namespace BelveTra.ElementUtils
{
	using Autodesk.Revit.DB;

	public static class FacingUtils
	{
		public static bool IsFacingFliped(this Element element)
		{
			if (element != null)
			{
				if (element is Panel)
				{
					var panel = element as Panel;
					return panel.FacingFlipped;
				}
				if (element is FamilyInstance)
				{
					var fi = element as FamilyInstance;
					return fi.FacingFlipped;
				}
				if (element is Wall)
				{
					// Walls have only the single Flipped flag, which is used as facing flip.
					var wall = element as Wall;
					return wall.Flipped;
				}
			}
			return false;
		}

		public static bool IsHandFliped(this Element element)
		{
			if (element != null)
			{
				if (element is Panel)
				{
					var panel = element as Panel;
					return panel.HandFlipped;
				}
				if (element is FamilyInstance)
				{
					var fi = element as FamilyInstance;
					return fi.HandFlipped;
				}
			}
			// Walls have no hand-flip case, so they report false here.
			return false;
		}
	}
}
