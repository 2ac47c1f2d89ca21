/*
 * Builds the cripple ridges of an opening's header frame, and, through SillCrippleRidgeUpdater,
 * those of its sill frame. For each single frame, CreateUpdateCrippleRidges finds the nodes where
 * one segment ends, another follows, and the complex updater asks for a ridge. It trims or extends
 * the stored ridge list to the node count, points each ridge's curve straight up from its node,
 * and lets Place lay out the block's members. The two classes differ only in which frame they read
 * and which end of the members is projected onto the segment line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame.CrippleRidge
{
    /// <summary>
    /// The cripple ridges of an opening's header frame: at each node where the frame's segments
    /// change slope and the header asks for a ridge (IsVerticalCreateRidges), the members of the
    /// ridge block stand on the header frame and run up to the top of the frame.
    /// </summary>
    public class CrippleRidgeUpdater
    {
        protected readonly WallFramingManager _frameManager;
        protected readonly FrameOpening _fOpening;
        /// <summary>
        /// Decides per segment whether the node at its end gets a ridge.
        /// </summary>
        protected readonly ComplexHeaderSillBase _complexUpdater;
        protected readonly RidgeBlock _ridgeBlock;

        public CrippleRidgeUpdater(WallFramingManager frameManager, FrameOpening fOpening, ComplexHeaderSillBase complexUpdater,
            OpeningOverlayManager overlayManager, FamilySymbol crippleSymbol, RidgeBlock ridgeBlock)
        {
            _frameManager = frameManager;
            _fOpening = fOpening;
            _complexUpdater = complexUpdater;
            _ridgeBlock = ridgeBlock;
        }

        /// <summary>
        /// Overridden for the sill frame. A null frame gives an empty list, so nothing is placed.
        /// </summary>
        protected virtual OpeningHeaderFrame GetFrame() => _fOpening.HeaderFrame;

        /// <summary>
        /// The members stand on the frame's segment (bottomAt) and run up to the profile.
        /// </summary>
        protected virtual void Place(VerticalFrameSegment ridge, Line segmentLine, IProfileIntersectionProvider intersectManager)
        {
            var frame = _frameManager.Frame;
            var up = frame.CommonWallFrameInfo.FrameV.BottomToTop;
            // bottomAt projects each member's point along up onto segmentLine, while topAt always
            // returns null.
            TrimmerUpdater.PlaceVerticalBlock(frame, _frameManager.FrameHost, _frameManager.FrameHostLevel, intersectManager, _ridgeBlock.Block, ridge,
                frame.CommonWallFrameInfo.FrameV.LeftToRight, 0, _fOpening.OpeningInfo.OpeningUID,
                point => TrimmerUpdater.GetPointOnLine(point, up, segmentLine), point => null);
        }

        public void CreateUpdateCrippleRidges()
        {
            try
            {
                // Without a block, existing ridges are left untouched as well.
                if (_ridgeBlock?.Block == null)
                {
                    return;
                }
                var doc = _frameManager.FrameHost.Document;
                var up = _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
                // One intersection provider, built from the host profile and datum plane, is
                // shared by every placement in this run.
                var intersectManager = new ProfileIntersectionProvider(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane);
                foreach (var single in GetFrame()?.GetSingleHeaderFrames() ?? new List<OpeningHeaderFrame>())
                {
                    // Segments without a profile curve are dropped first, so the indexes here are
                    // not those of the stored list.
                    var segments = single.Segments?.Segments?.Where(x => x?.ProfileCurve != null).ToList() ?? new List<DataClasses.Plate.Segments.BottomProfileSegment>();
                    var nodes = new List<Tuple<XYZ, Line>>();
                    // The last segment is never checked, since a node needs a following segment.
                    // Example: three segments check indexes 0 and 1, giving at most two nodes.
                    for (int i = 0; i < segments.Count - 1; i++)
                    {
                        if (_complexUpdater.IsVerticalCreateRidges(segments[i]))
                        {
                            // The node is the segment's end point; the segment's own line is kept
                            // so the members can be projected onto it.
                            nodes.Add(Tuple.Create(segments[i].ProfileCurve.GetEndPoint(), segments[i].ProfileCurve.GetLine()));
                        }
                    }

                    single.TopCripleRidges ??= new TopRidgeCrippleManager();
                    var ridges = single.TopCripleRidges.CrippleRidges;
                    // Surplus ridges are removed from the end, their beams first, so the list
                    // keeps one ridge per node in node order.
                    while (ridges.Count > nodes.Count)
                    {
                        ridges.Last()?.RemoveAllBeams(doc);
                        ridges.RemoveAt(ridges.Count - 1);
                    }
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        // A unit line upward from the node; it gives the ridge its position and
                        // direction, not its length.
                        var line = Line.CreateBound(nodes[i].Item1, nodes[i].Item1 + up);
                        if (i >= ridges.Count)
                        {
                            // New ridges take the node index as their number and are set to the
                            // left side.
                            ridges.Add(new VerticalFrameSegment(line, i, FrameSide.Left));
                        }
                        else
                        {
                            // An existing ridge is reused, and only its curve is moved to the new
                            // node.
                            ridges[i].ProfileCurve.SetCurve(line);
                        }
                        Place(ridges[i], nodes[i].Item2, intersectManager);
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// The same for the sill frame: the members run from the bottom of the frame up to the sill
    /// frame's segment.
    /// </summary>
    public class SillCrippleRidgeUpdater : CrippleRidgeUpdater
    {
        public SillCrippleRidgeUpdater(WallFramingManager frameManager, FrameOpening fOpening, ComplexHeaderSillBase complexUpdater,
            OpeningOverlayManager overlayManager, FamilySymbol crippleSymbol, RidgeBlock ridgeBlock)
            : base(frameManager, fOpening, complexUpdater, overlayManager, crippleSymbol, ridgeBlock)
        {
        }

        protected override OpeningHeaderFrame GetFrame() => _fOpening.SillFrame;

        /// <summary>
        /// The roles are swapped: bottomAt always returns null, and topAt projects each member's
        /// point along up onto the sill frame's segment.
        /// </summary>
        protected override void Place(VerticalFrameSegment ridge, Line segmentLine, IProfileIntersectionProvider intersectManager)
        {
            var frame = _frameManager.Frame;
            var up = frame.CommonWallFrameInfo.FrameV.BottomToTop;
            TrimmerUpdater.PlaceVerticalBlock(frame, _frameManager.FrameHost, _frameManager.FrameHostLevel, intersectManager, _ridgeBlock.Block, ridge,
                frame.CommonWallFrameInfo.FrameV.LeftToRight, 0, _fOpening.OpeningInfo.OpeningUID,
                point => null, point => TrimmerUpdater.GetPointOnLine(point, up, segmentLine));
        }
    }
}
