using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header
{
    /// <summary>
    /// The small frame above a header (or below a sill) of an opening with a sloped or stepped
    /// profile: its plates, its studs and ridge cripples. A profile split in pieces gets one child
    /// frame for every piece after the first.
    /// </summary>
    public class OpeningHeaderFrame
    {
        public bool IsHeader { get; set; } = true;

        public LeftProfileSegmentGroup<BottomProfileSegment> Segments { get; set; } = new LeftProfileSegmentGroup<BottomProfileSegment>();

        public List<VerticalFrameSegmentGroup> VerticalSegmentGroups { get; set; } = new List<VerticalFrameSegmentGroup>();

        public TopRidgeCrippleManager TopCripleRidges { get; set; }

        public List<OpeningHeaderFrame> ChildFrames { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public OpeningHeaderFrame() { }

        public OpeningHeaderFrame(ProfileCurveModel profile, bool isHeader)
        {
            IsHeader = isHeader;
        }

        /// <summary>
        /// This frame and its child frames.
        /// </summary>
        public List<OpeningHeaderFrame> GetSingleHeaderFrames()
        {
            var frames = new List<OpeningHeaderFrame> { this };
            if (ChildFrames != null) frames.AddRange(ChildFrames.Where(x => x != null));
            return frames;
        }

        /// <summary>
        /// The plate segments of all pieces (with includeNulled also the uncut segments kept
        /// beside them).
        /// </summary>
        public List<BottomProfileSegment> GetAllSegments(bool includeNulled = false)
        {
            var all = new List<BottomProfileSegment>();
            foreach (var frame in GetSingleHeaderFrames())
            {
                foreach (var segment in frame.Segments?.Segments ?? new List<BottomProfileSegment>())
                {
                    if (segment == null) continue;
                    all.Add(segment);
                    if (includeNulled && segment.UnCutSegment is BottomProfileSegment unCut)
                        all.Add(unCut);
                }
            }
            return all;
        }

        public BottomProfileSegment GetMostLeftSegment() => Segments?.Segments?.FirstOrDefault();

        public BottomProfileSegment GetMostRightSegment() => Segments?.Segments?.LastOrDefault();

        public List<FamilyInstance> GetTopCrippleRidgeBeams(Document doc)
        {
            return GetSingleHeaderFrames().Where(x => x.TopCripleRidges?.CrippleRidges != null)
                .SelectMany(x => x.TopCripleRidges.CrippleRidges).Where(x => x != null)
                .SelectMany(x => x.GetAllBeams(doc)).ToList();
        }

        /// <summary>
        /// The members of the frame's studs (its vertical segments).
        /// </summary>
        public List<FamilyInstance> GetHeaderFrameStudBeams(Document doc)
        {
            return VerticalSegmentGroups?.Where(x => x?.Segments != null).SelectMany(x => x.Segments).Where(x => x != null)
                .SelectMany(x => x.GetAllBeams(doc)).ToList() ?? new List<FamilyInstance>();
        }

        public List<FamilyInstance> GetMostLeftBeams(Document doc) => GetMostLeftSegment()?.GetAllBeams(doc) ?? new List<FamilyInstance>();

        public List<FamilyInstance> GetMostRightBeams(Document doc) => GetMostRightSegment()?.GetAllBeams(doc) ?? new List<FamilyInstance>();

        /// <summary>
        /// Plates, studs and ridge cripples of all pieces.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            var beams = GetAllSegments().SelectMany(x => x.GetAllBeams(doc)).ToList();
            foreach (var frame in GetSingleHeaderFrames())
            {
                beams.AddRange(frame.VerticalSegmentGroups?.Where(x => x?.Segments != null)
                    .SelectMany(x => x.Segments).Where(x => x != null).SelectMany(x => x.GetAllBeams(doc)) ?? new List<FamilyInstance>());
            }
            beams.AddRange(GetTopCrippleRidgeBeams(doc));
            return beams;
        }

        /// <summary>
        /// The nearest point where a line from start, up (or down), meets a plate of this frame.
        /// </summary>
        public PointAndElement GetIntersection(FrameOpening fOpening, FrameVectorBase fv, Document doc, XYZ start, bool up, TotalFrame frame)
        {
            var line = LineUtils.NewLineBound(start, start + (up ? fv.BottomToTop : fv.BottomToTop.Negate()) * 100);
            var points = new List<PointAndElement>();
            foreach (var beam in GetAllSegments().SelectMany(x => x.GetAllBeams(doc)))
            {
                PointAndElement.FindIntersectionsMethod(line, beam, ref points, false);
            }
            return points.Any() ? PointAndElement.GetNearestPoint(start, points) : null;
        }
    }
}
