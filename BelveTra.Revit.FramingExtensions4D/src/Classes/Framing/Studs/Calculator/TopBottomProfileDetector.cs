using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator
{
    /// <summary>
    /// The outline studs are cut against: only the top and bottom curves of the host's profile, so
    /// a stud line near a frame end is not cut by the end's side curves; the whole profile when
    /// the top and bottom are not known.
    /// </summary>
    public static class TopBottomProfileDetector
    {
        public static CurveArray GetFrameFrameHostProfileForStuds(WallFramingManager frameManager)
        {
            var model = frameManager.FrameHostProfileCurveModel;
            if (model?.TopCurves == null || model.BottomCurves == null || model.TopCurves.Count == 0 || model.BottomCurves.Count == 0)
                return frameManager.FrameHostProfile.Profile;

            var profile = new CurveArray();
            model.BottomCurves.ForEach(x => profile.Append(x));
            model.TopCurves.ForEach(x => profile.Append(x));
            return profile;
        }
    }
}
