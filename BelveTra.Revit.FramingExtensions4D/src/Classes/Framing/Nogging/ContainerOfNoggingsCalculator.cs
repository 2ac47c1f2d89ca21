/*
 * Builds the bays that noggings fill from the frame's vertical segments. It takes the frame's side
 * segments, and optionally its studs, keeping those whose profile curve yields a curve, and sorts
 * them along the frame's left-to-right direction. Neighbouring entries in that sorted list are
 * then paired into bays, or only the outermost two are paired into one bay.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
    /// <summary>
    /// The bays that noggings fill: the spaces between neighbouring verticals of the frame (its
    /// end studs and studs), left to right.
    /// </summary>
    public class ContainerOfNoggingsCalculator
    {
        private readonly WallFramingManager _frameManager;
        private readonly Document _doc;
        private readonly HostObjectProfileInLayer _frameHostProfile;

        public ContainerOfNoggingsCalculator(WallFramingManager frameManager, Document doc, HostObjectProfileInLayer frameHostProfile)
        {
            _frameManager = frameManager;
            _doc = doc;
            _frameHostProfile = frameHostProfile;
        }

        /// <summary>
        /// One bay between each pair of neighbouring verticals.
        /// </summary>
        public List<ContainerOfNoggings> CalculateVerticalContainers()
        {
            var sides = GetSortedSides(true);
            var result = new List<ContainerOfNoggings>();
            // With n sorted sides there are n-1 bays; for example, sides A, B, C give (A,B) and
            // (B,C), and fewer than two sides give an empty list.
            for (int i = 0; i < sides.Count - 1; i++)
            {
                result.Add(new ContainerOfNoggings { SideOneOfContainer = sides[i], SideTwoOfContainer = sides[i + 1] });
            }
            return result;
        }

        /// <summary>
        /// The single bay between the frame's two ends, or null without two ends.
        /// </summary>
        public ContainerOfNoggings CalculateSingleVerticalContainerFromFrame()
        {
            var sides = GetSortedSides(false);
            // Without studs only the side segments are sorted, so First and Last are the outermost
            // ends of the frame.
            return sides.Count < 2 ? null : new ContainerOfNoggings { SideOneOfContainer = sides.First(), SideTwoOfContainer = sides.Last() };
        }

        private List<CurveAndVerticalSegment> GetSortedSides(bool includeStuds)
        {
            var frame = _frameManager.Frame;
            var segments = new List<VerticalFrameSegment>();
            // A null SideSegments list is treated as having no sides.
            segments.AddRange(frame.SideSegments ?? new List<EndFrameSegment>());
            if (includeStuds)
            {
                segments.AddRange(frame.GetStudSegments());
            }
            // Null segments and segments whose profile curve gives no curve are dropped, so every
            // side in a bay has a curve.
            var sides = segments.Where(x => x?.ProfileCurve?.GetCurve() != null)
                .Select(x => new CurveAndVerticalSegment(x.ProfileCurve.GetCurve(), x, null)).ToList();
            // Sorting along LeftToRight makes list order match position, so list neighbours are
            // neighbours in the frame.
            sides.Sort(new CurveAndVerticalSegmentByDirectionComparer(frame.CommonWallFrameInfo.FrameV.LeftToRight, _doc));
            return sides;
        }
    }
}
