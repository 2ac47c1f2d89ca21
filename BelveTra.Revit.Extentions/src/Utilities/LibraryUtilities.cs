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

		/// <summary>
		/// The unit system's folder of the installed library. With onlyIfExists, a library
		/// without that folder is returned itself.
		/// </summary>
		public static string GetLibraryLocation(DisplayUnit displayUnit, string installedLibraryLocation, bool onlyIfExists)
		{
			string location = System.IO.Path.Combine(installedLibraryLocation ?? string.Empty, GetLibraryName(displayUnit));
			return !onlyIfExists || System.IO.Directory.Exists(location) ? location : installedLibraryLocation;
		}
	}
}
