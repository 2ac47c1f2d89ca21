/*
 * This is the right-hand frame adjuster. It places far points along a beam's position vectors,
 * tests them against the frame's bounding planes, and swaps the Right/Left, TopSide/TableSide and
 * FenceSide/FenceSideOp pairs. Its Right and FenceSide tests use the frame's Right and Back planes
 * where the left adjuster uses Left and Front. Two layouts are accepted as is, and two near-misses
 * need only Right and Left exchanged. The rest are sorted by which planes Right and TopSide face,
 * and anything else is returned unchanged.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection
{
    public class BeamPositionVectorsByFrameRightAdjuster : IPositionVectorsByFrameAdjuster
    {
        public PositionVectors Provide(PositionVectorsByFrameAdjusterArgs args)
        {
            // This is read outside the try, so a null args throws to the caller. A null E or
            // FrameBp ends in the catch instead, and pv is returned unchanged.
            var pv = args.Pv;

            try
            {
                var e = args.E;
                var frameBp = args.FrameBp;
                var frameV = args.FrameV;
                var doc = args.E.Document;

                var frameMiddle = frameBp.CenterL.MiddlePoint();
                // With no middle point there are no far points to test, so the vectors return as
                // given.
                if (frameMiddle == null)
                    return pv;

                //increasing vectors length
                var left = frameMiddle + pv.Left * 100000;
                // Scaling by 100000 puts each point far beyond the frame, so each test reads the
                // vector's direction. All points are fixed here, before any swap changes pv.
                var right = frameMiddle + pv.Right * 100000;
                var tableSide = frameMiddle + pv.TableSide * 100000;
                var topSide = frameMiddle + pv.TopSide * 100000;
                var fenceSide = frameMiddle + pv.FenceSide * 100000;
                var fenceSideOp = frameMiddle + pv.FenceSideOp * 100000;

                var bpBottom = frameBp.Bottom;
                var bpTop = frameBp.Top;
                var bpBack = frameBp.Back;
                var bpFront = frameBp.Front;
                var bpLeft = frameBp.Left;
                var bpRight = frameBp.Right;

                // There are two accepted layouts. In the first, Right is in front of Right and
                // TableSide in front of Bottom; in the second, Right is in front of Top and
                // TableSide in front of Right. FenceSide must be in front of Back in both.
                if (right.IsPointInFrontOfPlane(bpRight) && fenceSide.IsPointInFrontOfPlane(bpBack)
                    && tableSide.IsPointInFrontOfPlane(bpBottom))
                    return args.Pv;
                else if (right.IsPointInFrontOfPlane(bpTop) && fenceSide.IsPointInFrontOfPlane(bpBack)
                    && tableSide.IsPointInFrontOfPlane(bpRight))
                    return args.Pv;

                else if (!right.IsPointInFrontOfPlane(bpRight) && fenceSide.IsPointInFrontOfPlane(bpBack)
                    && tableSide.IsPointInFrontOfPlane(bpBottom))
                {
                    // Fence and table match the first accepted layout but Right is not in front of
                    // the Right plane, so only Right and Left trade places.
                    var rightTemp = pv.Right;
                    pv.Right = pv.Left;
                    pv.Left = rightTemp;
                }
                else if (!right.IsPointInFrontOfPlane(bpTop) && fenceSide.IsPointInFrontOfPlane(bpBack)
                    && tableSide.IsPointInFrontOfPlane(bpRight))
                {
                    // The same near-miss for the second accepted layout, judged against Top.
                    var rightTemp = pv.Right;
                    pv.Right = pv.Left;
                    pv.Left = rightTemp;
                }

                else if (right.IsPointInFrontOfPlane(bpLeft) || right.IsPointInFrontOfPlane(bpRight))
                {
                    // Right faces along the Left/Right axis here. Right and Left swap unless Right
                    // is already in front of the Right plane, and the checks below still use the
                    // unswapped far points.
                    if (!right.IsPointInFrontOfPlane(bpRight))
                    {
                        var rightTemp = pv.Right;
                        pv.Right = pv.Left;
                        pv.Left = rightTemp;
                    }

                    // With TopSide on the Front/Back axis, TopSide and TableSide swap unless
                    // TopSide is in front of Front, which reverses the left adjuster's test
                    // against Back. The fence pair swaps unless FenceSide is in front of Top.
                    if (topSide.IsPointInFrontOfPlane(bpFront) || topSide.IsPointInFrontOfPlane(bpBack))
                    {
                        if (!topSide.IsPointInFrontOfPlane(bpFront))
                        {
                            var tempTopSide = pv.TopSide;
                            pv.TopSide = pv.TableSide;
                            pv.TableSide = tempTopSide;
                        }

                        if (!fenceSide.IsPointInFrontOfPlane(bpTop))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }
                    }
                    else
                    {
                        // TopSide is off the Front/Back axis here: the fence pair swaps unless
                        // FenceSide is in front of Back, and the top/table pair swaps unless
                        // TopSide is in front of Top.
                        if (!fenceSide.IsPointInFrontOfPlane(bpBack))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }

                        if (!topSide.IsPointInFrontOfPlane(bpTop))
                        {
                            var tempTopSide = pv.TableSide;
                            pv.TableSide = pv.TopSide;
                            pv.TopSide = tempTopSide;
                        }
                    }
                }

                //bottom side or top side is in Right
                else if (right.IsPointInFrontOfPlane(bpTop) || right.IsPointInFrontOfPlane(bpBottom))
                {
                    // Right faces along the Top/Bottom axis. Right and Left swap unless Right is
                    // in front of Top, and the Left plane replaces Top in the FenceSide and
                    // TopSide checks below.
                    if (!right.IsPointInFrontOfPlane(bpTop))
                    {
                        var rightTemp = pv.Right;
                        pv.Right = pv.Left;
                        pv.Left = rightTemp;
                    }

                    if (topSide.IsPointInFrontOfPlane(bpFront) || topSide.IsPointInFrontOfPlane(bpBack))
                    {
                        if (!topSide.IsPointInFrontOfPlane(bpFront))
                        {
                            var tempTopSide = pv.TopSide;
                            pv.TopSide = pv.TableSide;
                            pv.TableSide = tempTopSide;
                        }

                        if (!fenceSide.IsPointInFrontOfPlane(bpLeft))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }
                    }
                    else
                    {
                        if (!fenceSide.IsPointInFrontOfPlane(bpBack))
                        {
                            var tempFenceSide = pv.FenceSide;
                            pv.FenceSide = pv.FenceSideOp;
                            pv.FenceSideOp = tempFenceSide;
                        }

                        if (!topSide.IsPointInFrontOfPlane(bpLeft))
                        {
                            var tempTopSide = pv.TableSide;
                            pv.TableSide = pv.TopSide;
                            pv.TopSide = tempTopSide;
                        }
                    }
                }
                else
                {
                    // Right is in front of none of the side planes tested, so nothing is swapped.
                    return args.Pv;
                }

            }
            catch { }

            // The catch also falls through to here, so an exception in a test made after a swap
            // returns pv with that swap kept.
            return pv;
        }
    }
}
