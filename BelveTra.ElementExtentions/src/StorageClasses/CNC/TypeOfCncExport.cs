namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
	/// <summary>
	/// Export type enumerator.
	/// </summary>
	public enum TypeOfCncExport
	{
		/// <summary>
		/// File.
		/// </summary>
		File,

		/// <summary>
		/// Text in Comments parameter of element.
		/// </summary>
		CommentsParameter,

		/// <summary>
		/// Calculation of screw information in Screw parameter of element.
		/// </summary>
		CalculateScrews
	}
}
