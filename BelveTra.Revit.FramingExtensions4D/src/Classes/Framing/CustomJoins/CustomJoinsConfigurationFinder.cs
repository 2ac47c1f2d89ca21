/*
 * Extension methods on TotalFrame that find the custom connection a framing segment belongs to,
 * either straight from a vertical segment lookup by UID or through the stud type of any segment.
 * Only vertical studs resolve to a connection, which is the frame's stud block.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    public static class CustomJoinsConfigurationFinder
    {
        /// <summary>
        /// The vertical segment lookup returns the custom join as an out value; the segment and
        /// stud are not used, so null comes back whenever the lookup sets none.
        /// </summary>
        public static CustomConnectionBase GetCustomConnectionBySegmentUid(this TotalFrame frame, string segmentUid)
        {
            var segment = frame.FindVerticalSegmentByBeamUid(segmentUid, out var stud, out var customJoin);
            return customJoin;
        }

        /// <summary>
        /// Returns null when no segment with this UID exists in the frame.
        /// </summary>
        public static CustomConnectionBase GetCustomConnectionBySegment(this TotalFrame frame, ProfileSegment segment)
        {
            var vSegment = frame.FindAnySegmentByBeamUid(segment.UID, out var studType);
            if (vSegment != null)
            {
                return GetCustomConnectionByStudType(frame, studType);
            }
            return null;
        }

        /// <summary>
        /// Only VerticalStud maps to a connection; every other stud type returns null.
        /// </summary>
        static CustomConnectionBase GetCustomConnectionByStudType(TotalFrame frame, StudType studType)
        {
            switch(studType)
            {
                case StudType.VerticalStud: return frame.GetStudBlock();
            }
            return null;
        }
    }
}
