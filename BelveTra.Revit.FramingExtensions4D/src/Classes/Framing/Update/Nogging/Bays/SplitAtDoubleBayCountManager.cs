/*
 * Collects the gaps of one row into runs without any bay-count filtering. At the end it merges
 * gaps that meet end to start into single noggings, splitting at gaps that lie between two
 * touching members. Gaps reported as too short keep the run open, while invalid gaps close it.
 * Calls are expected in order: GetCurrent before GetNext, then AddNogging or the min-length
 * overload, with OnOneRowOfIntersectionsProcessed last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays
{
	public class SplitAtDoubleBayCountManager : BayCountManager
	{
		public SplitAtDoubleBayCountManager(TotalFrame frame, NoggingInfo noggingInfo, int intersectedSegmentsCount) : base(frame, noggingInfo,
			intersectedSegmentsCount)
		{
		}

		private NoggingSegment _currentSegment;
		private List<NoggingSegment> _currentRun = new List<NoggingSegment>();
		private readonly List<List<NoggingSegment>> _runs = new List<List<NoggingSegment>>();
		private int _counter = 0;

		/// <summary>
		/// Every bay index is accepted; no bay filtering is done anywhere in this manager.
		/// </summary>
		public override bool CheckBayCount(int i)
		{
			return true;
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

		/// <summary>
		/// A gap below minimum length still extends the current run; the overload below also stores
		/// its nogging.
		/// </summary>
		public override void CurrentAndNextFormsInvalidSegmentMinLength()
		{
			CurrentAndNextFormsValidSegment();
		}


		public override void CurrentAndNextFormsInvalidSegmentMinLength(HorizontalFrameSegment newNogging)
		{
			_currentSegment.NoggingSegmentInFrame = newNogging;
			CurrentAndNextFormsValidSegment();
		}

		private void OnCurrentRunEnded()
		{
			if (_currentRun.Any())
			{
				_runs.Add(_currentRun);
				_currentRun = new List<NoggingSegment>();
			}
		}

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

		/// <summary>
		/// Walks each run while holding a pending gap, previous, and drops any pending gap that
		/// spans touching members. A pending gap that meets the next gap end to start merges with
		/// it, unless the next gap spans touching members; then previous is emitted and the next
		/// gap skipped. Gaps that don't meet are emitted separately. For studs A, a touching pair
		/// B|C, and D, gaps A-B and C-D come out as two noggings; with a single B, A-B and B-C
		/// merge into one.
		/// </summary>
		private List<HorizontalFrameSegment> GetFrameNoggingSegmentsFromRuns()
		{
			var segmentsInFrame = new List<HorizontalFrameSegment>();
			foreach (var run in _runs)
			{
				try
				{
					var joinedSegments = new List<NoggingSegment>();
					NoggingSegment previous = run[0];
					// A run of one gap skips the loop and is emitted without the touching test.
					for (int i = 1; i < run.Count; i++)
					{
						NoggingSegment next = run[i];
						var isTouching = IsTouchingBySides(previous);
						if (!isTouching)
						{
							var sameEnd = HasCommonEnd(previous, next);
							if (sameEnd)
							{
								var nextTouching = IsTouchingBySides(next);
								if (nextTouching)
								{
									joinedSegments.Add(previous);
									// next spans touching studs, so it is skipped. The gap after
									// it starts a new nogging. If next is the last gap, nothing
									// is left for the Add after the loop.
									i++;
									if (i < run.Count)
									{
										previous = run[i];
									}
									else
									{
										previous = null;
									}
								}
								else
								{
									previous = Join(previous, next);
								}
							}
							else
							{
								joinedSegments.Add(previous);
								previous = next;
							}
						}
						else
						{
							previous = next;
						}
					}

					if (previous != null)
					{
						joinedSegments.Add(previous);
					}
					// Gaps with no nogging are skipped. An exception in a run drops that whole
					// run's output, though joins already made stay on the segments.
					segmentsInFrame.AddRange(joinedSegments.Where(x => x.NoggingSegmentInFrame != null).Select(x => x.NoggingSegmentInFrame));
				}
				catch
				{
					// ignored
				}
			}

			return segmentsInFrame;
		}

		/// <summary>
		/// Extends start's nogging in place to end's end point and takes end's end angles, flange,
		/// cut height, join element and right lengthen plane. The vertical split flag is copied
		/// only when end has one. On an exception, the partly changed nogging is still returned.
		/// </summary>
		private static HorizontalFrameSegment JoinFrameSegment(NoggingSegment start, NoggingSegment end)
		{
			var res = start.NoggingSegmentInFrame;
			try
			{
				res.RightUID = end.EndIntersection.Seg.UID;
				res.ProfileCurve.SetCurve(LineUtils.NewLineBound(res.ProfileCurve.GetStartPoint(), end.NoggingSegmentInFrame.ProfileCurve.GetEndPoint()));
				res.EndAngleTop = end.NoggingSegmentInFrame.EndAngleTop;
				res.EndAngleBottom = end.NoggingSegmentInFrame.EndAngleBottom;
				res.Angles.EndAngle = end.NoggingSegmentInFrame.Angles.EndAngle;
				res.Angles.EndAngleOnZPlane = end.NoggingSegmentInFrame.Angles.EndAngleOnZPlane;
				res.EndRimAngleWithGround = end.NoggingSegmentInFrame.EndRimAngleWithGround;
				res.EndTAngle = end.NoggingSegmentInFrame.EndTAngle;

				if (end.NoggingSegmentInFrame.GetSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyEnd,
					out bool serializedSetting))
				{
					res.SetSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyEnd,
								serializedSetting);
				}

				res.RightLengthen = end.EndIntersection.CurvePlane;
				res.endFlange = end.NoggingSegmentInFrame.endFlange;
				res.JoinsToOnEnd = end.EndIntersection.ElementUsedToGenerateCurve as FamilyInstance;
				res.cutEndHeight = end.NoggingSegmentInFrame.cutEndHeight;
				res.EndAngleBottom = end.NoggingSegmentInFrame.EndAngleBottom;
				res.cutEndHeight = end.NoggingSegmentInFrame.cutEndHeight;
				res.EndAngleTop = end.NoggingSegmentInFrame.EndAngleTop;
			}
			catch
			{
				// ignored
			}
			
			return res;
		}

		/// <summary>
		/// Compares the members that produced the gap's bounding intersections; any exception in
		/// that check gives false.
		/// </summary>
		private bool IsTouchingBySides(NoggingSegment segment)
		{
			var isTouching = new ElementAreTouchingSides(_frame.CommonWallFrameInfo.FrameV)
			.IsElementsTouchingBySides(segment.StartIntersection.ElementUsedToGenerateCurve as FamilyInstance,
							segment.EndIntersection.ElementUsedToGenerateCurve as FamilyInstance);
			return isTouching;
		}

		private NoggingSegment Join(NoggingSegment previous, NoggingSegment next)
		{
			// The end intersection is moved first so that later HasCommonEnd and touching tests
			// see the merged gap's end.
			previous.EndIntersection = next.EndIntersection;
			previous.NoggingSegmentInFrame = JoinFrameSegment(previous, next);
			return previous;
		}

		private bool HasCommonEnd(NoggingSegment previous, NoggingSegment next)
		{
			// Compares where previous ends with where next starts, using PointUtils' point
			// equality.
			return PointUtils.IsTwoPointsEqual(previous.EndIntersection.Point, next.StartIntersection.Point);
		}
	}
}
