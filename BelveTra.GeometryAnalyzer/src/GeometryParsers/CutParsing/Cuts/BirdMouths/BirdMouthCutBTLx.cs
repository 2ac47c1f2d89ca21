/*
 * Runs the general birdmouth parser on the same element and cut, and keeps only the results that
 * are BirdMouthSimple. For each one it overwrites both inclinations with angles measured from the
 * left bounding plane's normal to the face vectors that run from the cut plane, about the right
 * side plane's normal. It marks each as CutType.BirdsMouth. Any exception, or an empty general
 * result, gives a new empty list.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths
{
    /// <summary>
    /// Birdmouth parses cuts applied to rotated beams correctly and returns the invers cut attribute values
    /// </summary>
    public class BirdMouthCutBTLx : ICutParser
    {

        public bool CorrectPosition = true;
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // A fresh general parser is created on every call, so it uses its own default of
                // CorrectPosition = true.
                BirdMouthCutGeneral bm = new BirdMouthCutGeneral();
                List<ICut> cuts = bm.Calculate(beamM, cut);
                if (!cuts.IsNullOrEmptyIList())
                {
                    List<ICut> invCuts = new List<ICut>();
                    foreach (var c in cuts)
                    {
                        var cv = c as BirdMouthSimple;
                        // The `as` cast returns null for cuts that are not BirdMouthSimple, so
                        // those are dropped from the returned list.
                        if (cv != default(BirdMouthSimple))
                        {
                            // Inclination1 is taken from the end-face vector and Inclination2 from
                            // the start-face vector. Both are measured counterclockwise about the
                            // right side plane's normal.
                            cv.Inclination1 = beamM.BP.Left.Normal.AngleOnPlaneTo(cv.EndFaceVectorFromCutPlane, cv.RightSidePlane.Normal);
                            cv.Inclination2 = beamM.BP.Left.Normal.AngleOnPlaneTo(cv.StartFaceVectorFromCutPlane, cv.RightSidePlane.Normal);
                            cv.Type = CutType.BirdsMouth;
                            invCuts.Add(cv);
                        }
                    }
                    return invCuts;
                }
            }
            catch
            {
            }
            return new List<ICut>();
        }
    }
}
