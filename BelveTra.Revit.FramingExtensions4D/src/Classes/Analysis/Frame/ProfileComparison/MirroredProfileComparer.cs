/*
 * Finds groups and framing hosts that are mirror images of each other. Two prompt commands let the
 * user pick a group and then select related mirrored or non-mirrored groups. IsProfilesEqual
 * decides whether two host profiles match as mirror images. It first moves each profile into a
 * shared local frame through GetFinalTransform, mirroring the second profile only. It then
 * compares outline curves, opening edges, wall joins and T-joins in that order, stopping at the
 * first mismatch.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison
{
    public static class MirroredProfileComparer
    {
        /// <summary>
        /// Returns Succeeded even when no group is picked; then the selection is left untouched.
        /// </summary>
        public static Result PromtToFindMirroredFrameHosts(UIDocument uiDoc)
        {
            var originalGroup = uiDoc.PromtToSelctGroup();

            if (originalGroup != null)
            {
                // Only the ids of the groups that GetMirroredGroups finds are passed on to be
                // selected.
                var mirroredGroups = UnmirroredFinder.GetMirroredGroups(originalGroup, false).Select(x => x.Id).ToList();
                SelectionUtils.SelectElements(uiDoc, mirroredGroups);
            }

            return Result.Succeeded;
        }

        public static Result PromtToFindOriginalGroup(UIDocument uiDoc)
        {
            var group = uiDoc.PromtToSelctGroup();

            if (group != null)
            {
                // Resolves the original group from the picked one. The original is added to its
                // non-mirrored groups, so it is selected together with them.
                var originalGroup = group.GetOriginalGroup();

                if (originalGroup != null)
                {
                    var unmirroredGroups = UnmirroredFinder.GetNonMirroredGroups(originalGroup);
                    unmirroredGroups.Add(originalGroup);
                    SelectionUtils.SelectElements(uiDoc, unmirroredGroups.Cast<Element>().ToList());
                }
            }

            return Result.Succeeded;
        }

        public static bool IsProfilesEqual
            (ProfileComparerData host0
            , ProfileComparerData host1
            , Document doc
            )
        {
            // Two profiles from the same parent host never count as equal, so a host is never
            // matched with itself.
            if (host0.Host.ParentHost.Id == host1.Host.ParentHost.Id)
                return false;

            // In wall mode with equal Fv, the code asks, for each profile, whether its LeftToRight
            // runs along its wall's location line. If both answers are the same (both yes or both
            // no), the pair is not treated as mirrored and false is returned. A failure in this
            // check is ignored and the comparison goes on.
            if (host0.Host.Fv.IsEqualTo(host1.Host.Fv))
            {
                if (GLOBAL_STATE.IsWall())
                {
                    try
                    {
                        if (host0.Host.Fv.LeftToRight.IsAlmostEqualTo(host0.Host.ParentHost.GetVectorOfElementLocationLine()) ==
                            host1.Host.Fv.LeftToRight.IsAlmostEqualTo(host1.Host.ParentHost.GetVectorOfElementLocationLine()))
                        {
                            return false;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Profile 0 gets the plain transform and profile 1 the mirrored one, so a true mirror
            // pair lands on the same curves.
            GetFinalTransforms(host0, host1, out Transform finalTransformToProfile0, out Transform finalTransformToProfile1);

            // Each curve of profile 0 must match some curve of profile 1 in either direction,
            // within 0.0001. Curve counts are not compared here, and an empty profile 0 passes
            // this step.
            var result = host0.Profile.All(profile0Curve => host1.Profile.Any(profile1Curve => CurveUtils.IsCurvesEqualAnyDirection(profile0Curve.CreateTransformed(finalTransformToProfile0),
                                                                               profile1Curve.CreateTransformed(finalTransformToProfile1),
                                                                               0.0001)));

            if (result)
            {
                // Each later test runs only while all earlier ones held, with the same pair of
                // transforms.
                result = IsOpeningEdgeLoopsEqual(host0.OpeningsData, host1.OpeningsData, finalTransformToProfile0, finalTransformToProfile1, doc);
                if (result)
                {
                    result = IsWallJoinsEqual(host0.ProfilePlane.FrameHost.ParentHost, host1.ProfilePlane.FrameHost.ParentHost, finalTransformToProfile0, finalTransformToProfile1);

                    if (result)
                    {
                        result = ProfileComparer.IsTJoinsEqual(host0, host1, finalTransformToProfile0, finalTransformToProfile1);
                    }
                }
            }

            return result;
        }

        public static void GetFinalTransforms
            (ProfileComparerData host0
            , ProfileComparerData host1
            , out Transform finalTransformToProfile0
            ,out Transform finalTransformToProfile1
            )
        {
            finalTransformToProfile0 = GetFinalTransform(host0, false);
            finalTransformToProfile1 = GetFinalTransform(host1, true);
        }

        public static bool IsOpeningEdgeLoopsEqual
            (List<OpeningComparerData> openingData0
            , List<OpeningComparerData> openingData1
            , Transform finalTransformToProfile0
            , Transform finalTransformToProfile1
            , Document doc
            )
        {
            try
            {
                // Each opening's edge array is flattened into one curve list. Only the total curve
                // count must match, so two openings with 4 edges each compare against one opening
                // with 8 edges curve by curve. Two empty lists give count 0 and then true. A count
                // mismatch or an exception gives false.
                var openingProfilesProfile0 = openingData0.Select(x => x.OpeningEdgeArray).SelectMany(x => x.GetEdgesAsCurves()).ToList();
                var openingProfilesProfile1 = openingData1.Select(x => x.OpeningEdgeArray).SelectMany(x => x.GetEdgesAsCurves()).ToList();

                if (openingProfilesProfile0.Count == openingProfilesProfile1.Count)
                {
                    return openingProfilesProfile0.All(profile0Curve => openingProfilesProfile1.Any(profile1Curve => CurveUtils.IsCurvesEqualAnyDirection(profile0Curve.CreateTransformed(finalTransformToProfile0),
                                                                                      profile1Curve.CreateTransformed(finalTransformToProfile1),
                                                                                      0.0001)));
                }
            }
            catch
            {
            }
            return false;
        }

        public static Transform GetFinalTransform
            (ProfileComparerData host
            , bool mirrored
            )
        {
            Transform finalTransform = null;
            try
            {
                var pofilePoints = new List<XYZ>();
                // Both endpoints of every curve are collected, so shared corners appear twice.
                host.Profile.ForEach(x =>
                {
                    pofilePoints.Add(x.GetEndPoint(0));
                    pofilePoints.Add(x.GetEndPoint(1));
                });
                // The sorted order matters only for the last point, which the mirrored branch
                // uses.
                pofilePoints.Sort(new XYZ_ByMultipleDirectionComparer(host.ProfilePlane.LeftToRight, host.ProfilePlane.BottomToTop));
                var firstByAllDirections = pofilePoints.FirstOrDefault();

                XYZ actualFirstPoint = null, actualSecondPoint=null;
                // The first point returned along LeftToRight and the first ref argument along
                // BottomToTop give the two coordinates of the reference corner.
                pofilePoints.GetMostDistantPointsInDirection(host.ProfilePlane.LeftToRight, ref actualFirstPoint, ref actualSecondPoint);
                
                XYZ thirdPointA = null, thirdPointB = null;
                pofilePoints.GetMostDistantPointsInDirection(host.ProfilePlane.BottomToTop, ref thirdPointB, ref thirdPointA);
                
                // The intersection of the two planes through those points is a line. Its origin,
                // projected onto the profile plane, is the corner that replaces the sorted first
                // point.
                var line = Plane.CreateByNormalAndOrigin(host.ProfilePlane.LeftToRight, actualFirstPoint)
                    .PlanePlaneIntersection(Plane.CreateByNormalAndOrigin(host.ProfilePlane.BottomToTop, thirdPointB));

                var point = host.ProfilePlane.PointProjectionOnPlane(line.Origin);

                firstByAllDirections = point;
                var inPlaneTransform = TransformUtils.GetTransformToXYZPlane(host.ProfilePlane.LeftToRight, host.ProfilePlane.BottomToTop, host.ProfilePlane.Normal);
                var translateToOriginTransform = Transform.CreateTranslation(XYZ.Zero - firstByAllDirections);
                // In Revit, A.Multiply(B) applies B first, so the corner is moved to the origin
                // before the plane axes are rotated.
                finalTransform = inPlaneTransform.Multiply(translateToOriginTransform);

                if (mirrored)
                {
                    var lastByAllDirections = pofilePoints.LastOrDefault();
                    // Reflecting across the plane with normal BasisX through the origin negates X,
                    // which flips profile 1 left to right.
                    var mirrorTransform = Transform.CreateReflection(Plane.CreateByNormalAndOrigin(XYZ.BasisX, XYZ.Zero));
                    finalTransform = mirrorTransform.Multiply(finalTransform);
                    lastByAllDirections = finalTransform.OfPoint(lastByAllDirections);
                    // Shifts the reflected last point to X = 0. For example, if it lands at X =
                    // -10, the translation is +10 along X.
                    var movetransform = Transform.CreateTranslation(XYZ.BasisX.Negate() * lastByAllDirections.X);
                    finalTransform = movetransform.Multiply(finalTransform);
                }
            }
            catch
            {
            }

            // Any exception leaves the transform null.
            return finalTransform;
        }

        public static bool IsWallJoinsEqual
            (HostObject hostObject0
            , HostObject hostObject1
            , Transform finalTransformToProfile0
            , Transform finalTransformToProfile1
            )
        {
            try
            {
                // Unless both hosts are walls, the join test is skipped and true is returned.
                if (hostObject0 is Wall && hostObject1 is Wall)
                {
                    var wall0AdjustedCore = (hostObject0 as Wall).GetWallCoreStartEndPoint(new HostObjectProfileInLayer(new FramingHost(hostObject0), HostObjectProfileUtilities.GetCoreLayer(hostObject0, false, false), false, null));
                    var wall1AdjustedCore = (hostObject1 as Wall).GetWallCoreStartEndPoint(new HostObjectProfileInLayer(new FramingHost(hostObject1), HostObjectProfileUtilities.GetCoreLayer(hostObject1, false, false), false, null));

                    // Joins are crossed: wall 0's start must mirror-equal wall 1's end, and wall
                    // 0's end must mirror-equal wall 1's start.
                    if (wall0AdjustedCore.CoreStartInfo._wall0JoinType.IsMirroredEqual(wall1AdjustedCore.CoreEndInfo._wall0JoinType))
                    {
                        if (wall0AdjustedCore.CoreEndInfo._wall0JoinType.IsMirroredEqual(wall1AdjustedCore.CoreStartInfo._wall0JoinType))
                        {
                            // The core endpoints are crossed the same way after both transforms,
                            // and both pairs must coincide. Any exception gives false.
                            var start0 = finalTransformToProfile0.OfPoint(wall0AdjustedCore.RealCoreStart);
                            var start1 = finalTransformToProfile1.OfPoint(wall1AdjustedCore.RealCoreEnd);

                            var end0 = finalTransformToProfile0.OfPoint(wall0AdjustedCore.RealCoreEnd);
                            var end1 = finalTransformToProfile1.OfPoint(wall1AdjustedCore.RealCoreStart);

                            var equalStart = start0.IsTwoPointsEqual(start1);
                            var isEqualEnd = end0.IsTwoPointsEqual(end1);

                            return equalStart && isEqualEnd;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
