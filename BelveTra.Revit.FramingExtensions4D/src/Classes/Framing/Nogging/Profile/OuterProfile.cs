using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile
{
    /// <summary>
    /// The members that bound the bays of a frame for blocking: plates, frame ends, and the
    /// verticals and horizontals (with the uid of the opening they belong to).
    /// </summary>
    public class OuterProfile
    {
        public List<ProfileSegment> BottomProfile { get; set; } = new List<ProfileSegment>();

        public List<ProfileSegment> TopProfile { get; set; } = new List<ProfileSegment>();

        public List<ProfileSegment> TopBottomProfile { get; set; } = new List<ProfileSegment>();

        public List<EndFrameSegment> SideProfile { get; set; } = new List<EndFrameSegment>();

        /// <summary>
        /// Verticals with the uid of their opening and of their joined opening.
        /// </summary>
        public List<Tuple<VerticalFrameSegment, string, string>> VerticalsAndOpenings { get; set; } = new List<Tuple<VerticalFrameSegment, string, string>>();

        /// <summary>
        /// Horizontals (as segments) with the uid of their opening.
        /// </summary>
        public List<Tuple<VerticalFrameSegment, string>> HorizontalsAndOpenings { get; set; } = new List<Tuple<VerticalFrameSegment, string>>();
    }
}
