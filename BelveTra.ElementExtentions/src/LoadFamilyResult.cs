namespace BelveTra.ElementExtentions
{
	/// <summary>
	/// Result of family loading.
	/// </summary>
	public enum LoadFamilyResult
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown,

		/// <summary>
		/// Already exists or Revit failed.
		/// </summary>
		AlreadyExistsOrRevitFailed,

		/// <summary>
		/// File is not found.
		/// </summary>
		FileNotFound,

		/// <summary>
		/// Library is not found.
		/// </summary>
		LibraryNotFound,

		/// <summary>
		/// Done.
		/// </summary>
		Loaded,

		/// <summary>
		/// Error - Invalid
		/// </summary>
		ErrorInvalidOperationException,

		/// <summary>
		/// Family already exists.
		/// </summary>
		AlreadyExists,

		/// <summary>
		/// Not loaded because a parameter was not found.
		/// </summary>
		ParameterNotFoundNotLoaded,

		/// <summary>
		/// Not loaded.
		/// </summary>
		Failed
	}
}
