/*
 * Collects the nogging gaps of one row into runs of consecutive valid gaps and merges each run
 * into longer noggings that span several bays. Calls are expected in this order: GetCurrent, then
 * GetNext, then AddNogging for a valid gap or CurrentAndNextFormsInvalidSegment for an invalid
 * one, and OnOneRowOfIntersectionsProcessed last. GetNext or AddNogging before any GetCurrent hits
 * a null current segment. An invalid gap closes the open run. At the end, each run keeps only the
 * gaps that pass the base bay check, is split where the numbering jumps, and each piece becomes
 * one nogging.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays
{
	/// <summary>
	/// Pairs the two intersections that bound one gap with the nogging built for it.
	/// </summary>
	public class NoggingSegment
	{
		public CurveAndSegmentInfo StartIntersection;
		public CurveAndSegmentInfo EndIntersection;
		public HorizontalFrameSegment NoggingSegmentInFrame;
		/// <summary>
		/// Creation order of the gap within this manager, taken from the counter, and used as the
		/// bay index for the bay check.
		/// </summary>
		public readonly int Number;

		public NoggingSegment(CurveAndSegmentInfo startIntersection, CurveAndSegmentInfo endIntersection, int number)
		{
			StartIntersection = startIntersection;
			EndIntersection = endIntersection;
			Number = number;
		}
	}

	public class LongBayCountManager : BayCountManager
	{
		public LongBayCountManager(TotalFrame frame, NoggingInfo noggingInfo, int intersectedSegmentsCount) : base(frame, noggingInfo,
		intersectedSegmentsCount)
		{
		}

		public static bool UseLongNoggingBays = true;

		private NoggingSegment _currentSegment;
		private List<NoggingSegment> _currentRun = new List<NoggingSegment>();
		private readonly List<List<NoggingSegment>> _runs = new List<List<NoggingSegment>>();
		private int _counter = 0;

		/// <summary>
		/// Accepting every index here defers the bay rule, which is applied later to whole runs
		/// through base.CheckBayCount.
		/// </summary>
		public override bool CheckBayCount(int i)
		{
			return true;
		}

		/// <summary>
		/// True only when info exists, uses long bays and has active bay settings.
		/// </summary>
		public static bool UseBaysForLongNoggings(NoggingInfo info)
		{
			if (info != null && info.IsLongBays() && info.BaySettingsAreActive())
			{
				return true;
			}

			return false;
		}

		public override CurveAndSegmentInfo GetCurrent(CurveAndSegmentInfo currentIntersection)
		{
			_currentSegment = new NoggingSegment(currentIntersection, null, _counter++);
			return currentIntersection;
		}

		public override CurveAndSegmentInfo GetNext(CurveAndSegmentInfo nextIntersection)
		{
			_currentSegment.EndIntersection = nextIntersection;
			return nextIntersection;
		}

		public override void CurrentAndNextFormsValidSegment()
		{
			SetStartOrEnd(_currentSegment?.NoggingSegmentInFrame);
			_currentRun.Add(_currentSegment);
		}

		public override void CurrentAndNextFormsInvalidSegment()
		{
			OnCurrentRunEnded();
		}

		private void OnCurrentRunEnded()
		{
			if (_currentRun.Any())
			{
				_runs.Add(_currentRun);
				_currentRun = new List<NoggingSegment>();
			}
		}

		/// <summary>
		/// The new nogging is not added to neededNoggings here. It is kept on the current gap and
		/// returned, possibly merged, at the end of the row.
		/// </summary>
		public override void AddNogging(List<HorizontalFrameSegment> neededNoggings, HorizontalFrameSegment newNogging)
		{
			_currentSegment.NoggingSegmentInFrame = newNogging;
			CurrentAndNextFormsValidSegment();
		}

		public override List<HorizontalFrameSegment> OnOneRowOfIntersectionsProcessed(List<HorizontalFrameSegment> neededNoggings)
		{
			// the last segments didn't form an invalid segment, so check it now
			OnCurrentRunEnded();
			neededNoggings.AddRange(GetFrameNoggingSegmentsFromRuns());
			return neededNoggings;
		}

		private List<HorizontalFrameSegment> GetFrameNoggingSegmentsFromRuns()
		{
			var segments = new List<HorizontalFrameSegment>();
			foreach (var run in _runs)
			{
				var splitRuns = CheckRunNoggingsBayCount(run);
				foreach (var splitRun in splitRuns)
				{
					if (splitRun.Any())
					{
						// A lone gap is emitted as built, after its bay check.
						if (splitRun.Count == 1)
						{
							if (base.CheckBayCount(splitRun[0].Number))
							{
								segments.Add(splitRun[0].NoggingSegmentInFrame);
							}
						}
						else
						{
							// Several gaps merge into the first gap's nogging, which is changed in
							// place. It keeps its start and takes the end geometry, angles,
							// flange, cut height, join element and right lengthen plane of the
							// last gap.
							var first = splitRun.FirstOrDefault();
							var last = splitRun.LastOrDefault();
							var lastSegmentInFrame = last.NoggingSegmentInFrame;
							var frameSegment = first.NoggingSegmentInFrame;
							frameSegment.RightUID = last.EndIntersection.Seg.UID;
							frameSegment.ProfileCurve.SetCurve(LineUtils.NewLineBound(frameSegment.ProfileCurve.GetStartPoint(),
															lastSegmentInFrame.ProfileCurve.GetEndPoint()));
							frameSegment.EndAngleTop = lastSegmentInFrame.EndAngleTop;
							frameSegment.EndAngleBottom = lastSegmentInFrame.EndAngleBottom;
							frameSegment.Angles.EndAngle = lastSegmentInFrame.Angles.EndAngle;
							frameSegment.Angles.EndAngleOnZPlane = lastSegmentInFrame.Angles.EndAngleOnZPlane;
							frameSegment.EndRimAngleWithGround = lastSegmentInFrame.EndRimAngleWithGround;
							frameSegment.EndTAngle = lastSegmentInFrame.EndTAngle;

							// The vertical split flag is copied only when the last nogging has one
							// set.
							if (lastSegmentInFrame.GetSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyEnd,
								out bool serializedSetting))
							{
								frameSegment.SetSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyEnd,
											serializedSetting);
							}

							frameSegment.RightLengthen = last.EndIntersection.CurvePlane;
							frameSegment.endFlange = lastSegmentInFrame.endFlange;
							frameSegment.JoinsToOnEnd = last.EndIntersection.ElementUsedToGenerateCurve as FamilyInstance;
							frameSegment.cutEndHeight = lastSegmentInFrame.cutEndHeight;
							frameSegment.EndAngleBottom = lastSegmentInFrame.EndAngleBottom;
							frameSegment.cutEndHeight = lastSegmentInFrame.cutEndHeight;
							frameSegment.EndAngleTop = lastSegmentInFrame.EndAngleTop;
							segments.Add(frameSegment);
						}
					}
				}
			}

			return segments;
		}

		/// <summary>
		/// Drops gaps that fail the base bay check and splits the rest where the numbers stop being
		/// consecutive. For numbers 3 to 7 with 5 failing, the result is [3,4] and [6,7]. On an
		/// exception, the pieces collected so far are returned.
		/// </summary>
		private List<List<NoggingSegment>> CheckRunNoggingsBayCount(List<NoggingSegment> run)
		{
			var splitRuns = new List<List<NoggingSegment>>();
			try
			{
				var filteredRuns = new List<NoggingSegment>();

				foreach (var noggingSegment in run)
				{
					var isBayValid = base.CheckBayCount(noggingSegment.Number);
					if (isBayValid)
					{
						filteredRuns.Add(noggingSegment);
					}
				}

				if (filteredRuns.Any())
				{
					// Starting one below the first number means the first gap always matches, so
					// no empty piece is added.
					var f = filteredRuns[0].Number - 1;

					var tempRun = new List<NoggingSegment>();
					for (var index = 0; index < filteredRuns.Count; index++)
					{
						if (filteredRuns[index].Number == f + 1)
						{
							tempRun.Add(filteredRuns[index]);
						}
						else
						{
							splitRuns.Add(tempRun);
							tempRun = new List<NoggingSegment> { filteredRuns[index] };
						}

						f = filteredRuns[index].Number;
					}

					splitRuns.Add(tempRun);
				}
			}
			catch
			{
				// ignored
			}

			return splitRuns;
		}
	}
}
