/*
 * Corrects a beam's position vectors against the bounding planes of its frame. For each direction
 * it places a far point out from the frame's middle and tests which planes that point is in front
 * of. It then swaps the opposite pairs (Right/Left, TopSide/TableSide, FenceSide/FenceSideOp),
 * judged mostly against the frame's Left and Front planes. Two layouts count as correct and come
 * back as is, and two near-misses need only Right and Left exchanged. The rest are sorted by which
 * planes Right and TopSide face, and a layout matching none of these is returned unchanged.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection
{
    public class BeamPositionVectorsByFrameLeftAdjuster : IPositionVectorsByFrameAdjuster
    {
        public PositionVectors Provide(PositionVectorsByFrameAdjusterArgs args)
        {
            // This is read outside the try, so a null args throws to the caller. A null E or
            // FrameBp fails inside the try instead, and pv is returned unchanged.
            var pv = args.Pv;

            try
            {
                var e = args.E;
                var frameBp = args.FrameBp;
                var frameV = args.FrameV;
                var doc = args.E.Document;

                var frameMiddle = frameBp.CenterL.MiddlePoint();
                // Every far point is built from this middle point; without it there is nothing to
                // test, so the vectors come back as given.
                if (frameMiddle == null)
                    return pv;

                //increasing vectors length
                var left = frameMiddle + pv.Left * 100000;
                // Scaling by 100000 puts each point far outside the frame, so the side-of-plane
                // tests reflect where the vector points rather than where the middle sits. All
                // points are fixed here, before any swap, so later tests in a branch still see the
                // original directions.
                var right = frameMiddle + pv.Right * 100000;
                var tableSide = frameMiddle + pv.TableSide * 100000;
                var topSide = frameMiddle + pv.TopSide * 100000;
                var fenceSide = frameMiddle + pv.FenceSide * 100000;
                var fenceSideOp = frameMiddle + pv.FenceSideOp * 100000;

                // There are two accepted layouts. In the first, Right is in front of Left and
                // TableSide in front of Bottom; in the second, Right is in front of Top and
                // TableSide in front of Left. FenceSide must be in front of Front in both.
                if (right.IsPointInFrontOfPlane(frameBp.Left) && fenceSide.IsPointInFrontOfPlane(frameBp.Front)
                    && tableSide.IsPointInFrontOfPlane(frameBp.Bottom))
                    return args.Pv;
                else if (right.IsPointInFrontOfPlane(frameBp.Top) && fenceSide.IsPointInFrontOfPlane(frameBp.Front)
                    && tableSide.IsPointInFrontOfPlane(frameBp.Left))
                    return args.Pv;
                else if (!right.IsPointInFrontOfPlane(frameBp.Left) && fenceSide.IsPointInFrontOfPlane(frameBp.Front)
                    && tableSide.IsPointInFrontOfPlane(frameBp.Bottom))
                {
                    // Fence and table match the first accepted layout but Right is not in front of
                    // Left, so only Right and Left trade places.
                    var rightTemp = pv.Right;
                    pv.Right = pv.Left;
                    pv.Left = rightTemp;
                }
                else if (!right.IsPointInFrontOfPlane(frameBp.Top) && fenceSide.IsPointInFrontOfPlane(frameBp.Front)
                    && tableSide.IsPointInFrontOfPlane(frameBp.Left))
                {
                    // The same near-miss for the second accepted layout, judged against Top.
                    var rightTemp = pv.Right;
                    pv.Right = pv.Left;
                    pv.Left = rightTemp;
                }

                //back or front side is in Right
                else if (right.IsPointInFrontOfPlane(frameBp.Left) || right.IsPointInFrontOfPlane(frameBp.Right))
                {
                    // Right faces along the Left/Right axis here. Right and Left swap unless Right
                    // is in front of Left, and the checks below still use the unswapped far
                    // points.
                    if (!right.IsPointInFrontOfPlane(frameBp.Left))
                    {
                        var rightTemp = pv.Right;
                        pv.Right = pv.Left;
                        pv.Left = rightTemp;
                    }

                    // With TopSide on the Front/Back axis, TopSide and TableSide swap unless
                    // TopSide is in front of Back. FenceSide and FenceSideOp swap unless FenceSide
                    // is in front of Top.
                    if (topSide.IsPointInFrontOfPlane(frameBp.Front) || topSide.IsPointInFrontOfPlane(frameBp.Back))
                    {
                        if (!topSide.IsPointInFrontOfPlane(frameBp.Back))
                        {
                            var tempTopSide = pv.TopSide;
                            pv.TopSide = pv.TableSide;
                            pv.TableSide = tempTopSide;
                        }

                        if (!fenceSide.IsPointInFrontOfPlane(frameBp.Top))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }
                    }
                    else
                    {
                        // TopSide is off the Front/Back axis here: the fence pair swaps unless
                        // FenceSide is in front of Front, and the top/table pair swaps unless
                        // TopSide is in front of Top.
                        if (!fenceSide.IsPointInFrontOfPlane(frameBp.Front))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }

                        if (!topSide.IsPointInFrontOfPlane(frameBp.Top))
                        {
                            var tempTopSide = pv.TableSide;
                            pv.TableSide = pv.TopSide;
                            pv.TopSide = tempTopSide;
                        }
                    }
                }

                //bottom side or top side is in Right
                else if (right.IsPointInFrontOfPlane(frameBp.Top) || right.IsPointInFrontOfPlane(frameBp.Bottom))
                {
                    // Right faces along the Top/Bottom axis. Right and Left swap unless Right is
                    // in front of Top, and the frame's Right plane replaces Top in the FenceSide
                    // and TopSide checks below.
                    if (!right.IsPointInFrontOfPlane(frameBp.Top))
                    {
                        var rightTemp = pv.Right;
                        pv.Right = pv.Left;
                        pv.Left = rightTemp;
                    }

                    if (topSide.IsPointInFrontOfPlane(frameBp.Front) || topSide.IsPointInFrontOfPlane(frameBp.Back))
                    {
                        if (!topSide.IsPointInFrontOfPlane(frameBp.Back))
                        {
                            var tempTopSide = pv.TopSide;
                            pv.TopSide = pv.TableSide;
                            pv.TableSide = tempTopSide;
                        }

                        if (!fenceSide.IsPointInFrontOfPlane(frameBp.Right))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }
                    }
                    else
                    {
                        if (!fenceSide.IsPointInFrontOfPlane(frameBp.Front))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }

                        if (!topSide.IsPointInFrontOfPlane(frameBp.Right))
                        {
                            var tempTopSide = pv.TableSide;
                            pv.TableSide = pv.TopSide;
                            pv.TopSide = tempTopSide;
                        }
                    }
                }
                else
                {
                    // Right is in front of none of the four side planes tested, so no pair is
                    // swapped.
                    return args.Pv;
                }
            }
            catch { }

            // The catch also falls through to here, so an exception thrown by a test after a swap
            // returns pv with that swap kept.
            return pv;
        }
    }
}
