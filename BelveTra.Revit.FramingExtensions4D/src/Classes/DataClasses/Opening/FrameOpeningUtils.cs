/*
 * Collects the openings that cut a framing host's current layer, turns each into a FrameOpening,
 * and offers lookups over a frame's openings and their header and sill segments.
 * GetOpeningsForFraming first runs a FaceClosedLoopsAnalyzer on the host face inside a
 * SubTransaction that is rolled back. It then wraps hosted insert elements through
 * AddOpeningsAsInserts, adds openings known only as profile outlines through GetProfileOpenings,
 * sorts the result and flags sills and headers that sit too close to a neighbouring opening. For
 * Part hosts, GetProfileOpenings calls GetOpeningsForFraming again on the parent host so that
 * outlines can be matched to real opening elements. The public static
 * ENABLE_OPENING_PROFILE_ANALYSIS flag is shared mutable state read by every profile lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Profile;
using BelveTra.Geometry.DataClasses;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.SystemOpeningUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Utilities;
using BelveTra.Utilities.SerializationUtils;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.CollectionExtensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using FaceClosedLoopsAnalyzer = BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Profile.FaceClosedLoopsAnalyzer;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    using Opening = Autodesk.Revit.DB.Opening;

    public static class FrameOpeningUtils
    {
  
        /// <summary>
        /// Finds an openning by openingUid in a frame,
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="openingUid"></param>
        /// <returns></returns>
        public static FrameOpening FindOpening(this TotalFrame frame, string openingUid)
        {
            // Searches the top-level openings in list order and checks an opening's own uid before
            // its joined members, so a top-level match wins. Returns null when the frame or its
            // FrameOpenings list is null or no uid matches. The comparison is string equality, so
            // a null openingUid only matches openings whose uid is also null.
            if (frame != null && frame.FrameOpenings != null)
            {
                foreach (FrameOpening fOpening in frame.FrameOpenings)
                {
                    if (fOpening.OpeningInfo.OpeningUID == openingUid)
                    {
                        return fOpening;
                    }
                    // Members of a joined opening are not in FrameOpenings themselves and can only
                    // be reached through the joined opening that holds them.
                    if (fOpening.IsJoinedOpening())
                    {
                        foreach (var opJoin in fOpening.JoinedOpening.OpeningsInJoin)
                        {
                            if (opJoin.OpeningInfo.OpeningUID == openingUid)
                            {
                                return opJoin;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if an openning by openingUid in a frame is joined.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="openingUid"></param>
        /// <returns></returns>
        public static Boolean IsJoinedOrInJoinedOpening(this TotalFrame frame, string openingUid)
        {
            // Unlike FindOpening, a top-level match returns whether that opening is itself joined,
            // while a match on a member or on the join's own OpeningUid returns true. Returns
            // false for a null frame, a null list or an unknown uid.
            if (frame != null && frame.FrameOpenings != null)
            {
                foreach (FrameOpening fOpening in frame.FrameOpenings)
                {
                    if (fOpening.OpeningInfo.OpeningUID == openingUid)
                    {
                        return fOpening.IsJoinedOpening();
                    }
                    if (fOpening.IsJoinedOpening())
                    {
                        foreach (var opJoin in fOpening.JoinedOpening.OpeningsInJoin)
                        {
                            if (opJoin.OpeningInfo.OpeningUID == openingUid)
                            {
                                return true;
                            }
                        }
                        // The join's own uid is tested only after all of its members, and only for
                        // openings that report IsJoinedOpening.
                        if (fOpening.JoinedOpening.OpeningUid == openingUid)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This is public, static and mutable, so setting it to false switches GetOpeningProfile
        /// off for every later call in the process, and every opening is then built with a null
        /// profile.
        /// </summary>
        public static bool ENABLE_OPENING_PROFILE_ANALYSIS = true;

        /// <summary>
        /// Main entry point in the process of determing FrameOpenings for any Frame
        /// </summary>
        /// <param name="frameHost"></param>
        /// <param name="framingSymbol"></param>
        /// <param name="frame"></param>
        /// <param name="hostProfile"></param>
        /// <param name="frameVectorsDefault"></param>
        /// <returns></returns>
        public static List<FrameOpening> GetOpeningsForFraming(FramingHost frameHost, FamilySymbol framingSymbol, TotalFrame frame, HostObjectProfileInLayer hostProfile,
                                                                FrameVectors frameVectorsDefault = null, ProfileCurveModel frameHostProfileFinalCurveModel = null, 
                                                                ProfileCurveModel frameHostWithOpeningsProfileFinalCurveModel = null, Func<HostObjectProfileInLayer, Tuple<ProfileCurveModel, ProfileCurveModel>> sideCutOutOpeningsChangedFrameProfileReaculateCurveModel = null
            )
        {

            // An explicit frameVectorsDefault wins over the host's own vectors. Only the sort at
            // the end of the method looks at whether it was supplied.
            var fv = frameVectorsDefault;
            if (fv == null)
            {
                fv = frameHost.Fv;
            }

            // The extra check is on for walls and for floors or roofs whose normal is vertical in
            // either direction. It is off for a sloped floor or roof, and off again below whenever
            // the final profile model needs recalculation.
            bool checkAdditionalPointFromOpeningLocationPoints = !(GLOBAL_STATE.IsFloorRoof() && !VectorUtils.IsVectorsEqualAnySide(fv.Normal, Autodesk.Revit.DB.XYZ.BasisZ));

            checkAdditionalPointFromOpeningLocationPoints = checkAdditionalPointFromOpeningLocationPoints && !WallFramingManager.IsProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope(frameHostProfileFinalCurveModel, frame);

            // Callback handed to the analyzer. For each side cut-out curve list it finds, the
            // callback strips the cut-out from both host profiles. When either profile's Size
            // changes, it writes the new profiles back into hostProfile and the captured
            // curve-model variables. Because these are captured locals, the recalculated models
            // flow into GetProfileOpenings further down. It returns null when no recalculation
            // delegate was given or nothing changed.
            Func<IEnumerable<List<Curve>>, Tuple<ProfileCurveModel, ProfileCurveModel>> sideCutOutOpeningsRelculateCurveModel = foundSideCutOuts =>
            {
                if (sideCutOutOpeningsChangedFrameProfileReaculateCurveModel != null)
                {
                    bool profileChaged = false;
                    foreach (List<Curve> sideCutOutFunc in foundSideCutOuts)
                    {
                        bool isSideCutOutValid = true;
                        if (isSideCutOutValid)
                        {
                            var newHostProfile = SideCutOutOpeningManager.RemoveSideCutOpeningsFromProfileReplaceThemWithCleanSide(
                                                       hostProfile.Profile, hostProfile.FrameVectors,
                                                       sideCutOutFunc);
                            var newHostProfileWithOpenings = SideCutOutOpeningManager.RemoveSideCutOpeningsFromProfileReplaceThemWithCleanSide(
                                                             hostProfile.ProfileWithOpenings, hostProfile.FrameVectors,
                                                             sideCutOutFunc);

                            // A change in Size is the only sign that a cut-out was removed. For
                            // example, a profile of 8 curves that becomes 6 triggers the
                            // recalculation, while a replacement with the same curve count does
                            // not.
                            if (newHostProfile.Size != hostProfile.Profile.Size || !(newHostProfileWithOpenings.Size == hostProfile.ProfileWithOpenings.Size))
                            {
                                hostProfile.Profile = newHostProfile;
                                hostProfile.ProfileWithOpenings = newHostProfileWithOpenings;
                                // Both profile fields are assigned before this call because the
                                // delegate reads them from hostProfile.
                                var finalProfiles = sideCutOutOpeningsChangedFrameProfileReaculateCurveModel(hostProfile);
                                frameHostProfileFinalCurveModel = finalProfiles.Item1;
                                frameHostWithOpeningsProfileFinalCurveModel = finalProfiles.Item2;
                                profileChaged = true;
                            }

                        }
                    }
                    if (profileChaged)
                    {
                        return new Tuple<ProfileCurveModel, ProfileCurveModel>(frameHostProfileFinalCurveModel, frameHostWithOpeningsProfileFinalCurveModel);
                    }
                }
                return null;
            };

            //Additionaly reanalyse frame profile if opening is SideCutOut
            //Creates boundary isolations from inserts closed loops using host body intesections result
            FaceClosedLoopsAnalyzer openingAnalyzer;
            // Sweeps and reveals are removed and the document regenerated so that the analyzed
            // face no longer carries them. The rollback then restores the model, and only the
            // analyzer's in-memory loops survive. A SubTransaction needs an already open
            // Transaction on the document.
            using (SubTransaction openingProfileTrans = new SubTransaction(frameHost.Document))
            {
                openingProfileTrans.Start();

                var frameHostParentFloorWall = frameHost.DirectFrameHost as Wall;
                if (WallSweepUtils.RemoveSweepsAndReveals((HostObject)frameHostParentFloorWall))
                    DocumentRefreshUtils.RegenerateDocument(frameHost.Document);

                Face faceF = frameHost.GetFaceForOpeningAnalysis(frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile, hostProfile.ProfilePlane.FramePlane);

                // The face is cast to PlanarFace, so a non-planar face reaches the analyzer as
                // null.
                openingAnalyzer = new FaceClosedLoopsAnalyzer(faceF as PlanarFace, frameVectors: fv, hasSweepsOrReveals: WallSweepUtils.HasSweepsOrReveals(frameHost.ParentHost as Wall));
                // Analyze may call the callback above, which can replace hostProfile.Profile
                // before the intersection provider is built from it below.
                openingAnalyzer.Analyze(frameHostProfileFinalCurveModel, checkAdditionalPointFromOpeningLocationPoints, frameHostWithOpeningsProfileFinalCurveModel, sideCutOutOpeningsRelculateCurveModel);

                openingProfileTrans.RollBack();
            }

            // Built after the analysis, so top and bottom validity is tested against the profile
            // with side cut-outs replaced by a clean side.
            var intsectManager = new ProfileIntersectionProvider(hostProfile.Profile, hostProfile.ProfilePlane);
            List<FrameOpening> wallOpenings = new List<FrameOpening>();
            List<Element> openings = GetFrameHostOpenings(frameHost);

            // First pass: real hosted elements. The same-hole manager is built over this pass
            // only, and GetProfileOpenings then adds outline-only openings straight into
            // wallOpenings through the ref parameter. It returns parent-host elements matched on a
            // Part, and those go through a second insert pass.
            AddOpeningsAsInserts(framingSymbol, frame, hostProfile, openings, openingAnalyzer, fv, intsectManager, wallOpenings, frameHost);
            var openingsInSameHoleManager = new OpeningsInSameHoleManager(wallOpenings, hostProfile.ProfilePlane);
            openingsInSameHoleManager.CheckIfOpeningsSharesSameProfileHoleAndIsNotSimplyHorizontalyConnected();
            var profileOpenings = GetProfileOpenings(frameHost, framingSymbol, frame, ref wallOpenings, intsectManager, hostProfile, openingAnalyzer, frameHostProfileFinalCurveModel, frameHostWithOpeningsProfileFinalCurveModel, openingsInSameHoleManager);

            if (profileOpenings.Any())
            {
                AddOpeningsAsInserts(framingSymbol, frame, hostProfile, profileOpenings, openingAnalyzer, fv, intsectManager, wallOpenings, frameHost);

            }

            // The sort direction comes from frameVectorsDefault when it was supplied and otherwise
            // from the frame's common vectors, not from fv. Profiles are nulled only after
            // sorting, so that the final order is the one the same-hole manager sees.
            wallOpenings = SortFrameOpenings(wallOpenings, frameVectorsDefault == null ? frame.CommonWallFrameInfo.FrameV.BottomToTop : frameVectorsDefault.BottomToTop); //Now - important to sort so layer is cut by opennings bottom and top in correct direction

            openingsInSameHoleManager.NulifyOpeningProfilesWhenTheyShareSameHole(wallOpenings);

            //Input when OW is near too
            #region INPUT
            try
            {
                // Each unordered pair is compared once (e > i). The sill of the first opening is
                // checked against the header of the second, then the header of the first against
                // the sill of the second. Distances are signed along BottomToTop between the start
                // points of the lines. If a pair is closer than the beam B dimension and the lines
                // overlap, both facing edges are marked invalid so no separate sill or header is
                // framed there.
                if (wallOpenings.Count > 1)
                {
                    var wwtOpenLines = wallOpenings.Select(op => new { Openig = op, SillLine = op.OpeningInfo.GetBottomLine(fv), HeaderLine = op.OpeningInfo.GetTopLine(fv) }).ToList();
                    for (int i = 0; i < wwtOpenLines.Count - 1; i++)
                    {
                        var wwtIttem = wwtOpenLines[i];

                        for (int e = i + 1; e < wwtOpenLines.Count; e++)
                        {
                            var wwtItemComparing = wwtOpenLines[e];

                            // For example, with B = 0.15, a sill at elevation 3.00 and another
                            // opening's header at 2.92 give |dist| = 0.08 < 0.15. The pair is then
                            // flagged if the two lines share common points across the frame.
                            var dist = Geometry.PointUtils.GetDistanceInVerctorWithSign(wwtIttem.SillLine.GetEndPoint(0), wwtItemComparing.HeaderLine.GetEndPoint(0), fv.BottomToTop);

                            double bt = FramingBeamUtils.GetB(framingSymbol);
                            // Only the absolute value counts, so the check works whichever opening
                            // of the pair is higher.
                            if (Math.Abs(dist) < bt)
                            {
                                if (LineUtils.LinesHasCommonPoints(wwtIttem.SillLine, wwtItemComparing.HeaderLine, fv.BottomToTop))
                                {
                                    wwtIttem.Openig.OpeningInfo.IsBottomValid = false;
                                    wwtItemComparing.Openig.OpeningInfo.IsTopValid = false;
                                }
                            }

                            // The reverse pairing covers the case where the first opening in the
                            // list lies below the second.
                            dist = Geometry.PointUtils.GetDistanceInVerctorWithSign(wwtIttem.HeaderLine.GetEndPoint(0), wwtItemComparing.SillLine.GetEndPoint(0), fv.BottomToTop);
                            if (Math.Abs(dist) < bt)
                            {
                                if (LineUtils.LinesHasCommonPoints(wwtIttem.HeaderLine, wwtItemComparing.SillLine, fv.BottomToTop))
                                {
                                    wwtIttem.Openig.OpeningInfo.IsTopValid = false;
                                    wwtItemComparing.Openig.OpeningInfo.IsBottomValid = false;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            #endregion /INPUT

            // Each of these post-steps is wrapped on its own, so a failure in the trimmer
            // analyzers does not prevent the ridge adjustment.
            try { CustomTypeLeftRightSideAnalyzer.InitTrimmersCustomAnalyzers(wallOpenings, frameHost.Document, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV); } catch { }
            try
            {
                if (frame.CommonWallFrameInfo.ToolsSettings.TurnOnRidgesWhenTopBottomPlatesCutOutOpeningFound)
                {
                    // With the setting on, a single opening whose profile cuts the top or bottom
                    // plate is enough to raise zero ridge counts to one on the default frame info.
                    if (wallOpenings.Any(op => op.OpeningInfo.HasProfileAndIsTopBottomSideCutOutOpening()))
                    {
                        frame.GetDefaultFrameInfo().RidgeSettings.SetRidgeCountsToOneIfZero();
                    }
                }
            }
            catch
            {
            }

            return wallOpenings;
        }

        /// <summary>
        /// Adds openings as elements to the list with analyzing profile of the opening and checking if it is valid in the context of opening connection to the frame.
        /// </summary>
        /// <param name="framingSymbol"></param>
        /// <param name="frame"></param>
        /// <param name="hostProfile"></param>
        /// <param name="openings"></param>
        /// <param name="openingProfileAnalyzer"></param>
        /// <param name="frameVectors"></param>
        /// <param name="intersectManager"></param>
        /// <param name="wallOpenings"></param>
        private static void AddOpeningsAsInserts(FamilySymbol framingSymbol, TotalFrame frame, HostObjectProfileInLayer hostProfile, List<Element> openings, FaceClosedLoopsAnalyzer openingProfileAnalyzer, FrameVectors frameVectors, ProfileIntersectionProvider intersectManager, List<FrameOpening> wallOpenings, FramingHost frameHost)
        {
            // Both branches do the same work and differ only in which FrameOpening constructor
            // they call. The location point uses hostProfile.FrameVectors, the profile lookup uses
            // the frameVectors argument, and validity uses the frame's common vectors. Each
            // element has its own try, so an element that throws is dropped without affecting the
            // rest. The results are appended to the caller's wallOpenings list.
            List<FrameOpening> frameOpenings = new List<FrameOpening>();

            foreach (Element opEl in openings)
            {

                try
                {
                    Element element = opEl;
                    Opening op = opEl as Opening;
                    if (op != null)
                    {
                        // A failed profile lookup gives a null profile, and the opening is still
                        // created with it.
                        ProfileCurveModel opeingProfile = GetOpeningProfile(GetLocationPoint(op, hostProfile.FrameVectors), openingProfileAnalyzer, frameVectors.LeftToRight, frameVectors.BottomToTop, hostProfile.ProfilePlane, op, hostProfile.Host);

                        FrameOpening frameOpening = new FrameOpening(op, framingSymbol, frame, hostProfile, opeingProfile);

                        // Validity is computed per opening here, and GetOpeningsForFraming may
                        // later clear it for openings that stack too closely.
                        frameOpening.OpeningInfo.IsBottomValid = IsFrameOpeningBottomValid(intersectManager, frameOpening, frame.CommonWallFrameInfo.FrameV);
                        frameOpening.OpeningInfo.IsTopValid = IsFrameOpeningTopValid(intersectManager, frameOpening, frame.CommonWallFrameInfo.FrameV);

                        frameOpenings.Add(frameOpening); //populating
                    }
                    else
                    {
                        // opEl is never null-checked before the cast, so this guard is the only
                        // one that keeps null list entries out of the else branch.
                        if (element != null)
                        {
                            ProfileCurveModel opeingProfile = GetOpeningProfile(GetLocationPoint(element, hostProfile.FrameVectors), openingProfileAnalyzer, frameVectors.LeftToRight, frameVectors.BottomToTop, hostProfile.ProfilePlane, element, hostProfile.Host);
                            FrameOpening frameOpening = new FrameOpening(element, framingSymbol, frame, hostProfile, opeingProfile);

                            frameOpening.OpeningInfo.IsBottomValid = IsFrameOpeningBottomValid(intersectManager, frameOpening, frame.CommonWallFrameInfo.FrameV);
                            frameOpening.OpeningInfo.IsTopValid = IsFrameOpeningTopValid(intersectManager, frameOpening, frame.CommonWallFrameInfo.FrameV);

                            frameOpenings.Add(frameOpening); //populating
                        }
                    }
                }
                catch
                {
                }
            }


            // Filtering runs on the whole batch after all openings are built, and only when the
            // partial-opening setting is enabled.
            if (frame.CommonWallFrameInfo.ToolsSettings.OpeningSizeLimits.EnablePartialOpeningAnalysis)
            {
                frameOpenings = FilterOutPartialOpeningsNotCutCurrentLayer(frameOpenings, frameHost, hostProfile);
            }

            wallOpenings.AddRange(frameOpenings);
        }

        /// <summary>
        /// Analyzes if opening providing profile lessens layer width
        /// </summary>
        /// <param name="allWallOpenings"></param>
        /// <param name="frameHost"></param>
        /// <returns></returns>
        private static List<FrameOpening> FilterOutPartialOpeningsNotCutCurrentLayer(List<FrameOpening> allWallOpenings, FramingHost frameHost, HostObjectProfileInLayer hostProfile)
        {
            // Keeps the openings that reach the current layer. A line through a point near the
            // opening's centre (offsetRatio 0.4) is cast along the reversed normal and intersected
            // with the parent host's faces, and openings with no hit are dropped. Any exception
            // returns the original list unfiltered, so a failure never removes openings.
            List<FrameOpening> framingOpenings = new List<FrameOpening>();
            try
            {
                // -1 marks "not yet measured", so the host thickness is computed from geometry at
                // most once per call and only if an opening has two or more hits.
                var hostThickness = -1.0d;
                foreach (FrameOpening frameOpening in allWallOpenings)
                {
                    var cp = frameOpening.OpeningInfo.GetCenterPoint(frameHost.Fv, offsetRatio: 0.4d);
                    Line perp = LineUtils.NewLineUnbound(cp, frameHost.Fv.Normal.Negate());

                    var ints = Geometry.IntersectionUtils.FindIntersectionsWithFaces(perp, frameHost.ParentHost, (Transform)null);

                    if (ints.Count > 0)
                    {
                        if (ints.Count > 1)
                        {
                            // The hits are ordered by their distance from the profile plane along
                            // the normal, so the first hit is the one nearest the current layer.
                            ints = ints.OrderBy(x => Geometry.PointUtils.GetDistance(x.Item1, hostProfile.ProfilePlane.PointProjectionOnPlane(x.Item1), frameHost.Fv.Normal)).ToList();
                            if (hostThickness == -1.0d)
                            {
                                hostThickness = frameHost.DirectFrameHost.GetElementDimensionFromGeometry(frameHost.Fv.Normal);
                            }
                            // Nearest and farthest hits a full host thickness apart mean the
                            // opening passes through the whole host, and it is kept without the
                            // layer test.
                            if (Utilities.DoubleUtilities.IsDoublesEqual(hostThickness, Geometry.PointUtils.GetDistance(ints.FirstOrDefault().Item1, ints.LastOrDefault().Item1, frameHost.Fv.Normal)))
                            {
                                framingOpenings.Add(frameOpening);
                                continue;
                            }

                        }

                        var p1 = ints.FirstOrDefault()?.Item1;
                        // The measuring direction is picked from the frame normal and the normal
                        // of the face that was hit, and that choice sets the sign of dist.
                        var v1 = VectorUtils.PickVector(frameHost.Fv.Normal, ints.FirstOrDefault()?.Item2.GetNormal());


                        var dist = Geometry.PointUtils.GetDistanceInVerctorWithSign(p1, hostProfile.ProfilePlane.PointProjectionOnPlane(p1), v1);

                        // Kept when the nearest face lies on the positive side of the plane, or
                        // less than half the layer width minus 0.01 behind it. For example, with a
                        // layer width of 0.5 the limit is 0.24, so dist = -0.1 is kept and dist =
                        // -0.3 is dropped.
                        if (Utilities.DoubleUtilities.IsMoreOrEqual(dist, 0) || Utilities.DoubleUtilities.IsBetween(Math.Abs(dist), 0, hostProfile.GetCurrentLayerWidth()/2.0d - 0.01))
                        {
                            framingOpenings.Add(frameOpening);
                        }
                    }
                }
            }
            catch
            {
                return allWallOpenings;
            }

            return framingOpenings;
        }


 
        /// <summary>
        /// Returns frameHostElements
        /// </summary>
        /// <param name="frameHost"></param>
        /// <returns></returns>
        public static List<Element> GetFrameHostOpenings(this FramingHost frameHost, bool useParentHost = false)
        {
            // Returns an empty list unless the direct host is a HostObject or useParentHost is
            // set. Inserts always come from ParentHost, even when the hosting test below is made
            // against DirectFrameHost.
            List<Element> allOpenings = new List<Element>();

            if (frameHost.DirectFrameHost is HostObject || useParentHost)
            {
                var inserts = frameHost.ParentHost.GetInserts();
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.TopPlate)
                {
                    // System openings are skipped for top-plate hosts, and the merged list is
                    // de-duplicated by element id.
                    var foundSystemOps = SystemOpeningUtilities.GetHostedSystemOpenings(frameHost.ParentHost, element => element.GetHostElement());
                    inserts.AddRange(foundSystemOps);
                    inserts = inserts.DistinctByExt(x => x.Id).ToList();
                }
                // Shadow inserts are added after the system openings and de-duplicated again,
                // because they can repeat elements already returned by GetInserts.
                List<Element> shadowInserts = GetShadowInserts(frameHost);
                inserts.AddRange(shadowInserts);
                inserts = inserts.DistinctByExt(x => x.Id).ToList();


                if (inserts != null && inserts.Count > 0)
                {
                    foreach (Element el in inserts)
                    {
                        // An element passes if it is a window or door facing along the frame
                        // normal, is hosted by the direct host (or by the parent when
                        // useParentHost is set), is a generic model with height and width, is a
                        // shaft opening, or is one of the shadow inserts.
                        if (IsHalfWindowDoorInTwoWalls(el, frameHost.Fv.Normal) 
                            || IsElementsHost(el, frameHost.DirectFrameHost) 
                            || (useParentHost && IsElementsHost(el, frameHost.ParentHost))
                            || (GlobalOpeningSettings.IsGenericModelInsertWithHeightAndWidth(el) || el.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ShaftOpening)
                            || shadowInserts.Any(shadow => shadow.Id == el.Id))
                        {
                            if (el.Category != null)
                            {
                                // Only the listed categories are returned, and elements of any
                                // other category are dropped even when they passed the hosting
                                // test.
                                BuiltInCategory bic = (BuiltInCategory)el.Category.Id.IntegerValue;

                                switch (bic)
                                {
                                    case BuiltInCategory.OST_Doors:
                                    case BuiltInCategory.OST_Windows:
                                    case BuiltInCategory.OST_Walls:
                                    case BuiltInCategory.OST_GenericModel:
                                    case BuiltInCategory.OST_SpecialityEquipment:
                                    case BuiltInCategory.OST_MechanicalEquipment:
                                    case BuiltInCategory.OST_ElectricalEquipment:
                                        allOpenings.Add(el);
                                        break;
                                    // These system opening categories are stored through an
                                    // Opening cast, which is the type the insert pass later tests
                                    // for.
                                    case BuiltInCategory.OST_SWallRectOpening:
                                    case BuiltInCategory.OST_ShaftOpening:
                                    case BuiltInCategory.OST_RoofOpening:
                                        allOpenings.Add(el as Opening);
                                        break;
                                }
                            }
                        }
                    }
                }

            }
            return allOpenings;
        }

        private static bool IsHalfWindowDoorInTwoWalls(Element el, XYZ frameNormal)
        {
            // Applies only in wall mode. A window or door whose facing orientation is parallel to
            // the frame normal, in either direction, counts as an opening of this host whichever
            // wall actually hosts it.
            if (GLOBAL_STATE.IsWall())
            {
                if (el.IsElementOfCategory(BuiltInCategory.OST_Windows) || el.IsElementOfCategory(BuiltInCategory.OST_Doors))
                {
                    var fi = el as FamilyInstance;
                    if (fi.FacingOrientation.IsVectorsEqualAnySide(frameNormal))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        private static List<Element> GetShadowInserts(FramingHost frameHost)
        {
            // Starts from the parent's shadow inserts that are doors or windows not hosted by the
            // direct host. Walking the list backwards lets RemoveAt drop items without skipping
            // the next one. An exception leaves the list as it stood at that moment.
            List<Element> shadowInserts = frameHost.ParentHost.GetShadowInserts().FindAll(x => x.IsElementOfCategory(BuiltInCategory.OST_Doors) || x.IsElementOfCategory(BuiltInCategory.OST_Windows)).Where(x => !IsElementsHost(x, frameHost.DirectFrameHost)).ToList();

            try
            {
                if (shadowInserts.Any())
                {
                    // The reference plane passes through the parent host's origin with the host's
                    // normal.
                    var fPlane = PlaneUtils.NewPlane(frameHost.Fv.Normal, frameHost.ParentHost.GetHostObjectOrigin()); //Not use Strict RotatedFrameDatumPlane
                    TwoBoundingPlanes otherSecFrameTb = null;
                    for (int i = shadowInserts.Count - 1; i >= 0; i--)
                    {
                        Element shadowInputIsert = shadowInserts[i];
                        XYZ fPlaneOrigin = GetLocationPoint(shadowInputIsert, frameHost.Fv);
                        if (fPlaneOrigin != null)
                        {
                            // Each shadow insert's own host is wrapped as a FramingHost so its
                            // vectors and face can be compared with the current host.
                            FramingHost frameShadowInputIsert = new FramingHost(shadowInputIsert.GetHostElement());

                            if (frameShadowInputIsert.Fv != null)
                            {
                                var fPlaneShadow = PlaneUtils.NewPlane(frameShadowInputIsert.Fv.Normal, fPlaneOrigin);
                                // An insert is removed if its host plane lies within 2/304.8
                                // (about 0.00656 internal units) of the current host's plane, or
                                // if its host's normal is not parallel to the current normal.
                                if (fPlane.GetDistanceBetweenPlanes(fPlaneShadow) < (2 / 304.8) || !frameShadowInputIsert.Fv.Normal.IsVectorsEqualAnySide(frameHost.Fv.Normal))
                                {
                                    shadowInserts.RemoveAt(i);
                                }
                                else
                                {
                                    // The current host's bounding planes along LeftToRight are
                                    // computed lazily, once, and only when an insert survives the
                                    // plane test.
                                    var tbOtherSecFrame = frameShadowInputIsert.GetFaceForOpeningAnalysis().GetFromElementByDirection(frameHost.Fv.LeftToRight);
                                    if (otherSecFrameTb == null)
                                    {
                                        otherSecFrameTb = frameHost.GetFaceForOpeningAnalysis().GetFromElementByDirection(frameHost.Fv.LeftToRight);
                                    }

                                    if (otherSecFrameTb != null)
                                    {
                                        // An insert is removed only when neither extent overlaps
                                        // the other along LeftToRight. If the current host's
                                        // bounding planes came back null, the insert is kept.
                                        if (!otherSecFrameTb.Overlaps(tbOtherSecFrame) && !tbOtherSecFrame.Overlaps(otherSecFrameTb))
                                        {
                                            shadowInserts.RemoveAt(i);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return shadowInserts;
        }

        /// <summary>
        /// Gets intance of Opening of FamilyInstance and analyses its profile in current layer. Gets profile curve model as a result of the analysis.
        /// </summary>
        /// <param name="locationPointOfOpening"></param>
        /// <param name="openingProfileAnalyzer"></param>
        /// <param name="frameVectors"></param>
        /// <param name="opening"></param>
        /// <returns></returns>
        private static ProfileCurveModel GetOpeningProfile(XYZ locationPointOfOpening, FaceClosedLoopsAnalyzer openingProfileAnalyzer, XYZ frameStartToEndDirection, XYZ frameBottomToTopDirection, FrameDatumPlane framePlane, Element opening = null, FramingHost frameHost = null)
        {
            // Tries progressively looser lookups and stops at the first one that produces a
            // profile. The order is: the loop containing the point, the loop containing the point
            // nudged up, the loop whose box contains the point, then the loop at mid-height for
            // doors and windows, and finally the nine side cut-out test points. It returns null
            // when the global flag is off, the point is null or every lookup fails. An exception
            // keeps whatever profile was built before it.
            ProfileCurveModel pcm = null;
            try
            {
                if (ENABLE_OPENING_PROFILE_ANALYSIS)
                {
                    if (locationPointOfOpening != null)
                    {
                        SimpleProfileModel curveloop = openingProfileAnalyzer.FindLoopContainingPoint(locationPointOfOpening);
                        if (curveloop != null)
                        {
                            var outerLoop = curveloop.Profile;
                            pcm = ProfileCurveModelAnalyzer.GetProfileCurveModel(outerLoop.GetCurveArray(),
                                null, frameStartToEndDirection, frameBottomToTopDirection, true);
                            pcm.Tag = curveloop.Tag;
                        }
                        else
                        {
                            // A nudge of 0.0001 along BottomToTop covers a location point that
                            // sits exactly on the bottom edge of the loop.
                            curveloop = openingProfileAnalyzer.FindLoopContainingPoint(locationPointOfOpening + frameBottomToTopDirection * 0.0001);
                            if (curveloop != null)
                            {
                                var outerLoop = curveloop.Profile;
                                pcm = ProfileCurveModelAnalyzer.GetProfileCurveModel(outerLoop.GetCurveArray(),
                                    null, frameStartToEndDirection, frameBottomToTopDirection, true);
                                pcm.Tag = curveloop.Tag;
                            }
                            if (pcm == null)
                            {
                                // The boxed lookup tests the loop's bounding box rather than its
                                // curves, so it can still match where the exact containment test
                                // fails.
                                curveloop = openingProfileAnalyzer.FindLoopBoxedContainingPoint(locationPointOfOpening);
                                if (curveloop != null)
                                {
                                    var outerLoop = curveloop.Profile;
                                    pcm = ProfileCurveModelAnalyzer.GetProfileCurveModel(outerLoop.GetCurveArray(),
                                        null, frameStartToEndDirection, frameBottomToTopDirection, true);
                                    pcm.Tag = curveloop.Tag;
                                }
                            }
                            // The size-based fallbacks run only when an element was given.
                            // Outline-only openings from GetProfileOpenings call this without one
                            // and stop after the boxed lookup.
                            if (pcm == null && opening != null)
                            { 
                                GetWidthAndHeight(opening, frameHost, out var width, out var height);
                                // Door and window location points sit at the bottom, so half the
                                // height upward reaches the middle of the opening. For example, a
                                // height of 7 moves the test point up by 3.5.
                                if (opening.IsElementOfCategory(BuiltInCategory.OST_Doors) || opening.IsElementOfCategory(BuiltInCategory.OST_Windows))
                                {
                                    if (!DoubleUtilities.IsDoublesEqual(height, 0))
                                        pcm = FindProfile(openingProfileAnalyzer, locationPointOfOpening + frameBottomToTopDirection * height / 2, frameStartToEndDirection: frameStartToEndDirection, frameBottomToTopDirection);
                                }

                                if (pcm == null)
                                {
                                    // A zero height skips all size-based fallbacks, since every
                                    // point would collapse onto the bottom row.
                                    if (!DoubleUtilities.IsDoublesEqual(height, 0))
                                    {
                                        //IF Not vertiscaly too than point locationPointOfOpening were on the ouet edge
                                        var testPoints = GetSideCutOpeningLocationTestPoints(locationPointOfOpening, frameStartToEndDirection, frameBottomToTopDirection, width, height);

                                        foreach (XYZ testPoint in testPoints)
                                        {
                                            pcm = FindProfile(openingProfileAnalyzer, testPoint, frameStartToEndDirection: frameStartToEndDirection, frameBottomToTopDirection);
                                            if (pcm != null)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return pcm;
        }

        /// <summary>
        /// Nine points in fixed order, and the caller stops at the first hit. They are the left and
        /// right points on the location row, the same pair 0.0001 higher, the centre and both sides
        /// at mid-height, and both sides just below the top. The sides are set in by 0.001. For
        /// example, width 3 and height 7 give offsets of ±1.499 and rows at 0, 0.0001, 3.5 and
        /// 6.9999. The location point is treated as the bottom centre.
        /// </summary>
        private static List<XYZ> GetSideCutOpeningLocationTestPoints(XYZ locationPointOfOpening, XYZ frameStartToEndDirection, XYZ frameBottomToTopDirection, double width, double height)
        {
            return new List<XYZ>
            {
                locationPointOfOpening + frameStartToEndDirection * (width / 2 - 0.001),
                locationPointOfOpening + frameStartToEndDirection.Negate() * (width / 2 - 0.001),
                locationPointOfOpening + frameBottomToTopDirection * 0.0001 + frameStartToEndDirection * (width / 2 - 0.001),
                locationPointOfOpening + frameBottomToTopDirection * 0.0001 + frameStartToEndDirection.Negate() * (width / 2 - 0.001),
                locationPointOfOpening + frameBottomToTopDirection * height / 2,
                locationPointOfOpening + frameBottomToTopDirection * height / 2 + frameStartToEndDirection * (width / 2 - 0.001),
                locationPointOfOpening + frameBottomToTopDirection * height / 2 + frameStartToEndDirection.Negate() * (width / 2 - 0.001),
                locationPointOfOpening + frameBottomToTopDirection * (height - 0.0001) + frameStartToEndDirection * (width / 2 - 0.001),
                locationPointOfOpening + frameBottomToTopDirection * (height - 0.0001) + frameStartToEndDirection.Negate() * (width / 2 - 0.001)
            };
        }

        /// <summary>
        /// Uses only the boxed lookup, so the test point needs to fall inside a loop's bounding box
        /// rather than inside its curves. Returns null when no box contains it.
        /// </summary>
        private static ProfileCurveModel FindProfile(FaceClosedLoopsAnalyzer openingProfileAnalyzer, XYZ testPoint, XYZ frameStartToEndDirection, XYZ frameBottomToTopDirection)
        {
            ProfileCurveModel pcm = null;
            SimpleProfileModel curveloop2 = openingProfileAnalyzer.FindLoopBoxedContainingPoint(testPoint);
            if (curveloop2 != null)
            {
                var outerLoop2 = curveloop2.Profile;

                pcm = ProfileCurveModelAnalyzer.GetProfileCurveModel(outerLoop2.GetCurveArray(),
                    null, frameStartToEndDirection, frameBottomToTopDirection, true);
                pcm.Tag = curveloop2.Tag;
            }
            return pcm;
        }

        //END IMPLEMENTATION OF OpenignProfile METHODS

        public static XYZ GetLocationPoint(Element opening, FrameVectors fv)
        {

            // System openings get their point from SystemOpeningUtilities, using the frame vectors
            // when available. Other elements use their location point shifted by the offset
            // parameters. If there is no location point, the midpoint of the location curve is
            // used instead, and walls are raised by their base offset along global Z. A null
            // element returns null.
            if (opening != null)
            {
                if (opening is Opening)
                {
                    if (fv != null)
                    {
                        return SystemOpeningUtilities.GetLocationPoint(opening as Opening, fv.LeftToRight, fv.BottomToTop);
                    }
                    else return SystemOpeningUtilities.GetLocationPoint(opening as Opening);
                }
                else
                {
                    XYZ lcP = opening.GetLocationPointPoint();
                    // The offset is applied before the null check, and it passes a null point
                    // through unchanged, so curve-based elements never receive the parameter
                    // offsets.
                    lcP = OffsetLocationPointIfHasSpecialParameter(lcP, opening, fv);
                    if (lcP == null)
                    {
                        lcP = opening.GetLocationCurveCurve().GetMiddlePointOfCurve();
                        if (lcP != null)
                        {
                            if (opening is Wall)
                            {
                                lcP = lcP + XYZ.BasisZ * (((Wall)opening).GetWallBaseOffset());
                            }
                        }
                    }
                    return lcP;
                }
            }
            return null;
        }

        private static XYZ OffsetLocationPointIfHasSpecialParameter(XYZ lcP, Element opening, FrameVectors fv)
        {
            // Doors are skipped, as are calls without vectors. "Dyttefuge" moves the point down by
            // its full value. The additional top and bottom cut offsets move it up and down by
            // half their value, which keeps the point centred between the enlarged cut edges.
            if (lcP != null && opening != null && fv != null && !opening.IsElementOfCategory(BuiltInCategory.OST_Doors))
            {
                var bottomOffset = ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(opening, "Dyttefuge");
                if (!DoubleUtilities.IsZero(bottomOffset))
                {
                    lcP += fv.BottomToTop.Negate() * bottomOffset;
                }

                var addTopCutOffset = ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(opening, "Additional Top Cut Offset");
                var addBottomCutOffset = ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(opening, "Additional Bottom Cut Offset");
                // For example, a top offset of 0.2 and a bottom offset of 0.1 give +0.1 and -0.05,
                // a net shift of +0.05 along BottomToTop.
                if (!DoubleUtilities.IsZero(addTopCutOffset))
                {
                    lcP += fv.BottomToTop * addTopCutOffset / 2;
                }

                if (!DoubleUtilities.IsZero(addBottomCutOffset))
                {
                    lcP += fv.BottomToTop.Negate() * addBottomCutOffset / 2;
                }
            }
            return lcP;
        }

        /// <summary>
        /// Checks if the soffit of frameOpening connects to the profile of the wall correctly and according to the logic of frame creation process.
        /// </summary>
        /// <param name="frameOpening"></param>
        /// <returns></returns>
        private static bool IsFrameOpeningTopValid(ProfileIntersectionProvider intersectManager, FrameOpening fOpening, FrameVectors fv)
        {
            // Tests the top edge upward from its midpoint. Any exception counts the top as valid,
            // so a geometry failure never suppresses header framing.
            bool res;
            try
            {
                res = IsFrameOpeningTopBottomValid(intersectManager, fOpening, fv.BottomToTop, fv.LeftToRight, fOpening.OpeningInfo.GetTopLine(fv).GetMiddlePointOfCurve(), fOpening.OpeningInfo.GetTopLine(fv));
            }
            catch
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Checks if the sill of frameOpening connects to the profile of the wall correctly and according to the logic of frame creation process.
        /// </summary>
        /// <param name="frameOpening"></param>
        /// <returns></returns>
        public static bool IsFrameOpeningBottomValid(ProfileIntersectionProvider intersectManager, FrameOpening fOpening, FrameVectors fv)
        {
            // Tests the bottom edge downward by negating BottomToTop. As with the top test, an
            // exception counts as valid.
            bool res;
            try
            {
                res = IsFrameOpeningTopBottomValid(intersectManager, fOpening, fv.BottomToTop.Negate(), fv.LeftToRight, fOpening.OpeningInfo.GetBottomLine(fv).GetMiddlePointOfCurve(), fOpening.OpeningInfo.GetBottomLine(fv));
            }
            catch
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Builds the left and right points at plus and minus half the opening width from the edge
        /// midpoint, then projects them back onto the edge curve so that they lie on sloped edges
        /// too. All three points must pass.
        /// </summary>
        private static bool IsFrameOpeningTopBottomValid(ProfileIntersectionProvider intersectManager, FrameOpening fOpening, XYZ vecToConnectTo, XYZ frameStartToEndDirection, XYZ centerP, Curve curve)
        {
            try
            {
                var leftP = centerP + frameStartToEndDirection * (-fOpening.OpeningInfo.Width / 2);
                var rightP = centerP + frameStartToEndDirection * (fOpening.OpeningInfo.Width / 2);

                leftP = ProjectionUtils.GetPointProjected(curve, leftP);
                rightP = ProjectionUtils.GetPointProjected(curve, rightP);

                // For example, a width of 3 places the side points 1.5 either side of the midpoint
                // before projection.
                return CanPointsConnectToProfileByDirection(intersectManager, centerP, leftP, rightP, vecToConnectTo);


            }
            catch { }
            return true;
        }

        /// <summary>
        /// Short-circuits on the first point that fails, so the centre point is tested first.
        /// </summary>
        public static bool CanPointsConnectToProfileByDirection(ProfileIntersectionProvider intersectManager, XYZ centerP, XYZ leftP, XYZ rightP, XYZ vecToConnectTo)
        {
            return CanPointConnectToProfileByDirection(intersectManager, centerP, vecToConnectTo) && CanPointConnectToProfileByDirection(intersectManager, leftP, vecToConnectTo) && CanPointConnectToProfileByDirection(intersectManager, rightP, vecToConnectTo);
        }

        /// <summary>
        /// Projects the point onto the profile plane and intersects an unbound line along the
        /// direction with the profile. It returns true as soon as one hit lies in that direction
        /// from the point. It returns false when there are hits but all lie the other way, for
        /// example a sill whose only profile edges are above it. With no hits, null hits or an
        /// exception it returns true.
        /// </summary>
        private static bool CanPointConnectToProfileByDirection(ProfileIntersectionProvider intersectManager, XYZ point, XYZ vecToConnectTo)
        {
            try
            {
                point = intersectManager.ProfilePlane.PointProjectionOnPlane(point);

                Line perp = LineUtils.NewLineUnbound(point, vecToConnectTo);
                var profIntersects = intersectManager.Intersect(perp);

                if (profIntersects != null && profIntersects.Count > 0)
                {
                    foreach (XYZ pIntersect in profIntersects)
                    {
                        XYZ pVec = VectorUtils.GetVector(point, pIntersect);
                        if (VectorUtils.IsVectorsEqual(pVec, vecToConnectTo))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch { }

            return true;
        }
        private static List<Element> GetProfileOpenings(FramingHost frameHost, FamilySymbol framingSymbol, TotalFrame frame, ref List<FrameOpening> wallOpenings, ProfileIntersectionProvider intersectManager, HostObjectProfileInLayer frameProfileInLayer, FaceClosedLoopsAnalyzer openingProfileAnalyzer, ProfileCurveModel frameHostProfileFinalCurveModel, ProfileCurveModel frameHostWithOpeningsProfileFinalCurveModel, OpeningsInSameHoleManager openingsInSameHoleManager)
        {
            // Builds a list of outlines, drops those already represented by an element opening,
            // and turns the rest into FrameOpenings added directly to wallOpenings. The return
            // value holds parent-host elements matched on a Part host, which the caller processes
            // as inserts. An exception ends the work early, but openings already added stay in
            // wallOpenings.
            List<Element> foundOps = new List<Element>();

            try
            {
                var curveLoopsList = new List<ExtendedOutline>();

                if (frameHost.DirectFrameHost is HostObject)
                {
                    // For HostObject hosts the outlines are cached under the parent's UniqueId
                    // plus a fixed suffix, so later calls for the same host reuse the first
                    // result.
                    curveLoopsList = BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache.CacheManager.Get(frameHost.ParentHost.UniqueId + "OpeningsOutlines", () => OpeningProfilesUtilities.GetWallOpeningsOutlines(frameHost.ParentHost));
                }
                else
                {
                    var planarFace = frameHost.GetFaceForOpeningAnalysis();
                    // Other hosts take outlines from their analysis face, plus virtual door loops
                    // computed from the face profile. Each door loop is marked IsDoor and given a
                    // plane through the start of its first curve.
                    curveLoopsList = OpeningProfilesUtilities.GetWallOpeningsOutlines(planarFace, frameHost.DirectFrameHost);

                    var profileModel = ProfileCurveUtils.GetFaceProfileModel(planarFace as PlanarFace, frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                    var doorProfileCurvesClosedLoops = ProfileCurveUtils.CalculateDoorVirtualClosedLoops(profileModel, frameHost.Fv.BottomToTop);
                    if (doorProfileCurvesClosedLoops.Any())
                    {
                        foreach (var closedLoop in doorProfileCurvesClosedLoops)
                        {
                            var tempOutline = OpeningProfilesUtilities.GetOutlineho(closedLoop);
                            if (tempOutline?.OutLine != null && !tempOutline.OutLine.IsEmpty)
                            {
                                tempOutline.IsDoor = true;
                                tempOutline.OutlinePlane = Plane.CreateByNormalAndOrigin(frameHost.Fv.Normal, closedLoop.FirstOrDefault().GetEndPoint(0));
                                curveLoopsList.Add(tempOutline);
                            }
                        }
                    }
                }

                // On a Part, each outline is matched against the parent host's real openings.
                // Matched elements are moved to foundOps, unmatched non-door outlines remain
                // profile openings, and door outlines are dropped whether or not they matched.
                if (frameHost.DirectFrameHost is Part)
                {
                    if (curveLoopsList.Any())
                    {
                        var nonOpeningsOutlineList = new List<ExtendedOutline>();
                        // This runs the full GetOpeningsForFraming pipeline, including its own
                        // SubTransaction, once for the parent host and once for each merged host.
                        var parentOpeningsList = GetPartParentHostOpenings(frameHost, frame, frameProfileInLayer, frameHostProfileFinalCurveModel, frameHostWithOpeningsProfileFinalCurveModel);
                        foreach (var outline in curveLoopsList)
                        {
                            // An ordinary outline matches on any shared point, while a door
                            // outline is re-matched with the stricter rule that every profile
                            // point must coincide.
                            FrameOpening frameOpening = parentOpeningsList.Find(x => !x.IsProfileOpening && x.OpeningInfo.ProfileOfOpening != null && IsProfilesEqualInSeparateLayers(x.OpeningInfo.ProfileOfOpening, outline, frameProfileInLayer));
                            if (outline.IsDoor)
                            {
                                frameOpening = parentOpeningsList.Find(x => !x.IsProfileOpening && x.OpeningInfo.ProfileOfOpening != null && IsProfilesEqualInSeparateLayersAllPointEqual(x.OpeningInfo.ProfileOfOpening, outline, frameProfileInLayer));
                            }

                            bool openingFound = false;

                            var tempOpening = frameOpening?.OpeningInfo.GetOpening(frameHost.Document);
                            if (tempOpening != null)
                            {
                                foundOps.Add(tempOpening);
                                openingFound = true;
                            }

                            // A door outline with no point match falls back to containment: both
                            // ends of an opening's top and bottom lines, projected onto the
                            // outline plane, must lie inside within 0.01. The loop does not break,
                            // so several openings can be added for one door outline.
                            if (frameOpening == null && outline.IsDoor && outline.OutlinePlane != null)
                            {
                                foreach (var topBottomHorizontalFrameSegment in parentOpeningsList)
                                {
                                    var topLineProj = ProjectionUtils.LineProjectationOnPlane(outline.OutlinePlane, topBottomHorizontalFrameSegment.OpeningInfo.GetTopLine(frameHost.Fv));
                                    var bottomLineProj = ProjectionUtils.LineProjectationOnPlane(outline.OutlinePlane, topBottomHorizontalFrameSegment.OpeningInfo.GetBottomLine(frameHost.Fv));
                                    var chackHeight = 0.01;

                                    if (outline.OutLine.Contains(topLineProj.GetEndPoint(0), chackHeight) &&
                                        outline.OutLine.Contains(topLineProj.GetEndPoint(1), chackHeight) &&
                                        outline.OutLine.Contains(bottomLineProj.GetEndPoint(0), chackHeight) &&
                                        outline.OutLine.Contains(bottomLineProj.GetEndPoint(1), chackHeight))
                                    {
                                        frameOpening = topBottomHorizontalFrameSegment;
                                        tempOpening = frameOpening?.OpeningInfo.GetOpening(frameHost.Document);
                                        if (tempOpening != null)
                                        {
                                            foundOps.Add(tempOpening);
                                            openingFound = true;
                                        }
                                    }
                                }
                            }

                            if (!openingFound && !outline.IsDoor)
                            {
                                nonOpeningsOutlineList.Add(outline);
                            }
                        }

                        curveLoopsList = nonOpeningsOutlineList;
                    }
                }

                // Side cut-out outlines and same-hole profiles are appended after the Part
                // filtering, so they are never matched against parent openings.
                curveLoopsList.AddRange(SideCutOutOpeningManager.AnalyzeSideProfileCutOpenings(openingProfileAnalyzer));
                curveLoopsList.AddRange(openingsInSameHoleManager.GetProfilesClearedOfOpeningIntances(openingProfileAnalyzer, frameProfileInLayer, frame));

                if (curveLoopsList?.Count > 0)
                {
                    foreach (var opOutline in curveLoopsList)
                    {
                        // An outline already covered by an element opening is skipped, so one hole
                        // never produces both an element opening and a profile opening.
                        if (!IsAnyElementOpeningEqualToOutline(wallOpenings, opOutline.OutLine, frameProfileInLayer))
                        {
                            // The side cut-out manager is notified before the FrameOpening is
                            // built.
                            SideCutOutOpeningManager.SideProfileCutOpeningAddedAsFrameProfileOpening(frameProfileInLayer, opOutline, frame);

                            // The analyzer's own vertical wins, and the frame's vector is used
                            // only when the analyzer has none.
                            XYZ vecBToP = openingProfileAnalyzer.Vectors.BottomToTop ?? frame.CommonWallFrameInfo.FrameV.BottomToTop;
                            ProfileCurveModel openingProfile = GetOpeningProfile(opOutline.GetLocationPoint(frame.CommonWallFrameInfo.FrameV.BottomToTop, frame.CommonWallFrameInfo.FrameV.LeftToRight), openingProfileAnalyzer, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), vecBToP, frameProfileInLayer.ProfilePlane);

                            FrameOpening frameOpening = new FrameOpening(opOutline, framingSymbol, frame, frameHost, frameProfileInLayer, openingProfile);

                            // A door outline always gets a valid bottom, whatever the intersection
                            // test says.
                            frameOpening.OpeningInfo.IsBottomValid = IsFrameOpeningBottomValid(intersectManager, frameOpening, frame.CommonWallFrameInfo.FrameV) || opOutline.IsDoor;
                            frameOpening.OpeningInfo.IsTopValid = IsFrameOpeningTopValid(intersectManager, frameOpening, frame.CommonWallFrameInfo.FrameV);

                            wallOpenings.Add(frameOpening);
                        }
                    }
                }
            }
            catch { }

            return foundOps;
        }

        private static List<FrameOpening> GetPartParentHostOpenings(FramingHost frameHost, TotalFrame frame, HostObjectProfileInLayer frameProfileInLayer, ProfileCurveModel frameHostProfileFinalCurveModel, ProfileCurveModel frameHostWithOpeningsProfileFinalCurveModel)
        {
            // A null framing symbol is passed because the result is only used to match outlines,
            // not to build framing. The same layer profile and curve models are reused for the
            // parent host.
            List<FrameOpening> wallOpenings = GetOpeningsForFraming(new FramingHost(frameHost.ParentHost), null, frame, frameProfileInLayer, frameHostProfileFinalCurveModel: frameHostProfileFinalCurveModel, frameHostWithOpeningsProfileFinalCurveModel: frameHostWithOpeningsProfileFinalCurveModel);

            try
            {
                // Merged hosts are added after the main parent. A failure here is ignored and
                // keeps whatever was collected before it.
                var merged = frameHost.GetMergedParentHostsWithoutMain();
                foreach (var w in merged)
                {
                    wallOpenings.AddRange(GetOpeningsForFraming(new FramingHost(w), null, frame, frameProfileInLayer, frameHostProfileFinalCurveModel: frameHostProfileFinalCurveModel, frameHostWithOpeningsProfileFinalCurveModel: frameHostWithOpeningsProfileFinalCurveModel));
                }
            }
            catch { }

            return wallOpenings;
        }

        private static bool IsAnyElementOpeningEqualToOutline(List<FrameOpening> wallOpenings, Outline openingOutlineOutLine, HostObjectProfileInLayer wallProfile)
        {
            // An outline counts as covered if the opening's location point falls inside it. For
            // openings that are first-order side cut-outs, any of the nine side test points also
            // counts. An exception returns false, so the outline is still turned into a profile
            // opening.
            try
            {
                foreach (var wallOp in wallOpenings)
                {

                    // Side cut-out openings are tested with points spread over their whole width
                    // and height, because their location point can lie outside the remaining hole.
                    if (wallOp.OpeningInfo.HasProfileAndIsSideCutOutOpening(firstOrderOnly: true))
                    {
                        var frameOpElement = wallOp.OpeningInfo.GetOpening(wallProfile.Host.Document);
                        if (frameOpElement != null)
                        {
                            GetWidthAndHeight(frameOpElement, wallProfile.Host, out var width, out var height);

                            var testPoints = GetSideCutOpeningLocationTestPoints(GetLocationPoint(frameOpElement, fv: wallProfile.FrameVectors), wallProfile.FrameVectors.LeftToRight, wallProfile.FrameVectors.BottomToTop, width, height);

                            foreach (var testPoint in testPoints)
                            {
                                if (IsAnyElementOpeningEqualToOutline(openingOutlineOutLine, wallProfile, testPoint))
                                {
                                    return true;
                                }
                            }

                        }
                    }

                    if (IsAnyElementOpeningEqualToOutline(openingOutlineOutLine, wallProfile, wallOp.OpeningInfo.LocationPoint.GetXYZ()))
                    {

                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        private static bool IsAnyElementOpeningEqualToOutline(Outline openingOutlineOutLine, HostObjectProfileInLayer wallProfile, XYZ testPoint)
        {
            try
            {
                // Outline corners are projected onto the profile plane along global Z, or along
                // the plane normal in wall mode. The min and max are then reordered and both the
                // projected and original outlines are tested with a tolerance of 0.2. An exception
                // returns true, which treats the outline as covered.
                var vectorB = XYZ.BasisZ;
                if (GLOBAL_STATE.IsWall())
                {
                    vectorB = wallProfile.ProfilePlane.FramePlane.Normal;
                }

                var boxMin = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(openingOutlineOutLine.MinimumPoint, vectorB), wallProfile.ProfilePlane.FramePlane);
                var boxMax = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(openingOutlineOutLine.MaximumPoint, vectorB), wallProfile.ProfilePlane.FramePlane);
                BoundingBoxUtils.FixBBoxMinMax(ref boxMin, ref boxMax);
                var planeOutline = new Outline(boxMin, boxMax);
                return planeOutline.Contains(testPoint, 0.2) || openingOutlineOutLine.Contains(testPoint, 0.2);
            }
            catch { }
            return true;
        }

        private static bool IsProfilesEqualInSeparateLayers(ProfileCurveModel profileOfOpening, ExtendedOutline outline, HostObjectProfileInLayer wallProfile)
        {
            // Returns true as soon as one projected outline point lies within 0.0001 of the
            // projected start point of any curve in the opening profile. An exception or no match
            // returns false.
            try
            {
                foreach (var cu in profileOfOpening.AllCurves)
                {
                    var ep1 = cu.GetEndPoint(0);
                    var ep2 = cu.GetEndPoint(1);

                    ep1 = wallProfile.ProfilePlane.PointProjectionOnPlane(ep1);
                    ep2 = wallProfile.ProfilePlane.PointProjectionOnPlane(ep1);

                    foreach (var p in outline.PointsInOutline)
                    {
                        var pOnPlane = wallProfile.ProfilePlane.PointProjectionOnPlane(p);
                        if (pOnPlane.IsTwoPointsEqualByDoubleComparison(ep1, 0.0001) || pOnPlane.IsTwoPointsEqualByDoubleComparison(ep2, 0.0001))
                        {
                            return true;
                        }
                    }


                }
            }
            catch { }
            return false;
        }

        private static bool IsProfilesEqualInSeparateLayersAllPointEqual(ProfileCurveModel profileOfOpening, ExtendedOutline outline, HostObjectProfileInLayer wallProfile)
        {
            // Every projected curve endpoint of the profile must coincide, within 0.0001, with
            // some projected outline point, but the outline may have extra points. A profile with
            // no curves passes, because All over an empty sequence is true.
            try
            {
                List<XYZ> points = new List<XYZ>();
                List<XYZ> outlineOnPlane = new List<XYZ>();
                foreach (var cu in profileOfOpening.AllCurves)
                {
                    var ep1 = cu.GetEndPoint(0);
                    var ep2 = cu.GetEndPoint(1);

                    ep1 = wallProfile.ProfilePlane.PointProjectionOnPlane(ep1);
                    ep2 = wallProfile.ProfilePlane.PointProjectionOnPlane(ep2);

                    points.Add(ep1);
                    points.Add(ep2);
                }

                foreach (var p in outline.PointsInOutline)
                {
                    var pOnPlane = wallProfile.ProfilePlane.PointProjectionOnPlane(p);
                    outlineOnPlane.Add(pOnPlane);
                }

                // Each comparison is repeated on the right of the ||, so it is effectively a
                // single test per point pair.
                return points.All(point => outlineOnPlane.Any(otherPoint => point.IsTwoPointsEqualByDoubleComparison(otherPoint, 0.0001) || point.IsTwoPointsEqualByDoubleComparison(otherPoint, 0.0001)));
            }
            catch { }
            return false;
        }


        private static bool IsElementsHost(Element elementToCheck, Element host)
        {
            // Compares the element's host with the given host by UniqueId. A wall whose host does
            // not match returns whether it is a curtain wall, so curtain walls pass for any host.
            // Null arguments and exceptions give false.
            try
            {
                if (elementToCheck != null && host != null)
                {
                    var ith = elementToCheck.GetHostElement();
                    if (ith != null)
                    {
                        if (ith.UniqueId == host.UniqueId)
                        {
                            return true;
                        }
                    }

                    if (elementToCheck is Wall)
                    {
                        return HostObjectUtilities.IsCurtainWall(elementToCheck as HostObject);
                    }
                }
            }
            catch { }
            return false;
        }
        //END IMPLEMENTATION

        public static List<FrameOpening> SortFrameOpenings(List<FrameOpening> frameOpenings, XYZ direction)
        {
            // Pairs each opening with its location point and sorts with a comparer built on the
            // negated direction. Callers pass BottomToTop, so the comparer works top to bottom. A
            // null or empty list, or any exception, returns the input unchanged. Otherwise a new
            // list is returned. List.Sort is not stable, so openings the comparer treats as equal
            // may swap places.
            try
            {
                direction = direction.Negate();
                if (frameOpenings != null && frameOpenings.Count > 0)
                {
                    var wallT = frameOpenings.Select(fOpening => new Tuple<XYZ, FrameOpening>(fOpening.OpeningInfo.LocationPoint.GetXYZ(), fOpening)).ToList();

                    PointAndTComparer<FrameOpening> comparer = new PointAndTComparer<FrameOpening>(direction);
                    wallT.Sort(comparer);
                    frameOpenings = wallT.Select(x => x.Item2).ToList();
                }
            }
            catch { }
            return frameOpenings;
        }

        /// <summary>
        /// Prerequisit is that frameHostOpenings is sorted unsing same algorithm as  List<FrameOpening> SortFrameOpenings(List<FrameOpening> frameOpenings, XYZ direction)
        /// </summary>
        /// <param name="fOpenings"></param>
        /// <param name="openingsTotalWidthADD_WIDTH_LIMIT_CM"></param>
        public static void RecalculateJoinedOpenings(List<FrameOpening> frameHostOpenings, TotalFrame totalWallFrame, FramingHost frameHost, FrameDatumPlane profilePlane, bool createOpeningsPhase = false)
        {
            // Loads the persisted join manager for the host. Stale uids are cleared only for
            // HostObject hosts, and the list passed in is changed in place. If none of a join's
            // uids is present, First throws and the catch ends processing of every remaining join.
            try
            {
                JoinedOpeningManager jManager = JoinedOpeningManager.GetPersisted(frameHost);
                if (frameHost.DirectFrameHost is HostObject)
                {
                    jManager.ClearNonExistingopenings(frameHostOpenings);
                }

                if (jManager.OpeningJoins.Count > 0)
                {
                    foreach (var opJoin in jManager.OpeningJoins)
                    {
                        if (opJoin.JoinedOpenings.Count > 1)
                        {
                            var jOpenings = frameHostOpenings.Where(x => opJoin.JoinedOpenings.Contains(x.OpeningInfo.OpeningUID)).ToList();
                            // The widest opening becomes the master. For example, a join of A
                            // (width 3) and B (width 2) gives master A with B added as a member.
                            jOpenings = jOpenings.OrderByDescending(x => x.OpeningInfo.Width).ToList();


                            var masterOp = jOpenings.First();
                            // An XML serialize and deserialize round trip makes a separate copy of
                            // the master. The copy carries the join, while the original stays
                            // unchanged inside the join.
                            FrameOpening masterFrame = Utilities.SerializationUtils.Serializer.DeserializeXml(Extentions.Utilities.Serializer.SerializeXml<FrameOpening>(masterOp), typeof(FrameOpening)) as FrameOpening;

                            // The original master is the first member of the join, which is what
                            // SearchFrameOpeningBySegmentUid returns for segments in shared pools.
                            masterFrame.JoinedOpening = new JoinedFrameOpening() { OpeningsInJoin = new List<FrameOpening>() { masterOp } };
                            frameHostOpenings.Remove(masterOp);
                            // The copy is appended at the end of the list rather than at the
                            // master's former position. All members are removed, so each join
                            // leaves exactly one entry behind.
                            frameHostOpenings.Add(masterFrame);

                            for (int i = 1; i < jOpenings.Count(); i++)
                            {
                                var opInJoin = jOpenings[i];
                                if (opInJoin != null)
                                {
                                    masterFrame.JoinedOpening.OpeningsInJoin.Add(opInJoin);
                                    frameHostOpenings.Remove(opInJoin);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Retreives openings width
        /// </summary>
        /// <param name="op"></param>
        /// <param name="host"></param>
        /// <returns></returns>
        public static double GetWidth(this Element op, FramingHost frameHost = null)
        {
            // Returns 0 when the element is null or of a type GetWidthAndHeight does not handle.
            GetWidthAndHeight(op, frameHost, out var width, out var height);
            return width;
        }

        /// <summary>
        /// Retreives opening width and height
        /// </summary>
        /// <param name="op"></param>
        /// <param name="host"></param>
        /// <returns></returns>
        public static void GetWidthAndHeight(Element op, FramingHost frameHost, out double width, out double height)
        {
            // Both values start at zero and stay zero for null or unhandled element types. System
            // Opening elements need frameHost for the parent host and vectors, while family
            // instances do not use it. For walls, the width comes from the wall's width parameter
            // and the height from GetWallHeight.
            width = 0d;
            height = 0d;
            if (op != null)
            {
                if (op is FamilyInstance)
                {
                    SystemOpeningUtilities.GetWidthAndHeight(op as FamilyInstance, ref width, ref height);
                }
                else if (op is Opening)
                {
                    SystemOpeningUtilities.GetWidthAndHeight(op as Opening, frameHost.ParentHost, ref width, ref height, frameHost.Fv.BottomToTop, frameHost.Fv.LeftToRight);
                }
                else if (op is Wall)
                {

                    width = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(op, BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
                    height = (op as Wall).GetWallHeight();
                }
            }
        }

        public static FrameOpeningSegment SearchOpeningHorizontalStudByBeamUid(this TotalFrame frame, string studUid, out StudType studType)
        {
            // Checks in fixed order: header top segment, header-frame segments, sill-frame
            // segments, top support header, sill bottom segment, then the shared pools of a joined
            // opening. The first opening and part holding the beam uid win. Each single part is
            // guarded separately so a missing part does not stop the search. An exception in the
            // joined pools ends the whole search with null and INVALID.
            studType = StudType.INVALID;
            FrameOpeningSegment currentOpSegment = null;
            try
            {
                if (frame.HasFrameOpenings())
                {
                    foreach (FrameOpening op in frame.FrameOpenings)
                    {
                        if (op != null)
                        {
                            if (op.OpeningHeader != null)
                            {
                                try
                                {
                                    if (op.OpeningHeader.TopSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                                    {
                                        currentOpSegment = op.OpeningHeader.TopSegment;
                                        studType = StudType.HeaderStud;
                                        return currentOpSegment;
                                    }
                                }
                                catch { }
                            }
                            if (op.HeaderFrame != null)
                            {
                                try
                                {
                                    // Nulled segments are included, so a beam on a segment that is
                                    // currently switched off is still found.
                                    BottomProfileSegment segment = op.HeaderFrame.GetAllSegments(includeNulled: true).Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                                    if (segment != null)
                                    {
                                        // For header and sill frames, a new FrameOpeningSegment
                                        // carrying only the UID is returned, not the segment
                                        // itself.
                                        currentOpSegment = new FrameOpeningSegment
                                        {
                                            UID = segment.UID
                                        };
                                        studType = StudType.HeaderStud;
                                        return currentOpSegment;
                                    }
                                }
                                catch { }
                            }

                            if (op.SillFrame != null)
                            {
                                try
                                {
                                    BottomProfileSegment segment = op.SillFrame.GetAllSegments(includeNulled: true).Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                                    if (segment != null)
                                    {
                                        currentOpSegment = new FrameOpeningSegment
                                        {
                                            UID = segment.UID
                                        };
                                        studType = StudType.SillStud;
                                        return currentOpSegment;
                                    }
                                }
                                catch { }
                            }

                            if (op.TopSupportHeader != null)
                            {
                                try
                                {
                                    if (op.TopSupportHeader.TopSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                                    {
                                        currentOpSegment = op.TopSupportHeader.TopSegment;
                                        studType = StudType.TopSupportHeaderStud;
                                        return currentOpSegment;
                                    }
                                }
                                catch { }
                            }

                            if (op.HasSills())
                            {
                                try
                                {
                                    if (op.OpeningSill.BottomSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                                    {
                                        currentOpSegment = op.OpeningSill.BottomSegment;
                                        studType = StudType.SillStud;
                                        return currentOpSegment;
                                    }
                                }
                                catch { }
                            }

                            if (op.IsJoinedOpening())
                            {
                                foreach (var jSill in op.JoinedOpening.SillPool.SharedSegments)
                                {
                                    if (jSill.Sill.BottomSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                                    {
                                        currentOpSegment = jSill.Sill.BottomSegment;
                                        studType = StudType.SillStud;
                                        return currentOpSegment;
                                    }
                                }
                                foreach (var jHeader in op.JoinedOpening.HeaderPool.SharedSegments)
                                {
                                    if (jHeader.Header.TopSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                                    {
                                        currentOpSegment = jHeader.Header.TopSegment;
                                        studType = StudType.HeaderStud;
                                        return currentOpSegment;
                                    }
                                }
                                foreach (var item in op.JoinedOpening.TopSupportPool.SharedSegments)
                                {
                                    if (item.Header.TopSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                                    {
                                        currentOpSegment = item.Header.TopSegment;
                                        studType = StudType.TopSupportHeaderStud;
                                        return currentOpSegment;
                                    }
                                }
                            }


                        }
                    }
                }
            }
            catch { }
            return currentOpSegment;
        }

        public static FrameOpening SearchFrameOpeningBySegmentUid(TotalFrame totalWallFrame, string segmentUid)
        {
            // Checks in fixed order: header, top support header, sill, header frame, sill frame
            // and joined pools. Each test compares segment UIDs and returns the first opening that
            // owns one. Returns null if nothing matches or anything outside the guarded blocks
            // throws.
            try
            {
                if (totalWallFrame.HasFrameOpenings())
                {
                    foreach (FrameOpening op in totalWallFrame.FrameOpenings)
                    {
                        if (op != null)
                        {
                            if (op.OpeningHeader != null)
                            {
                                try
                                {
                                    if (op.OpeningHeader.TopSegment.UID == segmentUid)
                                    {
                                        return op;
                                    }
                                }
                                catch { }
                            }

                            if (op.TopSupportHeader != null)
                            {
                                try
                                {
                                    if (op.TopSupportHeader.TopSegment.UID == segmentUid)
                                    {
                                        return op;
                                    }
                                }
                                catch { }
                            }

                            if (op.HasSills())
                            {
                                try
                                {
                                    if (op.OpeningSill.BottomSegment.UID == segmentUid)
                                    {
                                        return op;
                                    }
                                }
                                catch { }
                            }

                            if (op.HeaderFrame != null)
                            {
                                FrameOpening foundInHeaderFrame = SearchInSillHeaderFrame(segmentUid, op, op.HeaderFrame);
                                if (foundInHeaderFrame != null)
                                {
                                    return foundInHeaderFrame;
                                }
                            }

                            if (op.SillFrame != null)
                            {
                                FrameOpening foundInSillFrame = SearchInSillHeaderFrame(segmentUid, op, op.SillFrame);
                                if (foundInSillFrame != null)
                                {
                                    return foundInSillFrame;
                                }
                            }

                            if (op.IsJoinedOpening())
                            {
                                foreach (var jSill in op.JoinedOpening.SillPool.SharedSegments)
                                {
                                    if (jSill.Sill.BottomSegment.UID == segmentUid)
                                    {
                                        // Shared pool segments resolve to the first opening inside
                                        // the join rather than to the joined entry in
                                        // FrameOpenings.
                                        return op.JoinedOpening.OpeningsInJoin.FirstOrDefault();
                                    }
                                }
                                foreach (var jHeader in op.JoinedOpening.HeaderPool.SharedSegments)
                                {
                                    if (jHeader.Header.TopSegment.UID == segmentUid)
                                    {
                                        return op.JoinedOpening.OpeningsInJoin.FirstOrDefault();
                                    }
                                }
                                foreach (var item in op.JoinedOpening.TopSupportPool.SharedSegments)
                                {
                                    if (item.Header.TopSegment.UID == segmentUid)
                                    {
                                        return op.JoinedOpening.OpeningsInJoin.FirstOrDefault();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        private static FrameOpening SearchInSillHeaderFrame(string segmentUid, FrameOpening fOpening, OpeningHeaderFrame sillHeaderFrame)
        {
            // Walks every single header frame and tests both its horizontal segment list and each
            // vertical segment group. Null lists are skipped, and an exception returns null.
            try
            {
                foreach (OpeningHeaderFrame singleFrame in sillHeaderFrame.GetSingleHeaderFrames())
                {
                    if (singleFrame.Segments != null && singleFrame.Segments.Segments != null)
                    {
                        if (singleFrame.Segments.Segments.Any(x => x.UID == segmentUid))
                        {
                            return fOpening;
                        }
                    }

                    if (singleFrame.VerticalSegmentGroups != null)
                    {
                        foreach (var verticalGroup in singleFrame.VerticalSegmentGroups)
                        {
                            if (verticalGroup != null && verticalGroup.Segments != null && verticalGroup.Segments.Any(x => x.UID == segmentUid))
                            {
                                return fOpening;
                            }
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        public static bool DoesHeaderFrameExists(this FrameOpening fOpening, GeometryAnalyzer.ValueObjects.FrameVectorBase fv)
        {
            bool exists;
            // Requires a header frame according to the profile and a header that is not a single
            // sloped line. Any exception reports that no header frame exists.
            try
            {
                exists = DoesHeaderFrameExists(fOpening.OpeningInfo.ProfileOfOpening, fv.LeftToRight) && !fOpening.OpeningInfo.IsHeaderSlopedAndSingleLine(fv);
            }
            catch
            {
                exists = false;
            }
            return exists;
        }

        public static bool DoesHeaderFrameExists(ProfileCurveModel profile, XYZ horizontalVector)
        {
            // True only for a complex top profile made entirely of lines, with no top corner
            // cut-out and no left or right side cut-out. A null profile or an exception returns
            // false.
            bool exists = false;
            try
            {
                if (profile != null)
                {
                    exists = HeaderFrameProfileUtils.IsTopProfileComplex(profile, horizontalVector);
                    if (exists)
                    {
                        exists = profile.AllCurves.All(x => x is Line)
                            && !SideCutOutOpeningManager.IsTopCornerCutOutOpening(profile)
                            && !SideCutOutOpeningManager.IsLeftSideCutOutOpening(profile, true)
                            && !SideCutOutOpeningManager.IsRightSideCutOutOpening(profile, true);
                    }
                }
            }
            catch { }
            return exists;
        }

        public static bool DoesSillFrameExists(this FrameOpening fOpening, GeometryAnalyzer.ValueObjects.FrameVectorBase fv)
        {
            bool exists;
            try
            {
                // Mirrors the header check for the bottom. A sloped single-line sill, or any
                // exception, reports that no sill frame exists.
                exists = DoesSillFrameExists(fOpening.OpeningInfo.ProfileOfOpening, fv.LeftToRight) && !fOpening.OpeningInfo.IsSillSlopedAndSingleLine(fv);
            }
            catch
            {
                exists = false;
            }
            return exists;
        }

        public static bool DoesSillFrameExists(ProfileCurveModel profile, XYZ horizontalVector)
        {
            // True only for a complex bottom profile made entirely of lines, with no bottom corner
            // cut-out and no left or right side cut-out. A null profile gives false.
            bool exists = false;
            try
            {
                if (profile != null)
                {
                    exists = HeaderFrameProfileUtils.IsBottomProfileComplex(profile, horizontalVector);
                    if (exists)
                    {
                        exists = profile.AllCurves.All(x => x is Line);
                        exists = exists
                            && !SideCutOutOpeningManager.IsBottomCornerCutOutOpening(profile)
                            && !SideCutOutOpeningManager.IsLeftSideCutOutOpening(profile, true)
                            && !SideCutOutOpeningManager.IsRightSideCutOutOpening(profile, true);
                    }
                }
            }
            catch { }
            return exists;
        }

        public static T FindJoinsToKingStud<T>(XYZ point, LeftProfileSegmentGroup<T> leftSegmentGroup, RightProfileSegmentGroup<T> rightSegmentGroup, out XYZ intersect, XYZ bottomToTop, double tolerance = 0)
            where T : ProfileSegment
        {
            // Searches left segments before right ones and returns the first segment whose curve
            // is hit by a vertical line through the point. intersect holds that hit point. It is
            // null when nothing is hit, because every failed check resets it, and an exception
            // also gives null.
            intersect = null;
            try
            {
                if (leftSegmentGroup != null)
                {
                    foreach (T seg in leftSegmentGroup.Segments)
                    {
                        if (IsPointPerpendicularVerticallyToSegment(point, bottomToTop, seg.ProfileCurve, out intersect, tolerance))
                        {
                            return seg;
                        }
                    }
                }

                if (rightSegmentGroup != null)
                {
                    foreach (T seg in rightSegmentGroup.Segments)
                    {
                        if (IsPointPerpendicularVerticallyToSegment(point, bottomToTop, seg.ProfileCurve, out intersect, tolerance))
                        {
                            return seg;
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        private static bool IsPointPerpendicularVerticallyToSegment(XYZ point, XYZ frameBottomToTopDirection, ProfileCurve profileCurve, out XYZ intersect, double tolerance = 0)
        {
            intersect = null;
            try
            {
                // Segments whose profile curve has no framing beam list never match, even when the
                // line crosses them.
                if (profileCurve?.FramingBeamsMngr.FramingBeams != null)
                {
                    Line line = LineUtils.NewLineUnbound(point, frameBottomToTopDirection);
                    Curve curve = profileCurve.GetCurve();

                    // Only when the exact curve misses and a tolerance is given is the curve
                    // lengthened by that tolerance at both ends and tested again. For example,
                    // with a tolerance of 0.05, a point 0.03 past a segment end misses at first
                    // and then hits the lengthened curve.
                    XYZ interPointRegular = IntersectionUtils.GetIntersectPointFirst(curve, line);
                    if (interPointRegular == null && !DoubleUtilities.IsZero(tolerance))
                    {
                        interPointRegular = IntersectionUtils.GetIntersectPointFirst(curve.LenthenCurve(tolerance, tolerance), line);
                    }

                    if (interPointRegular != null)
                    {
                        intersect = interPointRegular;
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
