/*
 * Shared helpers for calculators that move the first or last stud after a by-spacing layout.
 * GetFrameEndBeamOffset gives half the width of the member at a frame end. GetNumber gives the
 * next free segment number in a group. Reconnect trims a moved segment to the stud profile and
 * refreshes its top and bottom links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.Center
{
  public class FirstLastCenteredCalculatorBase : BySpacingStudCalculator
  {
    public FirstLastCenteredCalculatorBase(WallFramingManager frameManager)
      : base(frameManager)
    {
    }

    /// <summary>
    /// The offset is half the first item's side width when the end has a custom connection with
    /// beams. Otherwise it is half the B value of the family on that side when a side cut-out
    /// opening is found there. If neither applies, it is 0.
    /// </summary>
    protected double GetFrameEndBeamOffset(Frame.FrameSide side)
    {
      double beamOffset = 0.0;
      EndFrameSegment sideSegment = this._wallFramingManager.Frame.GetSideSegment(side);
      if (sideSegment.ConnectionConfig.CustomConnection.HasDefinedBeams())
      {
        beamOffset = sideSegment.ConnectionConfig.CustomConnection.Definition.GetFirstItemSideWidth(this._wallFramingManager.FrameHost.Document, this._wallFramingManager.Frame.GetCurrentLayerWidth()) / 2.0;
      }
      else
      {
        BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.FrameOpening frameOpening = this._wallFramingManager.Frame.FrameOpenings.FirstOrDefault<BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.FrameOpening>((Func<BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.FrameOpening, bool>) (x => x.OpeningInfo.IsSideCutOutOpening(side, false)));
        if (frameOpening != null)
        {
          FamilySymbol sideCutOutProperties = SideCutOutOpeningManager.GetFamilySymbolOnFrameSide(frameOpening, this._wallFramingManager.FrameHost.Document, this._wallFramingManager.Frame);
          beamOffset = FramingBeamUtils.GetB(sideCutOutProperties) / 2.0;
        }
      }
      return beamOffset;
    }

    /// <summary>
    /// Returns the highest Number plus 1, or 0 when the group is empty or reading it throws.
    /// </summary>
    protected static int GetNumber(VerticalFrameSegmentGroup rightVerticalSegmentGroup)
    {
      int number = 0;
      try
      {
        if (rightVerticalSegmentGroup.Segments.Any<VerticalFrameSegment>())
          number = rightVerticalSegmentGroup.Segments.Max<VerticalFrameSegment>((Func<VerticalFrameSegment, int>) (x => x.Number)) + 1;
      }
      catch
      {
      }
      return number;
    }

    /// <summary>
    /// Extends the segment's line without bounds and cuts it against the stud profile. With fewer
    /// than two crossings the segment is left unchanged.
    /// </summary>
    protected void Reconnect(VerticalFrameSegment segment)
    {
      try
      {
        CurveArray profileForStuds = TopBottomProfileDetector.GetFrameFrameHostProfileForStuds(this._wallFramingManager);
        IntersectManager intersectManager = new IntersectManager(profileForStuds, this._wallFramingManager.DatumPlane);
        Line line = segment.ProfileCurve.GetLine();
        double oppositeDir = 0.0;
        List<XYZ> unboundLine = intersectManager.GetIntersectionsFromUnboundLine(line, this._wallFramingManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop, oppositeDir);
        if (unboundLine.Count < 2)
          return;
        // Built from the outermost crossings, so a line crossing the profile more than twice still
        // spans from the lowest to the highest point.
        Line line1 = LineUtils.NewLineBound(unboundLine.First<XYZ>(), unboundLine.Last<XYZ>());
        // The links are found from the trimmed line's end points, where the moved stud meets the
        // top and bottom profile.
        segment.TopUID = this._connectedSegmentsHelper.GetConnectedTopSegmentUid(unboundLine.Last<XYZ>());
        segment.BottomUID = this._connectedSegmentsHelper.GetConnectedBottomSegmentUid(unboundLine.First<XYZ>());
        segment.ProfileCurve.SetCurve((Curve) line1);
      }
      catch
      {
      }
    }
  }
}
