using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Brings the host slope and layer width that move headers and sills of openings in sloped
    /// hosts up to date on a frame read back from the host (older frames stored none).
    /// </summary>
    public static class SkylightOpeningDataUtils
    {
        public static void RefreshSkylightData(TotalFrame frame, FramingHost frameHost)
        {
            if (frame?.FrameOpenings == null)
                return;

            double slope = frame.CommonWallFrameInfo?.FrameHostSlope ?? 0;
            double layerWidth = frame.GetCurrentLayerWidth();
            foreach (FrameOpening fOpening in frame.FrameOpenings)
            {
                if (fOpening?.OpeningInfo == null)
                    continue;

                if (fOpening.OpeningInfo.SkylightOpeningInfo == null)
                {
                    fOpening.OpeningInfo.SkylightOpeningInfo = new FrameOpeningInfo.SkylightInfo();
                }
                fOpening.OpeningInfo.SkylightOpeningInfo.FrameHostSlope = slope;
                fOpening.OpeningInfo.SkylightOpeningInfo.CurrentLayerWidth = layerWidth;
            }
        }
    }
}
