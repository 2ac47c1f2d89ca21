/*
 * Sets how an opening's framing beams meet the studs around them. For each horizontal header and
 * sill beam it picks which king or trimmer stud the beam joins at its start and end, applies that
 * through BeamCreator, and copies type parameters from the chosen stud. It then hands the trimmers
 * to TrimmerStartEndDataSetter and walks the vertical segments (kings, trimmers, cripples, header
 * and sill frame studs), applying the joins their framing beams already record, including top and
 * bottom slopes. The frame given to the constructor supplies the tool settings and frame vectors
 * used by these passes, and an optional delegate can replace the chosen join targets. Almost every
 * step swallows its own exceptions, so a failure stops only that step.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    /// <summary>
    /// The only state is the frame-derived fields set in the constructor, so one instance can be
    /// reused for several openings of the same frame.
    /// </summary>
    public class StartEndDataSetter
    {
        private readonly TotalFrame _frame;
        private readonly ToolSettings _toolSettings;
        private readonly GeometryAnalyzer.ValueObjects.FrameVectorBase _frameVectors;
        /// <summary>
        /// Optional hook, called once per horizontal beam after the default join targets are
        /// chosen; it receives the whole beam list and may overwrite both targets by ref. When
        /// null, the defaults are applied unchanged.
        /// </summary>
        private readonly SideCutOutOpening.AdditionalActionForHeaderSillBeamsByRef _additionalActionForHeaderSillBeams;

        /// <summary>
        /// Tool settings and frame vectors are read from CommonWallFrameInfo once here; if those
        /// properties are reassigned later, this instance keeps the references it read.
        /// </summary>
        public StartEndDataSetter(TotalFrame frame, SideCutOutOpening.AdditionalActionForHeaderSillBeamsByRef additionalActionForHeaderSillBeams = null)
        {
            _frame = frame;
            _toolSettings = _frame.CommonWallFrameInfo.ToolsSettings;
            _frameVectors = _frame.CommonWallFrameInfo.FrameV;
            _additionalActionForHeaderSillBeams = additionalActionForHeaderSillBeams;
        }

        /// <summary>
        /// Order matters: horizontal beams are joined first, then trimmers, then the recorded joins
        /// of vertical members. The beam lists are fetched outside the inner try blocks, so an
        /// exception while collecting them (for example in GetHeaderBeams) jumps to the outer catch
        /// and skips the trimmer and vertical passes as well.
        /// </summary>
        public void SetStartEndData(FrameOpening fOpening, Document doc)
        {
            try
            {
                // The header-side passes treat the elements as lying above the opening; only the
                // final sill-beam pass passes false.
                bool passedElementsAreOnTopOfOpening = true;

                SetStartEndDataForHorizontalOpeningElements(fOpening.GetHeaderBeams(doc), fOpening, doc, passedElementsAreOnTopOfOpening, StudType.HeaderStud, _toolSettings);

                SetStartEndDataForHorizontalOpeningElements(fOpening.GetTopSupportHeaderBeams(doc), fOpening, doc, passedElementsAreOnTopOfOpening, StudType.TopSupportHeaderStud, _toolSettings);

                if (fOpening.HeaderFrame != null)
                {
                    // Header frame parts are split by side: the leftmost beams of each part get
                    // only start data and the rightmost only end data, and the opposite ends are
                    // left as they are.
                    foreach (var headerFramePart in fOpening.HeaderFrame.GetSingleHeaderFrames())
                    {
                        SetStartEndDataForHorizontalOpeningElements(headerFramePart.GetMostLeftBeams(doc), fOpening, doc, passedElementsAreOnTopOfOpening, StudType.HeaderStud, _toolSettings, true, false);
                        SetStartEndDataForHorizontalOpeningElements(headerFramePart.GetMostRightBeams(doc), fOpening, doc, passedElementsAreOnTopOfOpening, StudType.HeaderStud, _toolSettings, false, true);
                    }
                }

                if (fOpening.SillFrame != null)
                {
                    // Sill frame parts are handled like header frame parts, but SillStud is passed
                    // as the stud type, so the sill-related connection setting is used.
                    foreach (var sillFramePart in fOpening.SillFrame.GetSingleHeaderFrames())
                    {
                        SetStartEndDataForHorizontalOpeningElements(sillFramePart.GetMostLeftBeams(doc), fOpening, doc, passedElementsAreOnTopOfOpening, StudType.SillStud, _toolSettings, true, false);
                        SetStartEndDataForHorizontalOpeningElements(sillFramePart.GetMostRightBeams(doc), fOpening, doc, passedElementsAreOnTopOfOpening, StudType.SillStud, _toolSettings, false, true);
                    }
                }

                // Sill beams are the only pass with passedElementsAreOnTopOfOpening false; the
                // flag is forwarded to PassThroughGetFirstIntersectingElement when the
                // internal-king connection applies.
                SetStartEndDataForHorizontalOpeningElements(fOpening.GetSillBeams(doc), fOpening, doc, false, StudType.SillStud, _toolSettings);

                SetForTrimmers(fOpening, doc);
                SetFromJoins(fOpening, doc);
            }
            catch { }
        }

        /// <summary>
        /// Can be called on its own to refresh only the trimmer joins; the header and sill context
        /// objects are built fresh from the opening on each call.
        /// </summary>
        public void SetForTrimmers(FrameOpening fOpening, Document doc)
        {
            try
            {
                SetForTrimmers(fOpening.TrimmerStudsManager, new SharedSegmentAndHeader(fOpening, doc, _frame), new SharedSegmentAndSill(fOpening, doc, _frame), doc, _frame.CommonWallFrameInfo.FrameV.Normal);
            }
            catch { }
        }

        /// <summary>
        /// Join targets are recomputed for each beam from the same inputs (opening, stud type, side
        /// flags), so all beams in the list join the same studs unless the delegate changes them.
        /// Example with trimmers present, internal-king connection on, left kings present and the
        /// element not excluded from an extension: if the trimmer search succeeds, the start target
        /// becomes the first left king beam.
        /// </summary>
        private void SetStartEndDataForHorizontalOpeningElements(List<FamilyInstance> beams, FrameOpening fOpening, Document doc, bool passedElementsAreOnTopOfOpening, StudType headerStudType, ToolSettings toolSettings, bool setStartData = true, bool setEndData = true)
        {
            try
            {
                KingStudManager kingManager = fOpening.KingStudsManager;

                foreach (FamilyInstance headerBeam in beams)
                {
                    FamilyInstance headerBeamJoinsToOnStart = null;
                    FamilyInstance headerBeamJoinsToOnEnd = null;
                    if (fOpening.HasTrimmers())
                    {
                        if (setStartData)
                        {
                            // Without the internal-king connection, the beam joins the last beam
                            // of the left king segment, or the last left trimmer beam when there
                            // are no left kings.
                            if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, headerStudType))
                            {
                                if (fOpening.HasKingBeams(FrameSide.Left))
                                {
                                    headerBeamJoinsToOnStart = kingManager.GetLeftSegment().GetAllBeams(doc).LastOrDefault();
                                }
                                else
                                {
                                    headerBeamJoinsToOnStart = fOpening.TrimmerStudsManager.GetLeftBeams(doc).LastOrDefault();
                                }
                            }
                            else
                            {
                                // With the internal-king connection, the search result only
                                // decides whether to override. On success its out value is
                                // replaced by the first left king beam, or by the last left
                                // trimmer beam when there are no left kings or the element is
                                // excluded from an extended opening. On failure the target keeps
                                // whatever the search wrote to the out parameter.
                                if(fOpening.TrimmerStudsManager.PassThroughGetFirstIntersectingElement(doc, out headerBeamJoinsToOnStart, passedElementsAreOnTopOfOpening, headerStudType, FrameSide.Left))
                                {
                                    bool thisElementIsDisabledForExtensionButOpeningIsExtended = HeaderStartEndDataSetter.OpeningIsExtendedButThisElementIsDisabledForExtension(fOpening, FrameSide.Left, headerStudType);

                                    if (fOpening.HasKingBeams(FrameSide.Left) && !thisElementIsDisabledForExtensionButOpeningIsExtended)
                                    {
                                        headerBeamJoinsToOnStart = kingManager.GetLeftSegment().GetAllBeams(doc).FirstOrDefault();
                                    }
                                    else
                                    {
                                        headerBeamJoinsToOnStart = fOpening.TrimmerStudsManager.GetLeftBeams(doc).LastOrDefault();
                                    }
                                }
                            }
                        }

                        // Mirrors the start logic for the right side, using the right king segment
                        // and the right trimmer beams.
                        if (setEndData)
                        {
                            if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, headerStudType))
                            {
                                if (fOpening.HasKingBeams(FrameSide.Right))
                                {
                                    headerBeamJoinsToOnEnd = kingManager.GetRightSegment().GetAllBeams(doc).LastOrDefault();
                                }
                                else
                                {
                                    headerBeamJoinsToOnEnd = fOpening.TrimmerStudsManager.GetRightBeams(doc).LastOrDefault();
                                }
                            }
                            else
                            {
                                if (fOpening.TrimmerStudsManager.PassThroughGetFirstIntersectingElement(doc, out headerBeamJoinsToOnEnd, passedElementsAreOnTopOfOpening, headerStudType, FrameSide.Right))
                                {
                                    bool thisElementIsDisabledForExtensionButOpeningIsExtended = HeaderStartEndDataSetter.OpeningIsExtendedButThisElementIsDisabledForExtension(fOpening, FrameSide.Right, headerStudType);

                                    if (fOpening.HasKingBeams(FrameSide.Right) && !thisElementIsDisabledForExtensionButOpeningIsExtended)
                                    {
                                        headerBeamJoinsToOnEnd = kingManager.GetRightSegment().GetAllBeams(doc).FirstOrDefault();
                                    }
                                    else
                                    {
                                        headerBeamJoinsToOnEnd = fOpening.TrimmerStudsManager.GetRightBeams(doc).LastOrDefault();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without trimmers, both targets are chosen from the king segments
                        // regardless of setStartData and setEndData, so a target can be set for a
                        // side that is not written and can still become the parameter source in
                        // SetStartEndData. The internal-king connection takes the first king beam,
                        // otherwise the last; a side with no kings leaves its target null.
                        if (fOpening.HasKingBeams(FrameSide.Left))
                        {
                            if (GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, headerStudType))
                            {
                                headerBeamJoinsToOnStart = kingManager.GetLeftSegment().GetAllBeams(doc).FirstOrDefault();
                            }
                            else
                            {
                                headerBeamJoinsToOnStart = kingManager.GetLeftSegment().GetAllBeams(doc).LastOrDefault();
                            }

                        }

                        if (fOpening.HasKingBeams(FrameSide.Right))
                        {
                            if (GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, headerStudType))
                            {
                                headerBeamJoinsToOnEnd = kingManager.GetRightSegment().GetAllBeams(doc).FirstOrDefault();
                            }
                            else
                            {
                                headerBeamJoinsToOnEnd = kingManager.GetRightSegment().GetAllBeams(doc).LastOrDefault();
                            }
                        }
                    }

                    // Runs after the defaults so the hook can see and replace them; the same full
                    // beams list is passed on each iteration.
                    if (_additionalActionForHeaderSillBeams != null)
                    {
                        _additionalActionForHeaderSillBeams(fOpening, beams, headerStudType, setStartData, setEndData, ref headerBeamJoinsToOnStart, ref headerBeamJoinsToOnEnd);
                    }

                    SetStartEndData(setStartData, setEndData, headerBeam, headerBeamJoinsToOnStart, headerBeamJoinsToOnEnd);
                }
            }
            catch { }
        }

        /// <summary>
        /// Start and end data are written only when their flag is set. Type parameters are then
        /// copied from one source only: the start target if present, otherwise the end target. When
        /// both exist, the end target contributes no parameters.
        /// </summary>
        private static void SetStartEndData(bool setStartData, bool setEndData, FamilyInstance headerBeam, FamilyInstance headerBeamJoinsToOnStart, FamilyInstance headerBeamJoinsToOnEnd)
        {
            if (setStartData)
            {
                BeamCreator.SetStartData(headerBeam, headerBeamJoinsToOnStart, true, true, false, false, false, true);
            }

            if (setEndData)
            {
                BeamCreator.SetEndData(headerBeam, headerBeamJoinsToOnEnd, true, true, false, false, false);
            }

            if (headerBeamJoinsToOnStart != null)
            {
                CopyParameters(headerBeam, headerBeamJoinsToOnStart);
            }
            else if (headerBeamJoinsToOnEnd != null)
            {
                CopyParameters(headerBeam, headerBeamJoinsToOnEnd);
            }
        }

        /// <summary>
        /// The list of parameters comes from the receiving beam, and the values are read from the
        /// target's type (Symbol); instance values are copied on top only when
        /// copyAndInstanceParameters is true. A null target does nothing, and if the instance copy
        /// throws, the type values already copied stay.
        /// </summary>
        public static void CopyParameters(FamilyInstance beam, FamilyInstance joinsToToBeamOnStartOrEnd, bool copyAndInstanceParameters = false)
        {
            try
            {
                if (joinsToToBeamOnStartOrEnd != null)
                {
                    var parametersToCopy = FramingParameterUtils.GetParametersToCopy(beam);
                    ParameterUtilsAc.CopyParameterValues(joinsToToBeamOnStartOrEnd.Symbol, beam, parametersToCopy, null);

                    if (copyAndInstanceParameters)
                    {
                        ParameterUtilsAc.CopyParameterValues(joinsToToBeamOnStartOrEnd, beam, parametersToCopy, null);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// A null trimmer manager is skipped; any exception from the trimmer setter is swallowed.
        /// </summary>
        private static void SetForTrimmers(MainTrimmerStudManager trimmerManager, SharedSegmentAndHeader openingHeader, SharedSegmentAndSill openingSill, Document doc, XYZ normal)
        {
            try
            {
                if (trimmerManager != null)
                {
                    TrimmerStartEndDataSetter.SetForTrimmerManager(trimmerManager, openingHeader, openingSill, doc, normal);
                }
            }
            catch { }

        }

        /// <summary>
        /// Each manager is wrapped in its own try, so a missing or failing manager does not stop
        /// the others. The order is kings, side trimmers, top trimmers, top cripples, bottom
        /// trimmers, bottom cripples, then the vertical segments of the header and sill frames.
        /// </summary>
        private void SetFromJoins(FrameOpening fOpening, Document doc)
        {
            try { SetFromJoins(fOpening.KingStudsManager.GetLeftSegment(), doc); }
            catch { }
            try { SetFromJoins(fOpening.KingStudsManager.GetRightSegment(), doc); }
            catch { }

            // Trimmers can have several segments per side, while kings expose a single segment per
            // side.
            try { fOpening.TrimmerStudsManager.GetLeftSegments().ForEach(seg => SetFromJoins(seg, doc)); }
            catch { }
            try { fOpening.TrimmerStudsManager.GetRightSegments().ForEach(seg => SetFromJoins(seg, doc)); }
            catch { }


            // Top trimmers and top cripples go through their own helpers, which callers can also
            // use to refresh only those parts.
            SetStartEndDataTopTrimmers(fOpening, doc);

            SetStartEndDataTopCripples(fOpening, doc);

            try { SetFromJoins(fOpening.BottomTrimmerStudsManager.GetLeftSegment(), doc); }
            catch { }
            try { SetFromJoins(fOpening.BottomTrimmerStudsManager.GetRightSegment(), doc); }
            catch { }

            try { fOpening.BottomCrippleStudsManager.GetAllSegments().ForEach(seg => SetFromJoins(seg, doc)); }
            catch { }

            // Header frame and sill frame studs are reached through the vertical segment groups of
            // each single frame part; one try covers all the parts of each frame.
            try
            {
                if (fOpening.HeaderFrame != null)
                {
                    foreach (var headerFramePart in fOpening.HeaderFrame.GetSingleHeaderFrames())
                    {
                        foreach (var group in headerFramePart.VerticalSegmentGroups)
                        {
                            foreach (var seg in group.Segments)
                            {
                                SetFromJoins(seg, doc);
                            }
                        }
                    }
                }
            }
            catch { }

            try
            {
                if (fOpening.SillFrame != null)
                {
                    foreach (var sillFramePart in fOpening.SillFrame.GetSingleHeaderFrames())
                    {
                        foreach (var group in sillFramePart.VerticalSegmentGroups)
                        {
                            foreach (var seg in group.Segments)
                            {
                                SetFromJoins(seg, doc);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Public so that top cripples can be refreshed alone; a null manager or a failure is
        /// swallowed.
        /// </summary>
        public void SetStartEndDataTopCripples(FrameOpening fOpening, Document doc)
        {
            try { fOpening.TopCrippleStudsManager.GetAllSegments().ForEach(seg => SetFromJoins(seg, doc)); }
            catch { }
        }

        private void SetStartEndDataTopTrimmers(FrameOpening fOpening, Document doc)
        {
            try { SetFromJoins(fOpening.TopTrimmerStudsManager.GetLeftSegment(), doc); }
            catch { }
            try { SetFromJoins(fOpening.TopTrimmerStudsManager.GetRightSegment(), doc); }
            catch { }
        }

        /// <summary>
        /// Joined openings keep separate lists of managers. Apart from cripples, only left segments
        /// are read from each manager. Each group has its own try, except the four passes over
        /// OtherTrimmerManagers, which share one, so an exception in the Left pass also skips
        /// Middle, Right and RotatedCenter.
        /// </summary>
        public void SetFromJoins(JoinedFrameOpening jOpening, Document doc)
        {
            try { SetFromJoins(jOpening.LeftKingManager.GetLeftSegment(), doc); }
            catch { }
            try { SetFromJoins(jOpening.RightKingManager.GetLeftSegment(), doc); }
            catch { }

            try { jOpening.BottomCrippleManagers.ForEach(x => x.GetAllSegments().ForEach(seg => SetFromJoins(seg, doc))); }
            catch { }
            try { jOpening.BottomTrimmerManagers.ForEach(x => SetFromJoins(x.GetLeftSegment(), doc)); }
            catch { }

            SetStartEndDataTopCripples(jOpening, doc);

            try { jOpening.TopTrimmerManagers.ForEach(x => SetFromJoins(x.GetLeftSegment(), doc)); }
            catch { }

            try { jOpening.LeftTrimmerManager.GetLeftSegments().ForEach(seg => SetFromJoins(seg, doc)); }
            catch { }
            try { jOpening.RightTrimmerManager.GetLeftSegments().ForEach(seg => SetFromJoins(seg, doc)); }
            catch { }

            try 
            { 
                jOpening.OtherTrimmerManagers.ForEach(x => SetFromJoins(x.Left.GetLeftSegment(), doc));
                jOpening.OtherTrimmerManagers.ForEach(x => SetFromJoins(x.Middle.GetLeftSegment(), doc));
                jOpening.OtherTrimmerManagers.ForEach(x => SetFromJoins(x.Right.GetLeftSegment(), doc));
                jOpening.OtherTrimmerManagers.ForEach(x => SetFromJoins(x.RotatedCenter.GetLeftSegment(), doc));
            }
            catch { }
        }

        public void SetStartEndDataTopCripples(JoinedFrameOpening jOpening, Document doc)
        {
            try { jOpening.TopCrippleManagers.ForEach(x => x.GetAllSegments().ForEach(seg => SetFromJoins(seg, doc))); }
            catch { }
        }

        /// <summary>
        /// Vertical segments never use the minus-flange options; a null segment is skipped.
        /// </summary>
        private void SetFromJoins(VerticalFrameSegment seg, Document doc)
        {
            try
            {
                if (seg != null)
                {
                    SetFromJoins(seg.ProfileCurve, doc, false, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies joins the framing beams already carry rather than choosing them. For each beam,
        /// the start join sets the start data and the bottom slope from that element, and the end
        /// join sets the end data and the top slope. The sign of the slope comes from the beam's
        /// own setTopBottomSlopeWithMinusSign setting. One try covers the whole loop, so an
        /// exception on one beam leaves the rest of this curve's beams unprocessed.
        /// </summary>
        public void SetFromJoins(ProfileCurve profileCurve, Document doc, bool setMinusStartFlange = false, bool setMinusEndFlange = false)
        {
            try
            {
                if (profileCurve != null)
                {
                    foreach (var framingBeam in profileCurve.FramingBeamsMngr.FramingBeams)
                    {
                        if (framingBeam != null)
                        {
                            Element element = framingBeam.GetBeam(doc);

                            if (framingBeam.JoinstoOnStart != null)
                            {
                                bool setTopBottomSlopeWithMinusSign = framingBeam.GetBoolSetting("setTopBottomSlopeWithMinusSign");
                                // The as FamilyInstance cast yields null when the joined element
                                // is not a family instance, while the slope call below still
                                // receives the element itself.
                                BeamCreator.SetStartData(element, framingBeam.JoinstoOnStart.Element as FamilyInstance, true, false, false, setMinusStartFlange, false, true);
                                BeamCreator.SetBottomSlopeFromElementOnBottom(element, framingBeam.JoinstoOnStart.Element, this._frame, this._frameVectors, false, setTopBottomSlopeWithMinusSign);
                            }

                            if (framingBeam.JoinstoOnEnd != null)
                            {
                                bool setTopBottomSlopeWithMinusSign = framingBeam.GetBoolSetting("setTopBottomSlopeWithMinusSign");
                                BeamCreator.SetEndData(element, framingBeam.JoinstoOnEnd.Element as FamilyInstance, true, false, false, setMinusEndFlange, false);
                                BeamCreator.SetTopSlopeFromElementOnTop(element, framingBeam.JoinstoOnEnd.Element, this._frame, this._frameVectors, false, setTopBottomSlopeWithMinusSign);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
