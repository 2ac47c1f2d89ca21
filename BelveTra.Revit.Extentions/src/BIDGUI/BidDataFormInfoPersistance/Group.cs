/*
 * A catalogue group. Name links fields to it, and mlCode localizes its caption.
 */
using Ac.Mui;


namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
	public class Group
	{
		public string Name;

		public string mlCode;
	}
}
