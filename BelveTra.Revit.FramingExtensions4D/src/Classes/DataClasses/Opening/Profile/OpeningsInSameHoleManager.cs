/*
 * Finds openings of a frame whose profiles fall into the same hole, and decides from left and
 * right bounding planes whether those openings overlap.
 * CheckIfOpeningsSharesSameProfileHoleAndIsNotSimplyHorizontalyConnected records each overlapping
 * shared hole and drops its openings from the list given to the constructor.
 * GetProfilesClearedOfOpeningIntances later turns the recorded holes back into outlines by
 * matching them against door and simple closed loops of the face, so it yields nothing until that
 * check has run. The other public methods group a list passed in: one nulls shared profiles, the
 * other filters out overlapping groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Profile
{
    public class OpeningsInSameHoleManager
    {
        /// <summary>
        /// Supplies the LeftToRight direction used to place the bounding planes in
        /// HasVerticalOrMixedJoins.
        /// </summary>
        private readonly FrameVectorBase _fv;
        /// <summary>
        /// The caller's list is stored, not copied, so removals made by the check are visible to
        /// the caller.
        /// </summary>
        public OpeningsInSameHoleManager(List<FrameOpening> frameOpenings, FrameDatumPlane framePlane) : this(framePlane)
        {
            _frameOpenings = frameOpenings;
        }

        private readonly List<FrameOpening> _frameOpenings;

        /// <summary>
        /// Profiles of holes whose openings were removed; filled by the check and read by
        /// GetProfilesClearedOfOpeningIntances.
        /// </summary>
        private readonly List<ProfileCurveModel> _holesWithClearedOutOpeningInstances =
            new List<ProfileCurveModel>();

        private readonly FrameDatumPlane _framePlane;

        public OpeningsInSameHoleManager(FrameDatumPlane framePlane)
        {
            _framePlane = framePlane;
            // The datum plane also serves as the direction source for the bounding planes.
            _fv = framePlane;
        }

        /// <summary>
        /// Sets only _fv, which is the only field HasVerticalOrMixedJoins and therefore
        /// FilterOutOpeningsInSameHoleAndWithVerticalJoins use;
        /// NulifyOpeningProfilesWhenTheyShareSameHole uses no field.
        /// </summary>
        public OpeningsInSameHoleManager(FrameVectorBase fv)
        {
            _fv = fv;
        }


        public void CheckIfOpeningsSharesSameProfileHoleAndIsNotSimplyHorizontalyConnected()
        {
            // Any exception ends the pass silently, keeping the holes recorded and openings
            // removed so far.
            try
            {
                // Openings with no info or no profile are skipped; the comparer decides which
                // profiles count as one hole.
                List<IGrouping<ProfileCurveModel, FrameOpeningInfo>> group =
                    _frameOpenings
                        .Where(x => x?.OpeningInfo?.ProfileOfOpening != null)
                        .Select(x => x.OpeningInfo)
                        .GroupBy(x => x.ProfileOfOpening, new ProfileCurveModelEqualityComparer())
                        .ToList();

                foreach (IGrouping<ProfileCurveModel, FrameOpeningInfo> openingsInSameHole in group)
                {
                    // A hole used by a single opening is left untouched.
                    if (openingsInSameHole.Count() > 1)
                    {
                        bool hasVerticalOrMixedJoins = HasVerticalOrMixedJoins(openingsInSameHole);
                        if (hasVerticalOrMixedJoins)
                        {
                            // The comparer treats every profile in the group as equal, so the
                            // first one stands for the hole.
                            _holesWithClearedOutOpeningInstances.Add(openingsInSameHole.First().ProfileOfOpening);

                            foreach (FrameOpeningInfo frameOpeningInfo in openingsInSameHole)
                            {
                                // Groups were materialised by ToList, so shrinking _frameOpenings
                                // here does not alter the groups being walked.
                                _frameOpenings.RemoveAll(frameOpening =>
                                    frameOpening.OpeningInfo == frameOpeningInfo);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gives each opening a slab between a plane at its left line's midpoint facing LeftToRight
        /// and one at its right line's midpoint facing the other way, then returns true when any
        /// two slabs report intersecting or equal bounds.
        /// </summary>
        private bool HasVerticalOrMixedJoins(IGrouping<ProfileCurveModel, FrameOpeningInfo> openingsInSameHole)
        {
            List<TwoBoundingPlanes> twoBoundPlanesCollection = new List<TwoBoundingPlanes>();
            foreach (FrameOpeningInfo openingInfo in openingsInSameHole)
            {
                Line leftLineFromWitdthHeight = openingInfo.GetLeftLineFromWitdthHeight(_fv);
                Line rightLineFromWidthHeight = openingInfo.GetRightLineFromWidthHeight(_fv);
                // An opening missing either line adds no slab, so it can never cause a true
                // result; fewer than two slabs returns false.
                if (leftLineFromWitdthHeight != null && rightLineFromWidthHeight != null)
                {
                    Plane leftPlane =
                        Plane.CreateByNormalAndOrigin(_fv.LeftToRight,
                            leftLineFromWitdthHeight.GetMiddlePointOfCurve());

                    Plane rightPlane = Plane.CreateByNormalAndOrigin(_fv.LeftToRight.Negate(),
                        rightLineFromWidthHeight.GetMiddlePointOfCurve());

                    TwoBoundingPlanes newBoundingPlanes = new TwoBoundingPlanes(leftPlane, rightPlane);
                    twoBoundPlanesCollection.Add(newBoundingPlanes);
                }
            }

            bool bbIntersection = false;

            for (int i = 0; i < twoBoundPlanesCollection.Count - 1; i++)
            {
                for (int j = i + 1; j < twoBoundPlanesCollection.Count; j++)
                {
                    if (twoBoundPlanesCollection[i].IsBoundsIntersectingOrEqual(twoBoundPlanesCollection[j]))
                    {
                        bbIntersection = true;
                        // Leaves only the inner loop; the outer loop carries on, so later pairs
                        // are still checked.
                        break;
                    }
                }
            }

            // Reversing repeats every pair with its arguments swapped: for A, B, C the first pass
            // tests (A,B), (A,C), (B,C) and this pass tests (C,B), (C,A), (B,A).
            twoBoundPlanesCollection.Reverse();

            for (int i = 0; i < twoBoundPlanesCollection.Count - 1; i++)
            {
                for (int j = i + 1; j < twoBoundPlanesCollection.Count; j++)
                {
                    if (twoBoundPlanesCollection[i].IsBoundsIntersectingOrEqual(twoBoundPlanesCollection[j]))
                    {
                        bbIntersection = true;
                        break;
                    }
                }
            }


            return bbIntersection;
        }

        /// <summary>
        /// Every opening in a hole shared by two or more loses its profile, so later grouping skips
        /// it; an exception part way leaves earlier groups already nulled.
        /// </summary>
        public void NulifyOpeningProfilesWhenTheyShareSameHole(List<FrameOpening> frameOpenings)
        {
            try
            {
                List<IGrouping<ProfileCurveModel, FrameOpening>> group =
                    frameOpenings
                        .Where(x => x?.OpeningInfo?.ProfileOfOpening != null)
                        .GroupBy(x => x.OpeningInfo.ProfileOfOpening, new ProfileCurveModelEqualityComparer())
                        .ToList();

                foreach (IGrouping<ProfileCurveModel, FrameOpening> openingsInSameHole in group)
                {
                    if (openingsInSameHole.Count() > 1)
                        openingsInSameHole
                            .ForEachExt(x => x.OpeningInfo.ProfileOfOpening = null);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// An iterator, so it runs only when enumerated and sees the holes recorded by then; it has
        /// no exception handler.
        /// </summary>
        public IEnumerable<ExtendedOutline> GetProfilesClearedOfOpeningIntances(
            FaceClosedLoopsAnalyzer openingProfileAnalyzer, HostObjectProfileInLayer frameProfileInLayer,
            TotalFrame frame)
        {
            if (_holesWithClearedOutOpeningInstances.Any())
            {
                // Only loops tagged as door loops or simple closed loops are candidates.
                List<Tuple<SimpleProfileModel, AcPolygon>> doorLoops = openingProfileAnalyzer.ClosedLoopsOfFace
                    .FindAll(x => (x.Item1.Tag == "DoorLoop" || x.Item1.Tag == "SimpleClosedLoop"));

                foreach (Tuple<SimpleProfileModel, AcPolygon> doorLoop in doorLoops)
                {
                    // Loop curves are pushed onto the frame plane first so they can match the
                    // stored hole curves.
                    if (_holesWithClearedOutOpeningInstances.Any(x =>
                            AreCurvesEqual(x.AllCurves, MoveOnFramePlane(doorLoop.Item1.Profile))))
                    {
                        ExtendedOutline outline = OpeningProfilesUtilities.GetOutlineho(doorLoop.Item1.Profile);
                        outline.Profile = doorLoop.Item1;

                        SideCutOutOpeningManager.SetDataForOpeningUidGenerationFromEdgeReferences(outline,
                            doorLoop.Item1.Profile, frameProfileInLayer, frame);

                        yield return outline;
                    }
                }
            }
        }

        private List<Curve> MoveOnFramePlane(List<Curve> profile)
        {
            return profile.Select(x => _framePlane.PushCurveOnPlane(x, false)).ToList();
        }

        /// <summary>
        /// Equal when the counts match and each curve of the first list has an equal curve, in
        /// either direction, in the second; a mismatched count or an exception gives false.
        /// </summary>
        public bool AreCurvesEqual(List<Curve> collectionOne, List<Curve> collectionTwo)
        {
            try
            {
                if (collectionOne.Count == collectionTwo.Count)
                    return collectionOne.All(cOne => cOne.IsCurvesEqualAnyDirection(collectionTwo));
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Returns a new list of openings whose profile is unique, plus groups sharing a hole whose
        /// slabs do not overlap; null-profile openings are appended at the end.
        /// </summary>
        public List<FrameOpeningInfo> FilterOutOpeningsInSameHoleAndWithVerticalJoins(
            List<FrameOpeningInfo> openingInfos)
        {
            try
            {
                List<FrameOpeningInfo> verifiedOpenings = new List<FrameOpeningInfo>();

                List<IGrouping<ProfileCurveModel, FrameOpeningInfo>> group =
                    openingInfos
                        .Where(x => x?.ProfileOfOpening != null)
                        .GroupBy(x => x.ProfileOfOpening, new ProfileCurveModelEqualityComparer())
                        .ToList();

                foreach (IGrouping<ProfileCurveModel, FrameOpeningInfo> openingsInSameHole in group)
                {
                    if (openingsInSameHole.Count() > 1)
                    {
                        bool hasVerticalOrMixedJoins = HasVerticalOrMixedJoins(openingsInSameHole);
                        if (!hasVerticalOrMixedJoins)
                        {
                            verifiedOpenings.AddRange(openingsInSameHole);
                        }
                    }
                    else
                    {
                        verifiedOpenings.AddRange(openingsInSameHole);
                    }
                }

                verifiedOpenings.AddRange(openingInfos.Where(x => x.ProfileOfOpening == null));
                return verifiedOpenings;
            }
            catch
            {
            }

            // If anything throws, the input list is returned unchanged.
            return openingInfos;
        }
    }
}
