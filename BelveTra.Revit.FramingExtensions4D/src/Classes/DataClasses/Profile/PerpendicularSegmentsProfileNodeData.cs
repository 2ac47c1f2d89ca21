/*
 * Three settable flags for a profile node: whether the left and right segments are perpendicular,
 * and whether the left one must stay unshortened.
 */
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class PerpendicularSegmentsProfileNodeData
    {
        public PerpendicularSegmentsProfileNodeData() { }

        public Boolean LeftSegmentMustRemainUnshorthened { get; set; }
        public Boolean RightSegmentIsPerpendicular { get; set; }
        public Boolean LeftSegmentIsPerpendicular { get; set; }
    }
}
