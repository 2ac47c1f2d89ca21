/*
 * Turns openings into HostInsert spans along a wall axis and uses those spans to place, move or
 * drop the points where the wall is split. Openings of three information types are projected onto
 * a projection line to become oriented location lines. Each carries a category, a split distance
 * and a proper-width flag taken from SplitByElementsSettings. Overlapping spans are cut into
 * disjoint pieces, and each shared part becomes one merged insert whose side flags are cleared.
 * Split points come either from the edges of each insert, offset by its split distance and limited
 * by neighbours and wall ends, or from candidate points that are kept, shifted out of an insert's
 * zone, or dropped, then filtered by a gap window. Most helpers order points with a direction
 * comparer, so location lines are expected to run along that direction.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.Revit.Extentions.ExplodeWall;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.Geometry;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.SplitExtentions.Utilities
{
    /// <summary>
    /// Only static methods and no fields, so each call depends only on its arguments and on the
    /// geometry helpers it calls.
    /// </summary>
    public class HostObjectInsertUtils
    {
        /// <summary>
        /// Builds one HostInsert for a family-instance opening. The category picks which split
        /// distance and minimum width are read from config, and the outline is projected onto
        /// projectionLine for the span. The result is original on both sides and uses the Arround
        /// splitting type. Any exception, including one from the cast to FamilyInstanceInformation,
        /// makes it return null instead of throwing.
        /// </summary>
        public static HostInsert GetAsHostInsert(OpeningInformation opening, SplitByElementsSettings config, Curve projectionLine)
        {
            try
            {
                InsertCategory category;
                double splitDistance;
                double maxGap;
                // The category id is compared with BuiltInCategory values as integers; anything
                // that is neither a door nor a window falls to the Generic branch.
                int openingCategoryId = ((FamilyInstanceInformation)opening).Category.Id.IntegerValue;

                switch (openingCategoryId)
                {
                    case (int)BuiltInCategory.OST_Doors:
                    {
                        category = InsertCategory.Door;
                        // With config null the null-conditional chain yields 0, so the insert gets
                        // no clearance around it.
                        splitDistance = config?.DoorSplitDistance ?? 0;
                        // maxGap receives the configured minimum splitting width for the category
                        // and is compared with the projected span length below; with config null
                        // it is 0.
                        maxGap = config?.MinSplittingDoorWidth ?? 0;
                        break;
                    }

                    case (int)BuiltInCategory.OST_Windows:
                    {
                        category = InsertCategory.Window;
                        splitDistance = config?.WindowSplitDistance ?? 0;
                        maxGap = config?.MinSplittingWindowWidth ?? 0;
                        break;
                    }

                    default:
                    {
                        category = InsertCategory.Generic;
                        splitDistance = config?.GenericSplitDistance ?? 0;
                        maxGap = config?.MinSplittingGenericWidth ?? 0;
                        break;
                    }
                }

                // The span is where the outline falls on the axis, oriented like projectionLine so
                // later direction comparisons agree.
                Curve locationLine = GetLocationLineBasedOnOutline(opening.OpeningOutline, projectionLine);

                // Example: a span 0.9 long with a minimum door width of 1.0 gives isProperWidth
                // false. GetSplitPointsAroundHostInsert then returns no points for it, and
                // GetPointsModifiedByHostInserts drops any candidate that falls in its zone.
                bool isProperWidth = DoubleUtilities.IsMoreOrEqual(locationLine.Length, maxGap);

                // Both side flags are true because the span covers the whole opening; only pieces
                // built in GetHostInsertSplittedByIntersection clear them.
                return new HostInsert(((FamilyInstanceInformation)opening).Guid,
                                      locationLine,
                                      category,
                                      splitDistance,
                                      true,
                                      true,
                                      isProperWidth,
                                      InsertSplittingType.Arround);
            }
            catch (Exception)
            {
            }

            // Reached only when an exception was caught above.
            return null;
        }

        /// <summary>
        /// Converts family-instance openings in input order and skips any for which GetAsHostInsert
        /// returns null, so the output can be shorter than the input.
        /// </summary>
        public static List<HostInsert> GetHostInserts(List<OpeningInformation> openings, SplitByElementsSettings config, Curve projectionLine)
        {
            var retList = new List<HostInsert>();
            foreach (OpeningInformation opening in openings)
            {
                // A failure on one opening only skips that opening; the loop continues with the
                // next.
                try
                {
                    HostInsert hostInsert = GetAsHostInsert(opening, config, projectionLine);
                    if (hostInsert != null)
                    {
                        retList.Add(hostInsert);
                    }
                }
                catch (Exception)
                {
                }
            }
            return retList;
        }

        /// <summary>
        /// System openings always become Generic inserts using the generic split distance and
        /// minimum width, and they keep the opening's Guid. Unlike the family-instance overload,
        /// config is dereferenced directly and no exception is caught, so a null config or a
        /// failing projection propagates to the caller.
        /// </summary>
        public static List<HostInsert> GetHostInserts(List<SystemOpeningInformation> openings, SplitByElementsSettings config, Curve projectionLine)
        {
            var retList = new List<HostInsert>();
            foreach (SystemOpeningInformation opening in openings)
            {
                double splitDistance = config.GenericSplitDistance;
                Curve locationLine = GetLocationLineBasedOnOutline(opening.OpeningOutline, projectionLine);
                // Same width rule as for family instances: the projected span must be at least
                // MinSplittingGenericWidth to be proper.
                bool isProperWidth = DoubleUtilities.IsMoreOrEqual(locationLine.Length, config.MinSplittingGenericWidth);
                retList.Add(new HostInsert(opening.Guid,
                                           locationLine,
                                           InsertCategory.Generic,
                                           splitDistance,
                                           true,
                                           true,
                                           isProperWidth,
                                           InsertSplittingType.Arround));
            }
            return retList;
        }

        // Список очертаний профилей стен
        public static List<HostInsert> GetHostInserts(List<ProfileOpeningInformation> openings, SplitByElementsSettings config, Curve projectionLine)
        {
            // Profile openings become System inserts using the system split distance and minimum
            // width. As in the system-opening overload, config must not be null and exceptions
            // propagate.
            var retList = new List<HostInsert>();
            foreach (ProfileOpeningInformation opening in openings)
            {
                double splitDistance = config.SystemSplitDistance;
                Curve locationLine = GetLocationLineBasedOnOutline(opening.OpeningOutline, projectionLine);
                bool isProperWidth = DoubleUtilities.IsMoreOrEqual(locationLine.Length, config.MinSplittingSystemWidth);
                // The id is string.Empty, the same value given to every piece built in
                // GetHostInsertSplittedByIntersection.
                retList.Add(new HostInsert(string.Empty,
                                           locationLine,
                                           InsertCategory.System,
                                           splitDistance,
                                           true,
                                           true,
                                           isProperWidth,
                                           InsertSplittingType.Arround));
            }
            return retList;
        }

        // находим лини вдоль ипот базированную по оси стены
        public static Curve GetLocationLineBasedOnOutline(Outline outline, Curve projectionLine)
        {
            // Projects the outline's minimum and maximum corners perpendicularly onto an unbounded
            // copy of projectionLine and joins the two feet into a bound line. Unbinding lets
            // corners that lie past the ends of projectionLine still project onto its extension.
            Curve locationLine = null;
            // Cloning first means MakeUnbound does not alter the caller's projectionLine.
            var line = projectionLine.Clone();
            line.MakeUnbound();
            XYZ pointStart = ProjectionUtils.GetPointProjectedPerpendicular(line, outline.MinimumPoint);
            XYZ pointEnd = ProjectionUtils.GetPointProjectedPerpendicular(line, outline.MaximumPoint);
            locationLine = LineUtils.NewLineBound(pointStart, pointEnd);

            // The two corners can project in either order. For example, on a line running toward
            // negative X the minimum corner lands further along, so the line is reversed whenever
            // its direction differs from projectionLine's.
            if (!VectorUtils.IsVectorsEqual(VectorUtils.GetVectorOfCurve(locationLine), VectorUtils.GetVectorOfCurve(projectionLine)))
            {
                locationLine = (Line)locationLine.CreateReversed();
            }
            return locationLine;
        }

        /// <summary>
        /// Cuts overlapping inserts into non-overlapping pieces. Inserts are sorted along the first
        /// insert's direction and fed one at a time into GetHostInsertSplittedByIntersection, which
        /// splits everything collected so far by the new insert. Lists of zero or one insert are
        /// returned without any splitting.
        /// </summary>
        public static List<HostInsert> GetHostInsertSplitedByIntersections(List<HostInsert> inserts)
        {
            var retList = new List<HostInsert>();
            if (inserts.Count == 0)
            {
                return retList;
            }
            else if (inserts.Count == 1)
            {
                retList.Add(inserts[0]);
                return retList;
            }
            else
            {
                // The first insert's direction orders every line, so all inserts are expected to
                // lie along one axis.
                var comparer = new CurveByDirectionComparer(VectorUtils.GetVectorOfCurve(inserts[0].LocationLine), false);

                List<HostInsert> insertsSorted = inserts.OrderBy((i) => i.LocationLine, comparer).ToList();

                for (int i = 0; i < insertsSorted.Count; i++)
                {
                    // Each round starts from the previous round's output, so an insert added later
                    // can cut pieces produced by earlier rounds.
                    retList = GetHostInsertSplittedByIntersection(retList, insertsSorted[i]);
                }

                return retList;
            }
        }

        // резделяем массив используя другие вставки
        private static List<HostInsert> GetHostInsertSplittedByIntersection(List<HostInsert> insertToSplit, HostInsert splittingInsert)
        {
            // Splits each insert in insertToSplit against splittingInsert and returns the pieces.
            // After each overlap only the splitter's right remainder is kept as
            // currentSplittingInsert, so later items are compared only with the part not yet used.
            // Once nothing of the splitter is left, the remaining items are copied unchanged, and
            // any leftover remainder is appended at the end.
            var retList = new List<HostInsert>();

            HostInsert currentSplittingInsert = splittingInsert;

            for (int i = 0; i < insertToSplit.Count; i++)
            {
                if (currentSplittingInsert != null)
                {
                    // проверка пересечния по линии
                    LineIntersectionResult lineIntersectionResult = GetLineIntersection(currentSplittingInsert.LocationLine, insertToSplit[i].LocationLine);
                    // No overlap, including lines that only touch end to start, leaves the
                    // existing insert as it was.
                    if (lineIntersectionResult.IntersectionLine == null)
                    {
                        retList.Add(insertToSplit[i]);
                    }
                    else
                    {
                        // The splitter's left remainder keeps its left-side flag but gets false on
                        // the right, because its right edge is now a cut against the shared piece.
                        if (lineIntersectionResult.Line1LeftReminder != null)
                        {
                            retList.Add(new HostInsert(string.Empty,
                                                       lineIntersectionResult.Line1LeftReminder,
                                                       currentSplittingInsert.Category,
                                                       currentSplittingInsert.SplitDistance,
                                                       currentSplittingInsert.IsLeftSideOriginal,
                                                       false,
                                                       currentSplittingInsert.IsProperWidth,
                                                       currentSplittingInsert.SplittingType));
                        }

                        // Same rule for the existing insert's left remainder: its own left flag is
                        // kept and the right one is cleared.
                        if (lineIntersectionResult.Line2LeftReminder != null)
                        {
                            retList.Add(new HostInsert(string.Empty,
                                                       lineIntersectionResult.Line2LeftReminder,
                                                       insertToSplit[i].Category,
                                                       insertToSplit[i].SplitDistance,
                                                       insertToSplit[i].IsLeftSideOriginal,
                                                       false,
                                                       insertToSplit[i].IsProperWidth,
                                                       insertToSplit[i].SplittingType));
                        }

                        InsertCategory category;
                        double splitDistance;
                        bool isProperWidth;
                        InsertSplittingType splittingType;

                        // The shared piece merges both inserts. With the same category it keeps
                        // that category and the splitter's distance, is proper only if both are,
                        // and keeps the splitting type only if both share it. Example: two doors,
                        // one Arround and one Throught, give a Door piece with DoNotSplit; a door
                        // overlapping a window gives Mixed.
                        if (currentSplittingInsert.Category == insertToSplit[i].Category)
                        {
                            category = currentSplittingInsert.Category;
                            splitDistance = currentSplittingInsert.SplitDistance;
                            isProperWidth = currentSplittingInsert.IsProperWidth && insertToSplit[i].IsProperWidth;
                            if (currentSplittingInsert.SplittingType == insertToSplit[i].SplittingType)
                            {
                                splittingType = currentSplittingInsert.SplittingType;
                            }
                            else
                            {
                                splittingType = InsertSplittingType.DoNotSplit;
                            }
                        }
                        else
                        {
                            // Different categories give a Mixed piece with zero distance that is
                            // never proper and never split.
                            category = InsertCategory.Mixed;
                            splitDistance = 0;
                            isProperWidth = false;
                            splittingType = InsertSplittingType.DoNotSplit;
                        }

                        // Both side flags are false, so GetModifiedPointByHostInsert and
                        // GetSplitPointsAroundHostInsert produce no point from the shared piece
                        // itself.
                        retList.Add(new HostInsert(string.Empty,
                                                   lineIntersectionResult.IntersectionLine,
                                                   category,
                                                   splitDistance,
                                                   false,
                                                   false,
                                                   isProperWidth,
                                                   splittingType));

                        // The splitter's right remainder takes its place for the remaining items.
                        // It keeps the right-side flag and loses the left one. Without a right
                        // remainder the splitter is used up.
                        if (lineIntersectionResult.Line1RightReminder != null)
                        {
                            currentSplittingInsert = new HostInsert(string.Empty,
                                                                     lineIntersectionResult.Line1RightReminder,
                                                                     currentSplittingInsert.Category,
                                                                     currentSplittingInsert.SplitDistance,
                                                                     false,
                                                                     currentSplittingInsert.IsRightSideOriginal,
                                                                     currentSplittingInsert.IsProperWidth,
                                                                     currentSplittingInsert.SplittingType);
                        }
                        else
                        {
                            currentSplittingInsert = null;
                        }

                        // The existing insert's right remainder keeps its right-side flag and
                        // loses the left one.
                        if (lineIntersectionResult.Line2RightReminder != null)
                        {
                            retList.Add(new HostInsert(string.Empty,
                                                       lineIntersectionResult.Line2RightReminder,
                                                       insertToSplit[i].Category,
                                                       insertToSplit[i].SplitDistance,
                                                       false,
                                                       insertToSplit[i].IsRightSideOriginal,
                                                       insertToSplit[i].IsProperWidth,
                                                       insertToSplit[i].SplittingType));
                        }
                    }
                }
                else
                {
                    retList.Add(insertToSplit[i]);
                }
            }

            // Whatever part of the splitter never overlapped an existing insert is added last.
            if (currentSplittingInsert != null)
            {
                retList.Add(currentSplittingInsert);
            }

            return retList;
        }

        /// <summary>
        /// Compares two lines along line1's direction. Lines that touch end to start or lie wholly
        /// on one side give no IntersectionLine and come back whole as the two left remainders.
        /// Otherwise the overlap runs from PointUtils.GetXYZMax of the starts to
        /// PointUtils.GetXYZMin of the ends. Each line's parts before and after the overlap become
        /// its left and right remainders, and a remainder stays null when that part is empty.
        /// </summary>
        private static LineIntersectionResult GetLineIntersection(Curve line1, Curve line2)
        {
            var result = new LineIntersectionResult();
            var comparer = new XYZ_ByDirectionComparer(VectorUtils.GetVectorOfCurve(line1));
            XYZ line1Start = CurveUtils.GetEndPoint(line1, 0);
            XYZ line1End = CurveUtils.GetEndPoint(line1, 1);
            XYZ line2Start = CurveUtils.GetEndPoint(line2, 0);
            XYZ line2End = CurveUtils.GetEndPoint(line2, 1);

            // Touching counts as no overlap, so meeting ends never produce a zero-length
            // intersection line.
            if (PointUtils.IsTwoPointsEqual(line1End, line2Start) ||
                PointUtils.IsTwoPointsEqual(line2End, line1Start) ||
                comparer.Compare(line1Start, line2End) > 0 ||
                comparer.Compare(line1End, line2Start) < 0)
            {
                result.Line1LeftReminder = line1;
                result.Line2LeftReminder = line2;
            }
            else
            {
                XYZ maxStartPoint = PointUtils.GetXYZMax(line1Start, line2Start);
                XYZ minEndPoint = PointUtils.GetXYZMin(line1End, line2End);

                // Example on an axis where GetXYZMax and GetXYZMin pick the later start and the
                // earlier end: line1 from 2 to 6 and line2 from 0 to 4 overlap from 2 to 4. Line1
                // has no left remainder and a right remainder from 4 to 6; line2 has a left
                // remainder from 0 to 2 and no right remainder.
                result.IntersectionLine = LineUtils.NewLineBound(maxStartPoint, minEndPoint);

                if (comparer.Compare(line1Start, maxStartPoint) < 0)
                {
                    result.Line1LeftReminder = LineUtils.NewLineBound(line1Start, maxStartPoint);
                }

                if (comparer.Compare(line1End, minEndPoint) > 0)
                {
                    result.Line1RightReminder = LineUtils.NewLineBound(minEndPoint, line1End);
                }
                if (comparer.Compare(line2Start, maxStartPoint) < 0)
                {
                    result.Line2LeftReminder = LineUtils.NewLineBound(line2Start, maxStartPoint);
                }
                if (comparer.Compare(line2End, minEndPoint) > 0)
                {
                    result.Line2RightReminder = LineUtils.NewLineBound(minEndPoint, line2End);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds which insert's zone contains splittingPoint, scanning from lastInsertIdx. A zone
        /// is the span widened by the split distance on each side. It is clipped at the previous
        /// insert's end and the next insert's start, or at startPoint and endPoint for the first
        /// and last insert. The point must lie strictly inside. On a match lastInsertIdx is set to
        /// that index; when nothing matches, null is returned and the index is left unchanged.
        /// </summary>
        public static HostInsert GetIntersectingHostInsert(List<HostInsert> inserts,
                                                           ref int lastInsertIdx,
                                                           XYZ splittingPoint,
                                                           XYZ_ByDirectionComparer comparer,
                                                           XYZ direction,
                                                           XYZ startPoint,
                                                           XYZ endPoint)
        {
            HostInsert retHostInsert = null;
            for (int i = lastInsertIdx; i < inserts.Count; i++)
            {
                // Sorting the end points with the comparer makes First and Last the low and high
                // ends along direction, whatever way the line runs.
                List<XYZ> insertPoints = CurveUtils.GetEndPoints(new List<Curve>() { inserts[i].LocationLine }, true);
                insertPoints.Sort(comparer);
                XYZ insertStart = insertPoints.First();
                XYZ insertEnd = insertPoints.Last();
                XYZ leftPoint = insertStart + direction.Negate() * (inserts[i].SplitDistance);
                XYZ rightPoint = insertEnd + direction * (inserts[i].SplitDistance);

                // Example: insert 5–7 with split distance 1, previous insert ending at 4.5 and
                // next starting at 10. The left bound 4 is clipped to 4.5 and the right bound
                // stays 8, so a point at 7.5 matches but points at 4.5 or 8 do not.
                if (i > 0)
                {
                    List<XYZ> prevInsertPoints = CurveUtils.GetEndPoints(new List<Curve>() { inserts[i - 1].LocationLine }, true);
                    prevInsertPoints.Sort(comparer);
                    XYZ prevInsertEnd = prevInsertPoints.Last();
                    if (comparer.IsGreater(prevInsertEnd, leftPoint))
                    {
                        leftPoint = prevInsertEnd;
                    }
                }
                else
                {
                    if (comparer.IsGreater(startPoint, leftPoint))
                    {
                        leftPoint = startPoint;
                    }
                }
                if (i < (inserts.Count - 1))
                {
                    List<XYZ> nextInsertPoints = CurveUtils.GetEndPoints(new List<Curve>() { inserts[i + 1].LocationLine }, true);
                    nextInsertPoints.Sort(comparer);
                    XYZ nextInsertStart = nextInsertPoints.First();
                    if (comparer.IsGreater(rightPoint, nextInsertStart))
                    {
                        rightPoint = nextInsertStart;
                    }
                }
                else
                {
                    if (comparer.IsGreater(rightPoint, endPoint))
                    {
                        rightPoint = endPoint;
                    }
                }

                var currentIntersectingSpace = LineUtils.NewLineBound(leftPoint, rightPoint);
                if (CurveUtils.IsPointOnMiddleOfCurveNotOnEnds(currentIntersectingSpace, splittingPoint))
                {
                    // Storing the index lets the next call start at this insert, so points fed in
                    // sorted order do not rescan earlier inserts.
                    lastInsertIdx = i;
                    retHostInsert = inserts[i];
                    break;
                }
            }

            return retHostInsert;
        }

        // сдвигаем точнку относительно позици вставши и её направления
        public static XYZ GetModifiedPointByHostInsert(XYZ point, HostInsert insert, XYZ direction)
        {
            // Moves a point out of an insert on the side it is on. A point past the span's
            // midpoint goes to the high end plus the split distance; any other point goes to the
            // low end minus it. Each side is used only when its flag is set, otherwise null is
            // returned. Example: span 5–7, distance 1, point 6.5 goes to 8; point 6, exactly at
            // the middle, goes to 4.
            XYZ retPoint = null;
            var comparer = new XYZ_ByDirectionComparer(direction);

            XYZ insertMiddlePoint = CurveUtils.GetMiddlePointOfCurve(insert.LocationLine);
            List<XYZ> extremumPoints = CurveUtils.GetEndPoints(new List<Curve>() { insert.LocationLine }, true);
            extremumPoints.Sort(comparer);

            XYZ insertStart = extremumPoints.First();
            XYZ insertEnd = extremumPoints.Last();

            if (insert.IsRightSideOriginal && comparer.IsGreater(point, insertMiddlePoint))
            {
                retPoint = insertEnd + direction * (insert.SplitDistance);
            }
            else if (insert.IsLeftSideOriginal && !comparer.IsGreater(point, insertMiddlePoint))
            {
                retPoint = insertStart + direction.Negate() * (insert.SplitDistance);
            }

            return retPoint;
        }

        private static bool DoesPointIntersectWithHostInsert(XYZ point, HostInsert insert, XYZ direction, XYZ_ByDirectionComparer comparer)
        {
            // Same zone test as GetIntersectingHostInsert but without clipping to neighbours or
            // wall ends: true when the point lies strictly inside the span widened by the split
            // distance on both sides.
            bool ret = false;

            List<XYZ> insertPoints = CurveUtils.GetEndPoints(new List<Curve>() { insert.LocationLine }, true);
            insertPoints.Sort(comparer);
            XYZ insertStart = insertPoints.First();
            XYZ insertEnd = insertPoints.Last();

            XYZ leftPoint = insertStart + direction.Negate() * (insert.SplitDistance);
            XYZ rightPoint = insertEnd + direction * (insert.SplitDistance);

            var currentIntersectingSpace = LineUtils.NewLineBound(leftPoint, rightPoint);

            if (CurveUtils.IsPointOnMiddleOfCurveNotOnEnds(currentIntersectingSpace, point))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// True when newPoint lies strictly inside the unclipped zone of any insert other than the
        /// one at insertIdx. Every insert before and after it is checked, not only the adjacent
        /// ones.
        /// </summary>
        public static bool DoesPointIntersectWithNeighbourHostInsert(XYZ newPoint, int insertIdx, List<HostInsert> insert, XYZ direction, XYZ_ByDirectionComparer comparer)
        {
            bool ret = false;

            for (int i = insertIdx - 1; i >= 0; i--)
            {
                if (DoesPointIntersectWithHostInsert(newPoint, insert[i], direction, comparer))
                {
                    return true;
                }
            }
            for (int i = insertIdx + 1; i < insert.Count; i++)
            {
                if (DoesPointIntersectWithHostInsert(newPoint, insert[i], direction, comparer))
                {
                    return true;
                }
            }

            // Reached only when no other insert's zone holds the point.
            return ret;
        }

        // модифициурем точки на линии базирования
        private static List<XYZ> GetPointsModifiedByHostInserts(List<XYZ> points,
                                                                List<HostInsert> inserts,
                                                                Line locationLine,
                                                                IntersectingSplitAction splitAction,
                                                                List<InsertCategory> splittingCategories,
                                                                double minLength,
                                                                double gap)
        {
            // Adjusts candidate split points so none lands inside an opening's zone. A point
            // outside every zone, or inside a proper-width Throught insert, is kept. It is moved
            // to the insert's edge when splitAction is MoveAndCreate and the insert is a
            // proper-width Arround of a listed category, provided the moved point passes the
            // checks below. Every other point is dropped. The survivors are then filtered by
            // GetPointsWhichGapDontIntersectAnyInsert.
            var retList = new List<XYZ>();

            if (inserts.Count == 0)
            {
                // Without inserts the points come back as a copy, unsorted and not gap-filtered.
                return new List<XYZ>(points);
            }

            XYZ direction = locationLine.Direction;

            // inserts is rebound to a sorted copy, so the caller's list keeps its order; the
            // neighbour clipping in GetIntersectingHostInsert needs this order.
            inserts = inserts.OrderBy((i) => i.LocationLine, new CurveByDirectionComparer(direction, false)).ToList();

            var comparer = new XYZ_ByDirectionComparer(direction);
            // points, by contrast, is sorted in place, so the caller's list is reordered.
            points.Sort(comparer);

            XYZ locationLineStart = CurveUtils.GetEndPoint(locationLine, 0);
            XYZ locationLineEnd = CurveUtils.GetEndPoint(locationLine, 1);

            // currentIntersIdx is carried across all points so each zone search resumes at the
            // last match. prevAddedPoint starts at the line start, so even the first moved point
            // must lie after it.
            int currentIntersIdx = 0;
            XYZ prevAddedPoint = locationLineStart;
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                HostInsert intersectingInsert = GetIntersectingHostInsert(inserts,
                                                                          ref currentIntersIdx,
                                                                          points[i],
                                                                          comparer,
                                                                          direction,
                                                                          locationLineStart,
                                                                          locationLineEnd);

                // No zone, or a proper-width Throught insert, means the point stays where it is.
                if (intersectingInsert == null || (intersectingInsert.SplittingType == InsertSplittingType.Throught && intersectingInsert.IsProperWidth))
                {
                    retList.Add(point);
                    prevAddedPoint = point;
                }
                else if (splitAction == IntersectingSplitAction.MoveAndCreate &&
                         intersectingInsert.SplittingType == InsertSplittingType.Arround &&
                         splittingCategories.Contains(intersectingInsert.Category) &&
                         intersectingInsert.IsProperWidth)
                {
                    // A moved point is accepted only if all of these hold: it lies after the last
                    // accepted point, and it is the last candidate or stays at least minLength +
                    // gap before the next original candidate, and it is in no other insert's zone,
                    // and it lies on locationLine within 0.001. Example: moved point 8, minLength
                    // 1, gap 0.4: a next candidate at 9.5 is 1.5 away, so it is kept; at 9.2 it is
                    // dropped.
                    XYZ modifiedPoint = GetModifiedPointByHostInsert(point, intersectingInsert, direction);
                    if (modifiedPoint != null &&
                        comparer.IsGreater(modifiedPoint, prevAddedPoint) &&
                        ( (i < (points.Count - 1) && comparer.IsGreater(points[i+1], modifiedPoint) && DoubleUtilities.IsMoreOrEqual(PointUtils.GetDistance(points[i+1], modifiedPoint, 0), minLength + gap)) || i == (points.Count - 1)) &&
                        !DoesPointIntersectWithNeighbourHostInsert(modifiedPoint, currentIntersIdx, inserts, direction, comparer) &&
                         CurveUtils.IsOnCurve(locationLine, modifiedPoint, 0.001))
                    {
                        retList.Add(modifiedPoint);
                        prevAddedPoint = modifiedPoint;
                    }
                }
            }

            // проверка на расстояние алда указак тошка
            if (retList.Count > 0)
            {
                // The gap filter runs only on a non-empty list and uses the sorted inserts.
                retList = GetPointsWhichGapDontIntersectAnyInsert(retList, gap, inserts, direction);
            }

            return retList;
        }

        // вохвшаем только точки которые проходят по расстояни по обе стороны (геп)
        public static List<XYZ> GetPointsWhichGapDontIntersectAnyInsert(List<XYZ> points, double gap, List<HostInsert> inserts, XYZ direction)
        {
            // Keeps, in input order, only points whose window of width gap, centred on the point
            // along direction, does not overlap any insert. Points and inserts are first projected
            // onto one unbounded line through the origin, so positions along direction compare
            // however far they lie from that line.
            var retPoints = new List<XYZ>();

            var unboundLine = LineUtils.NewLineUnbound(XYZ.Zero, direction);
            List<Line> projectedList = new List<Line>();
            foreach (HostInsert insert in inserts)
            {
                Line projectedInsert = ProjectionUtils.LineProjectationOnLine(insert.LocationLine, unboundLine);

                // Projections are flipped to run along direction, so end 0 is the low end and end
                // 1 the high end in the test below.
                if (!VectorUtils.IsVectorsEqual(projectedInsert.Direction, direction))
                {
                    projectedInsert = (Line)projectedInsert.CreateReversed();
                }

                projectedList.Add(projectedInsert);
            }

            var comparer = new XYZ_ByDirectionComparer(direction);

            for (int i = 0; i < points.Count; i++)
            {
                XYZ point = points[i];
                XYZ projectedPoint = ProjectionUtils.GetPointProjectedPerpendicular(unboundLine, point);
                // Example: gap 0.4 and a point at 4.8 give a window from 4.6 to 5.0.
                XYZ leftPoint = projectedPoint + direction.Negate() * (gap / 2);
                XYZ rightPoint = projectedPoint + direction * (gap / 2);
                bool isGapIntersectsInserts = false;

                for (int j = 0; j < inserts.Count; j++)
                {
                    // projectedList was filled in the same order as inserts, so index j refers to
                    // the same insert in both.
                    Line projectedInsert = projectedList[j];
                    HostInsert insert = inserts[j];
                    // проверка геп  между сплитом точками и интрехтающим интервалом но исключение айтем вауз категории профиле....
                    XYZ insStart = LineUtils.GetEndPoint(projectedInsert, 0);
                    // The test below treats the window as overlapping when its right end is not
                    // before the insert's start and the insert's end is not before its left end.
                    // Exact touching rejects the point only for System inserts. Example: a window
                    // 4.6–5.0 against a door starting at 5.0 keeps the point; against a System
                    // insert starting there it drops the point.
                    XYZ insEnd = LineUtils.GetEndPoint(projectedInsert, 1);

                    // диапазон сплитов должен быть больше низ кончек (втавка)
                    if (comparer.Compare(rightPoint, insStart) >= 0 && (comparer.Compare(rightPoint, insStart) != 0 || insert.Category == InsertCategory.System) && 
                        comparer.Compare(insEnd, leftPoint) >= 0 && (comparer.Compare(insEnd, leftPoint) != 0 || insert.Category == InsertCategory.System))                        
                    {
                        isGapIntersectsInserts = true;
                        break;
                    }
                }

                if (!isGapIntersectsInserts)
                {
                    retPoints.Add(point);
                }
            }

            return retPoints;
        }

        /// <summary>
        /// Returns the split points just outside one insert: at most one on the left and one on the
        /// right, with the left one first. Nothing is returned when the insert is not proper width
        /// or its splitting type is not Arround. A side gets a point only when that side is
        /// original. With no neighbour on that side the wall line end decides; otherwise the
        /// neighbouring insert decides.
        /// </summary>
        public static List<XYZ> GetSplitPointsAroundHostInsert(HostInsert hostInsert,
                                                               HostInsert prevHostInsert,
                                                               HostInsert nextHostInsert,
                                                               Curve wallLocationLine)
        {
            var retList = new List<XYZ>();

            if (!hostInsert.IsProperWidth)
            {
                return retList;
            }
            else if (hostInsert.SplittingType == InsertSplittingType.Arround)
            {
                if (prevHostInsert == null)
                {
                    if (hostInsert.IsLeftSideOriginal)
                    {
                        // An insert start that does not project onto the wall line gives no left
                        // point.
                        if (!DoesExceedWallLineBoundaries(wallLocationLine, hostInsert, 0))
                        {
                            XYZ point = GetSplitPointByWallLocationEndPoint(hostInsert, wallLocationLine, 0);
                            if (point != null)
                            {
                                retList.Add(point);
                            }
                        }
                    }
                }
                else
                {
                    if (hostInsert.IsLeftSideOriginal)
                    {
                        // With a neighbour present, the free distance between the two inserts
                        // decides whether a point fits.
                        XYZ point = GetSplitPointByAdjacentHostInsert(hostInsert, prevHostInsert);
                        if (point != null)
                        {
                            retList.Add(point);
                        }
                    }
                }

                if (nextHostInsert == null)
                {
                    if (hostInsert.IsRightSideOriginal)
                    {
                        // Mirror of the left side, using end 1 of both the insert and the wall
                        // line.
                        if (!DoesExceedWallLineBoundaries(wallLocationLine, hostInsert, 1))
                        {
                            XYZ point = GetSplitPointByWallLocationEndPoint(hostInsert, wallLocationLine, 1);
                            if (point != null)
                            {
                                retList.Add(point);
                            }
                        }
                    }
                }
                else
                {
                    if (hostInsert.IsRightSideOriginal)
                    {
                        XYZ point = GetSplitPointByAdjacentHostInsert(hostInsert, nextHostInsert);
                        if (point != null)
                        {
                            retList.Add(point);
                        }
                    }
                }
            }

            return retList;
        }

        /// <summary>
        /// Makes the same decisions as GetSplitPointsAroundHostInsert and also returns a parallel
        /// list naming each point's side, Left or Right. Both lists always have the same length and
        /// order.
        /// </summary>
        public static (List<XYZ>, List<FrameSide>) GetSplitPointsAroundHostInsertWithSideNames(HostInsert hostInsert,
                                                                                               HostInsert prevHostInsert,
                                                                                               HostInsert nextHostInsert,
                                                                                               Curve wallLocationLine)
        {
            var retPointsList = new List<XYZ>();
            var retFaremSidesList = new List<FrameSide>();

            if (!hostInsert.IsProperWidth)
            {
                return (retPointsList, retFaremSidesList);
            }
            else if (hostInsert.SplittingType == InsertSplittingType.Arround)
            {
                if (prevHostInsert == null)
                {
                    if (hostInsert.IsLeftSideOriginal)
                    {
                        if (!DoesExceedWallLineBoundaries(wallLocationLine, hostInsert, 0))
                        {
                            XYZ point = GetSplitPointByWallLocationEndPoint(hostInsert, wallLocationLine, 0);
                            if (point != null)
                            {
                                retPointsList.Add(point);
                                retFaremSidesList.Add(FrameSide.Left);
                            }
                        }
                    }
                }
                else
                {
                    if (hostInsert.IsLeftSideOriginal)
                    {
                        XYZ point = GetSplitPointByAdjacentHostInsert(hostInsert, prevHostInsert);
                        if (point != null)
                        {
                            retPointsList.Add(point);
                            retFaremSidesList.Add(FrameSide.Left);
                        }
                    }
                }
                if (nextHostInsert == null)
                {
                    if (hostInsert.IsRightSideOriginal)
                    {
                        if (!DoesExceedWallLineBoundaries(wallLocationLine, hostInsert, 1))
                        {
                            XYZ point = GetSplitPointByWallLocationEndPoint(hostInsert, wallLocationLine, 1);
                            if (point != null)
                            {
                                retPointsList.Add(point);
                                retFaremSidesList.Add(FrameSide.Right);
                            }
                        }
                    }
                }
                else
                {
                    if (hostInsert.IsRightSideOriginal)
                    {
                        XYZ point = GetSplitPointByAdjacentHostInsert(hostInsert, nextHostInsert);
                        if (point != null)
                        {
                            retPointsList.Add(point);
                            retFaremSidesList.Add(FrameSide.Right);
                        }
                    }
                }
            }
            return (retPointsList, retFaremSidesList);
        }

        // проверка апертуры точки выходящи за край кривой элемента вдоль
        private static bool DoesExceedWallLineBoundaries(Curve wallLocationLine, HostInsert insert, int endPointIdx)
        {
            // Treats the insert end at endPointIdx as outside the wall line when its perpendicular
            // projection onto wallLocationLine comes back null.
            XYZ splitPoint = CurveUtils.GetEndPoint(insert.LocationLine, endPointIdx);
            XYZ projectedPoint = ProjectionUtils.GetPointProjectedPerpendicular(wallLocationLine, splitPoint);
            return projectedPoint == null;
        }

        /// <summary>
        /// Places a split point one split distance beyond an insert end, outward toward the wall
        /// end of the same index. This happens only when the distance from insert end to wall end,
        /// measured along the wall direction, is strictly greater than the split distance;
        /// otherwise null is returned. Example: wall end at 0, insert start at 1.5 and distance 1
        /// give a point at 0.5; with the start at 1.0 the result is null.
        /// </summary>
        private static XYZ GetSplitPointByWallLocationEndPoint(HostInsert insert, Curve wallLocationLine, int endPointIdx)
        {
            XYZ retPoint = null;
            // точка вставки кончик
            XYZ insertPoint = CurveUtils.GetEndPoint(insert.LocationLine, endPointIdx);
            // The insert end is paired with the wall end of the same index, which matches up only
            // when both lines run the same way.
            XYZ wallPoint = CurveUtils.GetEndPoint(wallLocationLine, endPointIdx);
            double length = PointUtils.GetDistance(wallPoint, insertPoint, VectorUtils.GetVectorOfCurve(wallLocationLine), 0);
            XYZ directionVector = null;
            // End 0 steps backward along the insert and end 1 steps forward, so the point always
            // moves away from the opening.
            if (endPointIdx == 0)
            {
                directionVector =  VectorUtils.GetVectorOfCurve(insert.LocationLine).Negate();
            }
            else
            {
                directionVector = VectorUtils.GetVectorOfCurve(insert.LocationLine);
            }

            if (length > insert.SplitDistance)
            {
                retPoint = insertPoint + directionVector * (insert.SplitDistance);
            }

            return retPoint;
        }

        /// <summary>
        /// Places a split point beyond the end of insert that faces adjacentInsert, offset by
        /// insert's split distance, when both inserts' clearances fit into the distance between
        /// them.
        /// </summary>
        private static XYZ GetSplitPointByAdjacentHostInsert(HostInsert insert, HostInsert adjacentInsert)
        {
            XYZ retPoint = null;

            int endIdx;
            var dirCompareer = new CurveByDirectionComparer(VectorUtils.GetVectorOfCurve(insert.LocationLine), false);
            // If insert sorts before its neighbour along its own direction, the facing end is end
            // 1; otherwise it is end 0.
            if (dirCompareer.Compare(insert.LocationLine, adjacentInsert.LocationLine) < 0)
            {
                endIdx = 1;
            }
            else
            {
                endIdx = 0;
            }
            XYZ insertPoint = CurveUtils.GetEndPoint(insert.LocationLine, endIdx);
            double length = LineUtils.Distance(insert.LocationLine, adjacentInsert.LocationLine);

            // A point is made when the space left after both clearances is positive, or exactly
            // zero within tolerance and insert is the one on the left. In the zero case both
            // clearances end at the same spot, and only the left insert emits it, so that point
            // appears once. Example: distance 2 with clearances 1 and 1 gives one point from the
            // left insert; distance 1.5 gives none on either side.
            if ((DoubleUtilities.IsDoublesEqual(0, length - insert.SplitDistance - adjacentInsert.SplitDistance) && endIdx == 1) ||
                ((!DoubleUtilities.IsDoublesEqual(0, length - insert.SplitDistance - adjacentInsert.SplitDistance) && (length - insert.SplitDistance - adjacentInsert.SplitDistance) > 0)))
            {
                XYZ directionVector = null;
                if (endIdx == 0)
                {
                    directionVector = VectorUtils.GetVectorOfCurve(insert.LocationLine).Negate();
                }
                else
                {
                    directionVector = VectorUtils.GetVectorOfCurve(insert.LocationLine);
                }
                retPoint = insertPoint + directionVector * (insert.SplitDistance);
            }

            return retPoint;
        }

        // проверка на возможность ставить точку и окружен ли просвет с заданным габом
        public static bool IsGapAroundAnyInsertLocation(XYZ splitPoint, double gap, List<HostInsert> inserts)
        {
            // True when the midpoint of any Door, Window, Generic or Mixed insert lies inside a
            // window of width gap centred on splitPoint along that insert's direction, excluding
            // the window's ends within 0.0001. System inserts are ignored, and a gap of zero or
            // less always gives false. Example: gap 1, split at 5: a midpoint at 5.3 gives true,
            // one at 5.5 gives false.
            bool isGapAround = false;

            if (gap > 0)
            {
                foreach (HostInsert hostInsert in inserts)
                {
                    if (hostInsert.Category == InsertCategory.Door ||
                        hostInsert.Category == InsertCategory.Window ||
                        hostInsert.Category == InsertCategory.Generic ||
                        hostInsert.Category == InsertCategory.Mixed)
                    {
                        XYZ insertPoint = CurveUtils.GetMiddlePointOfCurve(hostInsert.LocationLine);
                        XYZ direction = VectorUtils.GetVectorOfCurve(hostInsert.LocationLine);
                        // The window is symmetric about splitPoint, so which end is called left
                        // does not change the result.
                        XYZ leftPoint = splitPoint + direction * (gap / 2);
                        XYZ rightPoint = splitPoint + direction.Negate() * (gap / 2);

                        var currentIntersectingSpace = LineUtils.NewLineBound(leftPoint, rightPoint);

                        if (CurveUtils.IsOnCurveAndNotEndPoint(currentIntersectingSpace, insertPoint, 0.0001))
                        {
                            return true;
                        }
                    }
                }
            }

            return isGapAround;
        }

        /// <summary>
        /// True when a window of width gap centred on splitPoint overlaps the span of any System
        /// insert, measured along that insert's own direction; touching ends count as overlap.
        /// Other categories are ignored. With a gap of zero the test reduces to whether splitPoint
        /// lies within the span, ends included.
        /// </summary>
        public static bool IsGapAroundAnyProfileOpening(XYZ splitPoint, double gap, List<HostInsert> inserts)
        {
            foreach (HostInsert hostInsert in inserts)
            {
                if (hostInsert.Category == InsertCategory.System)
                {
                    XYZ direction = VectorUtils.GetVectorOfCurve(hostInsert.LocationLine);
                    XYZ start = CurveUtils.GetEndPoint(hostInsert.LocationLine, 0);
                    XYZ end = CurveUtils.GetEndPoint(hostInsert.LocationLine, 1);
                    XYZ leftPoint = splitPoint + direction.Negate() * (gap / 2);
                    XYZ reightPoint = splitPoint + direction * (gap / 2);
                    var comparer = new XYZ_ByDirectionComparer(direction);

                    // диапазон сплитов должен быть больше низ кончек (втавка)
                    if (comparer.Compare(start, reightPoint) <= 0 && comparer.Compare(end, leftPoint) >= 0)
                    {
                        // Example: System span 5–7, gap 0.4, split point 4.8: the window's right
                        // end 5.0 touches the start, so this returns true.
                        return true;
                    }
                }
            }


            return false;
        }
    }
}
