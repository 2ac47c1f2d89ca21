/*
 * Wraps another mortise parser and redoes the placement values of its results. Calculate passes
 * the beam and cut to the inner parser, then resets the insertion point, distance from start,
 * distance from reference side and angle of each MortiseCut it returns. A cut with a cutting
 * element gets its values from the element's connector point. A cut without one gets them from the
 * start of its own length curve.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;

using BelveTra.Utilities;

using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
    public class MortiseCutParserBTL : ICutParser
    {
        /// <summary>
        /// Inner parser whose results are changed in place here and returned, so any other holder
        /// of those objects sees the new values.
        /// </summary>
        private ICutParser _generalMortiseCutParser;
        public MortiseCutParserBTL(ICutParser generalMortiseCutParser)
        {
            _generalMortiseCutParser = generalMortiseCutParser;
        }

        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // A null or empty result from the inner parser, like any exception, ends in the
                // empty list at the bottom.
                List<ICut> generalMortises = _generalMortiseCutParser.Calculate(beamM, cut);
                if (!CollectionUtils.IsNullOrEmptyIList(generalMortises))
                {
                    List<ICut> cuts = new List<ICut>();
                    foreach (ICut generalMortise in generalMortises)
                    {
                        MortiseCut genMortCut = generalMortise as MortiseCut;
                        if (genMortCut != null)
                        {
                            if (cut.CuttingElement != null)
                            {
                                XYZ mortiseInitPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(cut.CuttingElement as FamilyInstance);
                                if (mortiseInitPoint != null)
                                {
                                    XYZ mortiseLengthDir = CutsByDetailsHelperUtils.GetDetailLenghtDirection(cut.CuttingElement as FamilyInstance);
                                    // Insertion point is half the cut length back from the
                                    // connector point, against the length direction: CutLenght 0.3
                                    // puts it 0.15 back. A mortise whose connector point is null
                                    // is left out of the result.
                                    genMortCut.InsertionPoint = mortiseInitPoint + mortiseLengthDir.Negate() *  genMortCut.CutLenght / 2;
                                    genMortCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(genMortCut.InsertionPoint, beamM.BP.StartPlaneForDistance);
                                    // Distance straight from the insertion point to the cut's
                                    // right side plane.
                                    genMortCut.DistanceFromReferenceSide = genMortCut.InsertionPoint.DistanceTo(genMortCut.RightSidePlane);
                                    // Angle on the face plane from the detail's length direction
                                    // to the beam's location line, passed through
                                    // RecalculateAngle.
                                    genMortCut.Angle = mortiseLengthDir.AngleOnPlaneTo(beamM.LoctionLineDirection(), genMortCut.CutPositionPlane.Normal).RecalculateAngle();
                                    cuts.Add(genMortCut);
                                }
                            }
                            else
                            {
                                // Without a cutting element, the insertion point is the first end
                                // of the cut's length curve.
                                genMortCut.InsertionPoint = CurveUtils.GetEndPoint(genMortCut.LengthCurve, 0);
                                genMortCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(genMortCut.InsertionPoint, beamM.BP.StartPlaneForDistance);
                                // Here the distance is taken to the point's projection on the
                                // right side plane, which gives the same perpendicular distance by
                                // a point-to-point measure.
                                genMortCut.DistanceFromReferenceSide = genMortCut.InsertionPoint.DistanceTo(genMortCut.RightSidePlane.PointProjectionOnPlane(genMortCut.InsertionPoint));
                                genMortCut.Angle = genMortCut.LengthCurve.GetVectorOfCurve().AngleOnPlaneTo(beamM.LoctionLineDirection(), genMortCut.CutPositionPlane.Normal).RecalculateAngle();
                                cuts.Add(genMortCut);
                            }
                        }
                        else
                        {
                            // Results that are not MortiseCut pass through unchanged.
                            cuts.Add(generalMortise);
                        }
                    }

                    return cuts;
                }
            }
            catch
            { }

            // Reached when the inner parser gave nothing or when an exception was swallowed.
            return new List<ICut>();
        }
    }
}
