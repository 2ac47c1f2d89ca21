using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// A stud line: a vertical segment of the frame between the bottom plate (BottomUID) and the
    /// top plate (TopUID) it joins.
    /// </summary>
    public class VerticalFrameSegment : FrameSegment
    {
        public string TopUID { get; set; } = "";

        public string BottomUID { get; set; } = "";

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public VerticalFrameSegment() { }

        public VerticalFrameSegment(Curve curve, int number, FrameSide side) : base(curve, number, side)
        {
        }

        /// <summary>
        /// Another kind of segment seen as a stud line: it shares that segment's profile curve,
        /// and so its members.
        /// </summary>
        public VerticalFrameSegment(ProfileSegment segment)
        {
            ProfileCurve = segment.ProfileCurve;
            Number = segment.Number;
            Side = segment.Side;
        }

        /// <summary>
        /// Copy of this segment that keeps the UID of the given one, so the elements already placed
        /// for that segment are updated rather than recreated.
        /// </summary>
        public T CloneWithUID<T>(T withUid) where T : VerticalFrameSegment
        {
            var result = (T)MemberwiseClone();
            result.UID = withUid.UID;
            if (result.ProfileCurve != null && withUid.ProfileCurve != null)
            {
                result.ProfileCurve.FramingBeamsMngr = withUid.ProfileCurve.FramingBeamsMngr;
            }
            return result;
        }

        public static bool HasFramingBeams(VerticalFrameSegment segment)
        {
            return segment?.HasFramingBeams() == true;
        }

        /// <summary>
        /// A segment built around one picked member: the member's location line, the number, side
        /// and plate links of the segment it was found in, and the member alone on it.
        /// </summary>
        public static VerticalFrameSegment Convert(Element beam, IProfileCurve foundIn, string tag)
        {
            var curve = (beam?.Location as LocationCurve)?.Curve ?? foundIn?.ProfileCurve?.GetCurve();
            var segment = foundIn as ProfileSegment;
            var result = new VerticalFrameSegment(curve, segment?.Number ?? 0, segment?.Side ?? FrameSide.Left)
            {
                RoofSlope = segment?.RoofSlope ?? 0
            };
            if (foundIn is VerticalFrameSegment vertical)
            {
                result.TopUID = vertical.TopUID;
                result.BottomUID = vertical.BottomUID;
            }
            result.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(new FramingBeam(beam, tag));
            return result;
        }

        /// <summary>
        /// Marks the member as lying on the left or the right side of the frame (the Left and
        /// Right parameters of the framing family).
        /// </summary>
        public static void SetSideParameterToBeam(Element beam, FrameSide side)
        {
            ParameterUtilsAc.SetParameterValue(beam, GLOBAL_PARAMETERS.LEFT_SIDE, side == FrameSide.Left ? 1 : 0);
            ParameterUtilsAc.SetParameterValue(beam, GLOBAL_PARAMETERS.RIGHT_SIDE, side == FrameSide.Right ? 1 : 0);
        }
    }
}
