/*
 * Adjusts Revit beams where they meet. Cope2Beams extends one beam to reach another and then adds
 * a coping with a given distance. The MitterBeams overloads flag the nearest ends of overlapping
 * beam pairs as extended. Intersection tests act only on straight location lines, and only the
 * Overlap result of Intersect is handled. Cope2Beams starts its own transactions, so it needs no
 * transaction open, while the MitterBeams methods start none and rely on the caller's.
 */
using System;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.SortAndCope.Core;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.SortAndCope.Utilities
{
    public class CopingFunctions
    {
        #region coping

        /// <summary>
        /// Works in two transactions. The first extends beamTo's end that lies on beamWith's line,
        /// but only when both curves are lines that Overlap and beamWith's type yields a width "b"
        /// or "bf". The second adds the coping and sets STRUCTURAL_COPING_DISTANCE. A failure in
        /// the first step is rolled back, and the second step still runs.
        /// </summary>
        public static void Cope2Beams(Document doc, FamilyInstance beamTo, FamilyInstance beamWith, double copingDistance)
        {
            LocationCurve lCTo = beamTo.Location as LocationCurve;
            Line lineTO = null;
            XYZ lToS = null;
            XYZ lToE = null;
            if (lCTo.Curve is Line)
            {
                lineTO = lCTo.Curve as Line;
                lToS = lineTO.GetEndPoint(0);
                lToE = lineTO.GetEndPoint(1);
            }


            var t1 = new Transaction(doc);
            try
            {
                LocationCurve lCwith = beamWith.Location as LocationCurve;
                if (lCwith.Curve is Line)
                {
                    Line lineWith = lCwith.Curve as Line;
                    SetComparisonResult r = lineWith.Intersect(lineTO);
                    switch (r)
                    {
                       
                        case SetComparisonResult.Overlap:
                            {
                                var widthValue = beamWith.Symbol.GetValue("b", "bf");
                                if (widthValue != null)
                                {
                                    var halfWidth = (double)widthValue / 2;
                                    var extension = 0.0;
                                    // The extension covers beamWith's half width measured along
                                    // beamTo, plus a term for beamTo's own half width when the
                                    // beams are not square. The angle is folded into (0, π/2]. For
                                    // example, at π/6 with half widths of 0.5 each, 0.5/0.5 +
                                    // 0.5/0.577 ≈ 1.87, while at π/2 the result is just 0.5.
                                    var angle = beamWith.Angle(beamTo);
                                    if (Math.Abs(angle - Math.PI / 2) > 0.001)
                                    {
                                        if (angle > Math.PI / 2)
                                        {
                                            angle = Math.PI - angle;
                                        }
                                        extension = halfWidth / Math.Sin(angle) + (double)beamTo.Symbol.GetValue("b", "bf") / 2 /
                                                    Math.Tan(angle);
                                    }
                                    else
                                    {
                                        extension = halfWidth;
                                    }
                                
                                    t1.Start("Adding Coping");
                                    // Only the beamTo endpoint whose projection onto beamWith's
                                    // line is within 0.001 gets extended. If neither end lies on
                                    // that line, the transaction commits with no change.
                                    if (Math.Abs(lineWith.Project(lineTO.GetEndPoint(0)).Distance) < 0.001)
                                    {
                                        beamTo.SetStartExtension(extension);
                                    }
                                    else if (Math.Abs(lineWith.Project(lineTO.GetEndPoint(1)).Distance) < 0.001)
                                    {
                                        beamTo.SetEndExtension(extension);
                                    }
                                
                                    t1.Commit();
                                }
                                break;
                            }
                        
                    }
                }
            }
            catch (Exception)
            {
                if (t1.GetStatus() == TransactionStatus.Started)
                {
                    t1.RollBack();
                }
            }

            // Runs whether or not the extension step succeeded. The coping distance is set only
            // when beamTo exposes that parameter.
            try
            {
                t1 = new Transaction(doc);

                t1.Start("Adding Coping");
                beamTo.AddCoping(beamWith);

                Parameter coping = beamTo.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                if (coping != null)
                {
                    coping.Set(copingDistance);
                }

                t1.Commit();
            }
            catch
            {
                t1.RollBack();
            }
        }

        /// <summary>
        /// Pairs oBeam with each beam in lstBeams whose line Overlaps oBeam's line and passes the
        /// pair to the two-beam overload. Elements that Core.isBeam rejects are skipped, and an
        /// exception on one pair does not stop the loop.
        /// </summary>
        public static void MitterBeams(FamilyInstance oBeam, double copingDistance,
            ref List<FamilyInstance> lstBeams,
            Document doc)
        {
            if (!Core.Core.isBeam(oBeam))
                return;

            LocationCurve lC = oBeam.Location as LocationCurve;
            Line line = null;
            XYZ lS = null;
            XYZ lE = null;
            if (lC.Curve is Line)
            {
                line = lC.Curve as Line;
                lS = line.GetEndPoint(0);
                lE = line.GetEndPoint(1);
            }


            foreach (var oBeamWith in lstBeams)
            {
                try
                {
                    if (!Core.Core.isBeam(oBeamWith))
                        continue;

                    LocationCurve lCwith = oBeamWith.Location as LocationCurve;
                    if (lCwith.Curve is Line)
                    {
                        Line lineWith = lCwith.Curve as Line;
                        SetComparisonResult comparisonRresult = lineWith.Intersect(line);
                        switch (comparisonRresult)
                        {
                            case SetComparisonResult.Overlap:
                                // The argument order is swapped here, so the listed beam becomes
                                // the first instance.
                                MitterBeams(oBeamWith, oBeam, doc);
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Finds the closest of the four endpoint pairings (start-start, end-end, start-end and
        /// end-start) and flags those two ends as extended through ExtensionUtility. Ties fall to
        /// the last branch, which picks line1's end and line2's start. For example, if line1's end
        /// is 0.01 from line2's start and all other pairs are farther apart, the choice is 1 and 0.
        /// Nothing changes when either beam lacks an ExtensionUtility, and exceptions are
        /// swallowed.
        /// </summary>
        public static void MitterBeams(FamilyInstance familyInstance1, FamilyInstance familyInstance2, Document doc)
        {
            try
            {
                var line1 = (familyInstance1.Location as LocationCurve).Curve;
                var line1S = line1.GetEndPoint(0);
                var line1E = line1.GetEndPoint(1);
                var line2 = (familyInstance2.Location as LocationCurve).Curve;
                var line2S = line2.GetEndPoint(0);
                var line2E = line2.GetEndPoint(1);
                var startDis = line1S.DistanceTo(line2S);
                var endDis = line1E.DistanceTo(line2E);
                var startEndDis = line1S.DistanceTo(line2E);
                var endStartDis = line2S.DistanceTo(line1E);
                // These starting values are overwritten by every branch below; 0 means the start
                // of a beam and 1 means its end.
                var line1EndExtension = 0;
                var line2EndExtension = 1;
                if (startDis < endDis && startDis < startEndDis && startDis < endStartDis)
                {
                    line1EndExtension = 0;
                    line2EndExtension = 0;
                }
                else if (endDis < startDis && endDis < startEndDis && endDis < endStartDis)
                {
                    line1EndExtension = 1;
                    line2EndExtension = 1;
                }
                else if (startEndDis < startDis && startEndDis < endDis && startEndDis < endStartDis)
                {
                    line1EndExtension = 0;
                    line2EndExtension = 1;
                }
                else
                {
                    line1EndExtension = 1;
                    line2EndExtension = 0;
                }

                if (familyInstance1.ExtensionUtility != null && familyInstance2.ExtensionUtility != null)
                {
                    familyInstance1.ExtensionUtility.set_Extended(line1EndExtension, true);
                    familyInstance2.ExtensionUtility.set_Extended(line2EndExtension, true);
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
