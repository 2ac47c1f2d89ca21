/*
 * Pairs an item with the UIDs of the openings that share it, and wraps a shared opening segment
 * with the distances its line was lengthened at each end. GetOriginalLine takes the segment's
 * profile line and turns its direction toward the frame's LeftToRight side. It converts the stored
 * left and right lengthenings into that direction and passes them negated to LengthenLine, which
 * reverses the lengthening. The overload that takes a joined opening then adds the king managers'
 * extra offset at each end whose shared openings include the joined opening's outermost opening.
 * Any exception yields null.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using static BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.SharedSegmentDatabase;
using GeometryVectorUtils = BelveTra.Geometry.VectorUtils;
using GeometryLineUtils = BelveTra.Geometry.LineUtils;
using GeometryPointUtils = BelveTra.Geometry.PointUtils;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
	public class SharedBetweenOpenings<T>
	{
		public SharedBetweenOpenings()
		{
		}

		public SharedBetweenOpenings(T sharedItem, List<string> sharedBetween)
		{
			SharedItem = sharedItem;
			SharedBetween = sharedBetween;
		}

		/// <summary>
		/// Convenience for an item owned by a single opening: the UID is wrapped in a one-element
		/// list.
		/// </summary>
		public SharedBetweenOpenings(T sharedItem, string sharedBetween)
		{
			SharedItem = sharedItem;
			SharedBetween = new List<string>()
			{
				sharedBetween
			};
		}
		public T SharedItem;
		public List<string> SharedBetween { get; set; }
	}

	public class SharedOpeningSegmentWithInBetweens
	{
		public SharedOpeningSegmentWithInBetweens()
		{
		}

		public SharedOpeningSegmentWithInBetweens(SharedOpeningSegment sharedSegment, List<InBetweenVerticalOpeningJoin> inBetweens)
		{
			SharedSegment = sharedSegment;
			InBetweens = inBetweens;
		}

		public SharedSegmentDatabase.SharedOpeningSegment SharedSegment { get; set; }
		public List<InBetweenVerticalOpeningJoin> InBetweens { get; set; }

		/// <summary>
		/// Measured along fv.LeftToRight, not along the segment. GetOriginalLine converts them into
		/// the segment's direction before reversing them.
		/// </summary>
		public double LeftLengthened { get; set; }
		public double RightLengthened { get; set; }
		public TwoElementsConnectionType LeftConnection { get; set; }
		public TwoElementsConnectionType RightConnection { get; set; }
		public double LeftDistanceToStop { get; set; }
		public double RightDistanceToStop { get; set; }

		#region for top support header

		/// <summary>
		/// Top-support-header counterparts of the fields above. GetOriginalLine does not read them.
		/// </summary>
		public double TopSupportHeaderLeftLengthened { get; set; }
		public double TopSupportHeaderRightLengthened { get; set; }
		public double TopSupportHeaderLeftDistanceToStop { get; set; }
		public double TopSupportHeaderRightDistanceToStop { get; set; }
		public TwoElementsConnectionType TopSupportHeaderLeftConnection { get; set; }
		public TwoElementsConnectionType TopSupportHeaderRightConnection { get; set; }
		#endregion

		public Line GetOriginalLine(FrameVectorBase fv)
		{
			try
			{
				var l = GetLine();
				var dir = l.Direction;
				// Orients the direction to the frame's left-to-right side, so the same stored
				// distance converts with a consistent sign whichever way the profile curve was
				// drawn.
				if(!GeometryVectorUtils.IsVectorPointingToSide(dir, fv.LeftToRight))
				{
					dir = dir.Negate();
				}
				// Both converted distances are negated, so the line returns to its length before
				// LeftLengthened and RightLengthened were applied.
				return GeometryLineUtils.LengthenLine(l, -GeometryPointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(LeftLengthened, fv.LeftToRight, dir), -GeometryPointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(RightLengthened, fv.LeftToRight, dir));
			}
			catch { }
			return null;
		}

		public Line GetOriginalLine(FrameVectorBase fv, JoinedFrameOpening _jOpening)
		{
			try
			{
				var l = GetLine();
				var dir = l.Direction;
				if(!GeometryVectorUtils.IsVectorPointingToSide(dir, fv.LeftToRight))
				{
					dir = dir.Negate();
				}
				l = GeometryLineUtils.LengthenLine(l, -GeometryPointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(LeftLengthened, fv.LeftToRight, dir), -GeometryPointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(RightLengthened, fv.LeftToRight, dir));
				// A failure while looking up the king offsets is swallowed here. The already
				// shortened line is still returned instead of null.
				try
				{
					// The left offset applies only when this segment is shared with the joined
					// opening's leftmost opening, and the right offset only with its rightmost
					// one. Inner segments between joined openings get no king offset.
					var leftHasMostLeftOpening = SharedSegment.SharedBetween.Contains(_jOpening.GetMostLeftOpening().OpeningInfo.OpeningUID);
					var rightHasMostRightOpening = SharedSegment.SharedBetween.Contains(_jOpening.GetMostRightOpening().OpeningInfo.OpeningUID);
					double leftAdd = 0;
					double rightAdd = 0;
					if(leftHasMostLeftOpening)
					{
						leftAdd = _jOpening.LeftKingManager.GetAdditionalOffset(FrameSide.Left);
					}
					if(rightHasMostRightOpening)
					{
						rightAdd = _jOpening.RightKingManager.GetAdditionalOffset(FrameSide.Right);
					}
					// When both offsets are zero, the line from the first shortening is returned
					// unchanged.
					if(!leftAdd.IsZero() || !rightAdd.IsZero())
						l = GeometryLineUtils.LengthenLine(l, leftAdd, rightAdd);
				}
				catch { }
				return l;
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Requires SharedSegment and its Segment's ProfileCurve to be set; otherwise the callers'
		/// catch turns the failure into null.
		/// </summary>
		private Line GetLine()
		{
			return SharedSegment.Segment.ProfileCurve.GetLine();
		}
	}
}
