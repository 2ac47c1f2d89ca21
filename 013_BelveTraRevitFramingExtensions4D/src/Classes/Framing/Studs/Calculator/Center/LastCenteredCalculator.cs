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
    /// Runs the base placement, then moves or adds the rightmost stud so the gap at the right end
    /// is handled by the centred rules below.
    /// </summary>
    public new void GetLeftRightStudGroups(
      out VerticalFrameSegmentGroup leftVerticalSegmentGroup,
      out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
    {
      base.GetLeftRightStudGroups(out leftVerticalSegmentGroup, out rightVerticalSegmentGroup);
      List<VerticalFrameSegment> verticalFrameSegmentList = new List<VerticalFrameSegment>((IEnumerable<VerticalFrameSegment>) leftVerticalSegmentGroup.Segments);
      verticalFrameSegmentList.AddRange((IEnumerable<VerticalFrameSegment>) rightVerticalSegmentGroup.Segments);
      // One stud or none leaves nothing to adjust.
      if (verticalFrameSegmentList.Count <= 1)
        return;
      XYZ leftToRight = this.djs.FrameHost.Fv.LeftToRight;
      verticalFrameSegmentList.Sort((IComparer<VerticalFrameSegment>) new VerticalFrameSegmentByDirectionComparer(leftToRight, this.djs.FrameHost.Document));
      VerticalFrameSegment verticalFrameSegment1 = verticalFrameSegmentList[verticalFrameSegmentList.Count - 1];
      XYZ originPoint = TotalFrameUtils.GetLeftRightOrigin(this.djs, Frame.FrameSide.Right);
      double num1 = PointUtils.GetDistance(verticalFrameSegment1.ProfileCurve.GetStartPoint(), originPoint, leftToRight);
      double frameEndBeamOffset = this.GetFrameEndBeamOffset(Frame.FrameSide.Right);
      VerticalFrameSegment verticalFrameSegment2 = verticalFrameSegmentList[verticalFrameSegmentList.Count - 2];
      // Half of the distance from the second-last stud to the right origin.
      double num2 = PointUtils.GetDistance(verticalFrameSegment2.ProfileCurve.GetStartPoint(), originPoint, leftToRight) / 2.0;
      double spacing = this.djs.Frame.CommonWallFrameInfo.Spacing;
      XYZ xyz1 = (XYZ) null;
      // A last gap wider than one spacing gets an extra stud at its middle, allowing for half the
      // end beam.
      bool flag = num1.IsMoreAndNotEqual(spacing);
      if (flag)
      {
        xyz1 = originPoint + (leftToRight.Negate() * ((num1 + frameEndBeamOffset) / 2.0));
      }
      else if (num2.IsMoreOrEqual(spacing))
      {
        // Otherwise, if half of the two-stud gap still holds a spacing, the last stud goes exactly
        // one spacing from the origin.
        xyz1 = originPoint + (leftToRight.Negate() * spacing);
      }
      else
      {
        double num3 = PointUtils.GetDistance(verticalFrameSegment2.ProfileCurve.GetStartPoint(), originPoint, leftToRight);
        // Otherwise the last stud is moved to the middle between the second-last stud and the end
        // beam.
        xyz1 = originPoint + (leftToRight.Negate() * ((num3 + frameEndBeamOffset) / 2.0));
      }
      if (xyz1 == (XYZ) null)
        return;
      double signedDistanceTo = PointUtils.GetDistanceWithSign(verticalFrameSegment1.ProfileCurve.GetStartPoint(), xyz1, leftToRight);
      Line line = LineUtils.MoveLine(verticalFrameSegment1.ProfileCurve.Curve.GetLine(), leftToRight * signedDistanceTo);
      if (flag)
      {
        int number = GetNumber(rightVerticalSegmentGroup);
        VerticalFrameSegment segment = new VerticalFrameSegment((Curve) line, number, Frame.FrameSide.Right);
        rightVerticalSegmentGroup.Segments.Add(segment);
        this.Reconnect(segment);
      }
      else
      {
        verticalFrameSegment1.ProfileCurve.SetCurve((Curve) line);
        this.Reconnect(verticalFrameSegment1);
      }
    }
  }
}
