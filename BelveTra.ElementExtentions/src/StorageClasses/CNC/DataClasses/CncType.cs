namespace BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses
{
	/// <summary>
	/// CNC type enum.
	/// </summary>
	public enum CncType
	{
		/// <summary>
		/// Data Cam Metroll.
		/// </summary>
		Metroll,

		/// <summary>
		/// CNC nesting.
		/// </summary>
		Howick,

		/// <summary>
		/// Simple log file.
		/// </summary>
		SimpleLog,

		/// <summary>
		/// Howick and Metroll.
		/// </summary>
		HowickMetroll,

		/// <summary>
		/// Howick, Metroll and Simple Log.
		/// </summary>
		HowickMetrollLog,

		/// <summary>
		/// Entries have no explicit values, so inserting a member renumbers every later one and
		/// breaks any stored integer.
		/// </summary>
		None,

		PinacleX5,

		/// <summary>
		/// Cut Saw.
		/// </summary>
		HundeggerSC1,

		/// <summary>
		/// Cut Saw for mass production based on BRIRINEX Engine.
		/// </summary>
		RandekCutSawSPL728,

		/// <summary>
		/// Hundegger Cut Saw format.
		/// </summary>
		BTLX,

		WUP,

		/// <summary>
		/// Fire machine tool.
		/// </summary>
		CDT4,

		/// <summary>
		/// BTL.
		/// </summary>
		BTL,

		BtlCltPanels,

		/// <summary>
		/// Adapted from Howick. Split into different files for each member type.
		/// </summary>
		MetCon,

		/// <summary>
		/// Scottish's software.
		/// </summary>
		ScotSim,

		/// <summary>
		/// New Universal Packer plate consumtion machine.
		/// </summary>
		WUPST,

		/// <summary>
		/// Simple text format with numeric codes for joining other then plates.
		/// </summary>
		HowickV2,

		/// <summary>
		/// Simple xml format for AMSXL206 and RoyalWoodworking machines.
		/// </summary>
		RoyalAMS_XL206,

		/// <summary>
		/// Glulam production plant.
		/// </summary>
		BririnexCltPanels,

		Pinnacle,

		EasyFrameEstiFrame,

		/// <summary>
		/// New machine types must go at the end to keep existing numbers stable.
		/// </summary>
		SpidaCncMachine,

		CMS_NIKKEN,

		Unknown
	}
}
