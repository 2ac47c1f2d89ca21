/*
 * Turns InsertLocation values into localized captions and decides which locations are allowed for
 * the active tool. GetCaption picks a resource key from three inputs: the location, the stud type,
 * and the tool and host type held in GLOBAL_STATE. The small predicates sort locations into
 * groups: top, bottom, front or rear edge, side faces and open or closed face. IsValid combines
 * those groups into the rules for each tool. FixOpenClosed runs IsValid on each insert location of
 * a VerticalHolesInfo and resets any rejected one to None. Results depend on GLOBAL_STATE at the
 * moment of the call, so they can change when the tool or host type changes.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public static class InsertLocationUtils
    {
        /// <summary>
        /// Extension method that returns the caption for a location. DetailsOnStud captions
        /// describe the stud itself, so Top reads as right and Bottom as left. For the four edge
        /// locations, the wood tool on a WallFrame host names exterior and interior edges instead
        /// of rear and front. For example, TopAndRearEdge with DetailsOnStud gives
        /// "globalCaptionStartExteriorEdge" in that case and "globalCaptionStartBottomEdge"
        /// otherwise. Keys are resolved either through FramingLocalizationUtils, with an empty
        /// second argument, or through Ac.Mui.Localization.
        /// </summary>
        public static string GetCaption(this InsertLocation enu, Mark.StudType st)
        {
            switch (enu)
            {
                case InsertLocation.Top:
                    if (st == Mark.StudType.DetailsOnStud) return Utils.FramingLocalizationUtils.GetString("globalCaptionDetailsOnStudRight", "");
                    else return Utils.FramingLocalizationUtils.GetString("globalCaptionTopFace", "");
                case InsertLocation.Bottom:
                    if (st == Mark.StudType.DetailsOnStud) return Utils.FramingLocalizationUtils.GetString("globalCaptionDetailsOnStudLeft", "");
                    else return Utils.FramingLocalizationUtils.GetString("globalCaptionBottomFace", "");
                case InsertLocation.TopAndRearEdge:
                    // The edge cases below nest two tests: stud type first, then tool and host
                    // type. Together they give four possible captions per edge location.
                    if (st == Mark.StudType.DetailsOnStud)
                    {
                        if (GLOBAL_STATE.IsWoodTool()
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionStartExteriorEdge");
                        else return Ac.Mui.Localization.GetString("globalCaptionStartBottomEdge");
                    }
                    else
                    {
                        if (GLOBAL_STATE.IsWoodTool() 
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionTopFaceExteriorEdge");
                        else return Utils.FramingLocalizationUtils.GetString("globalCaptionTopFaceAndRearEdge", "");
                    }
                case InsertLocation.TopAndFrontEdge:
                    if (st == Mark.StudType.DetailsOnStud)
                    {
                        if (GLOBAL_STATE.IsWoodTool()
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionStartInteriorEdge");
                        else return Ac.Mui.Localization.GetString("globalCaptionStartTopEdge");
                    }
                    else
                    {
                        if (GLOBAL_STATE.IsWoodTool()
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionTopFaceInteriorEdge");
                        else return Utils.FramingLocalizationUtils.GetString("globalCaptionTopFaceAndFrontEdge", "");
                    }
                case InsertLocation.BottomAndRearEdge:
                    if (st == Mark.StudType.DetailsOnStud)
                    {
                        if (GLOBAL_STATE.IsWoodTool()
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionEndExteriorEdge");
                        else return Ac.Mui.Localization.GetString("globalCaptionEndBottomEdge");
                    }
                    else
                    {
                        if (GLOBAL_STATE.IsWoodTool()
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionBottomFaceExteriorEdge");
                        else return Utils.FramingLocalizationUtils.GetString("globalCaptionBottomFaceAndRearEdge", "");
                    }
                case InsertLocation.BottomAndFrontEdge:
                    if (st == Mark.StudType.DetailsOnStud)
                    {
                        if (GLOBAL_STATE.IsWoodTool()
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionEndInteriorEdge");
                        else return Ac.Mui.Localization.GetString("globalCaptionEndTopEdge");
                    }
                    else
                    {
                        if (GLOBAL_STATE.IsWoodTool()
                            && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            return Ac.Mui.Localization.GetString("globalCaptionBottomFaceInteriorEdge");
                        else return Utils.FramingLocalizationUtils.GetString("globalCaptionBottomFaceAndFrontEdge", "");
                    }
                // None ignores the stud type and the global state.
                case InsertLocation.None: return Ac.Mui.Localization.GetString("globalCaptionNone");
                case InsertLocation.OpenFace:
                    if (st == Mark.StudType.DetailsOnStud) return Utils.FramingLocalizationUtils.GetString("globalCaptionOpenFaceOfStud", "");
                    else return Ac.Mui.Localization.GetString("globalCaptionOpenFace");
                case InsertLocation.ClosedFace:
                    if (st == Mark.StudType.DetailsOnStud) return Utils.FramingLocalizationUtils.GetString("globalCaptionClosedFaceOfStud", "");
                    else return Ac.Mui.Localization.GetString("globalCaptionClosedFace");
                case InsertLocation.ExternalFlangeFace:
                    // The two flange-face locations ignore the stud type and branch only on the
                    // tool and host type. On a steel tool a WallFrame host reads external flange,
                    // and any other host reads top flange. On other tools the same split gives
                    // external face or top face.
                    if (GLOBAL_STATE.IsSteelTool())
                    {
                        switch (GLOBAL_STATE.FRAME_HOST_TYPE)
                        {
                            case FrameHostType.WallFrame:
                                return Ac.Mui.Localization.GetString("globalCaptionExernalFlange");
                            default:
                                return Ac.Mui.Localization.GetString("globalCaptionTopFlange");
                        }                        
                    }
                    else
                    {
                        switch (GLOBAL_STATE.FRAME_HOST_TYPE)
                        {
                            case FrameHostType.WallFrame:
                                return Ac.Mui.Localization.GetString("globalCaptionExernalFace");
                            default:
                                return Ac.Mui.Localization.GetString("globalCaptionTopFace");
                        };
                    }                    
                case InsertLocation.InternalFlangeFace:
                    // Mirrors ExternalFlangeFace: internal flange or bottom flange on steel,
                    // internal face or bottom face otherwise.
                    if (GLOBAL_STATE.IsSteelTool())
                    {
                        switch (GLOBAL_STATE.FRAME_HOST_TYPE)
                        {
                            case FrameHostType.WallFrame:
                                return Ac.Mui.Localization.GetString("globalCaptionInternalFlange");
                            default:
                                return Ac.Mui.Localization.GetString("globalCaptionBottomFlange");
                        }
                    }
                    else
                    {
                        switch (GLOBAL_STATE.FRAME_HOST_TYPE)
                        {
                            case FrameHostType.WallFrame:
                                return Ac.Mui.Localization.GetString("globalCaptionInternalFace");
                            default:
                                return Ac.Mui.Localization.GetString("globalCaptionBottomFace");
                        }
                    }
            }

            // Fallback for any value that matches none of the cases above; a text is returned
            // instead of an exception being thrown.
            return "-Transaltion missing-";
        }

        /// <summary>
        /// True only for the four combined face-and-edge locations; plain Top and Bottom count as
        /// not on an edge.
        /// </summary>
        public static bool IsLocationOnEdge(InsertLocation insertLocation)
        {
            return 
                IsLocationOnRearEdge(insertLocation)
                || IsLocationOnFrontEdge(insertLocation);
        }

        private static bool IsLocationOnRearEdge(InsertLocation insertLocation)
        {
            return insertLocation == InsertLocation.BottomAndRearEdge || insertLocation == InsertLocation.TopAndRearEdge;
        }

        public static bool IsLocationOnFrontEdge(InsertLocation insertLocation)
        {
            return insertLocation == InsertLocation.TopAndFrontEdge || insertLocation == InsertLocation.BottomAndFrontEdge;
        }

        /// <summary>
        /// The side faces are the two flange-face locations. IsValid treats them specially for
        /// DetailsOnStud.
        /// </summary>
        public static bool IsLocationOnSideFaces(InsertLocation insertLocation)
        {
            return insertLocation == InsertLocation.ExternalFlangeFace || insertLocation == InsertLocation.InternalFlangeFace;
        }

        public static bool IsLocationClosedOpenFace(InsertLocation enu)
        {
            return enu == InsertLocation.OpenFace
                    || enu == InsertLocation.ClosedFace;
        }

        /// <summary>
        /// Groups Bottom with both bottom-edge variants, so callers can test for "any bottom" in
        /// one call. IsLocationTop does the same for the top variants.
        /// </summary>
        public static bool IsLocationBottom(InsertLocation enu)
        {
            return enu == InsertLocation.Bottom
                || enu == InsertLocation.BottomAndFrontEdge
                || enu == InsertLocation.BottomAndRearEdge;
        }

        public static bool IsLocationTop(InsertLocation enu)
        {
            return enu == InsertLocation.Top
                || enu == InsertLocation.TopAndFrontEdge
                || enu == InsertLocation.TopAndRearEdge;
        }

        /// <summary>
        /// On a steel tool, only a fixed set is accepted: open or closed face, None, the two side
        /// faces, and Bottom. Both allowLocationOnEdge and studType are ignored there, so Top and
        /// all edge locations are rejected. On other tools, open and closed faces are always
        /// rejected. Everything else passes unless one of the two checks below says otherwise.
        /// </summary>
        public static bool IsValid(this InsertLocation enu, bool allowLocationOnEdge, Mark.StudType studType)
        {
            if (GLOBAL_STATE.IsSteelTool())
            {
                if
                    (
                        IsLocationClosedOpenFace(enu)
                        || enu == InsertLocation.None
                        || IsLocationOnSideFaces(enu)
                        || enu == InsertLocation.Bottom
                    )
                    return true;
                else return false;
            }
            else
            {
                if (IsLocationClosedOpenFace(enu)) return false;

                // For DetailsOnStud, a side face is settled here and skips the edge check. It is
                // allowed only on a floor or when OPEN_ALL_TREE is set. For example,
                // ExternalFlangeFace on a wall with OPEN_ALL_TREE false gives false. Any other
                // stud type lets side faces fall through and return true.
                if (studType == Mark.StudType.DetailsOnStud)
                {
                    //allow side faces
                    if (IsLocationOnSideFaces(enu))
                        return GLOBAL_STATE.IsFloor()
                              || GLOBAL_SETTINGS.OPEN_ALL_TREE;
                }

                // The edge rule applies only when the caller forbids edges. TopAndRearEdge then
                // gives false, while Top still gives true.
                if (!allowLocationOnEdge)
                {
                    if (IsLocationOnEdge(enu))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Checks the eight insert-location properties independently, so the order of the checks
        /// does not change the outcome. Because allowLocationOnEdge is always true here, only the
        /// tool rules in IsValid can reset a value. For example, on a steel tool a
        /// TopInsertLocation of Top becomes None, because the steel rules accept only Bottom among
        /// the top and bottom locations.
        /// </summary>
        public static void FixOpenClosed(FaceBasedObjects.VerticalHolesInfo settings, Mark.StudType studType)
        {
            // If an exception occurs, it is swallowed. Properties reset before that point keep
            // None, and later ones keep their previous values.
            try
            {
                bool allowLocationOnEdge = true;

                if (!InsertLocationUtils.IsValid(settings.AdditionalHorInsertLocation, allowLocationOnEdge, studType))
                    settings.AdditionalHorInsertLocation = InsertLocation.None;

                if (!InsertLocationUtils.IsValid(settings.BottomInsertLocation, allowLocationOnEdge, studType))
                    settings.BottomInsertLocation = InsertLocation.None;

                if (!InsertLocationUtils.IsValid(settings.HeaderInsertLocation, allowLocationOnEdge, studType))
                    settings.HeaderInsertLocation = InsertLocation.None;

                if (!InsertLocationUtils.IsValid(settings.TopSupportHeaderInsertLocation, allowLocationOnEdge, studType))
                    settings.TopSupportHeaderInsertLocation = InsertLocation.None;

                if (!InsertLocationUtils.IsValid(settings.NoggingInsertLocation, allowLocationOnEdge, studType))
                    settings.NoggingInsertLocation = InsertLocation.None;

                if (!InsertLocationUtils.IsValid(settings.SillInsertLocation, allowLocationOnEdge, studType))
                    settings.SillInsertLocation = InsertLocation.None;

                if (!InsertLocationUtils.IsValid(settings.TopInsertLocation, allowLocationOnEdge, studType))
                    settings.TopInsertLocation = InsertLocation.None;

                if (!InsertLocationUtils.IsValid(settings.TopCoverInsertLocation, allowLocationOnEdge, studType))
                    settings.TopCoverInsertLocation = InsertLocation.None;
            }
            catch { }
        }

    }
}
