/*
 * Lays out a wall frame's vertical studs at a fixed spacing, working inward from both wall ends
 * toward a shared center point. GetLeftRightStudGroups either returns empty groups, takes the
 * groups from the curtain wall model, or runs the left pass and then the right pass. The left pass
 * hands its leftover distance to the right pass, so the two sides can meet at the center without a
 * gap or a doubled stud. Each pass turns a stud count into vertical lines through
 * IntersectManager. AddSegments then turns each point list into a numbered segment linked to the
 * top and bottom profile segments it touches.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator
{
  public class BySpacingStudCalculator : IStudsCalculator
    {
        protected readonly WallFramingManager _wallFramingManager;
        /// <summary>
        /// Built once from the frame and shared by every AddSegments call; AddSegments changes its
        /// tolerance before each batch, so lookups use the tolerance of the most recent batch.
        /// </summary>
        protected readonly ConnectsToTopBottomProfileHelper _connectedSegmentsHelper;
        private readonly TotalFrame _frame;

        public BySpacingStudCalculator(WallFramingManager frameManager)
    {
      this._wallFramingManager = frameManager;
      this._frame = this._wallFramingManager.Frame;
      this._connectedSegmentsHelper = ConnectsToTopBottomProfileHelper.GetFromFrame(frameManager.Frame);
    }

    /// <summary>
    /// Fills both out groups on every path, so a caller always gets two group objects, which may be
    /// empty.
    /// </summary>
    public void GetLeftRightStudGroups(
      out VerticalFrameSegmentGroup leftVerticalSegmentGroup,
      out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
    {
      // Set only when L-corner recalculation is enabled and reports a free-spacing external join;
      // the left pass then leaves a lone near-center stud to the right side.
      bool singleStudPlaceFromRight = false;
      if (RecalculateLCorners.IsRecalculateLCornersEnabled(this._wallFramingManager.Frame) && new RecalculateLCorners(this._wallFramingManager).RecalculateLExternalJoinFreeSpacing())
        singleStudPlaceFromRight = true;
      if (!this._wallFramingManager.Frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AddStuds)
      {
        leftVerticalSegmentGroup = new VerticalFrameSegmentGroup(Frame.FrameSide.Left);
        rightVerticalSegmentGroup = new VerticalFrameSegmentGroup(Frame.FrameSide.Right);
      }
      else if (CurtainWallAnalyzer.IsCurtainWall(this._wallFramingManager.FrameHost))
      {
        // Curtain wall groups come from the curtain wall model; only the left group's segments are
        // then given top and bottom links here, from the stud start and end points.
        this._wallFramingManager.CurtainWallModel.GetVerticalSegmentGroups(out leftVerticalSegmentGroup, out rightVerticalSegmentGroup);
        ConnectsToTopBottomProfileHelper fromFrame = ConnectsToTopBottomProfileHelper.GetFromFrame(this._wallFramingManager.Frame);
        foreach (VerticalFrameSegment segment in leftVerticalSegmentGroup.Segments)
        {
          segment.TopUID = fromFrame.GetConnectedTopSegmentUid(segment.ProfileCurve.GetEndPoint());
          segment.BottomUID = fromFrame.GetConnectedBottomSegmentUid(segment.ProfileCurve.GetStartPoint());
        }
      }
      else
      {
        double leftOver;
        // Each side starts at its own DGL1 or DGR1 value plus that side's offset. The left pass
        // must run first because its leftOver feeds the right pass.
        leftVerticalSegmentGroup = this.GetLeftStudsInsertPoints(this._wallFramingManager.Frame.CommonWallFrameInfo.DGL1 + this._wallFramingManager.Frame.GetSideOffset(Frame.FrameSide.Left), out leftOver, singleStudPlaceFromRight);
        rightVerticalSegmentGroup = this.GetRightStudsInsertPoints(this._wallFramingManager.Frame.CommonWallFrameInfo.DGR1 + this._wallFramingManager.Frame.GetSideOffset(Frame.FrameSide.Right), leftOver);
      }
    }

    private VerticalFrameSegmentGroup GetLeftStudsInsertPoints(
      double offsetFromStart,
      out double leftOver,
      bool ifSingleStudPlaceFromRight = false)
    {
      leftOver = 0.0;
      VerticalFrameSegmentGroup segmentGroup = new VerticalFrameSegmentGroup(Frame.FrameSide.Left);
      XYZ bottomToTop = this._wallFramingManager.DatumPlane.BottomToTop;
      this._wallFramingManager.Init(out XYZ _, out XYZ _);
      XYZ leftToRight = this._frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
      XYZ point1 = (XYZ) null;
      XYZ point2 = (XYZ) null;
      XYZ_ByDirectionComparer xyzDirComparer = new XYZ_ByDirectionComparer(bottomToTop);
      this._wallFramingManager.GetStartEndPointsForVerticalStudPlacement(this._frame, leftToRight, ref point1, ref point2);
      try
      {
        // SPLM is the spacing. On an arc it is converted twice: to a distance on the arc for
        // counting studs, and to a straight-line step for placing them.
        double distanceOnArc = this._wallFramingManager.Frame.CommonWallFrameInfo.SPLM;
        double linearDistanceFromArDistance = distanceOnArc;
        if (this._wallFramingManager.DatumPlane.CurrentArc != null)
        {
          distanceOnArc = this._wallFramingManager.DatumPlane.CurrentArc.GetDistanceOnArc(distanceOnArc, WallFramingManager.GetDistanceFromCurentLayerCenterToExternalArcLastSheating(this._wallFramingManager.FrameHostProfile));
          linearDistanceFromArDistance = this._wallFramingManager.DatumPlane.CurrentArc.GetLinearDistanceFromArDistance(distanceOnArc);
        }
        double startToEndDistance = this._wallFramingManager.DatumPlane.GetDistanceOnSurface(point1, point2, this._frame.CommonWallFrameInfo.FrameV.LeftToRight);
        bool addStudOnCenter = this._wallFramingManager.IsStudInCenterNeeded(distanceOnArc, this._frame, startToEndDistance);
        Curve unboundCurveOnSurface = this._wallFramingManager.DatumPlane.GetUnboundCurveOnSurface(point1, leftToRight);
        // The center point is where a vertical line through the recalculated top center of the
        // profile crosses the layer surface curve; the first intersection is used.
        Line lineUnbound = LineUtils.NewLineUnbound(this._wallFramingManager.GetProfileTopCenterRecalculated(point1, leftToRight), bottomToTop);
        List<XYZ> intersectPointsReal = IntersectionUtils.GetIntersectPointsReal((Curve) lineUnbound, unboundCurveOnSurface);
        XYZ centerPoint = intersectPointsReal.First<XYZ>();
        double leftToCenter = this._wallFramingManager.DatumPlane.GetDistanceOnSurface(point1, centerPoint, this._frame.CommonWallFrameInfo.FrameV.LeftToRight);
        int firstStudNumber = BySpacingStudCalculator.CalculateNumberOfStudsLeft(distanceOnArc, this._wallFramingManager.DatumPlane.GetDistanceOnSurface(offsetFromStart), this._frame, ref leftOver, addStudOnCenter, leftToCenter);
        CurveArray profileForStuds = TopBottomProfileDetector.GetFrameFrameHostProfileForStuds(this._wallFramingManager);
        Classes.Intersect.IntersectManager intersectManager = new Classes.Intersect.IntersectManager(profileForStuds, this._wallFramingManager.DatumPlane);
        // Handles a wall longer than one spacing whose center lies within one spacing of the left
        // start and that has no center stud, which gives zero studs on the left.
        if (firstStudNumber == 0 && leftToCenter < distanceOnArc && !addStudOnCenter && startToEndDistance > distanceOnArc)
        {
          // When the lone stud belongs to the right side, the whole left-to-center distance is
          // passed on as leftover and no left studs are made.
          if (firstStudNumber == 0 & ifSingleStudPlaceFromRight)
          {
            leftOver = leftToCenter;
            return segmentGroup;
          }
          // Otherwise one stud is forced and the start offset is taken off the leftover, which the
          // right pass then reads.
          firstStudNumber = 1;
          leftOver -= offsetFromStart;
        }
        XYZ point = this._wallFramingManager.DatumPlane.OffsetPointOnLayerSurface(point1, leftToRight, offsetFromStart, false);
        // The 2D distance from the profile point nearest point1 to the first stud, plus 0.01; it
        // is used both to lengthen the intersections and as the link tolerance.
        double distance = this.GetLengthenIntersectionDistance(point1, point);
        List<List<XYZ>> intersectPoints = intersectManager.Intersect((double) firstStudNumber, linearDistanceFromArDistance, point, leftToRight, this._wallFramingManager.FrameHostProfile.ProfilePlane, bottomToTop, distance);
        this.AddSegments(segmentGroup, intersectPoints, xyzDirComparer, distance, Frame.FrameSide.Left);
        if (addStudOnCenter)
        {
          // The center stud is intersected on its own with a count of 1 at the center point,
          // because CalculateNumberOfStudsLeft drops a regular stud that would land on the center.
          intersectPoints = intersectManager.Intersect(1.0, linearDistanceFromArDistance, centerPoint, leftToRight, this._wallFramingManager.FrameHostProfile.ProfilePlane, bottomToTop);
          this.AddSegments(segmentGroup, intersectPoints, xyzDirComparer, distance, Frame.FrameSide.Left);
        }
      }
      catch
      {
      }
      return segmentGroup;
    }

    private VerticalFrameSegmentGroup GetRightStudsInsertPoints(
      double offsetFromStart,
      double leftLeftover)
    {
      VerticalFrameSegmentGroup segmentGroup = new VerticalFrameSegmentGroup(Frame.FrameSide.Right);
      try
      {
        double distanceOnArc = this._wallFramingManager.Frame.CommonWallFrameInfo.SPLM;
        XYZ bottomToTop = this._wallFramingManager.DatumPlane.BottomToTop;
        // Unlike the left pass, the right pass measures from point2 toward rightToLeft and
        // intersects with the full host profile instead of the stud profile.
        this._wallFramingManager.Init(out XYZ leftToRight, out XYZ rightToLeft);
        XYZ point1 = (XYZ) null;
        XYZ point2 = (XYZ) null;
        XYZ_ByDirectionComparer xyzDirComparer = new XYZ_ByDirectionComparer(bottomToTop);
        this._wallFramingManager.GetStartEndPointsForVerticalStudPlacement(this._frame, leftToRight, ref point1, ref point2);
        Curve unboundCurveOnSurface = this._wallFramingManager.DatumPlane.GetUnboundCurveOnSurface(point2, rightToLeft);
        Line lineUnbound = LineUtils.NewLineUnbound(this._wallFramingManager.GetProfileTopCenterRecalculated(point1, leftToRight), bottomToTop);
        List<XYZ> intersectPointsReal = IntersectionUtils.GetIntersectPointsReal((Curve) lineUnbound, unboundCurveOnSurface);
        XYZ point = intersectPointsReal.First<XYZ>();
        double rightToCenter = this._wallFramingManager.DatumPlane.GetDistanceOnSurface(point2, point, this._frame.CommonWallFrameInfo.FrameV.LeftToRight);
        double linearDistanceFromArDistance = distanceOnArc;
        if (this._wallFramingManager.DatumPlane.CurrentArc != null)
        {
          distanceOnArc = this._wallFramingManager.DatumPlane.CurrentArc.GetDistanceOnArc(distanceOnArc, WallFramingManager.GetDistanceFromCurentLayerCenterToExternalArcLastSheating(this._wallFramingManager.FrameHostProfile));
          linearDistanceFromArDistance = this._wallFramingManager.DatumPlane.CurrentArc.GetLinearDistanceFromArDistance(distanceOnArc);
        }
        // rightToCenter is passed by reference and has the left leftover added to it inside; that
        // changed value is not used afterwards in this method.
        int studNumber = BySpacingStudCalculator.CalculateNumberOfStudsRight(distanceOnArc, this._wallFramingManager.DatumPlane.GetDistanceOnSurface(offsetFromStart), this._frame, leftLeftover, ref rightToCenter);
        Classes.Intersect.IntersectManager intersectManager = new Classes.Intersect.IntersectManager(this._wallFramingManager.FrameHostProfile.Profile, this._wallFramingManager.DatumPlane);
        XYZ firstStudPoint = this._wallFramingManager.DatumPlane.OffsetPointOnLayerSurface(point2, rightToLeft, offsetFromStart, false);
        double distance = this.GetLengthenIntersectionDistance(point2, firstStudPoint);
        List<List<XYZ>> intersectPoints = intersectManager.Intersect((double) studNumber, linearDistanceFromArDistance, firstStudPoint, rightToLeft, this._wallFramingManager.FrameHostProfile.ProfilePlane, bottomToTop, distance);
        this.AddSegments(segmentGroup, intersectPoints, xyzDirComparer, distance, Frame.FrameSide.Right);
      }
      catch
      {
      }
      return segmentGroup;
    }

    private static int CalculateNumberOfStudsLeft(
      double distanceBetween,
      double offsetFromStart,
      TotalFrame totalWallFrame,
      ref double leftOver,
      bool addStudOnCenter,
      double leftToCenter)
    {
      // Counts studs from the start offset up to the center, one per spacing, including the first.
      // Example: center 100, offset 10, spacing 24 gives floor(90/24 + 1) = 4 studs at 10, 34, 58
      // and 82, with leftOver 90 % 24 = 18.
      int studCount = (int) Math.Floor((leftToCenter - offsetFromStart) / distanceBetween + 1.0);
      leftOver = (leftToCenter - offsetFromStart) % distanceBetween;
      // If the offset is beyond the center, the leftover becomes the whole center distance; the
      // floor then gives zero or fewer studs.
      if (leftToCenter - offsetFromStart < 0.0 && !(leftToCenter - offsetFromStart).IsDoublesEqual(0.0))
        leftOver = leftToCenter;
      // A stud that would fall exactly on the center is dropped when a separate center stud is
      // added.
      if ((offsetFromStart + (double) (studCount - 1) * distanceBetween).IsDoublesEqual(leftToCenter) & addStudOnCenter)
        --studCount;
      // A leftover within tolerance of zero or of a full spacing counts as no leftover.
      if ((leftOver - distanceBetween).IsDoublesEqual(0.0) || leftOver.IsDoublesEqual(0.0))
        leftOver = 0.0;
      // For Both and FreeBoth the leftover is recomputed, which replaces the negative-offset case
      // above. A leftover over half a spacing adds one more stud, and leftOver goes negative: 18 >
      // 12 gives 5 studs and leftOver 18 - 24 = -6.
      if (totalWallFrame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.Both || totalWallFrame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.FreeBoth)
      {
        leftOver = (leftToCenter - offsetFromStart) % distanceBetween;
        if ((leftOver - distanceBetween).IsDoublesEqual(0.0) || leftOver.IsDoublesEqual(0.0))
          leftOver = 0.0;
        if (!addStudOnCenter)
        {
          if (leftOver > distanceBetween / 2.0)
          {
            ++studCount;
            leftOver -= distanceBetween;
          }
          else if (Math.Ceiling((leftToCenter - offsetFromStart) / distanceBetween + 1.0).IsDoublesEqual((leftToCenter - offsetFromStart) / distanceBetween + 1.0) && studCount != (int) Math.Ceiling((leftToCenter - offsetFromStart) / distanceBetween + 1.0))
            ++studCount;
        }
      }
      else if (Math.Ceiling((leftToCenter - offsetFromStart) / distanceBetween + 1.0).IsDoublesEqual((leftToCenter - offsetFromStart) / distanceBetween + 1.0) && studCount != (int) Math.Ceiling((leftToCenter - offsetFromStart) / distanceBetween + 1.0))
        ++studCount;
      // A spacing within 100 of int.MaxValue gives no studs at all.
      if (int.MaxValue - distanceBetween < 100.0)
        studCount = 0;
      return studCount;
    }

    private static int CalculateNumberOfStudsRight(
      double distanceBetween,
      double offsetFromStart,
      TotalFrame totalWallFrame,
      double leftLeftover,
      ref double rightToCenter)
    {
      // The count is taken from the right-to-center distance before the left leftover is added, so
      // the leftover affects only the checks below.
      int studCount = (int) Math.Floor((rightToCenter - offsetFromStart) / distanceBetween + 1.0);
      rightToCenter += leftLeftover;
      if (distanceBetween == int.MaxValue)
        studCount = 0;
      // If the last stud lands on the center shifted by the left leftover, it is dropped. For Both
      // and FreeBoth it is kept again when the left leftover, rounded to 3 decimals, is positive.
      if (((double) (studCount - 1) * distanceBetween + offsetFromStart).IsDoublesEqual(rightToCenter))
      {
        --studCount;
        if ((totalWallFrame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.Both || totalWallFrame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.FreeBoth) && Math.Round(leftLeftover, 3) > 0.0)
          ++studCount;
      }
      // When the left side ended more than half a spacing short of the center, a right stud at the
      // matching spot (center + leftover - spacing) is dropped.
      if (leftLeftover > distanceBetween / 2.0 && ((double) (studCount - 1) * distanceBetween + offsetFromStart).IsDoublesEqual(rightToCenter - (distanceBetween - leftLeftover)))
        --studCount;
      if (int.MaxValue - distanceBetween < 100.0)
        studCount = 0;
      // rightToCenter already holds leftLeftover here, so this test adds the left leftover a
      // second time before comparing with the offset; a negative result gives zero studs.
      if (rightToCenter + leftLeftover - offsetFromStart < 0.0)
        studCount = 0;
      return studCount;
    }

    /// <summary>
    /// The result is used both as the lengthen distance for IntersectManager and as the top and
    /// bottom link tolerance in AddSegments.
    /// </summary>
    private double GetLengthenIntersectionDistance(XYZ rightP, XYZ firstPoint)
    {
      return PointUtils.Get2DDistance(ProfileUtilities.GetClosestPoint(this._wallFramingManager.FrameHostProfile.Profile, rightP, true), firstPoint) + 0.01;
    }

    /// <summary>
    /// Returns how many segments this call added. Numbering starts at 0 on each call, so a second
    /// call for the same group, such as the center stud, starts again at 0. Null lists and lists
    /// with fewer than two points are skipped and do not use up a number.
    /// </summary>
    protected int AddSegments(
      VerticalFrameSegmentGroup result,
      List<List<XYZ>> resultPoints,
      XYZ_ByDirectionComparer xyzDirComparer,
      double lengthenDist,
      Frame.FrameSide side)
    {
      int number = 0;
      this._connectedSegmentsHelper.SetTolerance(lengthenDist);
      foreach (List<XYZ> xyzList in resultPoints)
      {
        if (xyzList != null && xyzList.Count >= 2)
        {
          // Sorting bottom to top makes the first point the bottom end and the last point the top
          // end. The segment and both links rely on that order.
          xyzList.Sort((IComparer<XYZ>) xyzDirComparer);
          Classes.Intersect.IntersectManager.FixMoreThenTwoPointsInStud(xyzList);
          VerticalFrameSegment verticalFrameSegment = new VerticalFrameSegment(LineUtils.NewLineBound(xyzList.First<XYZ>(), xyzList.Last<XYZ>()), number++, side)
          {
            TopUID = this._connectedSegmentsHelper.GetConnectedTopSegmentUid(xyzList.Last<XYZ>()),
            BottomUID = this._connectedSegmentsHelper.GetConnectedBottomSegmentUid(xyzList.First<XYZ>())
          };
          result.Segments.Add(verticalFrameSegment);
        }
      }
      return number;
    }
  }
}
