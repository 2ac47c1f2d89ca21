/*
 * Extends LineBeamAndSegmentUID with a gap distance and an optional join item view model that
 * stands for the beam.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
	public class ElementToSplitInfo : LineBeamAndSegmentUID
	{
		public ItemInJoinVm CustomItemRepresentingBeam { get; set; }
		public double Gap { get; set; }

		/// <summary>
		/// The stud type defaults to INVALID and the item to null, so callers can pass only the
		/// segment data and the gap.
		/// </summary>
		public ElementToSplitInfo(Line segmentLine, string segmentUid, FamilyInstance segmentBeam, double gap, StudType typeOStud = StudType.INVALID, ItemInJoinVm item = null) : base(segmentLine, segmentUid, segmentBeam, typeOStud)
		{
			CustomItemRepresentingBeam = item;
			Gap = gap;
		}
	}
}
