using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The king studs on the left and right side of an opening, with the extra offset by which
    /// the kings of a side are pushed away from the opening.
    /// </summary>
    public class KingStudManager : TrimmerStudManager
    {
        public double AdditionalLeftKingsOffset { get; set; }

        public double AdditionalRightKingsOffset { get; set; }

        public bool Rotate180First { get; set; }

        public bool Rotate180Second { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public KingStudManager() { }

        public KingStudManager(int count) : base(count) { }

        public double GetAdditionalOffset(FrameSide side)
        {
            return side == FrameSide.Right ? AdditionalRightKingsOffset : AdditionalLeftKingsOffset;
        }

        /// <summary>
        /// Every king segment with the UID of the opening the kings belong to.
        /// </summary>
        public IEnumerable<Tuple<VerticalFrameSegment, string>> GetAllSegmentsWithOpeningUid()
        {
            return GetAllSegments().Select(x => Tuple.Create(x, AttachedToOpeningUid)).ToList();
        }
    }
}
