/*
 * Lists the CNC tool operations that a member can carry, with NONE among them.
 */
namespace BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses
{
	public enum CncCommand
	{
		Dimple,
		Swage,
		End_Truss,
		Lip_Cut,
		Notch,
		Straight_Cut,
		Kerf,
		VCut,
		AngleCut,
		Punch,
		NONE,
		SCREW
	}
}
