/*
 * Decides whether two framing hosts have the same profile, so that one can stand for the other.
 * IsProfilesEqual runs a chain of checks and stops at the first that fails. It checks element
 * identity, uniqueness flags and group membership first, and after those the geometry. For the
 * geometry, each host gets its own transform from GetFinalTransform, which moves one chosen
 * profile point to the origin and turns the profile plane onto the XYZ axes. Profile curves,
 * opening edges, wall core ends and T-join points are then compared in those two normalized frames
 * within a tolerance. The helpers catch their own exceptions and turn them into null, false or a
 * partial list.
 */
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison
{
    public class ProfileComparer
    {
        public static bool IsProfilesEqual(ProfileComparerData host0, ProfileComparerData host1, FrameHostComaringOptions options)
        {
            // Two pieces of the same parent host or main element are equal at once, and no
            // geometry is compared.
            if (host0.Host.GetParentHostOrMainElement().Id == host1.Host.GetParentHostOrMainElement().Id)
                return true;

            var result = true;
            // The uniqueness flag is compared only when the options ask for it, as
            // GetFindIdenticalOptions does.
            if (options.CheckIsUniqueParameter)
                result = host0.IsUniqueFrame == host1.IsUniqueFrame;

            if (result)
            {
                // With AllHostAreUniqueInGroup set, a host in any group never matches another
                // element. The only case that still matches is the same element, which returned
                // earlier.
                if (result && host0.IsInGroup() && GLOBAL_SETTINGS.AllHostAreUniqueInGroup)
                    result = false;

                if (result && host1.IsInGroup() && GLOBAL_SETTINGS.AllHostAreUniqueInGroup)
                    result = false;

                // The group type and group instance settings each add a further identity test.
                // Ungrouped hosts carry InvalidElementId as GroupTypeId, so two ungrouped hosts
                // pass the type test.
                if (result && GLOBAL_SETTINGS.ModelGroupTypeAffectFrameHostIdentity)
                    result = host0.GroupTypeId == host1.GroupTypeId;

                if (result && GLOBAL_SETTINGS.ModelGroupInstanceAffectFrameHostIdentity)
                    result = host0.Host.ParentHost.GroupId == host1.Host.ParentHost.GroupId;
            }

            // This runs whatever the options and settings are.
            if (result)
                result = host0.IsUniqueFrameInGroup == host1.IsUniqueFrameInGroup;

            if (result)
            {
                // The transforms are built once here and reused by the curve, opening, wall-join
                // and T-join checks, so all of them compare in the same frames.
                GetFinalTransforms(host0, host1, out var finalTransformToProfile0, out var finalTransformToProfile1);

                // Every curve of host0, once transformed, must match some transformed curve of
                // host1 within 0.0001. The test runs in one direction only, so host1 curves with
                // no partner do not change the result.
                result = host0.Profile.All(profile0Curve => host1.Profile.Any(profile1Curve =>
                 {
                     var x = profile0Curve.CreateTransformed(finalTransformToProfile0);
                     var y = profile1Curve.CreateTransformed(finalTransformToProfile1);
                     return CurveUtils.IsCurvesEqual(x, y, 0.0001);
                 }));

                if (result)
                {
                    result = IsOpeningEdgeLoopsEqual(host0.OpeningsData, host1.OpeningsData, finalTransformToProfile0, finalTransformToProfile1);
                    // Core end and T-join comparisons apply only when the global state is in wall
                    // mode.
                    if (result && GLOBAL_STATE.IsWall())
                    {
                        result = IsWallJoinsEqual(
                            host0.ProfilePlane.FrameHost.ParentHost,
                            host1.ProfilePlane.FrameHost.ParentHost,
                            finalTransformToProfile0,
                            finalTransformToProfile1);

                        if (result)
                            result = IsTJoinsEqual(host0, host1, finalTransformToProfile0, finalTransformToProfile1);
                    }
                }
            }

            return result;
        }

        public static void GetFinalTransforms(ProfileComparerData host0, ProfileComparerData host1, out Autodesk.Revit.DB.Transform finalTransformToProfile0, out Autodesk.Revit.DB.Transform finalTransformToProfile1)
        {
            finalTransformToProfile0 = GetFinalTransform(host0);
            finalTransformToProfile1 = GetFinalTransform(host1);
        }

        /// <summary>
        /// The returned transform maps world points into a frame where the profile's reference
        /// point is at the origin and the plane directions lie on the axes. Two hosts with the same
        /// shape then get matching coordinates wherever they stand in the model. Any exception
        /// leaves the result null.
        /// </summary>
        public static Autodesk.Revit.DB.Transform GetFinalTransform(ProfileComparerData host)
        {
            Autodesk.Revit.DB.Transform result = null;
            try
            {
                var pofilePoints = new List<Autodesk.Revit.DB.XYZ>();
                // Both ends of each curve are collected, so shared corners appear twice. This does
                // not change which point sorts first.
                host.Profile.ForEach(x =>
                {
                    pofilePoints.Add(CurveUtils.GetEndPoint(x, 0));
                    pofilePoints.Add(CurveUtils.GetEndPoint(x, 1));
                });

                // The first point in this order, built from the plane's LeftToRight and
                // BottomToTop directions, becomes the origin. GetMostBottomLeftPoint picks the
                // same point.
                pofilePoints.Sort(new XYZ_ByMultipleDirectionComparer(host.ProfilePlane.LeftToRight, host.ProfilePlane.BottomToTop));
                var pointToZero = pofilePoints.FirstOrDefault();

                var transformToXYZPlane = TransformUtils.GetTransformToXYZPlane(host.ProfilePlane.LeftToRight, host.ProfilePlane.BottomToTop, host.ProfilePlane.Normal);
                var profileHostOriginToZeroTransform = Autodesk.Revit.DB.Transform.CreateTranslation(Autodesk.Revit.DB.XYZ.Zero - pointToZero);

                // Revit's Transform.Multiply applies the right-hand transform first. A point is
                // therefore translated by minus pointToZero, then rotated into the XYZ plane.
                result = transformToXYZPlane.Multiply(profileHostOriginToZeroTransform);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Builds a transform that carries the profile of from onto the profile of to. It reorients
        /// about from's first-sorted point, then translates that point onto to's point. On any
        /// exception it returns null.
        /// </summary>
        public static Autodesk.Revit.DB.Transform GetFromToTransform(ProfileComparerData from, ProfileComparerData to)
        {
            Autodesk.Revit.DB.Transform result = null;
            try
            {
                var fromBotLeftPoint = GetMostBottomLeftPoint(from);
                var toBotLeftPoint = GetMostBottomLeftPoint(to);

                var transformToXYZPlane = from.ProfilePlane.GetTransformTo(to.ProfilePlane, fromBotLeftPoint);
                var profileHostOriginToZeroTransform = Autodesk.Revit.DB.Transform.CreateTranslation(toBotLeftPoint - fromBotLeftPoint);

                // The plane-to-plane transform is applied first, then the translation by
                // toBotLeftPoint minus fromBotLeftPoint.
                result = profileHostOriginToZeroTransform.Multiply(transformToXYZPlane);
            }
            catch { }
            return result;
        }

        private static Autodesk.Revit.DB.XYZ GetMostBottomLeftPoint(ProfileComparerData from)
        {
            var fromProfilePoints = new List<Autodesk.Revit.DB.XYZ>();
            from.Profile.ForEach(x =>
            {
                fromProfilePoints.Add(CurveUtils.GetEndPoint(x, 0));
                fromProfilePoints.Add(CurveUtils.GetEndPoint(x, 1));
            });

            fromProfilePoints.Sort(new XYZ_ByMultipleDirectionComparer(from.ProfilePlane.LeftToRight, from.ProfilePlane.BottomToTop));
            return fromProfilePoints.FirstOrDefault();
        }

        /// <summary>
        /// Compares all opening edges as one flat set of curves, so which opening an edge belongs
        /// to, and its OpeningId, play no part.
        /// </summary>
        public static bool IsOpeningEdgeLoopsEqual(
            List<OpeningComparerData> openingData0,
            List<OpeningComparerData> openingData1,
            Autodesk.Revit.DB.Transform finalTransformToProfile0,
            Autodesk.Revit.DB.Transform finalTransformToProfile1)
        {
            try
            {
                var openingProfilesProfile0 = openingData0
                    .Select(x => x.OpeningEdgeArray)
                    .SelectMany(x => x.GetEdgesAsCurves())
                    .ToList();

                var openingProfilesProfile1 = openingData1
                    .Select(x => x.OpeningEdgeArray)
                    .SelectMany(x => x.GetEdgesAsCurves())
                    .ToList();

                // The two curve counts must match. Two empty sets have equal counts, and All over
                // an empty list is true, so two hosts without openings compare equal.
                if (openingProfilesProfile0.Count == openingProfilesProfile1.Count)
                {
                    return openingProfilesProfile0.All(
                        profile0Curve => openingProfilesProfile1.Any(profile1Curve => profile0Curve.CreateTransformed(finalTransformToProfile0).IsCurvesEqual(profile1Curve.CreateTransformed(finalTransformToProfile1), 0.0001)));
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Collects the opening edge loops from the parent host's face chosen by the frame's
        /// Fv.Normal. Each inner loop becomes one entry. Edges of the longest loop that were cut by
        /// opening elements become one entry per opening element. If an exception occurs, the
        /// entries added before it are returned.
        /// </summary>
        public static List<OpeningComparerData> GetOpeningsData(FrameDatumPlane profile0Plane)
        {
            var result = new List<OpeningComparerData>();
            try
            {
                var profile0Host = profile0Plane.FrameHost.GetParentHostOrMainElement();
                var profile0EdgeLoops = (profile0Host.GetFaceForOpeningAnalysis(
                    profile0Plane.FrameHost.Fv.Normal)
                    as Autodesk.Revit.DB.Face)?.EdgeLoops;

                if (profile0EdgeLoops != null)
                {
                    // Each inner loop is tagged with the first generating element, found through
                    // either face next to one of its edges, whose category counts as an opening.
                    // The search stops at that first match.
                    var orderedEdgeLoops = profile0EdgeLoops.GetInnerEdgeLoops();
                    foreach (var edgeArray in orderedEdgeLoops)
                    {
                        var isHostFound = false;
                        foreach (Autodesk.Revit.DB.Edge edge in edgeArray)
                        {
                            var edgeParentIds = profile0Host.GetGeneratingElementIds(edge.GetFace(0)).ToList();
                            edgeParentIds.AddRange(profile0Host.GetGeneratingElementIds(edge.GetFace(1)));

                            foreach (var edgeParentId in edgeParentIds)
                            {
                                var parent = CollectorUtils.GetElement(profile0Host.Document, edgeParentId);

                                if (GlobalOpeningSettings.IsValidOpeningCategory(parent))
                                {
                                    var rootParent = new OpeningComparerData(parent.Id, edgeArray);
                                    result.Add(rootParent);

                                    isHostFound = true;
                                    break;
                                }
                            }

                            if (isHostFound)
                                break;
                        }

                        // A loop with no opening-category generator is still kept, under
                        // InvalidElementId, so it still counts in the edge comparison.
                        if (!isHostFound)
                        {
                            var rootParent = new OpeningComparerData(Autodesk.Revit.DB.ElementId.InvalidElementId, edgeArray);
                            result.Add(rootParent);
                        }
                    }

                    // This list of tuples works as a map from opening element id to the boundary
                    // edges that element produced. A lookup through Find fills an existing
                    // EdgeArray, or else adds a new one.
                    var dictionary = new List<Tuple<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.EdgeArray>>();
                    // Openings that cut into the outer boundary leave no inner loop. Their edges
                    // can be found only on the longest loop, so they are grouped here per
                    // generating element.
                    var longestEdgeLoop = profile0EdgeLoops.GetLongestEdgeLoop();
                    foreach (Autodesk.Revit.DB.Edge edge in longestEdgeLoop)
                    {
                        var edgeParentIds = profile0Host.GetGeneratingElementIds(edge.GetFace(0)).ToList();
                        edgeParentIds.AddRange(profile0Host.GetGeneratingElementIds(edge.GetFace(1)));
                        foreach (var edgeParentId in edgeParentIds)
                        {
                            var parent = CollectorUtils.GetElement(profile0Host.Document, edgeParentId);
                            if (GlobalOpeningSettings.IsValidOpeningCategory(parent))
                            {
                                var item = dictionary.Find(x => x.Item1 == parent.Id);

                                if (item != null)
                                {
                                    item.Item2.Append(edge);
                                }
                                else
                                {
                                    var newItem = new Tuple<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.EdgeArray>(parent.Id, new Autodesk.Revit.DB.EdgeArray());
                                    newItem.Item2.Append(edge);
                                    dictionary.Add(newItem);
                                }
                            }
                        }
                    }

                    foreach (var item in dictionary)
                    {
                        var rootParent = new OpeningComparerData(item.Item1, item.Item2);
                        result.Add(rootParent);
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// When the two hosts are not both walls, the result is true and nothing is compared. For
        /// two walls, the core join types at start and end must match pairwise. The real core start
        /// and end points must also match after each host's transform. A mismatch in join types or
        /// any exception returns false.
        /// </summary>
        public static bool IsWallJoinsEqual(Autodesk.Revit.DB.HostObject hostObject0, Autodesk.Revit.DB.HostObject hostObject1, Autodesk.Revit.DB.Transform finalTransformToProfile0, Autodesk.Revit.DB.Transform finalTransformToProfile1)
        {
            try
            {
                if (hostObject0 is Autodesk.Revit.DB.Wall &&
                    hostObject1 is Autodesk.Revit.DB.Wall)
                {
                    var profileLayer0 = new HostObjectProfileInLayer(new FramingHost(hostObject0), hostObject0.GetCoreLayer());
                    var coreWallStartEndInfo0 = WallCoreConnectionUtilities.GetWallCoreStartEndPoint(
                            hostObject0 as Autodesk.Revit.DB.Wall,
                            profileLayer0);

                    var profileLayer1 = new HostObjectProfileInLayer(new FramingHost(hostObject1), hostObject1.GetCoreLayer());
                    var coreWallStartEndInfo1 = WallCoreConnectionUtilities.GetWallCoreStartEndPoint(
                            hostObject1 as Autodesk.Revit.DB.Wall,
                            profileLayer1);

                    if (coreWallStartEndInfo0.CoreStartInfo._wall0JoinType == coreWallStartEndInfo1.CoreStartInfo._wall0JoinType &&
                        coreWallStartEndInfo0.CoreStartInfo._wall1JoinType == coreWallStartEndInfo1.CoreStartInfo._wall1JoinType)
                    {
                        if (coreWallStartEndInfo0.CoreEndInfo._wall0JoinType == coreWallStartEndInfo1.CoreEndInfo._wall0JoinType &&
                            coreWallStartEndInfo0.CoreEndInfo._wall1JoinType == coreWallStartEndInfo1.CoreEndInfo._wall1JoinType)
                        {
                            var profile0Start = finalTransformToProfile0.OfPoint(coreWallStartEndInfo0.RealCoreStart);
                            var profile1Start = finalTransformToProfile1.OfPoint(coreWallStartEndInfo1.RealCoreStart);
                            var profilesStartedAreEqual = profile0Start.IsTwoPointsEqual(profile1Start);

                            var profile0End = finalTransformToProfile0.OfPoint(coreWallStartEndInfo0.RealCoreEnd);
                            var profile1End = finalTransformToProfile1.OfPoint(coreWallStartEndInfo1.RealCoreEnd);
                            var profilesEndAreEqual = profile0End.IsTwoPointsEqual(profile1End);

                            return profilesStartedAreEqual && profilesEndAreEqual;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static bool IsTJoinsEqual(
            ProfileComparerData host0,
            ProfileComparerData host1,
            Autodesk.Revit.DB.Transform finalTransformToProfile0,
            Autodesk.Revit.DB.Transform finalTransformToProfile1)
        {
            try
            {
                // The 0 selects the core layer, in line with the layer width 0 used for the
                // intersection points below.
                var tJoinWallIds = WallConnectionUtilities.GetTTypeConnectionsFromWall(host0.ProfilePlane.FrameHost, 0);
                var tJoinWallIds1 = WallConnectionUtilities.GetTTypeConnectionsFromWall(host1.ProfilePlane.FrameHost, 0);

                // Equal non-zero counts lead to a point-by-point comparison. Otherwise the hosts
                // match only when both have no T-joins at all.
                if (tJoinWallIds.Count == tJoinWallIds1.Count && tJoinWallIds.Count != 0)
                {
                    var tJoinPoints = tJoinWallIds.Select(x =>
                        TotalFrameUtils.GetTIntersectionPoint(x, host0.ProfilePlane.FrameHost, x._wall0, x._wall0.GetLocationCurveCurveAsCopy(), x._wall1.GetLocationCurveCurveAsCopy(), host0.ProfilePlane, 0));
                    // The intersection point for host1 is computed with host0's profile plane. Both
                    // use layer width 0 (the core lines themselves), so the points compare.
                    var tJoinPoints1 = tJoinWallIds1.Select(x =>
                        TotalFrameUtils.GetTIntersectionPoint(x, host1.ProfilePlane.FrameHost, x._wall0, x._wall0.GetLocationCurveCurveAsCopy(), x._wall1.GetLocationCurveCurveAsCopy(), host0.ProfilePlane, 0));

                    // Each host0 T-join point must match some host1 point after each host's own
                    // transform. The check runs in one direction, as the curve checks do.
                    return tJoinPoints.All(tp0 => tJoinPoints1.Any(tp1 => finalTransformToProfile0.OfPoint(tp0).IsTwoPointsEqual(finalTransformToProfile1.OfPoint(tp1))));
                }
                else
                {
                    return tJoinWallIds.Count == tJoinWallIds1.Count && tJoinWallIds.Count == 0;
                }
            }
            catch { }
            return false;
        }
    }
}
