/*
 * Resets the end offsets of a frame's left and right end segments so they line up with the nearest
 * vertical beams of the host's main frame. The constructor captures the document, host,
 * configuration type and datum plane from the manager once. The public method collects candidate
 * beams from the main frame: the innermost opening kings, every beam of each stud, and one beam
 * from each end that holds more than one. It sorts them along the datum plane's left-to-right
 * direction and passes the first to the left end and the last to the right end. The private
 * overload turns each pair into a distance stored as FrameHostEndOffset.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds
{
    public class RecalculateFrameEndsExtensionByMainFrame
    {
        #region Constructors
        public RecalculateFrameEndsExtensionByMainFrame(WallFramingManager frameManager)
        {
            _doc = frameManager.FrameHost.Document;
            _frameHost = frameManager.FrameHost;
            // The configuration type is fixed at construction, so a later change to the frame's
            // configuration does not reach this instance.
            _ct = frameManager.Frame.GetConfigurationType();
            _datumPlane = frameManager.DatumPlane;
        }
        #endregion

        #region Private Fields
        private readonly Document _doc;
        private FramingHost _frameHost;
        private readonly ConfigurationType _ct;
        private readonly FrameDatumPlane _datumPlane;
        #endregion
        #region Methods
        /// <summary>
        /// Does nothing for wood frames, when frame-end splits are disabled for the document, when
        /// no end asks for recalculation, or when the host has no main frame. An exception ends the
        /// pass and keeps any offset already written.
        /// </summary>
        public void RecalculateFrameExtensionByMainFrame(List<EndFrameSegment> frameEnds)
        {
            try
            {
                if (_ct != ConfigurationType.Wood)
                {
                    if (GLOBAL_SETTINGS.IsFrameEndSplitsEnabled(_ct, _doc))
                    {
                        if (frameEnds.Any(x => x.ConnectionConfig.RecalculateFrameEndOffsetByMainFrame))
                        {
                            TotalFrame mainFrame = _frameHost.GetMainFrame();
                            if (mainFrame != null)
                            {
                                List<LineBeamAndSegmentUID> ends = new List<LineBeamAndSegmentUID>();
                                // Only the most inside kings of each opening are fetched, per the
                                // settings object.
                                List<LineBeamAndSegmentUID> kingsAndTrimers = mainFrame.GetOpeningBeamsVerticalLinesAndBeams(_doc, FetchOpeningVerticalLinesAndBeamsSettings.GetOnlyMostInsideKingsSettings());
                                ends.AddRange(kingsAndTrimers);

                                var studs = mainFrame.GetStudSegments().ToList();
                                // Studs without beams are dropped, and each remaining stud adds
                                // all its beams with an empty UID and an INVALID stud type.
                                studs.RemoveAll(x => !x.ProfileCurve.HasBeams(_doc));

                                EndFrameSegment leftEnd = mainFrame.GetLeftEndFrameSegment();
                                foreach (VerticalFrameSegment vfs in studs)
                                {
                                    var mainFrameEnd = vfs.GetAllBeams(_doc);
                                    if (mainFrameEnd.Any())
                                    {
                                        mainFrameEnd.ForEach(x => ends.Add(
                                        new LineBeamAndSegmentUID(
                                            x.GetLocationCurveLineAsCopy(),
                                            "",
                                            x, StudType.INVALID)));
                                    }
                                }


                                try
                                {
                                    // With this flag false, an end contributes a beam only when it
                                    // holds more than one.
                                    bool wallSweepOrRevealIsHosted = false;
                                    var leftEndBeams = leftEnd.GetAllBeams(_doc);
                                    if ((leftEndBeams.Count > 1) || wallSweepOrRevealIsHosted)
                                    {
                                        // Keeps beams whose facing orientation is parallel to the
                                        // main frame's left-to-right direction, in either sense,
                                        // and adds the last one left.
                                        leftEndBeams.RemoveAll(x => !VectorUtils.IsVectorsEqualAnySide(x.FacingOrientation, mainFrame.CommonWallFrameInfo.FrameV.LeftToRight));
                                        if (leftEndBeams.Count > 0)
                                        {
                                            ends.Add(new LineBeamAndSegmentUID(
                                            leftEndBeams.Last().GetLocationCurveLineAsCopy(),
                                            "",
                                            leftEndBeams.Last(), StudType.INVALID));
                                        }
                                    }


                                    // The right end shares the left end's try block, so a failure
                                    // while reading the left end also skips the right end's
                                    // candidates.
                                    EndFrameSegment rightEnd = mainFrame.GetRightEndFrameSegment();
                                    var rightEndBeams = rightEnd.GetAllBeams(_doc);
                                    if ((rightEndBeams.Count > 1) || wallSweepOrRevealIsHosted)
                                    {
                                        rightEndBeams.RemoveAll(x => !VectorUtils.IsVectorsEqualAnySide(x.FacingOrientation, mainFrame.CommonWallFrameInfo.FrameV.LeftToRight));
                                        if (rightEndBeams.Count > 0)
                                        {
                                            ends.Add(new LineBeamAndSegmentUID(
                                           rightEndBeams.Last().GetLocationCurveLineAsCopy(),
                                           "",
                                           rightEndBeams.Last(), StudType.INVALID));
                                        }
                                    }
                                }
                                catch { }


                                // After sorting along left-to-right, the first entry is the
                                // leftmost candidate and the last is the rightmost. With a single
                                // candidate, both ends are measured against the same beam.
                                ends.Sort(new LineBeamAndSegmentUIDByDirectionComparer(_datumPlane.LeftToRight));

                                LineBeamAndSegmentUID left = ends.FirstOrDefault();
                                LineBeamAndSegmentUID right = ends.LastOrDefault();

                                if (left != null)

                                {
                                    // When no end segment is on that side, null is passed and the
                                    // overload's try turns it into no change.
                                    RecalculateFrameExtensionByMainFrame(
                                        frameEnds.FirstOrDefault(x => x.Side == FrameSide.Left), left.SegmentBeam);
                                }

                                if (right != null)
                                {
                                    RecalculateFrameExtensionByMainFrame(
                                        frameEnds.FirstOrDefault(x => x.Side == FrameSide.Right), right.SegmentBeam);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Changes the offset only when the segment requests recalculation and a beam was found.
        /// The distance is measured with the datum plane's left-to-right direction, between the
        /// segment curve's end point and the end point of a copy of the beam's location curve.
        /// </summary>
        private void RecalculateFrameExtensionByMainFrame(EndFrameSegment endFrameSegment, FamilyInstance closestMainFrameElement)
        {
            try
            {
                if (endFrameSegment.ConnectionConfig.RecalculateFrameEndOffsetByMainFrame && closestMainFrameElement != null)
                {
                    endFrameSegment.ConnectionConfig.FrameHostEndOffset =
                        PointUtils.GetDistance(
                            endFrameSegment.ProfileCurve.GetEndPoint(),
                            closestMainFrameElement.GetLocationCurveCurveAsCopy().GetEndPoint(1), _datumPlane.LeftToRight);
                }
            }
            catch { }
        }
        #endregion
    }
}
