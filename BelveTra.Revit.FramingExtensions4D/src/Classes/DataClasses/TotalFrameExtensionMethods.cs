using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Settings of a frame read through its framing configuration.
    /// </summary>
    public static class TotalFrameExtensionMethods
    {
        /// <summary>
        /// The material the frame is built of (wood, steel, log...).
        /// </summary>
        public static ConfigurationType GetConfigurationType(this TotalFrame frame)
        {
            return frame?.GetDefaultFrameInfo()?.DefaultCommonFramingSettings?.ConfigType ?? ConfigurationType.Wood;
        }

        /// <summary>
        /// Plates lie in the plane of the host: a wall's plates in the wall, those of floors and
        /// roofs turned by their slope (the profile is then not shifted by the host's angle with
        /// the ground, which is a right angle for a wall).
        /// </summary>
        public static bool IsTopRotateBySlope(this TotalFrame frame, ProfileSegment segment = null)
        {
            return true;
        }

        public static bool IsBottomRotateBySlope(this TotalFrame frame, ProfileSegment segment = null)
        {
            return true;
        }

        /// <summary>
        /// A top or bottom plate segment follows its plate setting; any other segment takes the
        /// given default.
        /// </summary>
        public static bool IsRotateBySlope(this TotalFrame frame, ProfileSegment segment, bool defaultValue)
        {
            if (segment is Plate.Segments.TopProfileSegment) return frame.IsTopRotateBySlope(segment);
            if (segment is Plate.Segments.BottomProfileSegment) return frame.IsBottomRotateBySlope(segment);
            return defaultValue;
        }

        public static bool IsRotateBySlope(this TotalFrame frame, string segmentUid, bool defaultValue)
        {
            return frame.IsRotateBySlope(Services.Search.SegmentsInFameExtensions.SearchAnyPlateSegment(frame, segmentUid), defaultValue);
        }
    }
}
