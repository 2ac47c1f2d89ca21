/*
 * Lists where a detail's origin is taken from along a stud or plate, and gives each choice a
 * localized caption and start, end and on-face tests.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

    public enum OriginPointType
    {
        StartPoint = 0,
        EndPoint,
        StartPointOnFace,
        EndPointOnFace,
        StartEndPointCloserToPickedPoint,
        StartAndEndPoint

    }

    public static class OriginPointTypeUtils
    {
        /// <summary>
        /// Values outside the enum get a fixed, untranslated caption.
        /// </summary>
        public static string GetCaption(this OriginPointType enu)
        {
            switch (enu)
            {
                case OriginPointType.StartPoint:
                    return FramingLocalizationUtils.GetString("globalCaptionStartPoint");
                case OriginPointType.EndPoint:
                    return FramingLocalizationUtils.GetString("globalCaptionEndPoint");
                case OriginPointType.StartPointOnFace:
                        return FramingLocalizationUtils.GetString("globalCaptionStartPointOnFace");
                case OriginPointType.EndPointOnFace:
                    return FramingLocalizationUtils.GetString("globalCaptionEndPointOnFace");
                case OriginPointType.StartEndPointCloserToPickedPoint:
                    return FramingLocalizationUtils.GetString("globalCaptionStartEndPointCloserToPickedPoint");
                case OriginPointType.StartAndEndPoint:
                    return FramingLocalizationUtils.GetString("globalCaptionStartAndEndPoint");
                default:
                    return "-- No Transaltion --";
            }
        }

        /// <summary>
        /// StartEndPointCloserToPickedPoint and StartAndEndPoint count neither as start nor as end
        /// in these two tests.
        /// </summary>
        public static bool IsOnStart(this OriginPointType enu)
        {
            return enu == OriginPointType.StartPoint || enu == OriginPointType.StartPointOnFace;
        }

        public static bool IsOnEnd(this OriginPointType enu)
        {
            return enu == OriginPointType.EndPoint || enu == OriginPointType.EndPointOnFace;
        }

        public static bool IsOnPointOnFace(this OriginPointType enu)
        {
            return enu == OriginPointType.StartPointOnFace || enu == OriginPointType.EndPointOnFace;
        }
    }
}
