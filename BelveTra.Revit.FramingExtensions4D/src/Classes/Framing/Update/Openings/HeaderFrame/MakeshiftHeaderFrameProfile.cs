using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    /// <summary>
    /// The outline of a header frame made from the header (top) and the header frame segments
    /// (bottom), each line with its member and segment UID; the studs of the frame stand between them.
    /// </summary>
    public class MakeshiftHeaderFrameProfile
    {
        public List<LineBeamAndSegmentUID> Top { get; set; } = new List<LineBeamAndSegmentUID>();

        public List<LineBeamAndSegmentUID> Bottom { get; set; } = new List<LineBeamAndSegmentUID>();

        public LineBeamAndSegmentUID Left { get; set; }

        public LineBeamAndSegmentUID Right { get; set; }

        /// <summary>
        /// The member of the top or bottom line with the segment UID a stud end joins, with that
        /// line's midpoint; null when the UID is on neither.
        /// </summary>
        public PointAndElement FindJoinsToOnEnd(string segmentUid)
        {
            var line = Top.Concat(Bottom).FirstOrDefault(x => x != null && x.SegmentUID == segmentUid);
            return line == null ? null : new PointAndElement(line.SegmentLine?.Evaluate(0.5, true), line.SegmentBeam);
        }
    }
}
