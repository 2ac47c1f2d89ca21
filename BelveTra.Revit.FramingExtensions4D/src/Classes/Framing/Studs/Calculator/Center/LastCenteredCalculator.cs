/*
 * Runs the by-spacing layout and then adjusts the rightmost stud so the last bay next to the right
 * end is split evenly. All studs from both sides are sorted left to right. The gap from the last
 * stud to the right origin then decides the change. A wide gap gets a new stud at its midpoint.
 * Otherwise the last stud is moved to one spacing from the origin, or to halfway between the
 * previous stud and the origin. The moved or new stud is then reconnected to the top and bottom
 * profile.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.Center
{
  public class LastCenteredCalculator : FirstLastCenteredCalculatorBase, IStudsCalculator
  {
    public LastCenteredCalculator(WallFramingManager frameManager)
      : base(frameManager)
    {
    }

    /// <summary>
    /// Declared with new and not override. The class lists IStudsCalculator again, so calls through
    /// the interface reach this method, while calls through a BySpacingStudCalculator reference
    /// reach the base.
    /// </summary>
    public new void GetLeftRightStudGroups(
      out VerticalFrameSegmentGroup leftVerticalSegmentGroup,
      out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
    {
      base.GetLeftRightStudGroups(out leftVerticalSegmentGroup, out rightVerticalSegmentGroup);
      List<VerticalFrameSegment> verticalFrameSegmentList = new List<VerticalFrameSegment>((IEnumerable<VerticalFrameSegment>) leftVerticalSegmentGroup.Segments);
      verticalFrameSegmentList.AddRange((IEnumerable<VerticalFrameSegment>) rightVerticalSegmentGroup.Segments);
      // At least two studs are needed, because the fallback cases use the second-to-last stud.
      if (verticalFrameSegmentList.Count <= 1)
        return;
      XYZ leftToRight = this._wallFramingManager.FrameHost.Fv.LeftToRight;
      verticalFrameSegmentList.Sort((IComparer<VerticalFrameSegment>) new VerticalFrameSegmentByDirectionComparer(leftToRight, this._wallFramingManager.FrameHost.Document));
      VerticalFrameSegment lastSegment = verticalFrameSegmentList[verticalFrameSegmentList.Count - 1];
      XYZ originPoint = TotalFrameUtils.GetLeftRightOrigin(this._wallFramingManager, Frame.FrameSide.Right);
      // Distances are measured from each stud's start point to the right origin along leftToRight.
      double totalDistance = PointUtils.GetDistance(lastSegment.ProfileCurve.GetStartPoint(), originPoint, leftToRight);
      double frameEndBeamOffset = this.GetFrameEndBeamOffset(Frame.FrameSide.Right);
      VerticalFrameSegment prevSegment = verticalFrameSegmentList[verticalFrameSegmentList.Count - 2];
      // Half the distance from the second-to-last stud to the origin is the gap each side would
      // get if the last stud sat halfway between them.
      double prevSegmentDistance = PointUtils.GetDistance(prevSegment.ProfileCurve.GetStartPoint(), originPoint, leftToRight) / 2.0;
      double spacing = this._wallFramingManager.Frame.CommonWallFrameInfo.Spacing;
      XYZ startPoint = (XYZ) null;
      bool createSegment = totalDistance.IsMoreAndNotEqual(spacing);
      // Example with spacing 24 and end beam offset 2: a last stud 30 from the origin is over one
      // spacing away, so a new stud is placed (30 + 2) / 2 = 16 from the origin.
      if (createSegment)
      {
        startPoint = originPoint + (leftToRight.Negate() * ((totalDistance + frameEndBeamOffset) / 2.0));
      }
      else if (prevSegmentDistance.IsMoreOrEqual(spacing))
      {
        startPoint = originPoint + (leftToRight.Negate() * spacing);
      }
      else
      {
        double prevSegmentDistance2 = PointUtils.GetDistance(prevSegment.ProfileCurve.GetStartPoint(), originPoint, leftToRight);
        startPoint = originPoint + (leftToRight.Negate() * ((prevSegmentDistance2 + frameEndBeamOffset) / 2.0));
      }
      if (startPoint == (XYZ) null)
        return;
      double signedDistanceTo = PointUtils.GetDistanceWithSign(lastSegment.ProfileCurve.GetStartPoint(), startPoint, leftToRight);
      // The existing last line is shifted along leftToRight by the signed gap, so its vertical
      // extent is kept until Reconnect trims it.
      Line line = LineUtils.MoveLine(lastSegment.ProfileCurve.Curve.GetLine(), leftToRight * signedDistanceTo);
      if (createSegment)
      {
        // A new stud always goes into the right group and takes that group's next number, even
        // when the last stud came from the left group.
        int number = GetNumber(rightVerticalSegmentGroup);
        VerticalFrameSegment segment = new VerticalFrameSegment((Curve) line, number, Frame.FrameSide.Right);
        rightVerticalSegmentGroup.Segments.Add(segment);
        this.Reconnect(segment);
      }
      else
      {
        lastSegment.ProfileCurve.SetCurve((Curve) line);
        this.Reconnect(lastSegment);
      }
    }
  }
}
