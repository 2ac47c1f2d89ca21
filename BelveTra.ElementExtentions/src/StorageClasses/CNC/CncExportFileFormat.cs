namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
	/// <summary>
	/// File format enumerator.
	/// </summary>
	public enum CncExportFileFormat
	{
		/// <summary>
		/// Default.
		/// </summary>
		Default,

		/// <summary>
		/// Two .txt files. One for the plates and one for the other joints.
		/// </summary>
		TwoTxtFiles,

		/// <summary>
		/// Two .csv files. One for the plates and one for the other joints.
		/// </summary>
		TwoCSVFiles,

		/// <summary>
		/// One .csv file for all joints.
		/// </summary>
		OneCSVFile,

		/// <summary>
		/// One .txt file for all joints.
		/// </summary>
		OneTxtFile,

		/// <summary>
		/// One .xml file for all joints.
		/// </summary>
		OneXMLFile,
		/// <summary>
		/// The trailing comma is allowed; values are implicit, so new formats belong at the end.
		/// </summary>
		PrtFile,

		/// <summary>
		/// One line per part.
		/// </summary>
		OnePartPerLine,
	}
}
