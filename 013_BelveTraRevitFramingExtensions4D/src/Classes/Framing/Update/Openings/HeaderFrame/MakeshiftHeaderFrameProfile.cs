using System.Collections.Generic;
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
    }
}
