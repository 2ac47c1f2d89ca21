using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The studs on the left and right side of an opening (trimmers, kings, top trimmers). Each
    /// segment of a side is one stud, the first one nearest to the opening.
    /// </summary>
    public class TrimmerStudManager
    {
        public VerticalFrameSegmentGroup LeftStuds { get; set; } = new VerticalFrameSegmentGroup(FrameSide.Left);

        public VerticalFrameSegmentGroup RightStuds { get; set; } = new VerticalFrameSegmentGroup(FrameSide.Right);

        public string AttachedToOpeningUid { get; set; } = "";

        public bool IsPreassembled { get; set; }

        public TrimmerType TrimmersType { get; set; } = TrimmerType.BottomFrameToHeader;

        /// <summary>
        /// Studs per side the configuration asks for.
        /// </summary>
        public int CountLeft { get; set; }

        public int CountRight { get; set; }

        public TrimmerStudManager() { }

        public TrimmerStudManager(int count)
        {
            CountLeft = count;
            CountRight = count;
        }

        public bool HasCount()
        {
            return HasCount(FrameSide.Left) || HasCount(FrameSide.Right);
        }

        public bool HasCount(FrameSide side)
        {
            return (side == FrameSide.Right ? CountRight : CountLeft) > 0;
        }

        public bool HasTrimmers()
        {
            return GetAllSegments().Any();
        }

        public List<VerticalFrameSegment> GetAllSegments()
        {
            var all = new List<VerticalFrameSegment>();
            all.AddRange(GetLeftSegments());
            all.AddRange(GetRightSegments());
            return all;
        }

        /// <summary>
        /// Every segment paired with the uid of the opening the trimmers belong to.
        /// </summary>
        public IEnumerable<Tuple<VerticalFrameSegment, string>> GetAllSegmentsWithOpeningUid()
        {
            return GetAllSegments().Select(x => new Tuple<VerticalFrameSegment, string>(x, AttachedToOpeningUid));
        }

        public virtual List<VerticalFrameSegment> GetLeftSegments()
        {
            return LeftStuds?.Segments?.Where(x => x != null).ToList() ?? new List<VerticalFrameSegment>();
        }

        public virtual List<VerticalFrameSegment> GetRightSegments()
        {
            return RightStuds?.Segments?.Where(x => x != null).ToList() ?? new List<VerticalFrameSegment>();
        }

        public VerticalFrameSegment GetLeftSegment()
        {
            return GetLeftSegments().FirstOrDefault();
        }

        public VerticalFrameSegment GetRightSegment()
        {
            return GetRightSegments().FirstOrDefault();
        }

        public virtual List<FamilyInstance> GetAllBeams(Document doc, Predicate<TrimmerStudManager> filter = null)
        {
            var all = new List<FamilyInstance>();
            all.AddRange(GetLeftBeams(doc, filter));
            all.AddRange(GetRightBeams(doc, filter));
            return all;
        }

        public virtual List<FamilyInstance> GetLeftBeams(Document doc, Predicate<TrimmerStudManager> filter = null)
        {
            return GetBeams(doc, LeftStuds, filter);
        }

        public virtual List<FamilyInstance> GetRightBeams(Document doc, Predicate<TrimmerStudManager> filter = null)
        {
            return GetBeams(doc, RightStuds, filter);
        }

        private List<FamilyInstance> GetBeams(Document doc, VerticalFrameSegmentGroup group, Predicate<TrimmerStudManager> filter)
        {
            if (filter != null && !filter(this) || group?.Segments == null) return new List<FamilyInstance>();
            return group.Segments.Where(x => x != null).SelectMany(x => x.GetAllBeams(doc)).ToList();
        }

        /// <summary>
        /// How wide the placed studs of the side (both sides when side is null) are along the
        /// frame's left-to-right direction: from the leftmost stud face to the rightmost one, each
        /// stud taken as its section width B around its axis. 0 when no stud is placed.
        /// </summary>
        public double GetWidth(TotalFrame frame, Document doc, FrameSide? side = null)
        {
            var beams = side == FrameSide.Left ? GetLeftBeams(doc)
                : side == FrameSide.Right ? GetRightBeams(doc)
                : GetAllBeams(doc);
            XYZ leftToRight = frame?.CommonWallFrameInfo?.FrameV?.LeftToRight;
            if (beams == null || beams.Count == 0 || leftToRight == null)
            {
                return 0;
            }

            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (var beam in beams)
            {
                if (!(beam?.Location is LocationCurve locationCurve) || locationCurve.Curve == null)
                {
                    continue;
                }
                XYZ center = locationCurve.Curve.Evaluate(0.5, true);
                double position = center.DotProduct(leftToRight);
                double halfWidth = FramingBeamUtils.GetB(beam) / 2;
                min = Math.Min(min, position - halfWidth);
                max = Math.Max(max, position + halfWidth);
            }
            return max > min ? max - min : 0;
        }

        /// <summary>
        /// Whether framing at header level passes the studs of the side; distance is how far it
        /// passes and lastElement the stud that stops it.
        /// </summary>
        public bool GetPassThroughDistanceTop(Document doc, out double distance, out FamilyInstance lastElement, StudType headerStudType, FrameSide side)
        {
            bool result = GetPassThrough(true, headerStudType, side, out distance, out double _, out int index);
            lastElement = GetBeamAt(doc, side, index);
            return result;
        }

        public bool GetPassThroughDistanceBottom(Document doc, out double distance, out FamilyInstance lastElement, FrameSide side)
        {
            bool result = GetPassThrough(false, StudType.INVALID, side, out distance, out double _, out int index);
            lastElement = GetBeamAt(doc, side, index);
            return result;
        }

        /// <summary>
        /// Studs without a block layout let nothing pass.
        /// </summary>
        protected virtual bool GetPassThrough(bool top, StudType headerStudType, FrameSide side, out double distance, out double flange, out int index)
        {
            distance = 0;
            flange = 0;
            index = -1;
            return false;
        }

        private FamilyInstance GetBeamAt(Document doc, FrameSide side, int index)
        {
            var beams = side == FrameSide.Right ? GetRightBeams(doc) : GetLeftBeams(doc);
            return index >= 0 && index < beams.Count ? beams[index] : null;
        }
    }
}
