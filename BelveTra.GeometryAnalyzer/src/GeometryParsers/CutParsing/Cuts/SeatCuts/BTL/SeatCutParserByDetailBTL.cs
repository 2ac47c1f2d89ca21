/*
 * Recomputes the orientation and placement of the seat cuts found by an injected general parser,
 * using the cutting detail element's own directions. For each SeatCut returned, the angle and
 * rotation come from the detail's width and normal directions. The two insertion points sit half
 * the cut length on either side of the parser's insertion point along the detail length direction,
 * projected onto the right side plane, and the start and reference-side distances are measured
 * again from them. Results that are not SeatCut are dropped, and any exception yields an empty
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.BTL
{
    public class SeatCutParserByDetailBTL : ICutParser
    {
        /// <summary>
        /// Starndard parser for sheated cutes
        /// </summary>
        ICutParser _generalSeatCutParser;

        /// <summary>
        /// Creates a new instance of <see cref="SeatCutParserByDetailBTL"/>
        /// </summary>
        public SeatCutParserByDetailBTL(ICutParser generalSeatCutParser)
        {
            _generalSeatCutParser = generalSeatCutParser;
        }


        /// <summary>
        /// Calculates the seat cuts
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, BelveTra.GeometryAnalyzer.Models.CutInfo cut)
        {
            try
            {
                var seatCutList = _generalSeatCutParser.Calculate(beamM, cut);
                if (!seatCutList.IsNullOrEmptyIList())
                {
                    var lst = new List<ICut>();

                    var seatCutList1 = seatCutList.FindAll(sc => sc is SeatCut).Select(s=>(SeatCut)s);

                    foreach (var seatCut in seatCutList1)
                    {
                        // The cutting element is read as a FamilyInstance to get its detail
                        // length, width and normal directions.
                        var lengthDir = (cut.CuttingElement as FamilyInstance).GetDetailLenghtDirection();
                        var widthDir = (cut.CuttingElement as FamilyInstance).GetDetailWidthDirection();
                        var normalDir = (cut.CuttingElement as FamilyInstance).GetDetailNormal();

                        seatCut.Angle = widthDir.GetAngleOnPlane(beamM.BP.Left.Normal, normalDir, false, false, true);

                        var rot = normalDir.GetAngleOnPlane(beamM.BP.Right.Normal, seatCut.LeftSidePlane.Normal, false, false, false);
                        seatCut.RotationAngle = rot;


                        var centrePoint = seatCut.InsertionPoint;
                        // With a cut length of 300, the two points land 150 before and 150 after
                        // the centre along the length direction before projection.
                        seatCut.InsertionPoint = (centrePoint + (lengthDir.Negate() * (seatCut.CutLenght/2))).GetOnPlane(seatCut.RightSidePlane);
                        // Built from the original centre point, so the opposite point
                        // lands at the far end.
                        seatCut.InsertionPointOp = (centrePoint + (lengthDir * (seatCut.CutLenght/2))).GetOnPlane(seatCut.RightSidePlane);

                        seatCut.DistanceFromStart1 = seatCut.InsertionPoint.DistanceTo(beamM.BP.StartPlaneForDistance);
                        seatCut.DistanceFromStartOp = seatCut.InsertionPointOp.DistanceTo(beamM.BP.StartPlaneForDistance);

                        seatCut.DistanceFromReferenceSide = seatCut.InsertionPoint.DistanceTo(seatCut.RightSidePlane);


                        lst.Add(seatCut);
                    }

                    return lst;
                }
            }
            catch { }

            return new List<ICut>();
        }



    }
}
