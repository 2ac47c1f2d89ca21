/*
 * Builds the stud beams of a wall frame. A calculator supplies a left and a right vertical segment
 * group, which are stored on the frame and then processed left first, then right. For each segment
 * with a profile curve, every custom join item gets a line: the segment's center line shifted by
 * the item's translations and fitted to the profile. Each item then adds either a created beam or
 * an empty framing beam to the segment's beam manager.
 */
using Ac.Gui.Forms;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using Autodesk.Revit.DB;
using Ac.ProgressBar;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs {
	/// <summary>
	/// Generates vertical studs for the left and right stud groups 
	/// calculated by <see cref="StudsCalculatorFactory"/>
	/// </summary>
	public class StudsCreatorCustom : StudCreatorUpdaterBase, IStudsCreator {
		#region CONSTRUCTOR
		public StudsCreatorCustom(WallFramingManager frameManager, FrameBoxes frameBoxes) : base(frameManager, frameBoxes) { }
		#endregion

		#region Create Stud beams
		/// <summary>
		/// Returns true if the user cancelled the progress after either group and false once both
		/// groups are done; the groups are put on the frame before any beams are created.
		/// </summary>
		public bool CreateStuds() {
			StudsCalculatorFactory.Create(_frameManager).GetLeftRightStudGroups(out VerticalFrameSegmentGroup leftStudGroup, out VerticalFrameSegmentGroup rightStudGroup);

			_frameManager.Frame.VerticalSegmentGroups = new() { leftStudGroup, rightStudGroup };

			CreateWallVerticalBeamsCheckOpening(ref leftStudGroup);

			if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }


			CreateWallVerticalBeamsCheckOpening(ref rightStudGroup);

			if (Progress.IsShown && Progress.WasTerminatedByUser) { return true; }


			return false;
		}
		#region private void CreateWallVerticalBeamsCheckOpening(ref VerticalFrameSegmentGroup studGroup) {...}
		private void CreateWallVerticalBeamsCheckOpening(ref VerticalFrameSegmentGroup studGroup) {
			CreateWallVerticalBeamsCheckOpeningCustomBlock(ref studGroup);
		}
		private void CreateWallVerticalBeamsCheckOpeningCustomBlock(ref VerticalFrameSegmentGroup segmentGroup) {
			try {
				if (segmentGroup?.Segments != null && segmentGroup.Segments.Count > 0) {
					foreach (VerticalFrameSegment segment in segmentGroup.Segments) {
						// An exception inside one segment ends the work on that segment but not on
						// the others; the outer try covers the rest.
						try {
						// Segments without a profile curve get no beams, no empty entries and no
						// build-in-place parameter.
						if (segment?.ProfileCurve == null) { continue; }


						var customJoinsToPlace = GetItemsToPlace(_doc);


						if (segment.ProfileCurve.FramingBeamsMngr.FramingBeams == null) {
							segment.ProfileCurve.FramingBeamsMngr.FramingBeams = new();
						}


						var originalLineFromZeroXAxis = GetSegmentCenterLine(segment);


						foreach (var cji in customJoinsToPlace) {
							var lineTranslatedFromZeroXAxis = originalLineFromZeroXAxis.CreateTransformed(Transform.CreateTranslation(cji.TranslationFromZeroXAxis)) as Line;
							var insertLine = GetInsertLine(segment, lineTranslatedFromZeroXAxis, out var startProfileSegment, out var endProfileSegment);

							// If no insert line can be found for this item, an empty framing beam
							// is still added for it.
							if (insertLine == null) {
								segment.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(_doc);
								continue;
							}

							insertLine = insertLine.CreateTransformed(Transform.CreateTranslation(cji.TranslationFromXAxisToYAxis)) as Line;
							// After the Y shift, the line is recalculated against the start and
							// end profile segments found above.
							insertLine = ReCalculateYTranslatedLine(insertLine, cji.TranslationFromXAxisToYAxis, startProfileSegment, endProfileSegment);

							// IsAllowedToPlace may change the line through ref; both checks must
							// pass, otherwise an empty entry is added.
							if (IsAllowedToPlace(ref insertLine, cji.Symbol.Symbol) && IsCutLengthValid(segment, insertLine)) {
								var fam = CreateBeam(cji, insertLine);
								// A null result from CreateBeam adds nothing, not even an empty
								// entry.
								if (fam != null) {
									segment.ProfileCurve.FramingBeamsMngr.AddFramingBeam(new(fam, ""));
									UpdateParameters(fam, cji, segment,
												startProfileSegment, endProfileSegment, null, true);
								}
							}
							else {
								segment.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(_doc);
							}
						}
						// Set once per segment, after all join items are handled.
						CustomJoinUpdaterUtils.SetBuildInPlaceParameter(segment, _doc, _frameManager.Frame.GetStudBlock());
						} catch { }
					}
				}
			} catch { }
		}
		#endregion
		#endregion
	}
}
