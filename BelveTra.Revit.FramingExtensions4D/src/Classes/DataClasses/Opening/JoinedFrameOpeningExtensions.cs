/*
 * Decides which king stud, trimmer and header configurations a joined opening uses. When the
 * wall's tool settings ask for it, a configuration is looked up by the combined width of all
 * openings in the join, measured along the frame's left-to-right vector, together with the biggest
 * opening in the join. Otherwise king and trimmer settings come from the leftmost or rightmost
 * member opening for the side, and header settings come from the biggest opening sharing the
 * header segment. A migration pass copies those side settings into each joined opening's own
 * managers. Lookup failures are swallowed and give null or zero instead.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening {
    using System.Linq;
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using BelveTra.Revit.FramingExtensions4D.Frame;

    public static class JoinedFrameOpeningExtensions
    {
        /// <summary>
        /// Fills only custom types that are still null, so values already set are kept and a second
        /// run changes nothing. Kings and trimmers sit in separate try blocks, so a failure on the
        /// king side of one opening still lets its trimmers migrate and moves on to the next
        /// opening. The outer catch covers failures in enumerating the frame's openings.
        /// </summary>
        public static void MigrateKingsTrimmersToOwnFromMostSideOpenings(TotalFrame frame)
        {
            try
            {
                foreach (FrameOpening op in frame.FrameOpenings.Where(x => x.IsJoinedOpening()))
                {
                    try
                    {
                        if (op.JoinedOpening.LeftKingManager.CustomKingType == null)
                        {
                            op.JoinedOpening.LeftKingManager.CustomKingType = GetKingSettingsFromMostSideOpening(op.JoinedOpening, FrameSide.Left);
                        }
                        if (op.JoinedOpening.RightKingManager.CustomKingType == null)
                        {
                            op.JoinedOpening.RightKingManager.CustomKingType = GetKingSettingsFromMostSideOpening(op.JoinedOpening, FrameSide.Right);
                        }
                    }
                    catch { }

                    try
                    {
                        if (op.JoinedOpening.LeftTrimmerManager.CustomTrimmerType == null)
                        {
                            op.JoinedOpening.LeftTrimmerManager.CustomTrimmerType = GetTrimmerSettingsFromMostSideOpening(op.JoinedOpening, FrameSide.Left);
                        }
                        if (op.JoinedOpening.RightTrimmerManager.CustomTrimmerType == null)
                        {
                            op.JoinedOpening.RightTrimmerManager.CustomTrimmerType = GetTrimmerSettingsFromMostSideOpening(op.JoinedOpening, FrameSide.Right);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// The width-based configuration wins only when it exists and carries a non-null king type.
        /// Otherwise the king type of the outermost opening on the requested side is used, which
        /// may itself be null.
        /// </summary>
        public static CustomKingType GetKingSettings(this JoinedFrameOpening jOpening, FrameSide side, TotalFrame frame, FramingHost frameHost)
        {
            if (frame?.CommonWallFrameInfo?.ToolsSettings?.SelectKingAndTrimmerConfigurationByCombinedJoinedOpeningWidth == true)
            {
                var byWidth = GetOpeningConfigByWidth(jOpening, frame, frameHost);
                if (byWidth?.CustomKingType != null)
                {
                    return byWidth.CustomKingType;
                }
            }

            if (side == FrameSide.Right) { return GetKingSettingsFromMostSideOpening(jOpening, side); }
            return GetKingSettingsFromMostSideOpening(jOpening, side);
        }

        /// <summary>
        /// Right reads the rightmost opening, and any other side value reads the leftmost one. A
        /// null anywhere in the chain gives null.
        /// </summary>
        private static CustomKingType GetKingSettingsFromMostSideOpening(this JoinedFrameOpening jOpening, FrameSide side)
        {
            if (side == FrameSide.Right) { return jOpening?.GetMostRightOpening()?.OpeningSettings?.CustomKingType; }
            return jOpening?.GetMostLeftOpening()?.OpeningSettings?.CustomKingType;
        }
        private static CustomTrimmerType GetTrimmerSettingsFromMostSideOpening(this JoinedFrameOpening jOpening, FrameSide side)
        {
            if (side == FrameSide.Right) { return jOpening?.GetMostRightOpening()?.OpeningSettings?.CustomTrimmerType; }
            return jOpening?.GetMostLeftOpening()?.OpeningSettings?.CustomTrimmerType;
        }

        /// <summary>
        /// Builds each opening's top curve with the given offset flags, gathers the end points of
        /// all curves together and measures them along fv.LeftToRight. Any exception returns 0.
        /// </summary>
        public static double GetJoinedOpeningTotalWidthWithoutOffset(this JoinedFrameOpening jOpening, GeometryAnalyzer.ValueObjects.FrameVectorBase fv)
        {
            var width = 0.0;
            try
            {
                width = jOpening.OpeningsInJoin.Select(x => (Curve)x.OpeningInfo.GetTopCurveWithBothOpeningOffsets(fv, x, false, false, true)).ToList().GetEndPoints().GetDimensionInVector(fv.LeftToRight);
            }
            catch { }
            return width;
        }
        /// <summary>
        /// The width-based lookup sits inside the try, so its failures fall through to the
        /// fallback. The fallback itself is outside the try, so a null headerSegment or jOpening
        /// throws to the caller. The fallback picks the biggest opening among those the shared
        /// segment is shared between.
        /// </summary>
        public static DefaultOpeningFrameInfoBase GetHeaderConfiguration(this JoinedFrameOpening jOpening, SharedOpeningSegmentWithInBetweens headerSegment, TotalFrame frame, FramingHost frameHost)
        {
            try
            {
                if (frame.CommonWallFrameInfo.ToolsSettings.SelectHeaderConfigurationByCombinedJoinedOpeningWidth)
                {
                    var byWidth = GetOpeningConfigByWidth(jOpening, frame, frameHost);
                    if(byWidth != null)
                    {
                        return byWidth;
                    }
                }
            }
            catch { }
            return jOpening.FindBiggestOpening(headerSegment.SharedSegment.SharedBetween)?.OpeningSettings;
        }
        /// <summary>
        /// Always asks for the Window configuration data, whatever the member openings are, and
        /// passes the combined join width so the default settings are chosen for the whole join.
        /// Any exception returns null.
        /// </summary>
        private static DefaultOpeningFrameInfoBase GetOpeningConfigByWidth(JoinedFrameOpening jOpening, TotalFrame frame, FramingHost frameHost)
        {
            try
            {
                var width = jOpening.GetJoinedOpeningTotalWidthWithoutOffset(frame.CommonWallFrameInfo.FrameV);
                var op = jOpening.GetBiggestOpening();
                var openingType = frame.GetFrameConfigurationData(frameHost, WallOpeningType.Window);
                return frame.DefaultFrameInfo.GetDefaultOpeningFramingSettings(frame, openingType, op, frameHost.Document, width);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Mirrors GetKingSettings for trimmers. The width-based type is used only when the setting
        /// is on and the type is non-null; otherwise the outermost opening's trimmer type for the
        /// side is used.
        /// </summary>
        public static CustomTrimmerType GetTrimmerSettings(this JoinedFrameOpening jOpening, FrameSide side, TotalFrame frame, FramingHost frameHost)
        {

            if (frame?.CommonWallFrameInfo?.ToolsSettings?.SelectKingAndTrimmerConfigurationByCombinedJoinedOpeningWidth == true)
            {
                var byWidth = GetOpeningConfigByWidth(jOpening, frame, frameHost);
                if (byWidth?.CustomTrimmerType != null)
                {
                    return byWidth.CustomTrimmerType;
                }
            }

            if (side == FrameSide.Right) { return jOpening?.GetMostRightOpening()?.OpeningSettings?.CustomTrimmerType; }
            return jOpening?.GetMostLeftOpening()?.OpeningSettings?.CustomTrimmerType;
        }
    }

}
