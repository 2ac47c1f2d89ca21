/*
 * Trims or extends horizontal framing beams where their ends meet vertical members of one wall
 * frame. The public pass gets the vertical and horizontal lines with their beams, then tests every
 * horizontal against every vertical through the private overload. That overload keeps only certain
 * stud-type pairings and tests whether the horizontal line's endpoints lie on the vertical line.
 * It skips the join when another horizontal of the same type shares that endpoint, and otherwise
 * hands the beam pair to BeamCreator. An exception ends the whole pass without being reported, and
 * beams already adjusted stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameIntersections
{
    public class FrameIntersector
    {
        private readonly TotalFrame _totalWallFrame;
        private readonly Document _doc;

        public FrameIntersector(TotalFrame totalWallFrame, Document doc)
        {
            _totalWallFrame = totalWallFrame;
            _doc = doc;
        }

        /// <summary>
        /// Pairs are handled in horizontal-major order, so one horizontal beam can be adjusted
        /// against several verticals, once for each stud it meets.
        /// </summary>
        public void RecalculateStartEndData( bool headerOrSillExtended)
        {
            try
            {
                var verticalElements = TotalFrameUtils.GetVerticalLinesAndBeams(_totalWallFrame,_doc);
                var horizontalElements = _totalWallFrame.GetHorizontalLinesAndBeams(_doc, false);
                foreach (var horizontalElement in horizontalElements)
                {
                    foreach (var verticalElement in verticalElements)
                    {
                        RecalculateStartEndData( verticalElement,horizontalElement, horizontalElements);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static  void RecalculateStartEndData(
            LineBeamAndSegmentUID ver,  LineBeamAndSegmentUID hor, List<LineBeamAndSegmentUID> horizontal)
        {

            // The join is only handled when at least one of these three stud-type rules accepts
            // the pairing; any other pairing is left alone.
            if (StudTypeUtilities.IsStudTypeValidForRotateElementsLikeKings(ver.TypeOfStud) ||
                StudTypeUtilities.IsStudTypeValidForTopBottomPlateAndOpeningRecalculation(hor.TypeOfStud, ver.TypeOfStud)||
                StudTypeUtilities.IsStudTypeValidForRidgeAndTopBottomPlateRecalculation(hor.TypeOfStud, ver.TypeOfStud))
            {
                var start = hor.SegmentLine.GetEndPoint(0);
                var end = hor.SegmentLine.GetEndPoint(1);
                // The horizontal's ends are tested against the vertical's line. A horizontal
                // ending on the stud's line gets a true flag for that end.
                bool isValidStart = ver.SegmentLine.IsPointOnCurve(start);
                bool isValidEnd = ver.SegmentLine.IsPointOnCurve(end);

                bool hasTouchedThePlate = false;
                // For ridge or top/bottom plate pairings, a joint shared with another plate of the
                // same type is treated as plate-to-plate, and the stud adjusts neither end.
                if (StudTypeUtilities.IsStudTypeValidForRidgeAndTopBottomPlateRecalculation(hor.TypeOfStud, ver.TypeOfStud) 
                    || StudTypeUtilities.IsTopBottomPlate(hor.TypeOfStud))
                {
                    // The beam itself is excluded by element Id, so a plate never counts as
                    // touching itself.
                    var validFor = horizontal.Where(plate => plate.TypeOfStud == hor.TypeOfStud && plate.SegmentBeam.Id!= hor.SegmentBeam.Id);
                    bool plateTouch = false;
                    if (isValidStart)
                    {
                        // Only the end that touches the stud is checked here. When neither end
                        // touches, the else branch still checks the end point.
                        plateTouch = validFor.Any(plate =>  ( plate.SegmentLine.IsPointOnCurve(start)));
                    }
                    else
                    {
                        plateTouch = validFor.Any(plate => (plate.SegmentLine.IsPointOnCurve(end)));
                    }

                    hasTouchedThePlate = plateTouch;
                }



                if (StudTypeUtilities.IsStudTypeValidForTopBottomPlateAndOpeningRecalculation(hor.TypeOfStud, ver.TypeOfStud))
                {

                    // This retry uses a copy of the stud line lengthened by 10 at each end, and it
                    // runs only for plate/opening pairings. The plate check above has already used
                    // the flags from before the retry.
                    if (!isValidStart && !isValidEnd)
                    {
                        // patch: if no point is touching the boundary directly like in the next drawing ascii console drawing:
                        //                    
                        //   .....kings stud
                        //   ------
                        var extendedLine = ver.SegmentLine.LengthenLine(10, 10);
                        isValidStart =
                            extendedLine.IsPointOnCurve(
                                start);
                        isValidEnd =
                            extendedLine.IsPointOnCurve(
                                end);
                    }
                }
                
                

                // move start element endpoint, move end element startpoint

                if (!hasTouchedThePlate)
                {
                    // Start and end are judged separately, so one stud can adjust both ends.
                    if (isValidStart)
                    {
                        BeamCreator.SetStartData(hor.SegmentBeam, ver.SegmentBeam, true);
                    }

                    if (isValidEnd)
                    {
                        BeamCreator.SetEndData(hor.SegmentBeam, ver.SegmentBeam, true);
                    }
                }
            }
        }
    }
}
