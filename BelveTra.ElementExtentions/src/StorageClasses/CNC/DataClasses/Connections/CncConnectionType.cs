namespace BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses.Connections
{
	/// <summary>
	/// Connection type enumerator.
	/// </summary>
	public enum CncConnectionType
	{
		/// <summary>
		/// INVALID is the default, 0, and is returned when no classification applies.
		/// </summary>
		INVALID,

		/// <summary>
		/// Plate of the beams end intersects stud of the middle.<br />
		/// There is no notch.
		/// </summary>
		SBE_PEL,

		/// <summary>
		/// Plate of the beams end intersects stud of the middle.<br />
		/// Notches.
		/// </summary>
		SBE_PEN,

		/// <summary>
		/// Split beam of the end intersects stud of the middle.<br />
		/// There is no notch.
		/// </summary>
		STE_PEL,

		/// <summary>
		/// Split beam of the end intersects stud of the middle.<br />
		/// Notches.
		/// </summary>
		STE_PEN,

		/// <summary>
		/// Plate of the beams end intersects stud of the middle.<br />
		/// Plate is long.<br />
		/// There is no notch.
		/// </summary>
		SBE_PML,

		/// <summary>
		/// Plate of the beams end intersects stud of the middle.<br />
		/// Plate is long.<br />
		/// Notches.
		/// </summary>
		SBE_PMN,

		/// <summary>
		/// Split beam of the end intersects stud of the middle.<br />
		/// Plate is long.<br />
		/// There is no notch.
		/// </summary>
		STE_PML,

		/// <summary>
		/// Split beam of the end intersects stud of the middle.<br />
		/// Plate is long.<br />
		/// Notches.
		/// </summary>
		STE_PMN,

		/// <summary>
		/// Plate cuts a stud of the middle lengthwise.<br />
		/// There is no notch.
		/// </summary>
		SM_PSEL,

		/// <summary>
		/// Plate cuts a stud of the middle lengthwise.<br />
		/// Notches.
		/// </summary>
		SM_PSEN,

		/// <summary>
		/// Plate end splits a stud of the middle.<br />
		/// There is no notch by default.
		/// </summary>
		SM_PEEL,

		/// <summary>
		/// Plate end splits a stud of the middle.<br />
		/// Notches.
		/// </summary>
		SM_PEEN,

		/// <summary>
		/// Stud is split of the end.<br />
		/// To setup a plate this end the distance equals to split of stud minus full thickness of the connected stud.
		/// </summary>
		SM_SSEL,

		/// <summary>
		/// Stud is split of the end.<br />
		/// To setup a plate this end the distance equals to split of stud minus full thickness of the connected stud.<br />
		/// The notch is cut at the end of plate where the connected stud is.
		/// </summary>
		SM_SSEN,

		/// <summary>
		/// Stud is split of the end.<br />
		/// To setup plate this end the distance equals to split of stud.
		/// </summary>
		SM_SEEL,

		/// <summary>
		/// Stud is split of the end.<br />
		/// To setup plate this end the distance equals to split of stud.<br />
		/// The notch is cut at the end of the plate where the connected stud is.
		/// </summary>
		SM_SEEN,

		/// <summary>
		/// Plate cuts a stud of the middle lengthwise.<br />
		/// Plate is long.<br />
		/// There is no notch.
		/// </summary>
		SM_PML,

		/// <summary>
		/// Plate cuts a stud of the middle lengthwise.<br />
		/// Plate is long.<br />
		/// Notches.
		/// </summary>
		SM_PMN,

		/// <summary>
		/// Plate cuts a stud of the middle lengthwise and end of the plate is inside of the stud.<br />
		/// Plate is long.<br />
		/// There is no notch.
		/// </summary>
		SM_SML,

		/// <summary>
		/// Plate cuts a stud of the middle lengthwise and end of the plate is inside of the stud.<br />
		/// Plate is long.<br />
		/// Notches.
		/// </summary>
		SM_SMN,

		/// <summary>
		/// Log crossings from GetConnectionTypeForLogs: H means near an end of the main log, F
		/// means a full crossing. T or B tells whether the main log lies below or above the
		/// connected one.
		/// </summary>
		LOG_HCT,
		LOG_HCB,

		LOG_FCT,
		LOG_FCB,

		/// <summary>
		/// End-to-end on one line, returned only when the caller opts in: two studs, or members
		/// whose first one is not a stud.
		/// </summary>
		EESS,
		EEPP,

		/// <summary>
		/// Two plates meeting end to end at an angle.
		/// </summary>
		PE_PE,

		/// <summary>
		/// Connection Top Start
		/// </summary>
		LOG_CTS,

		/// <summary>
		/// Connection Top End
		/// </summary>
		LOG_CTE
	}
}
