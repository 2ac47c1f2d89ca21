/*
 * Contract for exporting CNC members in a given CncType, SimpleLog by default. filePath is passed
 * by ref, so an implementation can hand back a changed path.
 */
namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
	using System.Collections.Generic;
	
	using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;

	/// <summary>
	/// Interface for CNC export classes.
	/// </summary>
	public interface ICncExporter
	{
		void ExportData<T>(
			List<T> trussMembers,
			ref string filePath,
			string exportFolderName,
			CncType cncType = CncType.SimpleLog) where T : CNCElement;
	}
}
