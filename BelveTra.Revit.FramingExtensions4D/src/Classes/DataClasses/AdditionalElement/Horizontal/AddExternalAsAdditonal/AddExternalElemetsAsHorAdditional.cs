/*
 * Turns line-based model elements into horizontal additional elements of a frame that span between
 * the studs their lines cross. Add stores the elements, registers a callback with the frame
 * updater to run before horizontal additional elements are handled, and then runs the update. The
 * callback projects each element's line onto the frame plane and finds the vertical segments it
 * meets nearest each end. It fills one AdditionalElementCreateData per element, with the element
 * itself as the created segment's beam and the signed distances of its ends from the intersections
 * as start and end offsets.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.GenericUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal.AddExternalAsAdditonal
{
  public class AddExternalElemetsAsHorAdditional
  {
    private readonly WallAndFrames _hostAndFrame;
    /// <summary>
    /// Set by Add and read by the callback during the update, so it holds the elements of the most
    /// recent Add call.
    /// </summary>
    private IEnumerable<Autodesk.Revit.DB.Element> _externalElements;
    private readonly bool _vertically;

    public AddExternalElemetsAsHorAdditional(WallAndFrames hostAndFrame,
      bool vertically)
    {
      _vertically = vertically;
      _hostAndFrame = hostAndFrame;
    }

    public Autodesk.Revit.UI.Result Add(IEnumerable<Autodesk.Revit.DB.Element> externalElements)
    {
      _externalElements = externalElements;

      TotalFrame frame = _hostAndFrame.Frames.FirstOrDefault();
      var updater = FramingUpdater.GetUpdaterForFrame(_hostAndFrame.FrameHost, frame);
      // The callback is registered before UpdateFrame is called so the update can invoke it with
      // the frame manager; a true result from UpdateFrame is reported as Cancelled.
      updater.SetBeforeHorizontalAdditionalCallback(AddExternalElementsAsAdditonalSpliting);

      if (updater.UpdateFrame(frame))
      {
        return Autodesk.Revit.UI.Result.Cancelled;
      }

      return Autodesk.Revit.UI.Result.Succeeded;
    }

    private void AddExternalElementsAsAdditonalSpliting(WallFramingManager frameManager)
    {
      try
      {
        // Vertical segments and beams are fetched once and reused for every element.
        var allFrameSegments = TotalFrameUtils.GetVerticalLinesAndBeams(frameManager.Frame, frameManager.FrameHost.Document,
          null, FetchVerticalLinesAndBeamsSettings.GetAllVerticalSettings(true), true);

        foreach (var externalElement in _externalElements)
        {
          // Each element is tried on its own, so one that throws is skipped and the rest are still
          // added.
          try
          {
            var elementLine = externalElement.GetLocationCurveLine();
            if (elementLine != null)
            {
              // In wall mode the line is projected with the datum plane's own method; otherwise it
              // is projected vertically onto the frame plane.
              if (GLOBAL_STATE.IsWall())
              {
                elementLine = frameManager.DatumPlane.LineProjectationOnPlane(elementLine);
              }
              else
              {
                elementLine = ProjectionUtils.LineProjectationOnPlaneVertically(frameManager.DatumPlane.FramePlane, elementLine);
              }

              var isSwapped = false;

              var startPoint = elementLine.GetEndPoint(0);
              var endPoint = elementLine.GetEndPoint(1);

              // The unbound copy lets a segment count as intersected even when the element's line
              // stops short of it.
              var lcUnbound = CurveUtils.MakeUnbound(elementLine);

              var intersectedSegments = allFrameSegments
                .Where(x => x.SegmentLine.IsCurvesIntersectingInAnyWay(lcUnbound));

              // Of the segments the line crosses, the one closest to the element's start point and
              // the one closest to its end point become the candidate end studs.
              var startIntersectedCenterLine = intersectedSegments.OrderBy(x => x.SegmentLine.Distance(startPoint))
                .FirstOrDefault();

              var endIntersectedCenterLine = intersectedSegments.OrderBy(x => x.SegmentLine.Distance(endPoint))
                .FirstOrDefault();

              if (startIntersectedCenterLine != null && endIntersectedCenterLine != null)
              {
                // The first endpoints of the two segments are compared against the frame's
                // left-to-right vector; if the end segment is not to the right, the two are
                // swapped so StartSegment is the left one, and isSwapped records that their
                // pairing with the element's ends is reversed.
                if (!VectorUtils.IsVectorPointingToSide(
                      VectorUtils.GetVector(startIntersectedCenterLine.SegmentLine.GetEndPoint(0),
                        endIntersectedCenterLine.SegmentLine.GetEndPoint(0)),
                      frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight, 0))
                {
                  SwapUtills.Swap(ref startIntersectedCenterLine, ref endIntersectedCenterLine);
                  isSwapped = true;
                }

                var startIntersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(startIntersectedCenterLine.SegmentLine, lcUnbound, null);
                var endIntersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(endIntersectedCenterLine.SegmentLine, lcUnbound, null);

                // Data is created only when a bounded line can be built between the two
                // intersection points.
                if (LineUtils.NewLineBound(startIntersectionPoint, endIntersectionPoint) != null)
                {
                  var data = new AdditionalElementCreateData(frameManager.Frame.AdditionalElementsManager.AdditionalHorizontalElementSettings);
                  data.AddType = AdditionalElementType.Horizontal;

                  data.SplitCrossedStuds = true;

                  data.NoggingSettings.Settings.BayType = NoggingBayType.Long;
                  data.OffsetFromSelectedElement = 0;

                  if (!_vertically)
                  {
                    data.NoggingSettings.Settings.RotateBySlope = false;
                  }

                  data.StartSegment = startIntersectedCenterLine;
                  data.EndSegment = endIntersectedCenterLine;

                  data.StartSegment.BeamIndexInSegment = SearchInFrameUtils.GetBeamNumberInSegment(frameManager.Frame,
                    data.StartSegment.SegmentBeamUID, frameManager.FrameHost.Document);
                  data.EndSegment.BeamIndexInSegment = SearchInFrameUtils.GetBeamNumberInSegment(frameManager.Frame,
                    data.EndSegment.SegmentBeamUID, frameManager.FrameHost.Document);

                  data.Number = 1;
                  // Each element becomes its own group of one, with a fresh GroupUid that the
                  // removal service later uses to delete it.
                  data.GroupUid = Guid.NewGuid().ToString();
                  data.NumberInGroup = 1;

                  data.NoggingSettings.Settings.Array1.Number = data.Number;

                  var offSet =
                    new AdditionalHorizontalPickElementRecalculateOffset(frameManager.Frame.CommonWallFrameInfo.FrameV,
                      data, new Autodesk.Revit.UI.UIDocument(frameManager.FrameHost.Document),
                      frameManager.Frame);

                  // Recalculates the nogging offset from the projected line; the result is then
                  // copied into DistanceFromMeasureSegment, so this call must run first.
                  offSet.RecalculateOffset(elementLine);

                  data.DistanceFromMeasureSegment = data.NoggingSettings.Settings.Array1.Offset;

                  var type = externalElement.GetObjectTypeAsElement();
                  data.TypeUID = type.UniqueId;

                  data.UpdateTypeInfo(frameManager.FrameHost.Document);

                  data.Rotate180 = false;
                  data.Rotate90 = false;

                  data.UseCoreData = false;

                  // The created segment follows the projected line and holds the external element
                  // as its only framing beam, so GetAllBeams on this segment returns that element,
                  // which the cut manager relies on.
                  data.CreatedSegment = new FrameSegment(elementLine);

                  data.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams =
                    new List<FramingBeam>();

                  data.CreatedSegment.ProfileCurve.FramingBeamsMngr.AddFramingBeam(
                    new FramingBeam(externalElement, ""));

                  // Registers the data with the frame and records the host's UniqueId on the
                  // external element through StudInfo.
                  frameManager.Frame.AdditionalElementsManager.Horizontal.Add(data);

                  StudInfo.PersistOn(externalElement, frameManager.FrameHost.UniqueId);

                  // Both element endpoints are projected onto the plane through
                  // startIntersectionPoint with the frame normal, so the offsets are measured in
                  // the frame plane.
                  startPoint = ProjectionUtils.PointProjectionOnPlane(frameManager.Frame.CommonWallFrameInfo.FrameV.Normal,
                    startIntersectionPoint, startPoint);
                  endPoint = ProjectionUtils.PointProjectionOnPlane(frameManager.Frame.CommonWallFrameInfo.FrameV.Normal,
                    startIntersectionPoint, endPoint);

                  // StartOffset is the signed distance from the start-side intersection to the
                  // element's start, measured against the line direction, and EndOffset is the
                  // signed distance from the end-side intersection to its end, measured along it.
                  var startDistance = PointUtils.GetDistanceInVerctorWithSign(startIntersectionPoint, startPoint,
                    elementLine.Direction.Negate());

                  var endDistance =
                    PointUtils.GetDistanceInVerctorWithSign(endIntersectionPoint, endPoint,
                      elementLine.Direction);

                  // After a swap, each intersection point is paired with the opposite endpoint;
                  // for example, a line drawn right to left has its end point at the left stud,
                  // which after the swap is the start segment.
                  if (isSwapped)
                  {
                    startDistance = PointUtils.GetDistanceInVerctorWithSign(endIntersectionPoint, startPoint,
                      elementLine.Direction.Negate());

                    endDistance =
                      PointUtils.GetDistanceInVerctorWithSign(startIntersectionPoint, endPoint,
                        elementLine.Direction);
                  }

                  data.StartOffset = startDistance;
                  data.EndOffset = endDistance;
                  data.HorizontalAdditionalElementType = AdditionalHorizontalElementType.AddedAsExternalElement;

                  data.SplitCrossedStudsVertically = _vertically;
                }
              }
            }
          }
          catch (Exception e)
          {
          }
        }
      }
      catch (Exception e)
      {
      }
    }

    /// <summary>
    /// Returns the element's curve pushed onto the datum plane by PushCurveOnPlaneShaftLike, or
    /// null when the result is not a Line.
    /// </summary>
    public static Autodesk.Revit.DB.Line ProjectExternalAddinionalElementLineToFramePlane(Autodesk.Revit.DB.Element externalBeam,
      WallFramingManager frameManager)
    {
      var beanLineToPlane = frameManager.DatumPlane.PushCurveOnPlaneShaftLike(externalBeam.GetLocationCurveCurve()) as Autodesk.Revit.DB.Line;

      return beanLineToPlane;
    }
  }
}
