/*
 * Produces bird's-mouth cuts by running the general bird's-mouth parser and then, for each simple
 * bird's-mouth result, setting its two inclinations relative to the beam's right side and marking
 * it as a BirdsMouth cut. Any exception gives an empty list.
 */
using System;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;

using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths
{
    public class BirdMouthCutHundegger : ICutParser
    {
        public bool CorrectPosition = true;

        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                BirdMouthCutGeneral bmc = new BirdMouthCutGeneral();
                List<ICut> result = bmc.Calculate(beamM, cut);

                if (result.IsNullOrEmptyIList())
                    return new List<ICut>();

                List<ICut> birdMouthCuts = new List<ICut>();

                // Results of any other cut type from the general parser are dropped.
                foreach (ICut ig in result)
                {
                    if (ig is BirdMouthSimple ibmc)
                    {
                        // Each inclination is the counterclockwise angle from a face vector to the
                        // beam's right normal, measured about the normal of the cut's right-side
                        // plane.
                        ibmc.Inclination1 = ibmc.StartFaceVectorFromCutPlane.AngleOnPlaneTo(beamM.BP.Right.Normal, ibmc.RightSidePlane.Normal);
                        ibmc.Inclination2 = ibmc.EndFaceVectorFromCutPlane.AngleOnPlaneTo(beamM.BP.Right.Normal, ibmc.RightSidePlane.Normal);
                        ibmc.Type = Enums.CutType.BirdsMouth;

                        birdMouthCuts.Add(ibmc);
                    }
                }

                return birdMouthCuts;
            }
            catch
            {
            }

            return new List<ICut>();
        }
    }
}
