/*
 * Holds the zones that framing members are tested against: opening boxes, king and trimmer boxes
 * kept separately (with a second set for ridges), and additional vertical block boxes. Callers
 * fill them through SetOpeningElementBoxes and SetVerticalBlockBoxes before querying. Each query
 * widens a member's insert line into a strip. It adds lines offset to both sides by half the
 * family symbol's width, or half its height when rotated, and checks them against the stored
 * boxes.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements.Limits;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using Line = Autodesk.Revit.DB.Line;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing;

public class ProtectionZones
{
    /// <summary>
    /// Starts empty and is replaced as a whole by SetOpeningElementBoxes.
    /// </summary>
    public List<OrientedXYZBox> OpeningElementBoxes = new();
    public List<OrientedBoundingBoxFromElements> VerticalBlockBoxes = new();
    /// <summary>
    /// Null until SetOpeningElementBoxes passes a list. The separate-element queries call Any() on
    /// it, which throws ArgumentNullException on null, so a list must be supplied first.
    /// </summary>
    private List<OrientedBoundingBoxFromElements> _kingsAndTrimmersSeparately;
    private List<OrientedBoundingBoxFromElements> _kingsAndTrimmersSeparatelyForRidge;

    internal void SetOpeningElementBoxes(
            List<OrientedXYZBox> openingBoxes,
            List<OrientedBoundingBoxFromElements> kingsAndTrimmersSeparately = null,
            List<OrientedBoundingBoxFromElements> kingsAndTrimmersSeparatelyForRidge = null)
    {
        _kingsAndTrimmersSeparately = kingsAndTrimmersSeparately;
        _kingsAndTrimmersSeparatelyForRidge = kingsAndTrimmersSeparatelyForRidge;
        OpeningElementBoxes = openingBoxes;
    }

    internal void SetVerticalBlockBoxes(TotalFrame frame, Document doc)
    {
        // Collects only frame elements of type StudType.AdditionalVerticalBlock.
        VerticalBlockBoxes = LimiitingFrameBoxesUtils.GetBoxes(frame, doc ,new List<StudType>{StudType.AdditionalVerticalBlock});
    }

    internal bool IntersectsOpeningElements(
            Line insertLine,
            FamilySymbol fs,
            XYZ leftToRightDirection,
            out string intersectingOpeningUid,
            bool isRotatedElement = false)
    {
        // Thin wrapper with the same arguments and result.
        return IntersectsOpeningOrItsFullWidthWihOpeningElements(
                insertLine,
                fs,
                leftToRightDirection,
                out intersectingOpeningUid,
                isRotatedElement);
    }

    internal List<OrientedBoundingBoxFromElements> GetIntersectedSeparateOpeningElements(
            Line insertLine,
            FamilySymbol fs,
            XYZ leftToRightDirection,
            bool isRotatedElement = false)
    {
        var intersectionBoxes = new List<OrientedBoundingBoxFromElements>();
        if (_kingsAndTrimmersSeparately.Any())
        {
            var widthHalf = GetOffset(fs, isRotatedElement);
            var lineLeft = insertLine.MoveLine(leftToRightDirection * widthHalf);
            var lineRight = insertLine.MoveLine(leftToRightDirection.Negate() * widthHalf);
            intersectionBoxes = _kingsAndTrimmersSeparately.FindAll(
                    openingElementBox => openingElementBox.IsIntersecting(insertLine, true, false) ||
                                         openingElementBox.IsIntersecting(lineLeft, true, false) ||
                                         openingElementBox.IsIntersecting(lineRight, true, false));
        }

        return intersectionBoxes;
    }

    internal List<OrientedBoundingBoxFromElements> GetIntersectedSeparateOpeningElementsRidge(
            Line insertLine,
            FamilySymbol fs,
            FrameVectorBase fv,
            bool isRotatedElement,
            bool addZ = true)
    {
        var intersectionBoxes = new List<OrientedBoundingBoxFromElements>();
        if (_kingsAndTrimmersSeparatelyForRidge.Any())
        {
            // Same three-line test as the non-ridge query, but uses the ridge set and passes addZ
            // through to IsIntersecting.
            var widthHalf = GetOffset(fs, isRotatedElement);
            var lineLeft = insertLine.MoveLine(fv.LeftToRight * widthHalf);
            var lineRight = insertLine.MoveLine(fv.LeftToRight.Negate() * widthHalf);
            intersectionBoxes = _kingsAndTrimmersSeparatelyForRidge.FindAll(
                    openingElementBox =>
                            openingElementBox.IsIntersecting(insertLine, addZ, false) ||
                            openingElementBox.IsIntersecting(lineLeft, addZ, false) ||
                            openingElementBox.IsIntersecting(lineRight, addZ, false));

            // lineLeft, the end connector, the reversed lineRight and the start connector close a
            // four-sided outline. Boxes whose merged-box midpoint lies inside it are added even
            // when none of the three lines crosses them.
            var lineLR = LineUtils.NewLineBound(lineLeft.GetEndPoint(1), lineRight.GetEndPoint(1));
            var lineRL = LineUtils.NewLineBound(lineRight.GetEndPoint(0), lineLeft.GetEndPoint(0));
            var box = new PolygonBoxXYZ(new List<Curve> { lineLeft, lineLR, lineRight.CreateReversed(), lineRL }, fv.LeftToRight, fv.BottomToTop);
            var boxingBoxes =
                    _kingsAndTrimmersSeparatelyForRidge.FindAll(x => box.IsPointInside(x.mergedBox.GetMidPoint(), false));
            intersectionBoxes.AddRange(boxingBoxes);
            // Distinct drops boxes found by both the line test and the midpoint test.
            intersectionBoxes = intersectionBoxes.Distinct().ToList();
        }

        return intersectionBoxes;
    }

    internal bool IntersectsOpeningOrItsFullWidthWihOpeningElements(
            Line insertLine,
            FamilySymbol fs,
            XYZ leftToRightDirection,
            out string intersectingOpeningUid,
            bool isRotatedElement = false)
    {
        // Checks run centre line, then left, then right, and return at the first opening hit. The
        // out value holds what the last IsLineIntersectingBoxes call set.
        var widthHalf = GetOffset(fs, isRotatedElement);
        if (OrientedXyzBoxUtils.IsLineIntersectingBoxes(insertLine, OpeningElementBoxes, out intersectingOpeningUid,
                false))
            return true;

        var lineLeft = insertLine.MoveLine(leftToRightDirection * widthHalf);
        if (OrientedXyzBoxUtils.IsLineIntersectingBoxes(lineLeft, OpeningElementBoxes, out intersectingOpeningUid,
                false))
            return true;

        var lineRight = insertLine.MoveLine(leftToRightDirection.Negate() * widthHalf);
        if (OrientedXyzBoxUtils.IsLineIntersectingBoxes(lineRight, OpeningElementBoxes, out intersectingOpeningUid,
                false))
            return true;

        // Relative to the centre line these sit at -1, -0.75, -0.5, -0.25, 0, +0.25, +0.5 and +1
        // times widthHalf. Each is tested against vertical block boxes.
        var lines = new List<Line>
            { insertLine, lineLeft, lineRight,
                lineRight.MoveLine(leftToRightDirection * widthHalf * 0.25),
                lineRight.MoveLine(leftToRightDirection * widthHalf * 0.25 * 2),
                lineRight.MoveLine(leftToRightDirection * widthHalf * 0.25 * 3),
                lineRight.MoveLine(leftToRightDirection * widthHalf * 0.25 * 5),
                lineRight.MoveLine(leftToRightDirection * widthHalf * 0.25 * 6) };
        // A null VerticalBlockBoxes makes result null, and the == true comparison turns that into
        // false.
        var result = VerticalBlockBoxes?.Any(box =>
                lines.Any(l => box.IsIntersecting(l, true, true)));

        return result == true;
    }

    /// <summary>
    /// Returns half of the symbol's GetH value for rotated elements and half of its GetB value
    /// otherwise.
    /// </summary>
    public static double GetOffset(FamilySymbol fs, bool isRotatedElement)
    {
        double widthHalf;
        if (isRotatedElement)
            widthHalf = fs.GetH() / 2;
        else
            widthHalf = fs.GetB() / 2;
        return widthHalf;
    }
}
