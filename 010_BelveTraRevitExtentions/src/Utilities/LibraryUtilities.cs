using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Utilities
{
	/// <summary>
	/// The installed library holds one folder per unit system: "Metric" and "Imperial".
	/// </summary>
	public static class LibraryUtilities
	{
		public static string GetLibraryName(DisplayUnit displayUnit)
		{
			return displayUnit == DisplayUnit.IMPERIAL ? "Imperial" : "Metric";
		}
	}
}
