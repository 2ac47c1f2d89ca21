/*
 * Produces the splitting curves that cut a Revit part into sheets: vertical lines at sheet-width
 * steps or at beams flagged with the split parameter, plus horizontal lines at flagged horizontal
 * beams. SplitVertically finds the part's extreme points along the placement direction and adds
 * lines in a fixed order: optional start line, custom first and last sheet lines, opening-side
 * splits, width or parameter splits, optional end line, stepped ridge lines and smart wall splits.
 * Every vertical line goes into the inherited _verticalDivisionCurves list, which is returned.
 * PartSplitter.NewNRoundSplitingAlgorithm chooses between point-based lines and the split lines
 * generator in both parameter paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.ElementUtils;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
   /// <summary>
   /// Overrides the stud-attached base strategy: vertical lines are placed by distance from the
   /// part extremes rather than by stud positions, and horizontal lines can come from beams
   /// carrying the split parameter.
   /// </summary>
   public class PartDividingFreeLinesVertically : PartDividingAttachToStuds
   {
      /// <summary>
      /// Adds no state of its own; every argument is handed to the base, whose fields
      /// (sheathingLayout, frameVerticals, _splitByFrames, _splitLinesGenerator) the overrides
      /// below read.
      /// </summary>
      public PartDividingFreeLinesVertically(SplitLinesGenerator splitLinesGenerator, FramingHost frameHost, List<SplitByFrame> splitByFrames, PartOrSheathingConfiguration sheathingConfig, PartJoinInfo partJoinInfo, List<SplittingCurve> openingProfileSplitCurves, PartSplitter.SplitPriorityMode splitPriority) :
         base(splitLinesGenerator, frameHost, splitByFrames, sheathingConfig, partJoinInfo, openingProfileSplitCurves, splitPriority)
      {

      }

      /// <summary>
      /// Builds all vertical splitting curves for one part; bp supplies the two bounding planes
      /// that each line is stretched between.
      /// </summary>
      protected override List<SplittingCurve> SplitVertically(Part part, TwoBoundingPlanes bp)
      {
         // The placement direction lives on the shared layout object, so the original value is
         // saved and put back after GetDirection.
         HorizontalSheathingDirection oldPlacement = sheathingLayout.HorizontalSheatingPlacementDirection;
         // True for indices 1, 3, 5 and so on, that is every second part counting from zero; it is
         // passed to GenerateSplitLines as isSecondRow, where the first sheet then uses the
         // overlap plus left offset instead of the full width.
         bool isEvenPart = bp.IndexOfThisElementInOriginal % 2 == 1;
         // When the first row does not use complete sheets, FromStart and FromEnd are swapped only
         // around the GetDirection call, so the direction is computed from the reversed placement;
         // Both is left unchanged.
         if (!sheathingLayout.CompleateSheetsinFirstRow)
         {
            if (sheathingLayout.HorizontalSheatingPlacementDirection == HorizontalSheathingDirection.FromStart)
            {
               sheathingLayout.HorizontalSheatingPlacementDirection = HorizontalSheathingDirection.FromEnd;
            }
            else
            if(sheathingLayout.HorizontalSheatingPlacementDirection == HorizontalSheathingDirection.FromEnd)
            {
               sheathingLayout.HorizontalSheatingPlacementDirection = HorizontalSheathingDirection.FromStart;
            }
         }
         
         GetDirection(out bool oppositDirectionVertically, out XYZ direction);

         // Restoring here keeps the swap from leaking into GenerateSplitLines, which reads the
         // placement again to choose between one-sided and two-sided stepping.
         if (!sheathingLayout.CompleateSheetsinFirstRow)
         {
            sheathingLayout.HorizontalSheatingPlacementDirection = oldPlacement;
         }

         // minPoint and maxPoint are the part's extremes along direction; all later positions are
         // measured between them.
         ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part, direction, FrameV.Normal, FrameV.BottomToTop, out XYZ minPoint, out XYZ maxPoint);
         XYZ currendDivisionPossitionFromStart = minPoint;
         XYZ currendDivisionPossitionFromEnd = maxPoint;
         Curve intersectionLineFromStart = bp.GetLineBetweenBounds(currendDivisionPossitionFromStart);
         Curve intersectionLineFromEnd = bp.GetLineBetweenBounds(currendDivisionPossitionFromEnd);

         // The untouched start is kept apart from the position below, which a custom first sheet
         // offset may move inward; smart wall splits start from it.
         XYZ verticalSplitStart = currendDivisionPossitionFromStart;

         // The special start line sits at the untouched start, before any custom first sheet
         // offset moves it.
         if (sheathingLayout.SpecialStartEndSplitLines)
         {
            AddVerticalDivisionLine(new SplittingCurve(bp.GetLineBetweenBounds(currendDivisionPossitionFromStart), null, false, false));
         }

         // These checks only gate the delta lookups below; when false, both ends stay at the part
         // extremes.
         bool preDefinedStart = HasPreDefinedSplitPositionByStudNumberOrOffsetStart(bp);
         bool preDefinedEnd = HasPreDefinedSplitPositionByStudNumberOrOffsetEnd();


         if (preDefinedStart)
         {
            // A returned value of -1 means no custom offset. firstSheetIsCustomSize is a shared
            // field and is updated only when a predefined start exists. frameVerticals is read
            // here before AddSplitsByBeamParameter clears and refills it.
            double offset = GetFirstSheetDelta(direction, currendDivisionPossitionFromStart,frameVerticals);
            firstSheetIsCustomSize = DoubleUtilities.IsDoublesEqual(offset, -1) == false;
            if (firstSheetIsCustomSize)
            {
               // For example, an offset of 400 moves the start 400 along direction, adds a line
               // there, and width stepping then begins from that line instead of from the part
               // edge.
               currendDivisionPossitionFromStart = currendDivisionPossitionFromStart + direction* offset;
               intersectionLineFromStart = bp.GetLineBetweenBounds(currendDivisionPossitionFromStart);
               AddVerticalDivisionLine(new SplittingCurve(intersectionLineFromStart, null, false, false));
            }
         }

         if (preDefinedEnd)
         {
            double offset = GetLastSheetDelta(direction, currendDivisionPossitionFromEnd);
            if (DoubleUtilities.IsDoublesEqual(offset, -1) == false)
            {
               // The end moves the other way, against direction, so the last sheet keeps the
               // custom width measured from the part's far edge.
               currendDivisionPossitionFromEnd = currendDivisionPossitionFromEnd + direction.Negate()*offset;
               intersectionLineFromEnd = bp.GetLineBetweenBounds(currendDivisionPossitionFromEnd);
               AddVerticalDivisionLine(new SplittingCurve(intersectionLineFromEnd, null, false,false));
            }
         }

         // GenerateSplitLines later collects the curves tagged SplitOnOpeningSide from the shared
         // list, so these splits must be added first for the sheet steps to snap to them.
         if (SplitVerticallyNearOpeningTypeExtensions.IsSplitRequired(sheathingLayout.SplitVerticalyNearOpeningType))
         {
            AddSplitsOnOpeningSide(bp, currendDivisionPossitionFromStart, currendDivisionPossitionFromEnd, direction);
         };

         // Only one of the two sources is used: width stepping between the possibly offset ends,
         // or lines at beams whose split parameter is set.
         if (!sheathingLayout.VerticalSplitByElementSplitParameter)
         {
            GenerateSplitLines(isEvenPart, currendDivisionPossitionFromStart, direction, currendDivisionPossitionFromEnd, intersectionLineFromStart, intersectionLineFromEnd, part);
         }
         else
         {
            AddSplitsByBeamParameter(bp, currendDivisionPossitionFromStart,currendDivisionPossitionFromEnd, direction);
         }

         // Uses the end position after any custom last sheet offset.
         if (sheathingLayout.SpecialStartEndSplitLinesEnd)
         {
            AddVerticalDivisionLine(new SplittingCurve(bp.GetLineBetweenBounds(currendDivisionPossitionFromEnd), null, false, false));
         }

         // Top profile edges parallel to the bottom-to-top vector are the vertical risers of a
         // stepped top; a line across the bounds is added at the first end point of each.
         if (sheathingLayout.SplitBySteepedTopRidge)
         {
            var  profile = PartAnalyzer.GetPartProfileCurveModel(part, FrameV);
            var topParalelToFloor = profile.TopCurves.Where(x => CurveUtils.AreParallel(x, FrameV.BottomToTop, 0.01)).ToList();
            topParalelToFloor.ForEach(x => 
               AddVerticalDivisionLine(new SplittingCurve(bp.GetLineBetweenBounds(CurveUtils.GetEndPoint(x, 0)), "SteepedTopRidge", false, false)));
         }

         // Same as the top case, applied to the vertical risers of the bottom profile.
         if (sheathingLayout.SplitBySteepedBottomRidge)
         {
            var profile = PartAnalyzer.GetPartProfileCurveModel(part, FrameV);
            var bottomParalelToFloor = profile.BottomCurves.Where(x => CurveUtils.AreParallel(x, FrameV.BottomToTop, 0.01)).ToList();
            bottomParalelToFloor.ForEach(x =>
               AddVerticalDivisionLine(new SplittingCurve(bp.GetLineBetweenBounds(CurveUtils.GetEndPoint(x, 0)), "SteepedBottomRidge", false, false)));
         }

         // Opening-side splitting is requested from smart walls only when it is required and no
         // SplitOnOpeningSide curve has been added yet, so those lines are not produced twice.
         bool splitOnOpeningSide = SplitVerticallyNearOpeningTypeExtensions.IsSplitRequired(sheathingLayout.SplitVerticalyNearOpeningType) && !_verticalDivisionCurves.Any(x => x.Tag == "SplitOnOpeningSide");
         // intersectionLineFromStart here is still the line at the custom first offset;
         // GenerateSplitLines steps only its own copy, not this variable.
         var smartWallSplitCurves = _smartWallsIntegration.SplitBySmartWallsSettings(part, verticalSplitStart, intersectionLineFromStart, splitOnOpeningSide, additionalOpeningOffset);
         smartWallSplitCurves.ForEach(AddVerticalDivisionLine);

         // Returns the shared list itself, holding every line added above together with anything
         // already in it before this call.
         return _verticalDivisionCurves;
      }

      /// <summary>
      /// Uses the split-parameter path only when the layout asks for it; otherwise the base class
      /// produces the horizontal lines.
      /// </summary>
      protected override List<SplittingCurve> GenerateHorizontalSplitLines(Part part, TwoBoundingPlanes bpWidth, out List<SplittingCurve> shortHorizontalSplits, bool addHorizontalOpeningSplitLines = true)
      {
         if (sheathingLayout.HorizontalSplitByElementSplitParameter)
         {
            var splits = GenerateHorizontalSplitLinesBySplitParameter(part, bpWidth, FrameV, sheathingLayout.SpecialStartEndSplitLines, sheathingLayout.SpecialStartEndSplitLinesEnd, out shortHorizontalSplits);
            if (addHorizontalOpeningSplitLines)
            {
               // Opening lines are appended after the parameter lines; the caller can turn this
               // off with the flag.
               splits.AddRange(GenerateHorizontalOpeningSplitLines());
            }
            return splits;
         }
         else
         {
            return base.GenerateHorizontalSplitLines(part, bpWidth, out shortHorizontalSplits, addHorizontalOpeningSplitLines);
         }
      }

      /// <summary>
      /// Returns full-length horizontal lines and, through shortHorizontalSplits, the generator's
      /// lines that do not reach the outer profile.
      /// </summary>
      private List<SplittingCurve> GenerateHorizontalSplitLinesBySplitParameter(Part part, TwoBoundingPlanes bp, FrameVectorBase frameVectors, bool addFirstSplitLine, bool addLastSplitLine, out List<SplittingCurve> shortHorizontalSplits)
      {
         // Set before the try so the out parameter has a value even when an exception cuts the
         // work short.
         shortHorizontalSplits = new List<SplittingCurve>();
         List<SplittingCurve> horizontalDivisionCurves = new List<SplittingCurve>();
         try
         {
            List<LineBeamAndSegmentUID> frameHorizontals = new List<LineBeamAndSegmentUID>();
            foreach (SplitByFrame splitByFrame in _splitByFrames)
            {
               List<LineBeamAndSegmentUID>  horizLines = splitByFrame.Frame.GetHorizontalLinesAndBeams(_document, true, true, false, true);
               frameHorizontals.AddRange(horizLines);
            }
            // Keeps only the lines whose beam has the SplitPart parameter set to true; lines with
            // no beam are dropped.
            var allFrameHorizLines = frameHorizontals.FindAll(x => (x.SegmentBeam != null) && x.SegmentBeam.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.SplitPart));

            XYZ leftToRight = GetLeftToRightDirection();
            // Keeps only the beams that run left to right, in either sense, which removes sloped
            // or vertical members.
            allFrameHorizLines = allFrameHorizLines.Where(x => x.SegmentLine.Direction.IsVectorsEqualAnySide(leftToRight)).ToList();

            // On the older path, when the layout asks for it, SplitChecker drops beams that
            // neither cross nor lie on the part bounds.
            if (!PartSplitter.NewNRoundSplitingAlgorithm)
            {
               if (sheathingLayout.SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds)
               {
                  allFrameHorizLines = new SplitChecker().FirstRoundSplitFilterBeamsWithSplitParameter(allFrameHorizLines, bp, _splitPriority);
               }
            };
            
            XYZ upVector = frameVectors.BottomToTop;
            XYZ minPoint;
            XYZ maxPoint;

            // Extremes of the part along the up vector; the bottom one gives the base line that
            // every parameter line is a copy of.
            ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(part, upVector, frameVectors.Normal, upVector, out minPoint, out maxPoint);

            Line firstBoundingForVertSheets = bp.GetLineBetweenBounds(minPoint);

            if (addFirstSplitLine)
            {
               horizontalDivisionCurves.Add(new SplittingCurve(firstBoundingForVertSheets, "HoriznotalSplit", false,false));
            }

            if (!PartSplitter.NewNRoundSplitingAlgorithm)
            {
               // Start points are sorted bottom to top, so lines are added in rising order.
               List<XYZ> points = allFrameHorizLines.Select(x => x.SegmentLine.GetEndPoint(0)).ToList();
               points.Sort(new XYZ_ByDirectionComparer(FrameV.BottomToTop));

               foreach (XYZ point in points)
               {
                  // Only points strictly above the bottom extreme and below the top extreme
                  // produce a line, which keeps duplicates of the edge lines out.
                  if (minPoint.GetVector(point).IsVectorPointingToSide(frameVectors.BottomToTop) && maxPoint.GetVector(point).IsVectorPointingToSide(frameVectors.BottomToTop.Negate()))
                  {
                     // For example, a beam start 900 above minPoint along the up vector gives a
                     // copy of the base line moved 900 up.
                     double moveDistance = PointUtils.GetDistance(minPoint, point, frameVectors.BottomToTop);
                     Transform tf = Transform.CreateTranslation(upVector * moveDistance);
                     Curve newHorizontalDivCurve = firstBoundingForVertSheets.CreateTransformed(tf);

                     // The beam's own line is attached as the curve the split follows, matched by
                     // its start point.
                     LineBeamAndSegmentUID lb = allFrameHorizLines.FirstOrDefault(x => x.SegmentLine.GetEndPoint(0).IsTwoPointsEqual(point));
                     Curve splitOnCurve = null;
                     if (lb != null)
                     {
                        splitOnCurve = lb.SegmentLine;
                     }
                     horizontalDivisionCurves.Add(new SplittingCurve(newHorizontalDivCurve, splitOnCurve, "HoriznotalSplit", false));
                  }
               }
            }
            else
            {
               // On the newer path the generator builds the lines; each is tagged, and those not
               // reaching the outer profile are moved to the short list and removed from the main
               // one.
               var newSplits = _splitLinesGenerator.GenerateLengthenIfIntersectsOuterProfile(allFrameHorizLines);
               newSplits.ForEach(x => x.Tag = "HoriznotalSplit");

               shortHorizontalSplits = newSplits.FindAll(x => x.IntersectsOuterProfile == false);
               newSplits.RemoveAll(x => x.IntersectsOuterProfile == false);
               horizontalDivisionCurves.AddRange(newSplits);
            }
            // The top line at the upper extreme is added only when the caller requests the last
            // split line.
            if (addLastSplitLine)
            {
               horizontalDivisionCurves.Add(new SplittingCurve(bp.GetLineBetweenBounds(maxPoint), "HoriznotalSplit",false, false));
            }
         }
         catch
         {
         }
         // If any step throws, the exception is swallowed and the curves collected up to that
         // point are returned.
         return horizontalDivisionCurves;
      }

      /// <summary>
      /// Adds width-based vertical lines between the two end positions; the position and line
      /// parameters are local copies, so stepping here does not move the caller's values.
      /// </summary>
      private void GenerateSplitLines(bool isSecondRow, XYZ currendDivisionPossitionFromStart, XYZ direction, XYZ currendDivisionPossitionFromEnd, Curve intersectionLineFromStart, Curve intersectionLineFromEnd, Part part)
      {
         int sheathingIndex = 0;
         double nextDivisionOffset = sheetDimensions.Width;

         List<SplittingCurve> verticalSplitsOnOpening = new List<SplittingCurve>();
         if (sheathingLayout.SplitOnOpeningSideIsRequired())
         {
            // Opening splits are sorted along direction so that the snapping helper checks them in
            // positional order.
            verticalSplitsOnOpening = _verticalDivisionCurves.FindAll(x => x.Tag == "SplitOnOpeningSide").OrderBy(x=>x.SplitCurve, new CurveByDirectionComparer(direction)).ToList();
         }


         // A nonzero HorizontalDivisionOffset replaces the first sheet width; for second-row parts
         // it is added to the overlap when PerpendicularToStudJoist is set.
         double specialWidthOnLeft = sheathingLayout.HorizontalDivisionOffset;
         double extraWidthOnRight = sheathingLayout.PerpendicularToStudJoist ? sheathingLayout.SecondRowOverlapDistance : 0;

         // One-sided placement steps only from the start; Both steps from both ends toward the
         // middle.
         if (sheathingLayout.HorizontalSheatingPlacementDirection != HorizontalSheathingDirection.Both)
         {
            // Width lines are produced only when the smart walls integration enables division by
            // framing part dimensions; otherwise this method adds nothing.
            if (_smartWallsIntegration.IsGenerateDivisionsByFramingPartDimensionsEnabled())
            {
               // A zero sheet width skips the loop, so it cannot step by zero forever; it ends
               // through a break.
               while (DoubleUtilities.IsDoublesEqual(sheetDimensions.Width, 0) == false)
               {
                  if (isSecondRow && sheathingIndex == 0)
                  {
                     nextDivisionOffset = extraWidthOnRight + specialWidthOnLeft;
                  }
                  else
                  {
                     nextDivisionOffset = sheetDimensions.Width;
                     if (sheathingIndex == 0 && !DoubleUtilities.IsZero(specialWidthOnLeft))
                     {
                        nextDivisionOffset = specialWidthOnLeft;
                     }
                  }
                  // A zero offset, such as a second row with no overlap and no left offset, adds
                  // no line but still advances the index.
                  if (!(DoubleUtilities.IsDoublesEqual(nextDivisionOffset, 0)))
                  {
                     XYZ currentDivPosFromStart = currendDivisionPossitionFromStart + direction * nextDivisionOffset;

                     // If an opening split lies between the current and the candidate position,
                     // the step stops there and nextDivisionOffset is shortened to match.
                     currentDivPosFromStart = ChangePointsIsExternalSplitsExistsInCurrentRange(verticalSplitsOnOpening, currendDivisionPossitionFromStart, currentDivPosFromStart, direction, ref nextDivisionOffset);

                     double checkSet = PointUtils.GetDistanceWithSign(currentDivPosFromStart, currendDivisionPossitionFromEnd, direction);
                     // Lines stop when the candidate reaches the end or lies within the short
                     // curve tolerance of it. For example, with the end 3000 ahead and width 1200,
                     // lines go at 1200 and 2400; the 3600 candidate gives -600 and ends the loop.
                     bool checkIfLineNotEnds = checkSet > 0 && !(checkSet <= _document.Application.ShortCurveTolerance);
                     if (checkIfLineNotEnds)
                     {
                        // The translation uses the possibly snapped offset, so the new line lands
                        // on the returned position.
                        Transform tf = Transform.CreateTranslation(direction * nextDivisionOffset);
                        intersectionLineFromStart = intersectionLineFromStart.CreateTransformed(tf);
                        AddVerticalDivisionLine(new SplittingCurve(intersectionLineFromStart, null, false, false));
                        currendDivisionPossitionFromStart = currentDivPosFromStart;
                     }
                     else
                     {
                        break;
                     }
                  }
                  sheathingIndex++;
               }
            }
         }
         else
         {
            if (_smartWallsIntegration.IsGenerateDivisionsByFramingPartDimensionsEnabled())
            {
               while (DoubleUtilities.IsDoublesEqual(sheetDimensions.Width, 0) == false)
               {
                  // canBeZero skips the second row's first step when its offset is zero, as the
                  // one-sided branch does.
                  bool canBeZero = false;
                  if (isSecondRow && sheathingIndex == 0)
                  {
                     nextDivisionOffset = extraWidthOnRight + specialWidthOnLeft;
                     canBeZero = DoubleUtilities.IsDoublesEqual(nextDivisionOffset, 0);
                  }
                  else
                  {
                     nextDivisionOffset = sheetDimensions.Width;
                     if (sheathingIndex == 0 && !DoubleUtilities.IsZero(specialWidthOnLeft))
                     {
                        nextDivisionOffset = specialWidthOnLeft;
                     }
                  }
                  if (canBeZero == false)
                  {
                     XYZ currentDivPosFromStart = currendDivisionPossitionFromStart + direction * nextDivisionOffset;

                     currentDivPosFromStart = ChangePointsIsExternalSplitsExistsInCurrentRange(verticalSplitsOnOpening, currendDivisionPossitionFromStart, currentDivPosFromStart, direction, ref nextDivisionOffset);

                     double checkSet = PointUtils.GetDistanceWithSign(currentDivPosFromStart, currendDivisionPossitionFromEnd, direction);
                     // For a positive width, the two tests together amount to checkSet > 0, with
                     // no short curve tolerance.
                     bool checkIfLineNotEnds = checkSet > sheetDimensions.Width;
                     if (checkIfLineNotEnds is false)
                     {
                        if (checkSet > 0)
                           checkIfLineNotEnds = true;
                     }
                     if (checkIfLineNotEnds)
                     {
                        Transform tf = Transform.CreateTranslation(direction * nextDivisionOffset);
                        intersectionLineFromStart = intersectionLineFromStart.CreateTransformed(tf);
                        AddVerticalDivisionLine(new SplittingCurve(intersectionLineFromStart, null, false, false));
                        currendDivisionPossitionFromStart = currentDivPosFromStart;
                     }
                     // The offset is recomputed because the snapping above may have shortened it
                     // through the ref parameter.
                     if (isSecondRow && sheathingIndex == 0)
                     {
                        nextDivisionOffset = extraWidthOnRight + specialWidthOnLeft;
                     }
                     else
                     {
                        nextDivisionOffset = sheetDimensions.Width;
                        if (sheathingIndex == 0 && !DoubleUtilities.IsZero(specialWidthOnLeft))
                        {
                           nextDivisionOffset = specialWidthOnLeft;
                        }
                     }
                     // Steps inward from the end by the same offset, snapping against the reversed
                     // direction.
                     XYZ currentxDivPosFromEnd = currendDivisionPossitionFromEnd + direction.Negate() * nextDivisionOffset;

                     currentxDivPosFromEnd = ChangePointsIsExternalSplitsExistsInCurrentRange(verticalSplitsOnOpening, currendDivisionPossitionFromEnd, currentxDivPosFromEnd, direction.Negate(), ref nextDivisionOffset);

                     // Measured against the start position just updated, so the two sides cannot
                     // cross. For example, with 3000 between the ends and width 1200, lines go at
                     // 1200 and 1800; the next round gives -600 on both sides.
                     double checkEnd = PointUtils.GetDistanceWithSign(currentxDivPosFromEnd, currendDivisionPossitionFromStart, direction.Negate());
                     bool checkIfLineNotEnds2 = checkEnd > sheetDimensions.Width;
                     if (checkIfLineNotEnds2 is false)
                     {
                        if (checkEnd > 0)
                           checkIfLineNotEnds2 = true;
                     }
                     if (checkIfLineNotEnds2)
                     {
                        Transform tf = Transform.CreateTranslation(direction.Negate() * nextDivisionOffset);
                        intersectionLineFromEnd = intersectionLineFromEnd.CreateTransformed(tf);
                        AddVerticalDivisionLine(new SplittingCurve(intersectionLineFromEnd, null, false, false));
                        currendDivisionPossitionFromEnd = currentxDivPosFromEnd;
                     }
                     // The loop continues only while both sides added a line; a side that fails to
                     // add ends the stepping for both.
                     if (!(checkIfLineNotEnds && checkIfLineNotEnds2))
                     {
                        break;
                     }
                  }
                  sheathingIndex++;
               }
            }
         }
      }

      /// <summary>
      /// Returns the start point of the first opening split in list order that lies ahead of the
      /// current position and before the candidate along direction, and sets splitDistance to its
      /// distance; with none, the candidate and distance come back unchanged.
      /// </summary>
      private XYZ ChangePointsIsExternalSplitsExistsInCurrentRange(List<SplittingCurve> externalSplits, XYZ currendDivisionPossitionFromStart,XYZ nextDivisionPossitionFromStart, XYZ direction, ref double splitDistance)
      {
         if (externalSplits.Any())
         {
            var OnRangeSplit = externalSplits.FirstOrDefault(x => currendDivisionPossitionFromStart.GetVector(x.SplitCurve.GetEndPoint(0)).IsVectorPointingToSide(direction)
            && x.SplitCurve.GetEndPoint(0).GetVector(nextDivisionPossitionFromStart).IsVectorPointingToSide(direction));
            if (OnRangeSplit != null)
            {
               var newSplitPoint = OnRangeSplit.SplitCurve.GetEndPoint(0);
               splitDistance = PointUtils.GetDistance(currendDivisionPossitionFromStart, newSplitPoint, direction);
               return newSplitPoint;
            }
         }
         return nextDivisionPossitionFromStart;
      }


      /// <summary>
      /// Adds vertical lines at framing beams whose split parameter is set. The frameVerticals
      /// field is cleared and refilled, so afterwards it holds the verticals fetched here. If any
      /// step throws, the exception is swallowed and lines added before it stay in the shared list.
      /// </summary>
      private void AddSplitsByBeamParameter(TwoBoundingPlanes bp, XYZ divideStartPoint, XYZ divideEndPoint, XYZ direction)
      {
         try
         {
            frameVerticals.Clear();
            foreach (SplitByFrame sbf in _splitByFrames)
            {
               // Fetches all verticals, including adjusted couples, copied and external elements
               // and built-in-place opening members, then lets the layout adjust these settings.
               FetchVerticalLinesAndBeamsSettings settings = FetchVerticalLinesAndBeamsSettings.GetAllVerticalSettings(takeAdjutedCouples: true);
               settings.CopiedAndExternalElementsInFrame = true;
               settings.OpeningSettings.DontTakeBuildInPlace = false;
               settings = PartSplittingStrategyBase.GetFetchBeamsFromFrameSettings(settings, sheathingLayout);

               // Near openings, the innermost element, the elements beyond it and T-rotated
               // elements are all included.
               SheathigNearOpeningsSettings sheathingSettings = new SheathigNearOpeningsSettings();
               sheathingSettings.BottomToTopDirection = FrameV.BottomToTop;
               sheathingSettings.IncludeElementMostInsideToOpening = true;
               sheathingSettings.IncludeElementsAfterMostInsideToOpening = true;
               sheathingSettings.IncludeTRotatedElement = true;

               this.frameVerticals.AddRange(sbf.Frame.GetVerticalLinesAndBeams(_document, sheathingSettings, settings,true));
            };

            // Only entries with a beam whose SplitPart parameter is true can produce a line.
            var verticalFrameBeams = frameVerticals.FindAll(x => (x.SegmentBeam != null) && x.SegmentBeam.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.SplitPart));

            if (!PartSplitter.NewNRoundSplitingAlgorithm)
            {
               foreach (LineBeamAndSegmentUID unit in verticalFrameBeams)
               {
                  if (unit.SegmentLine != null)
                  {
                     XYZ linePoint = unit.SegmentLine.GetEndPoint(0);

                     // The beam's start point must lie strictly between the two division ends
                     // along direction, so beams on or beyond the sheet edges add no line.
                     if (divideStartPoint.GetVector(linePoint).IsVectorPointingToSide(direction) && divideEndPoint.GetVector(linePoint).IsVectorPointingToSide(direction.Negate()))
                     {
                        Line newVertDivCurve = bp.GetLineBetweenBounds(linePoint);
                        if (newVertDivCurve != null)
                        {
                           Curve beamOrWallLocationCurveRevit = null;
                           // With this option set, the beam's location curve is attached to the
                           // line as the curve it splits on.
                           if (sheathingLayout.SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds)
                           {
                              beamOrWallLocationCurveRevit = unit.SegmentBeam.GetLocationCurveCurve();
                           }

                           AddVerticalDivisionLine(new SplittingCurve(newVertDivCurve, beamOrWallLocationCurveRevit, null, false));
                        }
                     }
                  }
               }
            }
            else
            {
               // On the newer path the generator builds and lengthens lines from the flagged
               // beams, and Generate with the bounds turns them into the curves that are added.
               var newSplits = _splitLinesGenerator.GenerateLengthenIfIntersectsOuterProfile(verticalFrameBeams);
               var splitsByBounds = _splitLinesGenerator.Generate(bp, newSplits);
               splitsByBounds.ForEach(AddVerticalDivisionLine);
            }

         }
         catch
         {
         }
      }
   }
}
