/*
 * Keeps the left vertical stud group of an opening's header frame matched to a calculated target
 * group, and places the matching beams in the Revit document. Update first trims or extends the
 * stored group so that its segment count equals the target's. It then replaces each stored segment
 * with a clone of the target segment and hands it to UpdateVertical. UpdateVertical moves or
 * creates the beam, reconnects its joins through the injected lookup, and reapplies parameters,
 * rotation and slopes. Exceptions in either method are caught and dropped, so a failure leaves the
 * group as far as it got.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{

    public class HeaderFrameStudUpdater
    {
        private readonly WallFramingManager _framingManager;
        private readonly Document _doc;
        private readonly FrameVectors _fv;
        private readonly FamilySymbol _fs;
        FrameOpening _fOpening;
        /// <summary>
        /// Maps a segment UID to the point and element a stud end joins to; it is called for both
        /// the bottom and the top UID of a segment.
        /// </summary>
        System.Func<string, PointAndElement> _findJoinsToOnEnd;

        OpeningHeaderFrame _fOpeningHeaderFrame;

        List<OrientedBoundingBoxFromElements> _protectionBoxesDoNotPlaceStuds;

        /// <summary>
        /// Caches the host document and the vertical stud family symbol from the framing manager,
        /// so every stud this updater creates uses that symbol.
        /// </summary>
        public HeaderFrameStudUpdater(WallFramingManager framingManager, FrameOpening fOpening, System.Func<string, PointAndElement> findJoinsToOnEnd, OpeningHeaderFrame fOpeningHeaderFrame)
        {
            _findJoinsToOnEnd = findJoinsToOnEnd;
            _fOpening = fOpening;
            _framingManager = framingManager;
            _doc = _framingManager.FrameHost.Document;
            _fv = _framingManager.Frame.CommonWallFrameInfo.FrameV;
            _fs = _framingManager.FramingSymbols.VerticalStudSymbol.Symbol;

            _fOpeningHeaderFrame = fOpeningHeaderFrame;
        }

        /// <summary>
        /// Only the header frame's Left group is synchronised, whatever side neededGroup carries.
        /// If that group is missing, it is created with index 0 and added before any other step.
        /// </summary>
        public void Update(VerticalFrameSegmentGroup neededGroup)
        {
            try
            {

                VerticalFrameSegmentGroup vGroup = _fOpeningHeaderFrame.VerticalSegmentGroups.FirstOrDefault(x => x.Side == Frame.FrameSide.Left);
                if (vGroup == null)
                {
                    vGroup = new VerticalFrameSegmentGroup(Frame.FrameSide.Left, 0);
                    _fOpeningHeaderFrame.VerticalSegmentGroups.Add(vGroup);
                }

                // Surplus segments are the ones at index neededGroup.Segments.Count and above. For
                // example, with 5 stored and 3 needed, indices 3 and 4 have their first framing
                // beam removed from the document, and then RemoveRange(3, 2) drops them from the
                // list.
                if (neededGroup != null && vGroup.Segments != null && neededGroup.Segments != null)
                {
                    if (vGroup.Segments.Count > 0)
                    {
                        for (int i = neededGroup.Segments.Count; i < vGroup.Segments.Count; i++)
                        {

                            if (vGroup.Segments[i].ProfileCurve.HasFramingBeams())
                            {
                                vGroup.Segments[i].ProfileCurve.FramingBeamsMngr.FramingBeams[0].RemoveAll(_doc);
                            }
                        }

                        if (neededGroup.Segments.Count < vGroup.Segments.Count)
                        {
                            vGroup.Segments.RemoveRange(neededGroup.Segments.Count, vGroup.Segments.Count - neededGroup.Segments.Count);
                        }
                    }
                }

                // Missing indices get a fresh segment built from the target's line. With 2 stored
                // and 4 needed, indices 2 and 3 are appended, so after this block both lists have
                // the same length.
                if (vGroup.Segments != null && neededGroup.Segments != null)
                {
                    for (int i = vGroup.Segments.Count; i < neededGroup.Segments.Count; i++)
                    {
                        VerticalFrameSegment vSegment = new VerticalFrameSegment(neededGroup.Segments[i].ProfileCurve.GetLine(), i, vGroup.Side);
                        // A new list holding one empty framing beam gives UpdateVertical an entry
                        // to iterate; for an entry with no element, its else branch creates the
                        // beam.
                        vSegment.ProfileCurve.FramingBeamsMngr.FramingBeams = new List<FramingBeam>();
                        vSegment.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(_doc);
                        vGroup.Segments.Add(vSegment);
                    }

                }

                // Each stored entry is replaced by neededGroup's segment cloned through
                // CloneWithUID, with the current stored entry as argument. The earlier trim and
                // extend steps keep neededGroup.Segments[i] in range here.
                for (int i = 0; i < vGroup.Segments.Count; i++)
                {
                    vGroup.Segments[i] = neededGroup.Segments[i].CloneWithUID(vGroup.Segments[i]);
                    UpdateVertical(vGroup.Segments[i]);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs once per framing beam of the segment. Beams that BeamCreator reports as locked are
        /// left untouched.
        /// </summary>
        private void UpdateVertical(VerticalFrameSegment verticalSegment)
        {
            try
            {
                if (verticalSegment != null)
                {
                    if (verticalSegment.ProfileCurve.HasFramingBeams())
                    {
                        foreach (FramingBeam framingBeam in verticalSegment.ProfileCurve.FramingBeamsMngr.FramingBeams)
                        {
                            if (framingBeam != null)
                            {

                                Line l = verticalSegment.ProfileCurve.GetLine();
                                Element fb = framingBeam.GetBeam(_doc);
                                bool locked = BeamCreator.IsBeamLocked(fb);

                                if (!locked)
                                {
                                    // The start join is looked up from the segment's BottomUID and
                                    // the end join from its TopUID, so the segment must be
                                    // oriented bottom to top.
                                    framingBeam.JoinstoOnStart = _findJoinsToOnEnd.Invoke(verticalSegment.BottomUID);
                                    framingBeam.JoinstoOnEnd = _findJoinsToOnEnd.Invoke(verticalSegment.TopUID);
                                    bool disallowJoins = _framingManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
                                    if (fb != null)
                                    {
                                        // An existing element is moved onto the segment line, with
                                        // the frame's disallow-joins setting passed through.
                                        UtilsWallPlus.AssignLocationCurve(fb as FamilyInstance, l, _fs, verticalSegment.ProfileCurve.FramingBeamsMngr, disallowJoins);
                                    }
                                    else
                                    {

                                        // With no element, a new beam is created on the host level
                                        // and tagged with the opening's UID. The manager's list is
                                        // then swapped for a new list holding only that beam. The
                                        // foreach keeps enumerating the old list because the
                                        // property is reassigned, not the list changed.
                                        fb = BeamCreator.CreateBeam(_framingManager.Frame.GetCreateBeamData(), _framingManager.FrameHost.UniqueId, _doc, _fs, _framingManager.FrameHostLevel, l, disallowJoins, false, _fOpening.OpeningInfo.OpeningUID);
                                        if (fb != null)
                                        {
                                            verticalSegment.ProfileCurve.FramingBeamsMngr.FramingBeams = new List<FramingBeam>();
                                            verticalSegment.ProfileCurve.FramingBeamsMngr.AddFramingBeam(new FramingBeam(fb));
                                        }
                                    }

                                    if (fb != null)
                                    {
                                        BeamCreator.SetCenterAndOtherCommonParameters(fb, _framingManager.Frame.GetCreateBeamData());
                                        try
                                        {
                                            // The rotation axis is taken from the datum plane at
                                            // the line's start point. Rotation only runs when
                                            // default vertical stud info exists, and its failures
                                            // are swallowed so the slope steps below still run.
                                            XYZ geometryColumnAxis = _framingManager.DatumPlane.GetRotateVector(CurveUtils.GetEndPoint(l,0));
                                            if (_framingManager.Frame.GetDefaultFrameInfo() != null && _framingManager.Frame.GetDefaultFrameInfo().DefaultVerticalStudsInfo != null)
                                            {
                                                VerticalStudsFrameInfo verticalStudsInfo = _framingManager.Frame.GetDefaultFrameInfo().DefaultVerticalStudsInfo;
                                                DataClasses.TotalFrame.CreateBeamSettings createBeamSettings = _framingManager.Frame.GetCreateBeamData();

                                                verticalStudsInfo.RotateBeams(createBeamSettings, new List<FamilyInstance>() { fb as FamilyInstance }, geometryColumnAxis);
                                            }
                                        }
                                        catch
                                        {

                                        }

                                        BeamCreator.SetRoofSlope(fb, verticalSegment, _framingManager.Frame, ExtendEndsData.GetDefault(), true);

                                        // The bottom brace slope is only set when a start join
                                        // element was found for BottomUID.
                                        if (framingBeam.JoinstoOnStart != null && framingBeam.JoinstoOnStart.Element != null)
                                        {
                                            BraceUpdater.SetBracingBottomSlope(fb, (framingBeam.JoinstoOnStart.Element as FamilyInstance), _framingManager.Frame);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

        }
    }

}
