/*
 * Describes how two Revit walls meet and derives framing geometry from that meeting. The
 * constructor takes an overall join kind plus one join type per wall, then refines the per-wall
 * types into inner/outer L, V, FTI, FS/FE or FTS variants, using curve directions and end indices.
 * CalculateCoreToCorePoint uses those refined types, the connection type and the end indices to
 * place the point on wall0's layer where framing should stop. As side effects it sets
 * AngleBetweenWalls and LengthenAnalyticalLines, and it fills both VJoinsData objects through
 * FillMiterPlaneNormal. Construct first, then call CalculateCoreToCorePoint; static helpers
 * separately test for perpendicular, parallel or mitered connections.
 */
using Autodesk.Revit.DB;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Repository;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VJoin;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Holds one connection between two walls: the join kinds, which end of each wall is involved,
    /// and the derived V-join and angle data.
    /// </summary>
    public class WallJoinInfo
    {
        /// <summary>
        /// Geometric kind of contact; CalculateCoreToCorePoint branches on it, though an FSplitted
        /// wall0 type sends that method down the end-to-end path instead.
        /// </summary>
        public WallConnectionType _connectionType;
        /// <summary>
        /// Overall join kind given to the constructor; it selects which refinement the constructor
        /// applies to the two per-wall types.
        /// </summary>
        public WallJoinType _wallJoinType;
        /// <summary>
        /// Per-wall type after refinement; the push-distance, V-join and miter logic later reads
        /// mostly this wall0 value.
        /// </summary>
        public WallJoinType _wall0JoinType;
        public WallJoinType _wall1JoinType;
        /// <summary>
        /// Readonly, so only the parameterised constructor can set it; _wall1 stays assignable, and
        /// FillMiterPlaneNormal and GetAngleBetweenWalls test it for null.
        /// </summary>
        public readonly Wall _wall0;
        public Wall _wall1;
        /// <summary>
        /// Index of the location-curve end at the join, 0 for start and 1 for end; the opposite end
        /// is taken as (end + 1) % 2, so 0 maps to 1 and 1 to 0.
        /// </summary>
        public int _wall0End;
        public int _wall1End;
        /// <summary>
        /// Wall0-side miter normal, miter plane, free-end flag and outer planes; they keep their
        /// initial values until FillMiterPlaneNormal runs during CalculateCoreToCorePoint.
        /// </summary>
        public VJoinsData VJoinData = new VJoinsData();
        /// <summary>
        /// Wall1-side counterpart: it shares the miter normal and plane, carries the inverted
        /// free-end flag, and has outer planes built around wall0's layer instead of wall1's.
        /// </summary>
        public VJoinsData VJoinDataFromWall1Perspective = new VJoinsData();
        /// <summary>
        /// Overwritten by several paths: GetAngleBetweenWalls, the 90 degree reset, and the split
        /// and offset branches that store a real angle.
        /// </summary>
        public double AngleBetweenWalls { get; set; } = 0;
        /// <summary>
        /// Set only in 90 degree F or offset joins when the lengthen setting and both layer
        /// configurations allow it; it then holds half of wall1's layer width plus the offset, and
        /// the point is not moved by that amount.
        /// </summary>
        public double LengthenAnalyticalLines = 0;

        /// <summary>
        /// Leaves every field at its default; because _wall0 is readonly it cannot be assigned
        /// later, so an instance made this way has no first wall.
        /// </summary>
        public WallJoinInfo()
        {

        }

        /// <summary>
        /// Stores the inputs unchanged, then refines _wall0JoinType and _wall1JoinType according to
        /// wallJoinType. Join kinds other than L, T, FSplitted and F keep the per-wall types
        /// exactly as passed.
        /// </summary>
        public WallJoinInfo(Wall wall0, Wall wall1, WallConnectionType wct, WallJoinType wallJoinType, WallJoinType wall0jt, WallJoinType wall1jt, int wall0End, int wall1End)
        {
            this._wall0 = wall0;
            this._wall1 = wall1;
            this._wall0End = wall0End;
            this._wall1End = wall1End;
            this._connectionType = wct;
            this._wallJoinType = wallJoinType;
            this._wall0JoinType = wall0jt;
            this._wall1JoinType = wall1jt;
            // SetLExternalInternal must run before SetFExternalInternal, because the latter reads
            // the LI mark the former may set and picks FLI or FLE for the other wall from it.
            if (wallJoinType == WallJoinType.L)
            {
                SetLExternalInternal(wall0, wall1, wall0jt, wall1jt, wall0End, wall1End);
                SetFExternalInternal();
                // set V
                {
                    // An arc wall0 is converted to a V variant unless the connection is
                    // line-to-line and its tangent at the joined end is perpendicular to wall1's
                    // direction. For every other connection type an arc wall0 always becomes V.
                    if (LocationUtils.GetLocationCurveCurve(_wall0) is Arc arc)
                    {
                        if (wct == WallConnectionType.Line_To_Line)
                        {
                            // Wall1's direction is its arc tangent at wall1's joined end when
                            // wall1 is curved, otherwise the straight curve's vector.
                            Curve lc1 = LocationUtils.GetLocationCurveCurve(_wall1);
                            XYZ lc1Vec = null;
                            if (lc1 is Arc lc1Arc)
                            {
                                lc1Vec = CurveUtils.GetArcTangetVectorAtEnd(LocationUtils.GetLocationCurveCurve(_wall1) as Arc, wall1End);
                            }
                            else
                            {
                                lc1Vec = VectorUtils.GetVectorOfCurve(lc1);
                            }
                            if (!VectorUtils.IsVectorsPerpendicular(CurveUtils.GetArcTangetVectorAtEnd(LocationUtils.GetLocationCurveCurve(_wall0) as Arc, wall0End), lc1Vec))
                            {
                                _wall0JoinType = ConvertLToV(_wall0JoinType);
                            }
                        }
                        else
                        {
                            _wall0JoinType = ConvertLToV(_wall0JoinType);
                        }
                    }
                    // Mirror of the wall0 test: an arc wall1 becomes V unless a line-to-line join
                    // meets wall0's direction at a right angle.
                    if (LocationUtils.GetLocationCurveCurve(_wall1) is Arc arc1)
                    {
                        if (wct == WallConnectionType.Line_To_Line)
                        {
                            Curve lc0 = LocationUtils.GetLocationCurveCurve(_wall0);
                            XYZ lc0Vec = null;
                            if (lc0 is Arc lc0Arc)
                            {
                                lc0Vec = CurveUtils.GetArcTangetVectorAtEnd(LocationUtils.GetLocationCurveCurve(_wall0) as Arc, wall0End);
                            }
                            else
                            {
                                lc0Vec = VectorUtils.GetVectorOfCurve(lc0);
                            }
                            if (!VectorUtils.IsVectorsPerpendicular(CurveUtils.GetArcTangetVectorAtEnd(LocationUtils.GetLocationCurveCurve(_wall1) as Arc, wall1End), lc0Vec))
                            {
                                _wall1JoinType = ConvertLToV(_wall1JoinType);
                            }
                        }
                        else
                        {
                            _wall1JoinType = ConvertLToV(_wall1JoinType);
                        }
                    }
                    // A Revit miter at wall0's joined end turns both walls into V variants. This
                    // can follow the arc conversions above without harm, because ConvertLToV maps
                    // every V type onto itself.
                    if (wct == WallConnectionType.Wall_End_To_End)
                    {

                        if (LocationUtils.GetLocationCurve(wall0).get_JoinType(wall0End) == JoinType.Miter)
                        {
                            SetV();
                        }
                    }
                }
            }
            else if (wallJoinType == WallJoinType.T)
            {
                //connect only  one side
                if (wall0jt == WallJoinType.F)
                {
                    // Only one wall changes: wall0 is checked first, so if both per-wall types are
                    // F, only wall0 becomes FTI.
                    this._wall0JoinType = WallJoinType.FTI;
                }
                else if (wall1jt == WallJoinType.F)
                {
                    this._wall1JoinType = WallJoinType.FTI;
                }
            }
            else if (wallJoinType == WallJoinType.FSplitted)
            {
                this._wall0JoinType = wall0End == 0 ? WallJoinType.FS : WallJoinType.FE;
                this._wall1JoinType = wall1End == 0 ? WallJoinType.FS : WallJoinType.FE;
                // The end is named by framing direction, not curve direction. If the framing
                // start-to-end vector matches the location-curve vector, end 0 is FS and end 1 is
                // FE; if it is reversed, the two names swap. Example: reversed framing with
                // wall0End = 1 gives FS.
                if (VectorUtils.IsVectorsEqual(
                    _wall0.GetHostObjectStartToEndDirectionFraming(),
                    _wall0.GetVectorOfElementLocationCurve()))
                {
                    if (wall0End == 0)
                    {
                        this._wall0JoinType = WallJoinType.FS;
                    }
                    else
                    {
                        this._wall0JoinType = WallJoinType.FE;
                    }
                }
                else
                {
                    if (wall0End == 0)
                    {
                        this._wall0JoinType = WallJoinType.FE;
                    }
                    else
                    {
                        this._wall0JoinType = WallJoinType.FS;
                    }
                }
                //again
                if (VectorUtils.IsVectorsEqual(
                    _wall1.GetHostObjectStartToEndDirectionFraming(),
                    _wall1.GetVectorOfElementLocationCurve()))
                {
                    if (wall1End == 0)
                    {
                        this._wall1JoinType = WallJoinType.FS;
                    }
                    else
                    {
                        this._wall1JoinType = WallJoinType.FE;
                    }
                }
                else
                {
                    if (wall1End == 0)
                    {
                        this._wall1JoinType = WallJoinType.FE;
                    }
                    else
                    {
                        this._wall1JoinType = WallJoinType.FS;
                    }
                }
            }
            else if (wallJoinType == WallJoinType.F)
            {
                // Applies only when both walls arrived as plain F; if just one did, both types
                // stay as passed.
                if (_wall0JoinType == WallJoinType.F && _wall1JoinType == WallJoinType.F)
                {
                    this._wall0JoinType = wall0End == 0 ? WallJoinType.FFE : WallJoinType.FFS;
                    this._wall1JoinType = wall1End == 0 ? WallJoinType.FFE : WallJoinType.FFS;
                    // The end where framing starts becomes FTS and the other end stays F: end 0
                    // with matching directions, or end 1 with reversed directions, gives FTS.
                    if (VectorUtils.IsVectorsEqual(
                        _wall0.GetHostObjectStartToEndDirectionFraming(),
                        _wall0.GetVectorOfElementLocationCurve()))
                    {
                        if (wall0End == 0)
                        {
                            this._wall0JoinType = WallJoinType.FTS;
                        }
                        else
                        {
                            this._wall0JoinType = WallJoinType.F;
                        }
                    }
                    else
                    {
                        if (wall0End == 0)
                        {
                            this._wall0JoinType = WallJoinType.F;
                        }
                        else
                        {
                            this._wall0JoinType = WallJoinType.FTS;
                        }
                    }
                    //again
                    if (VectorUtils.IsVectorsEqual(
                        _wall1.GetHostObjectStartToEndDirectionFraming(),
                        _wall1.GetVectorOfElementLocationCurve()))
                    {
                        if (wall1End == 0)
                        {
                            this._wall1JoinType = WallJoinType.FTS;
                        }
                        else
                        {
                            this._wall1JoinType = WallJoinType.F;
                        }
                    }
                    else
                    {
                        if (wall1End == 0)
                        {
                            this._wall1JoinType = WallJoinType.F;
                        }
                        else
                        {
                            this._wall1JoinType = WallJoinType.FTS;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the non-L wall an F variant that mirrors the L wall: FLI when the L wall is LI,
        /// otherwise FLE. Wall0 is tested first, so when wall0 counts as an L join wall1 is
        /// overwritten and the else-branch is skipped.
        /// </summary>
        private void SetFExternalInternal()
        {
            if (WallJoinTypeUtils.IsLJoin(_wall0JoinType))
            {
                if (_wall0JoinType == WallJoinType.LI)
                {
                    _wall1JoinType = WallJoinType.FLI;
                }
                else
                {
                    _wall1JoinType = WallJoinType.FLE;
                }
            }
            else if (WallJoinTypeUtils.IsLJoin(_wall1JoinType))
            {
                if (_wall1JoinType == WallJoinType.LI)
                {
                    _wall0JoinType = WallJoinType.FLI;
                }
                else
                {
                    _wall0JoinType = WallJoinType.FLE;
                }
            }
        }

        /// <summary>
        /// Only the wall whose incoming type is plain L is examined, with wall0 taking precedence;
        /// it becomes LI or stays L.
        /// </summary>
        private void SetLExternalInternal(Wall wall0, Wall wall1, WallJoinType wall0jt, WallJoinType wall1jt, int wall0End, int wall1End)
        {
            if (wall0jt == WallJoinType.L)
            {
                // Crossing the wall normal with Z gives a horizontal vector perpendicular to that
                // normal. It is the reference direction for the side test below.
                XYZ w0Normal = wall0.GetWallNormal(false).CrossProduct(XYZ.BasisZ);
                Curve w1Lc = wall1.GetLocationCurveCurve();
                //we use W0 prespective to get vector how wall1 is oriented
                XYZ vecW0oW1 = VectorUtils.GetVector(CurveUtils.GetEndPoint(w1Lc, wall1End), CurveUtils.GetEndPoint(w1Lc, (wall1End + 1) % 2));
                // AngleOnPlaneTo measures counterclockwise about Z in the range 0 to 2π. A value
                // under π puts wall1 on the left of the reference direction and marks wall0 LI.
                // Example: π/2 gives LI, while 3π/2 leaves wall0 as L.
                double angleMH0 = w0Normal.AngleOnPlaneTo(vecW0oW1, XYZ.BasisZ);
                if (angleMH0 < Math.PI)
                {
                    this._wall0JoinType = WallJoinType.LI;
                }
            }
            else if (wall1jt == WallJoinType.L)
            {
                // Same test with the roles swapped: wall1's reference direction against a vector
                // running along wall0 away from the join.
                XYZ w1Normal = wall1.GetWallNormal(false).CrossProduct(XYZ.BasisZ);
                Curve w0Lc = wall0.GetLocationCurveCurve();
                //we use W0 prespective to get vector how wall1 is oriented
                XYZ vecW1oW0 = VectorUtils.GetVector(CurveUtils.GetEndPoint(w0Lc, wall0End), CurveUtils.GetEndPoint(w0Lc, (wall0End + 1) % 2));
                double angleMH1 = w1Normal.AngleOnPlaneTo(vecW1oW0, XYZ.BasisZ);
                if (angleMH1 < Math.PI)
                {
                    this._wall1JoinType = WallJoinType.LI;
                }
            }
        }

        /// <summary>
        /// Calculates core to core connection point. CoreToCore point is not perfectly acurate because it consideres only location lines. Its close enough though
        /// </summary>
        /// <returns></returns>
        public XYZ CalculateCoreToCorePoint(HostObjectProfileInLayer wall0Profile, bool is90DegreeConnection, out XYZ realCoreToCore, out double otherHalfH, double offset = 0, double b = 0, bool validForLenghtenAnalyticalLines = false)
        {
            // Both out values are initialised first because several branches return without
            // touching them. The method branches on the connection type; connection types with no
            // branch return null.
            realCoreToCore = null;
            otherHalfH = 0;
            bool isVJoinAndNonMittered = IsVJoinAndNonMittered();
            // Besides returning the half angle and the original exterior angle, this call also
            // writes the AngleBetweenWalls property. The next step may zero that property again.
            GetAngleBetweenWalls(out double angleBetweenTwoWallsOriginal, out double angleBetweenWalls);
            // otherHalfH starts as the full width of wall0's current layer; only the V branches
            // replace it with half of wall1's layer width.
            var lc0Core = wall0Profile.GetCurrentLayerCurve(out double core0Width);
            otherHalfH = core0Width;
            if (is90DegreeConnection)
            {
                AngleBetweenWalls = 0;
            }
            var wallConnectionType = _connectionType;
            // An FSplitted wall0 type sends the calculation down the end-to-end path, even though
            // _connectionType itself stays unchanged.
            if (WallJoinTypeUtils.IsFSplittedJoin(_wall0JoinType))
            {
                wallConnectionType = WallConnectionType.Wall_End_To_End;
            }
            // Built from the far end to the joined end, which is the same construction
            // GetVectorToJoin uses for straight curves. Its negation points back into wall0, and
            // every offset below moves the point along that negation.
            XYZ lc0CoreVecBack = VectorUtils.Get2DVector(lc0Core.GetEndPoint((_wall0End + 1) % 2), lc0Core.GetEndPoint(_wall0End));

            // Wall1's location curve, not a layer curve; it supplies the direction for the layer
            // factory and the arc tangent in the offset branch.
            Curve lc1Core = this._wall1.GetLocationCurveCurve();
            XYZ lc1CoreVec = VectorUtils.Get2DVector(lc1Core.GetEndPoint((_wall1End + 1) % 2), lc1Core.GetEndPoint(_wall1End));

            IConnectingLayerInfo wall1Profile = null;
            FrameDatumPlane frameDatumPlane = wall0Profile.ProfilePlane;
            if (wallConnectionType == WallConnectionType.Line_To_Line)
            {
                // Wall1's layer is matched to wall0's needed layer. The final flag is true when
                // wall0's type is an L or LV join.
                wall1Profile =
                    IConnectingLayerInfoFactory.Create(_wall1, _wall0, wall0Profile.NeededLayer, lc0CoreVecBack, lc1CoreVec, false, (WallJoinTypeUtils.IsLJoin(_wall0JoinType) || WallJoinTypeUtils.IsLVJoin(_wall0JoinType)));

                XYZ CoreToCore = wall1Profile.GetIntersection(lc0Core);
                // When the layers do not intersect, wall0's joined end point is used instead, so
                // later offsets still have a base point.
                if (CoreToCore == null)
                {
                    CoreToCore = lc0Core.GetEndPoint(_wall0End);
                }
                realCoreToCore = CoreToCore;
                if (is90DegreeConnection)
                {
                    double wall1Width = wall1Profile.Width;
                    if (WallJoinTypeUtils.IsLJoin(_wall0JoinType))
                    {
                        // For non-curtain walls, p is a point obtained from wall0's own end and p2
                        // is the intersection moved half of wall1's width toward the join; both
                        // are projected onto the profile plane. If p lies back into wall0 from p2
                        // and the layer is not virtual, p is projected onto wall1's layer.
                        // Otherwise, or after any exception, p2 is used.
                        if (!HostObjectUtilities.IsCurtainWall(_wall0))
                        {
                            try
                            {
                                XYZ p = WallCoreConnectionUtilities.IsWallEndIntersectableWithItself(_wall0, _wall0End, wall0Profile);
                                p = frameDatumPlane.PointProjectionOnPlane(p);
                                XYZ p2 = CoreToCore + lc0CoreVecBack * wall1Width / 2d;
                                p2 = frameDatumPlane.PointProjectionOnPlane(p2);
                                XYZ loa = VectorUtils.Get2DVector(p2, p);
                                if (loa.IsAlmostEqualTo(lc0CoreVecBack.Negate()) && !wall0Profile.NeededLayer.IsVirtualLayer())
                                {
                                    CoreToCore = wall1Profile.Project(p);
                                }
                                else
                                {
                                    CoreToCore = CoreToCore + lc0CoreVecBack * wall1Width / 2d;
                                }
                            }
                            catch
                            {
                                CoreToCore = CoreToCore + lc0CoreVecBack * wall1Width / 2d;
                            }
                        }
                        else
                        {
                            // A curtain wall0 with an L join keeps its own end point rather than
                            // the layer intersection.
                            CoreToCore = lc0Core.GetEndPoint(_wall0End);
                        }
                    }
                    else if (WallJoinTypeUtils.IsFJoin(_wall0JoinType))
                    {
                        // By default the point moves half of wall1's width into wall0. A curtain
                        // wall0 skips both that move and the lengthen check, so only the final
                        // offset applies.
                        if (!HostObjectUtilities.IsCurtainWall(_wall0))
                        {
                            bool mustbeToTheWallCenter = true;
                            // czy CW ma lenghtenAnalytical Lines i czy to wall0 wybieramy
                            // i czy w1NC !=0ch
                            // to ustaw zero
                            if (GLOBAL_SETTINGS.LENGTHEN_ANALYTICAL_LINES & validForLenghtenAnalyticalLines)
                            {
                                try
                                {
                                    HostObjectAttrbutesAndLayerInfo hostLinkInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(_wall1.WallType);
                                    HostObjectLayerConfigVM layerConfiguration = hostLinkInfo.FindInConfig(_wall1.Document, wall1Profile.GetLayer());
                                    if (layerConfiguration != null)
                                    {
                                        if (layerConfiguration.FramingLayerType == FrameLayerType.Frame && layerConfiguration.Function == "Structure" && !string.IsNullOrWhiteSpace(layerConfiguration.ConfigurationName)
                                            && layerConfiguration.ConfigurationName != CustomConfig.None)
                                        {
                                            HostObjectAttrbutesAndLayerInfo hostLinkInfo0 = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(_wall0.WallType);
                                            // Wall0's configuration is looked up with wall1's
                                            // Document, which assumes both walls belong to the
                                            // same document.
                                            var layerConfiguration0 = hostLinkInfo0.FindInConfig(_wall1.Document, wall0Profile.GetCurrentLayer());

                                            if (layerConfiguration0 != null)
                                            {
                                                if (layerConfiguration0.FramingLayerType == FrameLayerType.Frame && layerConfiguration0.Function == "Structure")
                                                {
                                                    mustbeToTheWallCenter = false;
                                                    LengthenAnalyticalLines = wall1Width / 2d + offset;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                            if (mustbeToTheWallCenter)
                            {
                                CoreToCore = frameDatumPlane.OffsetPointOnLayerSurfaceLineary(CoreToCore, lc0CoreVecBack.Negate(), wall1Width / 2d);
                            }
                        }
                    }
                    else
                    {
                        // Join types that are neither L nor F fall back to wall0's end point.
                        CoreToCore = lc0Core.GetEndPoint(_wall0End);
                    }

                    // Every 90 degree line-to-line result is finally moved by offset into wall0.
                    // In the lengthen case that offset is also already counted in
                    // LengthenAnalyticalLines.
                    CoreToCore = frameDatumPlane.OffsetPointOnLayerSurfaceLineary(CoreToCore, lc0CoreVecBack.Negate(), offset);
                }
                else
                {
                    // For arc geometry RecalculateVCoreToCoreCenter rebuilds the intersection from
                    // offset layer curves and returns true, after which only the offset is
                    // applied. With two straight curves it returns false and changes nothing, so a
                    // push distance is used instead.
                    if (RecalculateVCoreToCoreCenter(wall0Profile, ref realCoreToCore, wall1Profile, lc0Core, ref CoreToCore, core0Width))
                    {
                        CoreToCore = frameDatumPlane.OffsetPointOnLayerSurfaceLineary(CoreToCore, lc0CoreVecBack.Negate(), offset);
                    }
                    else
                    {
                        double halfH = core0Width / 2d;
                        otherHalfH = wall1Profile.Width / 2d;
                        if (GLOBAL_SETTINGS.PUSH_V_0) { offset = 0; }
                        // The push replaces offset entirely; it depends on both half widths, the
                        // half angle, the non-mitered flag and b.
                        double pushDistance = GetPushDistanceForVConnection(otherHalfH, b, isVJoinAndNonMittered, halfH, angleBetweenWalls, angleBetweenTwoWallsOriginal);
                        CoreToCore = OffsetPointOnLayerSurface(wall0Profile, CoreToCore, lc0CoreVecBack.Negate(), pushDistance, false);
                    }
                }
                // Called before each point-returning exit, so VJoinData is current for the point
                // just computed.
                FillMiterPlaneNormal(wall0Profile, wall1Profile);
                return CoreToCore;
            }
            else if (wallConnectionType == WallConnectionType.Wall_End_To_Surface)
            {
                // Same factory, but with true as the flag, and no wall0 join-type argument.
                wall1Profile = IConnectingLayerInfoFactory.Create(_wall1, _wall0, wall0Profile.NeededLayer, lc0CoreVecBack, lc1CoreVec, true);

                XYZ CoreToCore = wall1Profile.GetIntersection(lc0Core);
                realCoreToCore = CoreToCore;
                if (is90DegreeConnection)
                {

                    // The 90 degree surface case uses the width of wall1's core layer, not the
                    // width of wall1Profile.
                    var corePlane = this._wall1.GetCoreLayerCurve(out double corePlaneLayerWidth);
                    if (WallJoinTypeUtils.IsLJoin(_wall0JoinType))
                    {
                        if (!HostObjectUtilities.IsCurtainWall(_wall0))
                        {
                            // Here p2 is wall0's end and p is the intersection moved half the core
                            // width toward the join. If wall0's end lies back into wall0 from p,
                            // that end is projected onto wall1's layer; otherwise p is used.
                            XYZ p2 = lc0Core.GetEndPoint(_wall0End);
                            XYZ p = CoreToCore + lc0CoreVecBack * corePlaneLayerWidth / 2d;
                            XYZ loa = VectorUtils.Get2DVector(p, p2);
                            if (loa.IsAlmostEqualTo(lc0CoreVecBack.Negate()))
                            {
                                CoreToCore = wall1Profile.Project(p2);
                            }
                            else
                            {
                                CoreToCore = CoreToCore + lc0CoreVecBack * corePlaneLayerWidth / 2d;
                            }
                        }
                        else
                        {
                            CoreToCore = lc0Core.GetEndPoint(_wall0End);
                        }
                    }
                    else if (WallJoinTypeUtils.IsFJoin(_wall0JoinType))
                    {
                        // F joins and every other non-L type both use wall0's end point in the
                        // surface case.
                        CoreToCore = lc0Core.GetEndPoint(_wall0End);
                    }
                    else
                    {
                        CoreToCore = lc0Core.GetEndPoint(_wall0End);
                    }

                    CoreToCore = frameDatumPlane.OffsetPointOnLayerSurfaceLineary(CoreToCore, lc0CoreVecBack.Negate(), offset);
                }
                else
                {
                    if (RecalculateVCoreToCoreCenter(wall0Profile, ref realCoreToCore, wall1Profile, lc0Core, ref CoreToCore, core0Width))
                    {
                        CoreToCore = frameDatumPlane.OffsetPointOnLayerSurfaceLineary(CoreToCore, lc0CoreVecBack.Negate(), offset);
                    }
                    else
                    {
                        double halfH = core0Width / 2d;
                        otherHalfH = wall1Profile.Width / 2d;
                        if (GLOBAL_SETTINGS.PUSH_V_0) { offset = 0; }
                        // Same as the line-to-line push, except that opposite is true. For a
                        // non-mitered join this makes a non-LV wall0 take the shortening formula.
                        double pushDistance = GetPushDistanceForVConnection(otherHalfH, b, isVJoinAndNonMittered, halfH, angleBetweenWalls, angleBetweenTwoWallsOriginal, true);
                        CoreToCore = OffsetPointOnLayerSurface(wall0Profile, CoreToCore, lc0CoreVecBack.Negate(), pushDistance, false);
                    }
                }
                FillMiterPlaneNormal(wall0Profile, wall1Profile);
                return CoreToCore;
            }
            else if (wallConnectionType == WallConnectionType.Wall_End_To_End || wallConnectionType == WallConnectionType.Wall_End_To_Split)
            {
                XYZ v = lc0Core.GetVectorOfCurve();

                // Realcoretocore stays the raw end point, while the returned point may be moved
                // below.
                if (wallConnectionType == WallConnectionType.Wall_End_To_End || wallConnectionType == WallConnectionType.Wall_End_To_Split)
                {
                    var wall0CurvePoint = lc0Core.GetEndPoint(_wall0End);
                    realCoreToCore = wall0CurvePoint;
                    // For an arc, v becomes the tangent at the joined end, so the split angle
                    // below is measured against the curve's local direction.
                    if (lc0Core is Arc)
                    {
                        v = (lc0Core as Arc).GetArcTangetVectorAtPoint(wall0CurvePoint);
                    }

                    // Perpendicular joins and split walls move only by offset. A non-perpendicular
                    // end-to-end join (not a split) keeps the bare end point with no offset.
                    if (is90DegreeConnection || WallJoinTypeUtils.IsFSplittedJoin(_wall0JoinType))
                    {
                        wall0CurvePoint = frameDatumPlane.OffsetPointOnLayerSurfaceLineary(wall0CurvePoint, lc0CoreVecBack.Negate(), offset);
                    }
                    else if (_connectionType == WallConnectionType.Wall_End_To_Split)
                    {
                        // In a non-perpendicular split, the point moves by offset plus half the
                        // core width times tan(alpha), where alpha is the angle between wall0's
                        // direction and wall1's normal. Example: core width 0.5 and alpha π/4 give
                        // 0.25 × 1 = 0.25, plus offset.
                        var alpha = AngleUtils.GetMinAngle(v, _wall1.GetHostObjectNormal());

                        XYZ normalWall = _wall0.GetHostObjectNormal();
                        XYZ v1 = _wall1.GetVectorOfElementLocationLine();
                        XYZ v2 = v1;
                        // Wall1's direction is negated when IsVectorPointingToSide reports it lies
                        // toward wall0's normal side; the angle GetRealAngle computes from the
                        // result is stored in AngleBetweenWalls.
                        if (VectorUtils.IsVectorPointingToSide(v1, normalWall, 0))
                        {
                            v2 = v2.Negate();
                        }
                        double realAngleBetweenWalls = AngleUtils.GetRealAngle(lc0CoreVecBack, v2);
                        AngleBetweenWalls = realAngleBetweenWalls;
                        wall0CurvePoint = wall0CurvePoint + lc0CoreVecBack.Negate() * (offset + core0Width / 2d / Math.Cos(alpha) * Math.Sin(alpha));
                    }
                    FillMiterPlaneNormal(wall0Profile, wall1Profile);
                    return wall0CurvePoint;
                }
            }
            else if (wallConnectionType == WallConnectionType.Wall_End_To_Offset)
            {
                XYZ v = lc0Core.GetVectorOfCurve();
                // The layer of wall1 is chosen from wall0's needed layer through
                // LayerJoinUtilities, rather than passing wall0's layer straight in as the other
                // branches do.
                CompoundStructureLayerInfo NeededLayer = LayerJoinUtilities.GetLayerFromWallByLayerOfOtherWall(wall0Profile.NeededLayer, _wall0, _wall1, _wall0End);
                wall1Profile = IConnectingLayerInfoFactory.Create(_wall1, _wall0, NeededLayer, lc0CoreVecBack, lc1CoreVec, true);

                XYZ coreToCoreCenter = wall1Profile.GetIntersection(lc0Core);
                realCoreToCore = coreToCoreCenter;
                double lc1Width = wall1Profile.Width;
                Curve lc1WCC = wall1Profile.LayerCurve;
                // When either curve is an arc, the intersection is recomputed between layer faces
                // instead of centre lines.
                if ((lc0Core is Arc) || (lc1WCC is Arc))
                {
                    // Wall1's curve is offset by half its width, to the side picked from whether
                    // its arc normal at the intersection points toward the join direction.
                    if (lc1WCC is Arc arc1)
                    {
                        XYZ normalArc1 = arc1.GetArcNormalAtPoint(coreToCoreCenter);
                        if (VectorUtils.IsVectorPointingToSide(normalArc1, lc0CoreVecBack, 0))
                        {
                            lc1WCC = arc1.GetArcOffsetedToPlusRadiusSide(lc1Width / 2, true);
                        }
                        else
                        {
                            lc1WCC = arc1.GetArcOffsetedToPlusRadiusSide(lc1Width / 2, false);
                        }
                    }
                    else
                    {
                        // A straight wall1 is shifted by half its width along Orientation, or
                        // along the negated Orientation when Orientation points toward the join
                        // direction.
                        XYZ lc0Center = _wall1.Orientation;
                        if (VectorUtils.IsVectorPointingToSide(_wall1.Orientation, lc0CoreVecBack, 0))
                        {
                            lc0Center = _wall1.Orientation.Negate();
                        }

                        lc1WCC = lc1WCC.CreateTransformed(Transform.CreateTranslation(lc0Center * lc1Width / 2));
                    }


                    if (lc0Core is Arc arc)
                    {
                        v = arc.GetArcTangetVectorAtPoint(coreToCoreCenter);
                        // An arc wall0 is offset by half its core width to one fixed side before
                        // intersecting; the result is projected onto the profile plane.
                        Arc projectedLC = arc.GetArcOffsetedToPlusRadiusSide(core0Width / 2, false);
                        coreToCoreCenter = IntersectionUtils.GetCurvesIntersectionPoint(projectedLC, lc1WCC, null);
                        coreToCoreCenter = frameDatumPlane.PointProjectionOnPlane(coreToCoreCenter);
                        realCoreToCore = coreToCoreCenter;
                    }
                    else
                    {

                        // A straight wall0 is offset to both sides, giving intersections cp
                        // (negative Orientation) and cp2 (positive). The positive offset is kept
                        // unless the vector between their projections onto wall0's curve points
                        // toward the join side; an exception also keeps the positive offset.
                        Curve lc0CoreNew = lc0Core.CreateTransformed(Transform.CreateTranslation(_wall0.Orientation.Negate() * core0Width / 2));
                        XYZ cp = IntersectionUtils.GetCurvesIntersectionPoint(lc0CoreNew, lc1WCC, null);
                        lc0CoreNew = lc0Core.CreateTransformed(Transform.CreateTranslation(_wall0.Orientation * core0Width / 2));
                        XYZ cp2 = IntersectionUtils.GetCurvesIntersectionPoint(lc0CoreNew, lc1WCC, null);
                        try
                        {
                            if (VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(ProjectionUtils.GetPointProjected(lc0Core, cp), ProjectionUtils.GetPointProjected(lc0Core, cp2)), lc0CoreVecBack, 0))
                            {
                                lc0CoreNew = lc0Core.CreateTransformed(Transform.CreateTranslation(_wall0.Orientation.Negate() * core0Width / 2));
                            }
                        }
                        catch { }
                        coreToCoreCenter = IntersectionUtils.GetCurvesIntersectionPoint(lc0CoreNew, lc1WCC, null);
                        coreToCoreCenter = frameDatumPlane.PointProjectionOnPlane(coreToCoreCenter);
                        realCoreToCore = coreToCoreCenter;

                    }
                }
                // From here on, whichever branch ran above, the code works from coreToCoreCenter
                // and wall1's layer width.
                double wall1Width = wall1Profile.Width;
                Curve curve0 = wall1Profile.LayerCurve;
                bool mustbeToTheWallCenter = true;
                if (is90DegreeConnection)
                {
                    //check this wall has lenghtenAnalyticalLines
                    //check second wall has lenghtenAnalyticalLines
                    // if both true
                    // put them together
                    // else
                    // not
                    if (GLOBAL_SETTINGS.LENGTHEN_ANALYTICAL_LINES & validForLenghtenAnalyticalLines)
                    {
                        try
                        {
                            HostObjectAttrbutesAndLayerInfo hostLinkInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(_wall1.WallType);
                            HostObjectLayerConfigVM layerConfiguration = hostLinkInfo.FindInConfig(_wall1.Document, wall1Profile.GetLayer());
                            if (layerConfiguration != null)
                            {
                                if (layerConfiguration.FramingLayerType == FrameLayerType.Frame && layerConfiguration.Function == "Structure" && !string.IsNullOrWhiteSpace(layerConfiguration.ConfigurationName)
                                    && layerConfiguration.ConfigurationName != CustomConfig.None)
                                {
                                    HostObjectAttrbutesAndLayerInfo hostLinkInfo0 = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(_wall0.WallType);
                                    var layerConfiguration0 = hostLinkInfo0.FindInConfig(_wall1.Document, wall0Profile.GetCurrentLayer());

                                    if (layerConfiguration0 != null)
                                    {
                                        if (layerConfiguration0.FramingLayerType == FrameLayerType.Frame && layerConfiguration0.Function == "Structure")
                                        {
                                            mustbeToTheWallCenter = false;
                                            LengthenAnalyticalLines = offset + wall1Width / 2d;
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        { }
                    }
                    if (mustbeToTheWallCenter)
                    {
                        // Otherwise the point moves into wall0 by offset plus half of wall1's
                        // width.
                        coreToCoreCenter = frameDatumPlane.OffsetPointOnLayerSurfaceLineary(coreToCoreCenter, lc0CoreVecBack.Negate(), offset + wall1Width / 2d);
                    }
                }
                else
                {
                    //move point to core0 intersection
                    XYZ wall1CenterPoint = coreToCoreCenter;

                    if (lc0Core is Arc)
                    {
                        v = (lc0Core as Arc).GetArcTangetVectorAtPoint(wall1CenterPoint);
                    }
                    // Alpha is the angle between wall0's direction (its tangent when wall0 is an
                    // arc) and wall1's normal at the intersection point.
                    double alpha = AngleUtils.GetMinAngle(v, _wall1.GetHostObjectNormalAtPoint(wall1CenterPoint));
                    if (alpha > Math.PI / 2)
                    {
                        alpha = Math.PI / 2 - alpha;
                    }

                    #region Second angle

                    XYZ normalWall = _wall0.GetHostObjectNormal();
                    // The direction comes from wall1's layer curve; for an arc wall1 it is instead
                    // the tangent of wall1's location arc at wall0's joined end point.
                    XYZ v1L = curve0.GetVectorOfCurve();
                    Arc lc1AsArc = lc1Core as Arc;
                    if (lc1AsArc != null)
                    {
                        v1L = CurveUtils.GetArcTangetVectorAtPoint(lc1AsArc, CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(_wall0), _wall0End));
                    }
                    XYZ v2 = v1L;
                    if (VectorUtils.IsVectorPointingToSide(v1L, normalWall, 0))
                    {
                        v2 = v2.Negate();
                    }
                    double realAngleBetweenWalls = AngleUtils.GetRealAngle(lc0CoreVecBack, v2);
                    #endregion

                    // Only in this path is offset zeroed by PUSH_V_0 and then actually used in the
                    // push.
                    if (GLOBAL_SETTINGS.PUSH_V_0) { offset = 0; }
                    realCoreToCore = wall1CenterPoint;
                    // Push = offset + (w1/2)/cos α + (c0/2)·tan α. Example: offset 0, wall1 width
                    // 0.5, core width 0.4 and α = π/6 give 0.2887 + 0.1155 ≈ 0.404.
                    wall1CenterPoint = OffsetPointOnLayerSurface(wall0Profile, wall1CenterPoint, lc0CoreVecBack.Negate(), offset + wall1Width / 2d / Math.Cos(alpha) + core0Width / 2d / Math.Cos(alpha) * Math.Sin(alpha), false);
                    AngleBetweenWalls = realAngleBetweenWalls;
                    FillMiterPlaneNormal(wall0Profile, wall1Profile);
                    return wall1CenterPoint;
                }
                FillMiterPlaneNormal(wall0Profile, wall1Profile);
                return coreToCoreCenter;
            }
            // Reached only when no branch matched the connection type.
            return null;
        }

        /// <summary>
        /// Computes how far the V join point is moved along wall0, taking the half angle from
        /// GetAngleBetweenWalls. In the plain case the result is halfH/tan(a) + b/2, obtained as
        /// the leg of a right triangle with hypotenuse halfH/sin(a). Example: halfH 0.5 and a = π/4
        /// give a hypotenuse of 0.7071 and a leg of 0.5. A zero angle leaves the leg at 0 instead
        /// of taking a root of an infinite value.
        /// </summary>
        public double GetPushDistanceForVConnection(double otherHalfH, double b, bool makeVJoinPanelsLengthenLShortherFree, double halfH, double angleBetweenWalls, double angleBetweenTwoWallsOriginal, bool opposite = false)
        {
            double angleE11V1 = halfH / Math.Sin(angleBetweenWalls);
            double angleE11V2 = 0;
            if (!DoubleUtilities.IsDoublesEqual(angleBetweenWalls, 0d))
            {
                angleE11V2 = Math.Sqrt(Math.Pow(angleE11V1, 2) - Math.Pow(halfH, 2));
            }


            // The non-mitered path recomputes both terms from the doubled angle: A = |otherHalfH /
            // sin 2a| and B = |halfH / tan 2a|.
            if (makeVJoinPanelsLengthenLShortherFree)
            {
                bool angleBetweenWallsBiggerThen90D = IsAngleBetweenWallsBiggerThen90Degree(angleBetweenTwoWallsOriginal);

                // An LV wall0, or a non-LV wall0 when opposite is set, gets −A + B + b/2, a
                // shorter push. Example: both half widths 0.25 and a = π/3 give −0.2887 + 0.1443 =
                // −0.1443, plus b/2.
                if (WallJoinTypeUtils.IsLVJoin(_wall0JoinType) || (opposite && !WallJoinTypeUtils.IsLVJoin(_wall0JoinType)))
                {
                    angleE11V2 = -angleE11V2;
                    angleE11V1 = otherHalfH / Math.Sin(angleBetweenWalls * 2d);
                    double v2b = halfH / DoubleUtilities.SafeTan(angleBetweenWalls * 2d);
                    v2b = Math.Abs(v2b);
                    angleE11V1 = Math.Abs(angleE11V1);
                    angleE11V2 = -angleE11V1 + v2b + b / 2d;
                    if (angleBetweenWallsBiggerThen90D)
                    {
                        //1 - opcja dla kkądów 120 stopni
                        angleE11V2 = v2b - angleE11V1 + b / 2d;
                    }

                    return angleE11V2;
                }
                else
                {
                    // All other non-mitered cases add the two terms: with the same numbers, 0.2887
                    // + 0.1443 ≈ 0.433, plus b/2.
                    angleE11V1 = otherHalfH / Math.Sin(angleBetweenWalls * 2d);
                    double v2d = halfH / DoubleUtilities.SafeTan(angleBetweenWalls * 2d);
                    v2d = Math.Abs(v2d);
                    angleE11V1 = Math.Abs(angleE11V1);
                    angleE11V2 = angleE11V1 + v2d + b / 2d;
                    return angleE11V2;
                }
            }
            else
            {
                // The mitered case returns the plain leg computed at the top, plus half of b.
                angleE11V2 += b / 2;
                return angleE11V2;
            }
        }

        /// <summary>
        /// Angles above π are tested against the range (π, 3π/2). Examples: 2π/3 and 4π/3 give
        /// true; π/3 and 7π/4 give false.
        /// </summary>
        public static bool IsAngleBetweenWallsBiggerThen90Degree(double angleBetweenTwoWallsOriginal)
        {
            bool angleBetweenWallsBiggerThen90D = angleBetweenTwoWallsOriginal > Math.PI / 2;
            if (angleBetweenTwoWallsOriginal > Math.PI)
            {
                angleBetweenWallsBiggerThen90D = angleBetweenTwoWallsOriginal < Math.PI + Math.PI / 2;
            }
            return angleBetweenWallsBiggerThen90D;
        }

        /// <summary>
        /// With no wall1, the angle of wall0's location line to the X axis is used. With wall1, the
        /// exterior angle from GetAngleBetweenWallsExteriorSides2 becomes the property value and
        /// the original, and 2π minus it is the working angle. A working angle of π, meaning a
        /// straight continuation, zeroes both. The working angle is then halved. Example: exterior
        /// 3π/2 gives working π/2, returned as π/4, while the property keeps 3π/2.
        /// </summary>
        public void GetAngleBetweenWalls(out double angleBetweenTwoWallsOriginal,out double angleBetweenWalls)
        {
            angleBetweenTwoWallsOriginal = 0;
            angleBetweenWalls = GetAngleBetweenWalls(_wall0);
            AngleBetweenWalls = angleBetweenWalls;
            if (_wall1 != null)
            {
                AngleBetweenWalls = GetAngleBetweenWallsExteriorSides2(_wall0, _wall1);
                angleBetweenTwoWallsOriginal = AngleBetweenWalls;
                angleBetweenWalls = Math.PI * 2 - AngleBetweenWalls;
            }
            if (DoubleUtilities.IsDoublesEqual(angleBetweenWalls, Math.PI))
            {
                angleBetweenWalls = 0;
                AngleBetweenWalls = 0;
            }
            angleBetweenWalls = angleBetweenWalls / 2;
        }

        /// <summary>
        /// Fills both VJoinsData objects. A wall0 free-end flag means wall1 is not free, and vice
        /// versa. The whole body is inside a catch-all, so a failure part-way leaves whatever was
        /// already assigned.
        /// </summary>
        private void FillMiterPlaneNormal(HostObjectProfileInLayer wall0Profile, IConnectingLayerInfo wall1Profile)
        {
            {
                try
                {
                    VJoinData.IsFreeEnd = WallJoinTypeUtils.IsAnyKindOfFreeJoin(_wall0JoinType);
                    VJoinDataFromWall1Perspective.IsFreeEnd = !VJoinData.IsFreeEnd;
                    if (_wall1 == null)
                    {
                        // Without a second wall, the miter normal is simply wall0's location
                        // direction.
                        VJoinData.MiterNormal = LocationUtils.GetVectorOfElementLocationCurve(_wall0);

                    }
                    else
                    {


                        Curve w0Lc = LocationUtils.GetLocationCurveCurve(_wall0);
                        // Both vectors run from the joined end into their own wall.
                        XYZ vecW0oW1 = VectorUtils.GetVector(CurveUtils.GetEndPoint(w0Lc, _wall0End), CurveUtils.GetEndPoint(w0Lc, (_wall0End + 1) % 2));


                        Curve w1Lc = LocationUtils.GetLocationCurveCurve(_wall1);
                        XYZ vecW1 = VectorUtils.GetVector(CurveUtils.GetEndPoint(w1Lc, _wall1End), CurveUtils.GetEndPoint(w1Lc, (_wall1End + 1) % 2));
                        // Rotating wall0's vector by half the counterclockwise angle to wall1's
                        // vector gives the bisector; crossing it with Z yields the horizontal
                        // miter normal. Example: +X and +Y give angle π/2, bisector (0.707, 0.707)
                        // and normal (0.707, −0.707).
                        double angl0 = vecW0oW1.AngleOnPlaneTo(vecW1, XYZ.BasisZ) / 2;
                        VJoinData.MiterNormal = Transform.CreateRotation(XYZ.BasisZ, angl0)
                            .OfVector(vecW0oW1).CrossProduct(XYZ.BasisZ);
                        VJoinDataFromWall1Perspective.MiterNormal = VJoinData.MiterNormal;
                        if (wall1Profile != null)
                        {
                            // Wall1's layer normal is oriented to the side of wall0's inward
                            // vector. The two outer planes pass half of wall1's layer width to
                            // either side of that layer's start point.
                            XYZ normalWall1Vec = wall1Profile.LayerCurve.GetVectorOfCurve().CrossProduct(XYZ.BasisZ);
                            if (!VectorUtils.IsVectorPointingToSide(normalWall1Vec, vecW0oW1, 0))
                            {
                                normalWall1Vec = normalWall1Vec.Negate();
                            }
                            var origin = wall1Profile.LayerCurve.GetEndPoint(0) + normalWall1Vec * wall1Profile.Width / 2;
                            var origin2 = wall1Profile.LayerCurve.GetEndPoint(0) + normalWall1Vec.Negate() * wall1Profile.Width / 2;
                            VJoinData.OppositeJoinClosestOuterPlane = Plane.CreateByNormalAndOrigin(normalWall1Vec, origin);
                            VJoinData.OppositeJoinFartherOuterPlane = Plane.CreateByNormalAndOrigin(normalWall1Vec, origin2);

                            // The miter plane is built only when wall1's layer meets wall0's
                            // profile curve; otherwise both MiterPlane values keep their earlier
                            // values.
                            var miterPlaneIntersection = wall1Profile.GetIntersection(wall0Profile.ProfileCurve);
                            if (miterPlaneIntersection != null)
                            {
                                VJoinData.MiterPlane = Plane.CreateByNormalAndOrigin(VJoinData.MiterNormal, miterPlaneIntersection);
                                VJoinDataFromWall1Perspective.MiterPlane = VJoinData.MiterPlane;
                            }

                            // Wall0's side: its normal is oriented toward wall1's inward vector,
                            // and the planes are offset by half of wall0's current layer width
                            // from the profile curve's start.
                            XYZ normalWall0Vec = VectorUtils.GetVectorOfCurve(w0Lc).CrossProduct(XYZ.BasisZ);
                            if (!VectorUtils.IsVectorPointingToSide(normalWall0Vec, vecW1, 0))
                            {
                                normalWall0Vec = normalWall0Vec.Negate();
                            }

                            double wall0Width = wall0Profile.GetCurrentLayerWidth();
                            var origin3 = wall0Profile.ProfileCurve.GetEndPoint(0) + normalWall0Vec * wall0Width / 2;
                            var origin4 = wall0Profile.ProfileCurve.GetEndPoint(0) + normalWall0Vec.Negate() * wall0Width / 2;
                            VJoinDataFromWall1Perspective.OppositeJoinClosestOuterPlane = Plane.CreateByNormalAndOrigin(normalWall0Vec, origin3);
                            VJoinDataFromWall1Perspective.OppositeJoinFartherOuterPlane = Plane.CreateByNormalAndOrigin(normalWall0Vec, origin4);

                        }
                    }
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Returns false and leaves both ref points unchanged when both layer curves are straight.
        /// With an arc it offsets each curve to a layer face and intersects them. A curve whose new
        /// projection is null or falls on an end of its pre-offset curve is rebuilt from its
        /// original on the opposite side. Then the final point is projected onto the profile plane
        /// and written to both ref arguments.
        /// </summary>
        private bool RecalculateVCoreToCoreCenter(HostObjectProfileInLayer wall0Profile, ref XYZ realCoreToCore, IConnectingLayerInfo wall1Profile, Curve lc0Core, ref XYZ coreToCoreCenter, double core0Width)
        {
            bool done = false;
            double wall1Width = wall1Profile.Width;
            Curve lc1Core = wall1Profile.LayerCurve;
            // Clones keep the untouched curves and point so that each retry below starts from the
            // original geometry, not from an already offset curve.
            Curve lc1CoreOrg = lc1Core.Clone();
            Curve lc0CoreOrg = lc0Core.Clone();
            XYZ coreToCoreCenterOrg = new XYZ(coreToCoreCenter.X, coreToCoreCenter.Y, coreToCoreCenter.Z);
            if (lc0Core is Arc || lc1Core is Arc)
            {
                XYZ lc0Start = CurveUtils.GetEndPoint(lc0Core, 0);
                XYZ lc0End = CurveUtils.GetEndPoint(lc0Core, 1);
                XYZ lc1Start = CurveUtils.GetEndPoint(lc1Core, 0);
                XYZ lc1End = CurveUtils.GetEndPoint(lc1Core, 1);
                //Method 1
                lc1Core = Lc1CoreMethod(coreToCoreCenter, lc1Core, wall1Width, lc1CoreOrg);
                lc0Core = Lc0CoreMethod(lc0Core, coreToCoreCenter, core0Width, lc0CoreOrg);
                // Method 1: both curves are offset to the side their helpers choose, and the two
                // faces are intersected.
                coreToCoreCenter = IntersectionUtils.GetCurvesIntersectionPoint(lc0Core, lc1Core, null);

                XYZ lc0CoreProjector = ProjectionUtils.GetPointProjected(lc0Core, coreToCoreCenter);
                XYZ lc1CoreProjector = ProjectionUtils.GetPointProjected(lc1Core, coreToCoreCenter);
                // Each check projects onto its own curve and compares against that curve's ends.
                bool d0 = !(lc0CoreProjector != null && !lc0CoreProjector.IsAlmostEqualTo(lc0Start)) || lc0CoreProjector.IsAlmostEqualTo(lc0End);
                bool d1 = !(lc1CoreProjector != null && !lc1CoreProjector.IsAlmostEqualTo(lc1Start)) || lc1CoreProjector.IsAlmostEqualTo(lc1End);

                //Method 2 fix only one wall 
                if (d1)
                {
                    lc1Core = lc1CoreOrg.Clone();
                    coreToCoreCenter = coreToCoreCenterOrg;
                    lc1Core = Lc1CoreMethod(coreToCoreCenter, lc1Core, wall1Width, lc1CoreOrg, d1);
                }
                if (d0)
                {
                    lc0Core = lc0CoreOrg.Clone();
                    coreToCoreCenter = coreToCoreCenterOrg;
                    lc0Core = Lc0CoreMethod(lc0Core, coreToCoreCenter, core0Width, lc0CoreOrg, d0);
                }
                // For a V wall0 in an L join with a non-V wall1, wall0 is redone with the flip
                // forced to the opposite of d0, and wall1 becomes an unbounded copy so the
                // intersection cannot fall outside its ends.
                if (WallJoinTypeUtils.IsVJoin(_wall0JoinType) && WallJoinTypeUtils.IsLJoin(_wallJoinType) && !WallJoinTypeUtils.IsVJoin(_wall1JoinType))
                {
                    lc0Core = lc0CoreOrg.Clone();
                    coreToCoreCenter = coreToCoreCenterOrg;
                    lc0Core = Lc0CoreMethod(lc0Core, coreToCoreCenter, core0Width, lc0CoreOrg, !d0);
                    lc1Core = CurveUtils.MakeUnbound(lc1Core.Clone());
                    //Method 3 test one wall stright unbounded
                }
                coreToCoreCenter = IntersectionUtils.GetCurvesIntersectionPoint(lc0Core, lc1Core, null);
                // The final intersection is projected onto wall0's profile plane, so the point
                // lies in the plane the other results use.
                coreToCoreCenter = wall0Profile.ProfilePlane.PointProjectionOnPlane(coreToCoreCenter);
                realCoreToCore = coreToCoreCenter;
                done = true;
            }
            return done;
        }

        /// <summary>
        /// Offsets wall0's curve by half of core0Width, for example 0.2 for a width of 0.4. An
        /// arc's offset side is chosen from whether its normal at the point faces away from wall0's
        /// host normal; a line is moved along the negated Orientation. If the point projects to
        /// null or onto an end of the input curve, or flipped is set, the offset is redone from
        /// lc0CoreOrg on the other side.
        /// </summary>
        private Curve Lc0CoreMethod(Curve lc0Core, XYZ coreToCoreCenter, double core0Width, Curve lc0CoreOrg, bool flipped = false)
        {
            XYZ lc0Start = CurveUtils.GetEndPoint(lc0Core, 0);
            XYZ lc0End = CurveUtils.GetEndPoint(lc0Core, 1);
            if (lc0Core is Arc)
            {
                XYZ normalArc = CurveUtils.GetArcNormalAtPoint(lc0Core as Arc, coreToCoreCenter);
                if (VectorUtils.IsVectorPointingToSide(normalArc, this._wall0.GetHostObjectNormal().Negate(), 0))
                {
                    lc0Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc0Core as Arc, core0Width / 2, true);
                }
                else
                {
                    lc0Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc0Core as Arc, core0Width / 2, false);
                }
                XYZ lc0CoreProjector = ProjectionUtils.GetPointProjected(lc0Core, coreToCoreCenter);
                if ((!(lc0CoreProjector != null && !lc0CoreProjector.IsAlmostEqualTo(lc0Start)) || lc0CoreProjector.IsAlmostEqualTo(lc0End)) || flipped)
                {
                    normalArc = normalArc.Negate();
                    lc0Core = lc0CoreOrg.Clone();
                    if (VectorUtils.IsVectorPointingToSide(normalArc, this._wall0.GetHostObjectNormal().Negate(), 0))
                    {
                        lc0Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc0Core as Arc, core0Width / 2, true);
                    }
                    else
                    {
                        lc0Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc0Core as Arc, core0Width / 2, false);
                    }
                }
            }
            else
            {
                XYZ lc0Norm = _wall0.Orientation.Negate();
                lc0Core = lc0Core.CreateTransformed(Transform.CreateTranslation(lc0Norm * core0Width / 2));
                XYZ lc0CoreProjector = ProjectionUtils.GetPointProjected(lc0Core, coreToCoreCenter);
                if ((!(lc0CoreProjector != null && !lc0CoreProjector.IsAlmostEqualTo(lc0Start)) || lc0CoreProjector.IsAlmostEqualTo(lc0End)) || flipped)
                {
                    lc0Norm = lc0Norm.Negate();
                    lc0Core = lc0CoreOrg.Clone();
                    lc0Core = lc0Core.CreateTransformed(Transform.CreateTranslation(lc0Norm * core0Width / 2));
                }
            }
            return lc0Core;
        }

        /// <summary>
        /// Same procedure for wall1, using wall1's host normal and Orientation and half of
        /// core1WidthX.
        /// </summary>
        private Curve Lc1CoreMethod(XYZ coreToCoreCenter, Curve lc1Core, double core1WidthX, Curve lc1CoreOrg, bool flipped = false)
        {
            XYZ lc1Start = CurveUtils.GetEndPoint(lc1Core, 0);
            XYZ lc1End = CurveUtils.GetEndPoint(lc1Core, 1);
            if (lc1Core is Arc)
            {
                XYZ normalArc = CurveUtils.GetArcNormalAtPoint(lc1Core as Arc, coreToCoreCenter);
                if (VectorUtils.IsVectorPointingToSide(normalArc, this._wall1.GetHostObjectNormal().Negate(), 0))
                {
                    lc1Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc1Core as Arc, core1WidthX / 2, true);
                }
                else
                {
                    lc1Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc1Core as Arc, core1WidthX / 2, false);
                }
                XYZ lc1CoreProjector = ProjectionUtils.GetPointProjected(lc1Core, coreToCoreCenter);
                if ((!(lc1CoreProjector != null && !lc1CoreProjector.IsAlmostEqualTo(lc1Start)) || lc1CoreProjector.IsAlmostEqualTo(lc1End)) || flipped)
                {
                    normalArc = normalArc.Negate();
                    lc1Core = lc1CoreOrg.Clone();

                    if (VectorUtils.IsVectorPointingToSide(normalArc, this._wall1.GetHostObjectNormal().Negate(), 0))
                    {
                        lc1Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc1Core as Arc, core1WidthX / 2, true);
                    }
                    else
                    {
                        lc1Core = CurveUtils.GetArcOffsetedToPlusRadiusSide(lc1Core as Arc, core1WidthX / 2, false);
                    }
                }
            }
            else
            {
                XYZ lc1Norm = _wall1.Orientation.Negate();
                lc1Core = lc1Core.CreateTransformed(Transform.CreateTranslation(lc1Norm * core1WidthX / 2));
                XYZ lc1CoreProjector = ProjectionUtils.GetPointProjected(lc1Core, coreToCoreCenter);
                if ((!(lc1CoreProjector != null && !lc1CoreProjector.IsAlmostEqualTo(lc1Start)) || lc1CoreProjector.IsAlmostEqualTo(lc1End)) || flipped)
                {
                    lc1Norm = lc1Norm.Negate();
                    lc1Core = lc1CoreOrg.Clone();
                    lc1Core = lc1Core.CreateTransformed(Transform.CreateTranslation(lc1Norm * core1WidthX / 2));
                }
            }
            return lc1Core;
        }

        /// <summary>
        /// Forwards to the profile plane, always passing true as the final argument.
        /// </summary>
        private XYZ OffsetPointOnLayerSurface(HostObjectProfileInLayer wall0Profile, XYZ coreToCoreCenter, XYZ vecOnLc0ToJoin, double pushDistance, bool pushOnPlane)
        {
            return wall0Profile.ProfilePlane.OffsetPointOnLayerSurface(coreToCoreCenter, vecOnLc0ToJoin, pushDistance, pushOnPlane, true);
        }

        /// <summary>
        /// Gives the direction at wall0's joined end pointing toward the join. For an arc this is
        /// the negated start tangent for end 0, or the end tangent for end 1. For a line it is the
        /// 2D vector from the other end to the joined end.
        /// </summary>
        private XYZ GetVectorToJoin(Curve lc0Core)
        {
            XYZ lc0CoreVecBack = XYZ.Zero;
            if (lc0Core is Arc arc)
            {
                if (_wall0End == 0)
                {
                    lc0CoreVecBack = CurveUtils.GetArcTangetVectorAtEnd(lc0Core as Arc, 0).Negate();
                }
                else
                {
                    lc0CoreVecBack = CurveUtils.GetArcTangetVectorAtEnd(lc0Core as Arc, 1);
                }
            }
            else
            {
                lc0CoreVecBack = VectorUtils.Get2DVector(CurveUtils.GetEndPoint(lc0Core, (_wall0End + 1) % 2), CurveUtils.GetEndPoint(lc0Core, _wall0End));
            }

            return lc0CoreVecBack
                ;
        }

        /// <summary>
        /// Directions are flipped for flipped walls; for arcs the tangent at the joined end
        /// replaces the chord vector and is flipped again. AngleTo returns a value between 0 and π,
        /// so angl2 equals π − angl: the outer angle is π + angl and the inner angle is π − angl.
        /// Example: perpendicular walls give 3π/2 or π/2. The inner angle is chosen when "wall0's
        /// vector points to the join" and "wall1 turns counterclockwise from wall0" agree. A null
        /// wall or an exception returns 0.
        /// </summary>
        private double GetAngleBetweenWallsExteriorSides2(Wall wall0, Wall wall1)
        {
            try
            {
                if (wall0 != null && wall1 != null)
                {
                    Curve lc0 = LocationUtils.GetLocationCurveCurve(wall0);
                    Curve lc1 = LocationUtils.GetLocationCurveCurve(wall1);
                    XYZ lc0Vec = lc0.GetVectorOfCurve();
                    XYZ lc1Vec = lc1.GetVectorOfCurve();
                    if (wall0.Flipped)
                    {
                        lc0Vec = lc0Vec.Negate();
                    }
                    if (wall1.Flipped)
                    {
                        lc1Vec = lc1Vec.Negate();
                    }
                    if (lc0 is Arc)
                    {
                        lc0Vec = CurveUtils.GetArcTangetVectorAtEnd(lc0 as Arc, _wall0End);
                        if (wall0.Flipped)
                        {
                            lc0Vec = lc0Vec.Negate();
                        }
                    }
                    if (lc1 is Arc)
                    {
                        lc1Vec = CurveUtils.GetArcTangetVectorAtEnd(lc1 as Arc, _wall1End);
                        if (wall1.Flipped)
                        {
                            lc1Vec = lc1Vec.Negate();
                        }
                    }

                    bool dir = GetVectorToJoin(lc0).IsAlmostEqualTo(lc0Vec);
                    bool dir2 = (lc0Vec.CrossProduct(lc1Vec).Normalize()).IsAlmostEqualTo(XYZ.BasisZ);
                    bool shouldRevert = dir2 == dir;
                    double angl = lc0Vec.AngleTo(lc1Vec);
                    double angl2 = lc1Vec.Negate().AngleTo(lc0Vec);
                    double outerLoopAngle = angl * 2 + angl2;
                    double innerLoopAngle = Math.PI * 2 - outerLoopAngle;
                    if (shouldRevert)
                    {
                        return innerLoopAngle;
                    }
                    else
                    {
                        return outerLoopAngle;
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Returns the angle between wall0's location line and the X axis, between 0 and π, or 0 on
        /// a null wall or exception.
        /// </summary>
        private double GetAngleBetweenWalls(Wall wall0)
        {
            try
            {
                if (wall0 != null)
                {
                    XYZ lc0Vec = LocationUtils.GetVectorOfElementLocationLine(wall0);
                    double angl = lc0Vec.AngleTo(XYZ.BasisX);

                    return angl;

                }
            }
            catch
            {
            }
            return 0;

        }

        /// <summary>
        /// Determines whether on a this wall joinned to given wall and this wall end location line all joint walls are on 90 degrees
        /// </summary>
        /// <returns></returns>
        public static bool Is90DegreeConnection(WallJoinInfo joinInfo, bool checkT = false)
        {
            // Only line-to-line joins, plus surface and split joins when checkT is set, are
            // actually tested for perpendicular directions. Every other connection type, and any
            // exception, returns true.
            try
            {
                if (joinInfo._connectionType == WallConnectionType.Line_To_Line)
                {

                    return VectorUtils.IsVectorsPerpendicular(joinInfo._wall0.GetVectorOfElementLocationCurve(), joinInfo._wall1.GetVectorOfElementLocationCurve());
                }
                else if (checkT && (joinInfo._connectionType == WallConnectionType.Wall_End_To_Surface || joinInfo._connectionType == WallConnectionType.Wall_End_To_Split))
                {
                    return VectorUtils.IsVectorsPerpendicular(joinInfo._wall0.GetVectorOfElementLocationCurve(), joinInfo._wall1.GetVectorOfElementLocationCurve());
                }
            }
            catch
            {

            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified joint info is zero or180 degree connection.
        /// </summary>
        /// <param name="joinInfo">The join information.</param>
        /// <returns></returns>
        public static bool IsZeroOr180DegreeConnection(WallJoinInfo joinInfo)
        {
            // Delegates to the overload with the stored walls and joined ends.
            return IsZeroOr180DegreeConnection(joinInfo._wall0, joinInfo._wall1, joinInfo._wall0End, joinInfo._wall1End);
        }
        internal static bool IsZeroOr180DegreeConnection(Wall wall, Wall neighboorWall, int wallEnd, int neighbourWallEnd)
        {
            // Uses each arc's tangent at its joined end, or the straight curve's vector. Returns
            // true when GetMinAngle reports 0 or π, meaning parallel or opposite directions.
            // Returns false otherwise or on any exception.
            try
            {
                Curve wallC = wall.GetLocationCurveCurve();
                Curve neighboorC = neighboorWall.GetLocationCurveCurve();
                XYZ wallC_Vec = null;
                if (wallC is Arc)
                {
                    wallC_Vec = CurveUtils.GetArcTangetVectorAtEnd(wallC as Arc, wallEnd);
                }
                else
                {
                    wallC_Vec = wallC.GetVectorOfCurve();
                }
                XYZ neighboorC_Vec = null;

                if (neighboorC is Arc)
                {
                    neighboorC_Vec = CurveUtils.GetArcTangetVectorAtEnd(neighboorC as Arc, neighbourWallEnd);
                }
                else
                {
                    neighboorC_Vec = neighboorC.GetVectorOfCurve();
                }
                double angle = AngleUtils.GetMinAngle(wallC_Vec, neighboorC_Vec);
                if (DoubleUtilities.IsDoublesEqual(angle, Math.PI) || DoubleUtilities.IsDoublesEqual(angle, 0d))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Converts both walls' types in one step; used for mitered end-to-end joins.
        /// </summary>
        internal void SetV()
        {
            _wall0JoinType = ConvertLToV(_wall0JoinType);
            _wall1JoinType = ConvertLToV(_wall1JoinType);
        }

        private WallJoinType ConvertLToV(WallJoinType joinType)
        {
            // Maps each L-family type to its V counterpart: LI to VI, FLI to VFI, FLE to VFE; V
            // types map to themselves. Any other value, including plain L, falls through to V.
            if (joinType == WallJoinType.NotSet || joinType == WallJoinType.V)
            {
                return WallJoinType.V;
            }
            else if (joinType == WallJoinType.LI || joinType == WallJoinType.VI)
            {
                return WallJoinType.VI;
            }
            else if (joinType == WallJoinType.FLI || joinType == WallJoinType.VFI)
            {
                return WallJoinType.VFI;
            }
            else if (joinType == WallJoinType.FLE || joinType == WallJoinType.VFE)
            {
                return WallJoinType.VFE;
            }
            return WallJoinType.V;
        }

        /// <summary>
        /// Check if vjoin, if wallConnectionType = Line_To_Line and if IsAbsoluteMiterJoin
        /// </summary>
        /// <returns></returns>
        public bool IsVJoinAndIsMittered()
        {
            // True only for a V wall0 in a line-to-line join. That requires either an angle
            // between the two wall directions below the fixed threshold, in the same radians the
            // other angle checks use, or a Revit Miter join at wall0's joined end.
            if (WallJoinTypeUtils.IsVJoin(_wall0JoinType))
            {
                if (_connectionType == WallConnectionType.Line_To_Line)
                {
                    double minAngle = AngleUtils.GetMinAngle(_wall0.GetVectorOfElementLocationCurve(), _wall1.GetVectorOfElementLocationCurve());

                    if (minAngle < 0.366519143)
                    {
                        return true;
                    }

                    return LocationUtils.GetLocationCurve(_wall0).get_JoinType(_wall0End) == JoinType.Miter;
                }
            }
            return false;
        }

        public bool IsVJoinAndNonMittered()
        {
            // Not a plain negation of IsVJoinAndIsMittered: a non-V wall0 gives false from both
            // methods.
            if (WallJoinTypeUtils.IsVJoin(_wall0JoinType))
            {
                return !IsVJoinAndIsMittered();
            }
            return false;
        }

        /// <summary>
        /// Returns a new VJoinData object on each call, separate from the VJoinData field, marked
        /// Miter or NonMiter; non-V wall0 types get null.
        /// </summary>
        public VJoinData GetVJoinData()
        {
            if (WallJoinTypeUtils.IsVJoin(_wall0JoinType))
            {
                if (IsVJoinAndIsMittered())
                {
                    return new VJoinData(FrameJoinMiterType.Miter);
                }
                else
                    return new VJoinData(FrameJoinMiterType.NonMiter);

            }
            return null;
        }
    }
}
