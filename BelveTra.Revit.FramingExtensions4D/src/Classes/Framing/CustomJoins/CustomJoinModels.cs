/*
 * Measures the extent of a custom framing join along an axis. It runs a CustomJoinAnalyzer
 * anchored at the origin and reads the start, mid and end points of each item it returns. The two
 * analyzer classes flatten those points and sort them with XYZ_ByDirectionComparer along the x
 * axis. They then take distances between the extreme points, between a chosen item's points, or
 * from the origin. CustomTrimmerPassThroughAnalyzer also decides how far a member can pass through
 * the join before a trimmer type stops it. Each object owns one analyzer whose axes come from the
 * most recent InitAxis call, and every public analyzer method swallows exceptions and returns
 * whatever values were set before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    /// <summary>
    /// Extends the analyzed join item with the start, mid and end points that the analyzers below
    /// measure from.
    /// </summary>
    public class CustomJoinItemAnalyzedData : CustomJoinItemAnalyzed
    {
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }
        public XYZ MidPoint { get; set; }

        /// <summary>
        /// Returns the points in start, mid, end order; callers flatten these across all items and
        /// re-sort them, so the order here does not change the extents they compute.
        /// </summary>
        internal IEnumerable<XYZ> GetPoints()
        {
            return new List<XYZ>(new [] { StartPoint, MidPoint, EndPoint });
        }

        /// <summary>
        /// True when the given point matches any of the three points by IsTwoPointsEqual. The
        /// analyzers use it to map a sorted extreme point back to the item that owns it, and
        /// List.Find then picks the first such item in analyzer order when several share the point.
        /// </summary>
        public bool ContainsPoint(XYZ point)
        {
            return (StartPoint.IsTwoPointsEqual(point) ||
            MidPoint.IsTwoPointsEqual(point) ||
            EndPoint.IsTwoPointsEqual(point));
        }
    }
    /// <summary>
    /// Computes join lengths along caller-supplied axes. Each public method re-runs InitAxis with
    /// its own axes before AnalyzeZZ, so axes from an earlier call do not carry over.
    /// </summary>
    public class CustomJoinDimensionAnalyzer
    {
        private readonly CustomJoinAnalyzer _analyzer;

        public CustomJoinDimensionAnalyzer(Joins.CustomFramingJoins.Model.CustomConnectionBase customConnection, double currentLayerWidth, Document doc, IFamilySymbolAndDimensionDataProvider familySymbolAndDimensionProvider = null)
        {
            // Both trailing analyzer arguments are passed as null; the connection, layer width,
            // document and optional provider are what reach the analysis.
            _analyzer = new CustomJoinAnalyzer(customConnection, currentLayerWidth, doc, null, null, familySymbolAndDimensionProvider);
        }

        /// <summary>
        /// Finds the item that ends a pass-through from the join end: the last non-rotated item in
        /// analyzer order or, when every item is rotated 90 degrees, the last rotated one. The
        /// distance runs from the origin to that item's midpoint along xAxis. The flange comes from
        /// Symbol.B for an upright item and Symbol.H for a rotated one. With no items, the outputs
        /// stay 0, 0 and -1.
        /// </summary>
        public double GetPassThroughFromJoinEnd(XYZ xAxis, XYZ yAxis, out double flangeOfElementThatStopsPassThrough, out int indexOfElementThatStopsPassThrough)
        {
            flangeOfElementThatStopsPassThrough = 0;
            double passThroughDistanceFromLastMidPoint = 0;
            indexOfElementThatStopsPassThrough = -1;
            try
            {
                _analyzer.InitAxis(xAxis, yAxis);
                var analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, xAxis);

                var allPoints = analyzedItems.SelectMany(x => x.GetPoints()).ToList();
                allPoints.Sort(new XYZ_ByDirectionComparer(xAxis));
                var min = allPoints.FirstOrDefault();
                var max = allPoints.LastOrDefault();
                var width = min.GetDistance(max, xAxis);

                // The origin, where AnalyzeZZ was anchored, replaces the sorted minimum as the
                // reference for the pass-through distance.
                min = XYZ.Zero;
                // Order here is the sequence AnalyzeZZ returned, not the sorted point order.
                var lastKnownVertical = analyzedItems.LastOrDefault(x=> !x.Item.JoinItemDefinition.Rotate90);
                if (lastKnownVertical != null)
                {
                    passThroughDistanceFromLastMidPoint = min.GetDistance(lastKnownVertical.MidPoint, xAxis);
                    flangeOfElementThatStopsPassThrough = lastKnownVertical.Symbol.B;
                    indexOfElementThatStopsPassThrough = lastKnownVertical.Index;
                }
                else
                {
                    var lastKnownHorizontal = analyzedItems.LastOrDefault(x => x.Item.JoinItemDefinition.Rotate90);
                    if (lastKnownHorizontal != null)
                    {
                        passThroughDistanceFromLastMidPoint = min.GetDistance(lastKnownHorizontal.MidPoint, xAxis);
                        flangeOfElementThatStopsPassThrough = lastKnownHorizontal.Symbol.H;
                        indexOfElementThatStopsPassThrough = lastKnownHorizontal.Index;
                    }
                }
            }
            catch
            {
            }

            return passThroughDistanceFromLastMidPoint;
        }
        /// <summary>
        /// Mirror of GetPassThroughFromJoinEnd that takes the first matching item instead of the
        /// last. Example: items [rotated, upright A, upright B] pick A with flange A.Symbol.B.
        /// Items [rotated R1, rotated R2] pick R1 with flange R1.Symbol.H.
        /// </summary>
        public double GetPassThroughFromJoinStart(XYZ xAxis, XYZ yAxis, out double flangeOfElementThatStopsPassThrough, out int indexOfElementThatStopsPassThrough)
        {
            flangeOfElementThatStopsPassThrough = 0;
            indexOfElementThatStopsPassThrough = -1;
            double passThroughDistanceFromLastMidPoint = 0;
            try
            {
                _analyzer.InitAxis(xAxis, yAxis);
                var analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, xAxis);

                var allPoints = analyzedItems.SelectMany(x => x.GetPoints()).ToList();
                allPoints.Sort(new XYZ_ByDirectionComparer(xAxis));
                var min = allPoints.FirstOrDefault();
                var max = allPoints.LastOrDefault();
                var width = min.GetDistance(max, xAxis);

                min = XYZ.Zero;
                var lastKnownVertical = analyzedItems.FirstOrDefault(x => !x.Item.JoinItemDefinition.Rotate90);
                if (lastKnownVertical != null)
                {
                    passThroughDistanceFromLastMidPoint = min.GetDistance(lastKnownVertical.MidPoint, xAxis);
                    flangeOfElementThatStopsPassThrough = lastKnownVertical.Symbol.B;
                    indexOfElementThatStopsPassThrough = lastKnownVertical.Index;
                }
                else
                {
                    var lastKnownHorizontal = analyzedItems.FirstOrDefault(x => x.Item.JoinItemDefinition.Rotate90);
                    if (lastKnownHorizontal != null)
                    {
                        passThroughDistanceFromLastMidPoint = min.GetDistance(lastKnownHorizontal.MidPoint, xAxis);
                        flangeOfElementThatStopsPassThrough = lastKnownHorizontal.Symbol.H;
                        indexOfElementThatStopsPassThrough = lastKnownHorizontal.Index;
                    }
                }
            }
            catch
            {
            }

            return passThroughDistanceFromLastMidPoint;
        }
        /// <summary>
        /// Full extent of the join along xAxis, from the lowest to the highest sorted point;
        /// addFirstItemSpacing adds the analyzer's first-item spacing on top. Example: points
        /// spanning 0 to 6 along xAxis with spacing 0.5 give 6.5 when the flag is set and 6
        /// otherwise.
        /// </summary>
        public double GetCustomDimension(XYZ xAxis, XYZ yAxis, bool addFirstItemSpacing = false)
        {
            double length = 0;

            try
            {
                var allPoints = GetAllPoints(xAxis, yAxis, out _);

                var min = allPoints.FirstOrDefault();
                var max = allPoints.LastOrDefault();

                length = min.GetDistance(max, xAxis);
                if (addFirstItemSpacing)
                {
                    length += _analyzer.GetFirstItemSpacing();
                }
            }
            catch
            {
            }

            return length;
        }

        /// <summary>
        /// Shared helper with no try block, so its exceptions reach the calling method's catch. It
        /// re-initializes the axes before every analysis and returns the flattened points sorted
        /// along xAxis. It also hands back the analyzed items for callers that need them.
        /// </summary>
        private List<XYZ> GetAllPoints(XYZ xAxis, XYZ yAxis, out List<CustomJoinItemAnalyzedData> analyzedItems)
        {
            _analyzer.InitAxis(xAxis, yAxis);
            analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, xAxis);

            var allPoints = analyzedItems.SelectMany(x => x.GetPoints()).ToList();
            allPoints.Sort(new XYZ_ByDirectionComparer(xAxis));
            return allPoints;
        }

        /// <summary>
        /// Distance from the lowest point of any item to the highest midpoint, so the far half of
        /// the last item is left out. Example: items spanning 0 to 2 and 3 to 5 along xAxis, with
        /// midpoints 1 and 4, give 4 rather than the full 5.
        /// </summary>
        public double GetCustomDimensionToLastMidPoint(XYZ xAxis, XYZ yAxis)
        {
            double length = 0;

            try
            {
                var allPoints = GetAllPoints(xAxis, yAxis, out var analyzedItems);
                var midPoints = analyzedItems.Select(x => x.MidPoint).ToList();
                midPoints.Sort(new XYZ_ByDirectionComparer(xAxis));
                var min = allPoints.FirstOrDefault();
                var max = midPoints.LastOrDefault();

                length = min.GetDistance(max, xAxis);
            }
            catch
            {
            }

            return length;
        }
        /// <summary>
        /// Extent of all items except the first one AnalyzeZZ returns; the skipped item is chosen
        /// by sequence position, not by where it lies along xAxis.
        /// </summary>
        public double GetCustomDimensionWithoutFirstItem(XYZ xAxis, XYZ yAxis)
        {
            double length = 0;

            try
            {
                _analyzer.InitAxis(xAxis, yAxis);
                var analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, xAxis);
                var allPoints = analyzedItems.Skip(1).SelectMany(x => x.GetPoints()).ToList();
                allPoints.Sort(new XYZ_ByDirectionComparer(xAxis));
                var min = allPoints.FirstOrDefault();
                var max = allPoints.LastOrDefault();

                length = min.GetDistance(max, xAxis);
            }
            catch
            {
            }

            return length;
        }
        /// <summary>
        /// Length along xAxis of the item owning the highest sorted point. If no item's points
        /// match that point, Find returns null, the member access throws, and the method returns 0.
        /// </summary>
        public double GetCustomDimensionLastItem(XYZ xAxis, XYZ yAxis)
        {
            double length = 0;
            
            try
            {
                var allPoints = GetAllPoints(xAxis, yAxis, out var analyzedItems);

                var endPoint = allPoints.LastOrDefault();
                var lastElement = analyzedItems.Find(x => x.ContainsPoint(endPoint));

                length = lastElement.StartPoint.GetDistance(lastElement.EndPoint, xAxis);
            }
            catch
            {
            }

            return length;
        }
        /// <summary>
        /// Unlike the trimmer analyzer's method of the same name, this takes the first item in
        /// analyzer order rather than the item holding the lowest point. An empty result makes
        /// firstElement null and the method returns 0.
        /// </summary>
        public double GetCustomDimensionFirstItem(XYZ xAxis, XYZ yAxis)
        {
            double length = 0;

            try
            {
                var allPoints = GetAllPoints(xAxis, yAxis, out var analyzedItems);
                var firstElement = analyzedItems.FirstOrDefault();

                length = firstElement.StartPoint.GetDistance(firstElement.EndPoint, xAxis);
            }
            catch
            {
            }

            return length;
        }

        /// <summary>
        /// Splits the join extent around the origin. The bottom delta measures to the lowest sorted
        /// point along the negated axis, and the top delta measures to the highest point along
        /// xAxis. Both stay 0 if the analysis fails.
        /// </summary>
        public void GetDistanceFromCenter(XYZ xAxis, XYZ yAxis, out double deltaFromCenterToTop, out double deltaFromCenterToBottom)
        {
            deltaFromCenterToBottom = 0;
            deltaFromCenterToTop = 0;
            
            try
            {
                var allPoints = GetAllPoints(xAxis, yAxis, out _);

                var min = allPoints.FirstOrDefault();
                var max = allPoints.LastOrDefault();

                deltaFromCenterToBottom = XYZ.Zero.GetDistance(min, xAxis.Negate());
                deltaFromCenterToTop = XYZ.Zero.GetDistance(max, xAxis);
            }
            catch
            {
            }
        }
    }  

    /// <summary>
    /// Decides whether a member can pass through a custom join past its trimmers, and measures join
    /// widths. The axes are stored at construction and applied to the analyzer there once.
    /// </summary>
    public class CustomTrimmerPassThroughAnalyzer
    {
        private readonly CustomJoinAnalyzer _analyzer;
        private readonly XYZ _xAxis;
        private readonly XYZ _yAxis;

        public CustomTrimmerPassThroughAnalyzer(Joins.CustomFramingJoins.Model.CustomConnectionBase customConnection, double currentLayerWidth, Document doc, XYZ xAxis, XYZ yAxis, IFamilySymbolAndDimensionDataProvider familySymbolAndDimensionProvider)
        {
            _analyzer = new CustomJoinAnalyzer(customConnection, currentLayerWidth, doc, null, null, familySymbolAndDimensionProvider);
            _xAxis = xAxis;
            _yAxis = yAxis;
            // GetPassThrough never calls InitAxis itself. It therefore runs on these axes, or on
            // the axes given to the last GetCustomDimensionFirstItem or GetCustomDimensionLastItem
            // call, since those re-initialize the shared analyzer; GetWidth restores the stored
            // ones.
            _analyzer.InitAxis(_xAxis, _yAxis);
        }

        /// <summary>
        /// Header-level check: the predicate lets GetPassThrough continue past trimmer types that
        /// IsTrimmerAllowingToPassAtHeaderLevel accepts for the given stud type.
        /// </summary>
        public bool GetPassThroughTopFromJoinStart(out double passThroughDistance, out double flangeOfElementThatStopsPassThrough, out int indexOfStopingElement, Mark.StudType passThroughStudType)
        {
            return GetPassThrough(out passThroughDistance, out flangeOfElementThatStopsPassThrough, out indexOfStopingElement, (trimmerType) => TrimmerTypeUtils.IsTrimmerAllowingToPassAtHeaderLevel(trimmerType, passThroughStudType));
        }
        /// <summary>
        /// Sill-level counterpart; this predicate takes no stud type.
        /// </summary>
        public bool GetPassThroughBottomFromJoinStart(out double passThroughDistance, out double flangeOfElementThatStopsPassThrough, out int indexOfStopingElement)
        {
            return GetPassThrough(out passThroughDistance, out flangeOfElementThatStopsPassThrough, out indexOfStopingElement, (trimmerType) => TrimmerTypeUtils.IsTrimmerAllowingToPassAtSillLevel(trimmerType));
        }

        /// <summary>
        /// Walks the analyzed items in order and stops at the first whose trimmer type the
        /// predicate rejects, returning false with that item's x-axis dimension as flange and its
        /// position as index. If every item passes, it returns true with the full extent plus the
        /// first item's spacing, and flange and index keep the last item's values. An exception
        /// inside the try returns true with whatever outputs were set before it.
        /// </summary>
        public bool GetPassThrough(out double passThroughDistance, out double flangeOfElementThatStopsPassThrough, out int indexOfStopingElement, Predicate<TrimmerType> trimmerTypeAllowsPassThrough)
        {
            bool allowPassThroughAndContinueSearchingForColision = true;
            flangeOfElementThatStopsPassThrough = 0;
            passThroughDistance = 0;
            indexOfStopingElement = -1;
            try
            {
                var analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, _xAxis);
                var iterationCounter = 0;
                foreach (var item in analyzedItems)
                {
                    // Set before the check so the outputs describe the item being examined,
                    // including the last one when none stops the pass.
                    flangeOfElementThatStopsPassThrough = _analyzer.GetDimensionInXAxis(item.Item, item.Symbol);
                    indexOfStopingElement = iterationCounter;
                    if (trimmerTypeAllowsPassThrough(item.Item.JoinItemDefinition.TrimmerData.TrimmerType) == false)
                    {
                        // Near face of the stopping item: its translation minus half its x
                        // dimension, projected onto xAxis. Example: with a unit xAxis, a
                        // translation of 10 along it and a dimension of 2 give 9.
                        passThroughDistance = (item.TranslationFromZeroXAxis - _xAxis * flangeOfElementThatStopsPassThrough / 2).DotProduct(_xAxis);
                        allowPassThroughAndContinueSearchingForColision = false;
                        indexOfStopingElement = iterationCounter;
                        return allowPassThroughAndContinueSearchingForColision;    
                    }

                    iterationCounter++;
                }

                double spacingFromFirstElement = 0;
                // The null-conditional access yields null for an empty list, which leaves the
                // spacing at 0.
                var firstItemSpacingAsNullable = analyzedItems.FirstOrDefault()?.Item.JoinItemDefinition.Spacing;
                if (firstItemSpacingAsNullable != null)
                {
                    spacingFromFirstElement = firstItemSpacingAsNullable.Value;
                }

                var allPoints = analyzedItems.SelectMany(x => x.GetPoints()).ToList();
                allPoints.Sort(new XYZ_ByDirectionComparer(_xAxis));
                var min = allPoints.FirstOrDefault();
                var max = allPoints.LastOrDefault();
                // Example: items spanning 0 to 6 along xAxis with a first-item spacing of 0.5 give
                // a pass-through distance of 6.5.
                passThroughDistance = min.GetDistance(max, _xAxis) + spacingFromFirstElement;

            }
            catch
            {
            }

            return allowPassThroughAndContinueSearchingForColision;
        }
        /// <summary>
        /// Re-applies the stored axes before the analysis, replacing any axes set by the
        /// item-dimension methods, then returns the full extent along the stored x axis.
        /// </summary>
        public double GetWidth()
        {
            double width = 0;
            try
            {
                _analyzer.InitAxis(_xAxis, _yAxis);
                var analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, _xAxis);
                var allPoints = analyzedItems.SelectMany(x => x.GetPoints()).ToList();
                allPoints.Sort(new XYZ_ByDirectionComparer(_xAxis));
                var min = allPoints.FirstOrDefault();
                var max = allPoints.LastOrDefault();

                width = min.GetDistance(max, _xAxis);
            }
            catch
            {
            }

            return width;
        }
        /// <summary>
        /// Length of the item owning the lowest sorted point along the given axis, or 0 when no
        /// item contains that point. These axes also re-initialize the shared analyzer for later
        /// GetPassThrough calls.
        /// </summary>
        public double GetCustomDimensionFirstItem(XYZ xAxis, XYZ yAxis)
        {
            double length = 0;

            try
            {
                _analyzer.InitAxis(xAxis, yAxis);
                var analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, xAxis);
                var allPoints = analyzedItems.SelectMany(x => x.GetPoints()).ToList();
                allPoints.Sort(new XYZ_ByDirectionComparer(xAxis));

                var startPoint = allPoints.FirstOrDefault();
                var firstElement = analyzedItems.Find(x => x.ContainsPoint(startPoint));

                length = firstElement.StartPoint.GetDistance(firstElement.EndPoint, xAxis);
            }
            catch
            {
            }

            return length;
        }
        /// <summary>
        /// Same as GetCustomDimensionFirstItem but for the item owning the highest sorted point;
        /// when several items share that point, Find returns the first in analyzer order.
        /// </summary>
        public double GetCustomDimensionLastItem(XYZ xAxis, XYZ yAxis)
        {
            double length = 0;

            try
            {
                _analyzer.InitAxis(xAxis, yAxis);
                var analyzedItems = _analyzer.AnalyzeZZ(XYZ.Zero, xAxis);
                var allPoints = analyzedItems.SelectMany(x => x.GetPoints()).ToList();
                allPoints.Sort(new XYZ_ByDirectionComparer(xAxis));

                var endPoint = allPoints.LastOrDefault();
                var lastElement = analyzedItems.Find(x=> x.ContainsPoint(endPoint));

                length = lastElement.StartPoint.GetDistance(lastElement.EndPoint, xAxis);
            }
            catch
            {
            }

            return length;
        }
    }
}
