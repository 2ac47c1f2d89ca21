/*
 * Trims a plate profile segment where it meets the frame sides and stores the resulting curve and
 * length back on the segment. ApplyFrameEndsOffset first records the angle between the frame
 * direction and the curve. It then works out which curve end lies nearer its projection on the
 * given plane and passes the requested side's offset for that end. When both ends are wanted, the
 * opposite side's offset goes to the other end. Each offset is scaled by the segment pitch.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common
{
    public static class CommonPlateUtils
    {
        public static void ApplyFrameEndsOffset(ProfileSegment segment, Curve insertCurve, FrameSide side, Plane plane, bool bothEnds, XYZ vec, XYZ frameStartToEndDir, TotalFrame frame)
        {
            XYZ curveVec = insertCurve.GetVectorOfCurve();
            int l0r1 = 0; //0- left, 1- right
            // Stored before either try block, so the segment keeps this angle even when the
            // trimming below fails.
            segment.StartEndAngle = frameStartToEndDir.GetMinAngle(curveVec);
            bool isArc = insertCurve is Arc;
            try
            {
                var p0 = CurveUtils.GetEndPoint(insertCurve, 0);
                var p1 = CurveUtils.GetEndPoint(insertCurve, 1);
                ProfileSegmentUtils.GetCurvePointsOnPlane(out XYZ p0OnPlane, plane, insertCurve, p0
                    , isArc, p1, out XYZ p1OnPlane);
                // Each distance is how far a curve end lies from its point on the plane. If p0 is
                // nearer, l0r1 stays 0 and the requested side's offset becomes LenthenCurve's
                // first argument; otherwise it becomes the second. A tie gives 1, and if the
                // projection throws l0r1 keeps its initial 0.
                double dp0Left = p0OnPlane.DistanceTo(p0);
                double dp1Right = p1OnPlane.DistanceTo(p1);
                if (dp0Left < dp1Right)
                {
                    l0r1 = 0;
                }
                else
                {
                    l0r1 = 1;
                }
            }
            catch { }

            try
            {
                switch (side)
                {
                    case FrameSide.Left:
                        {
                            // The side offset is divided by the cosine of the pitch in radians so
                            // it is measured along the sloped curve: an offset of 0.1 at a pitch
                            // of 0.5236 (30°) becomes 0.1 / 0.866 ≈ 0.1155, then is negated before
                            // it goes to LenthenCurve.
                            double offset = frame.GetSideOffset(side) / Math.Cos(segment.Pitch);
                            offset = -offset;
                            if (l0r1 == 0)
                            {
                                insertCurve = insertCurve.LenthenCurve(offset, 0);
                            }
                            else
                            {
                                insertCurve = insertCurve.LenthenCurve(0, offset);
                            }

                            // With bothEnds, the opposite side's offset goes in the argument
                            // position not used above.
                            if (bothEnds)
                            {
                                offset = frame.GetSideOffset(FrameSide.Right) / Math.Cos(segment.Pitch);
                                offset = -offset;
                                if (l0r1 == 0)
                                {
                                    insertCurve = insertCurve.LenthenCurve(0, offset);
                                }
                                else
                                {
                                    insertCurve = insertCurve.LenthenCurve(offset, 0);
                                }
                            }
                        }
                        break;

                    // Mirror of the Left case: the Right offset goes on the chosen end and the
                    // Left offset on the other one.
                    case FrameSide.Right:
                        {
                            double offset = frame.GetSideOffset(FrameSide.Right) / Math.Cos(segment.Pitch);
                            offset = -offset;
                            if (l0r1 == 0)
                            {
                                insertCurve = insertCurve.LenthenCurve(offset, 0);
                            }
                            else
                            {
                                insertCurve = insertCurve.LenthenCurve(0, offset);
                            }

                            if (bothEnds)
                            {
                                offset = frame.GetSideOffset(FrameSide.Left) / Math.Cos(segment.Pitch);
                                offset = -offset;
                                if (l0r1 == 0)
                                {
                                    insertCurve = insertCurve.LenthenCurve(0, offset);
                                }
                                else
                                {
                                    insertCurve = insertCurve.LenthenCurve(offset, 0);
                                }
                            }
                        }
                        break;

                    // Any other side leaves the curve as given, but it is still written back
                    // below.
                    default:
                        break;
                }

                // Reached only if all lengthening succeeded; an exception earlier in this block
                // leaves the segment's stored curve and length untouched.
                segment.ProfileCurve.SetCurve(insertCurve);
                segment.Length = segment.ProfileCurve.GetLength();
            }
            catch { }
        }
    }
}
