/*
 * Cuts strips off the top and bottom of a part at offsets taken from a sheathing layout, then
 * keeps the middle piece and hides the strips. ApplyOffsetAsCutOff finds the part's height and
 * width bounds in the host's frame vectors, builds one split line near each end and splits the
 * part. It then asks GetMainPartAfterSplitOff which resulting parts lie beyond those lines. Both
 * steps share the frame vectors of the FramingHost given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using Autodesk.Revit.DB;
using PartUtilities = BelveTra.ElementUtils.PartUtilities.PartUtilities;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.OffsetSplit
{
    public class OffsetAsSplitOfParts
    {
        private readonly FrameVectorBase _fv;
        private readonly FramingHost _frameHost;
        public OffsetAsSplitOfParts(FramingHost frameHost)
        {
            _frameHost = frameHost;
            _fv = _frameHost.Fv;
        }

        /// <summary>
        /// Returns the input part when it is null or both offsets are zero. Any exception is
        /// swallowed, and the value held at that moment is returned, which is the input part until
        /// the split result is picked.
        /// </summary>
        public Part ApplyOffsetAsCutOff(Part part, SheathingLayout sheathingLayout)
        {
            Part mainPartAfterSplitOff = part;
            try
            {
                if (part != null)
                {
                    var topPoints = PartAnalyzer.GetPartProfile(part, _fv, out _);
                    var bounds = topPoints.GetEndPoints(true).GetFromPointsByDirection(_fv.BottomToTop, _fv.LeftToRight);

                    List<SplittingCurve> splitCurves = new List<SplittingCurve>();

                    double topOffset = sheathingLayout.TopSplitOffOffset;
                    double bottomOffset = sheathingLayout.BottomSplitOffOffset;

                    if (!topOffset.IsZero() || !bottomOffset.IsZero())
                    {
                        // The top line sits topOffset below the upper height bound and the bottom
                        // line sits bottomOffset above the lower one. For example, bounds 0 and 10
                        // with offsets 0.5 and 1 give lines at 9.5 and 1. Both lines are added
                        // even when only one offset is non-zero.
                        var topStartPoint = bounds.Height.Plane2.Origin + (_fv.BottomToTop.Negate() * topOffset);
                        var topLine = bounds.Width.GetLineBetweenBounds(topStartPoint, true);
                        var bottomStartPoint = bounds.Height.Plane1.Origin + (_fv.BottomToTop * bottomOffset);
                        var bottomLine = bounds.Width.GetLineBetweenBounds(bottomStartPoint, true);

                        splitCurves.Add(new SplittingCurve(topLine));
                        splitCurves.Add(new SplittingCurve(bottomLine));

                        new SinglePartSplitter(_frameHost).Split(part, splitCurves);

                        // The planes face outward, the top one along BottomToTop and the bottom
                        // one against it, so a part counts as split off when its profile reaches
                        // beyond either line.
                        mainPartAfterSplitOff = GetMainPartAfterSplitOff(PartUtilities.GetAllParts(part), new List<Plane>
                        {
                            Plane.CreateByNormalAndOrigin(_fv.BottomToTop, topStartPoint),
                            Plane.CreateByNormalAndOrigin(_fv.BottomToTop.Negate(), bottomStartPoint)
                        },
                        out var splitOffParts);

                        //hiding split off parts from model

                        splitOffParts.ForEach(p => PartUtilities.HidePart(p, true));

                        DocumentRefreshUtils.RegenerateDocument(mainPartAfterSplitOff.Document);

                        if (mainPartAfterSplitOff == null && part.IsValidElement())
                        {
                            mainPartAfterSplitOff = part;
                        }
                    }
                }
            }
            catch
            {

            }

            return mainPartAfterSplitOff;
        }

        private Part GetMainPartAfterSplitOff(List<Part> allParts, List<Plane> splitOffPlanes, out List<Part> splitOffParts)
        {
            splitOffParts = new List<Part>();

            // With a single part nothing was split off, so that part is returned and the out list
            // stays empty.
            if (allParts.Count == 1)
            {
                return allParts.FirstOrDefault();
            }

            var partAndProfile = allParts.Select(x =>
                new { Part = x, Profile = PartAnalyzer.GetPartProfile(x, _fv, out _) }).ToList();
            foreach (var splitOffPlane in splitOffPlanes)
            {
                // A part is flagged when the start point of any of its profile curves lies on the
                // normal's side of a plane. A part matching both planes is added twice, which the
                // Except below tolerates.
                splitOffParts.AddRange(partAndProfile.FindAll(x => x.Profile.Any(c =>
                        VectorUtils.GetVector(splitOffPlane.Origin, c.GetEndPoint(0)).IsVectorPointingToSide(splitOffPlane.Normal)))
                    .Select(x => x.Part).ToList());
            }

            var mainPart = allParts.Except(splitOffParts).FirstOrDefault();
            // The main part is the first part not flagged. If every part was flagged, the first
            // part of the list is returned instead.
            return mainPart ?? allParts.FirstOrDefault();
        }

    }
}
