/*
 * Searches the frame's stud and additional stud segments, fetched once at construction, for the
 * nearest one strictly ahead of a point along a direction. Distance is measured to each segment's
 * profile curve start point. Only segments whose profile curve has beams in the document are kept.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.OtherElements
{
    public class NearestStudFinder: INearestStudFinder
    {
        private readonly Document _doc;
        private readonly List<Tuple<VerticalFrameSegment, double>> _studSegments;

        public NearestStudFinder(TotalFrame frame, Document doc)
        {
            _doc = doc;
            _studSegments = frame.GetStudAndAdditionalStudSegmentsSortedFromStart(_doc, null, false, false, true);
        }

        /// <summary>
        /// Segments at negative or near-zero distance are dropped first, then those without beams,
        /// then the closest remaining one is taken. The result is that segment's profile curve as a
        /// line. Returns null when nothing is left or anything throws.
        /// </summary>
        public Line FindNearest(XYZ point, XYZ side)
        {
            Line result = null;
            try
            {
                var sideDistances = _studSegments
                    .Select(x => new { Segment = x, Position = x.Item2, Distance = PointUtils.GetDistanceInVerctorWithSign(point, x.Item1.ProfileCurve.GetStartPoint(), side) })
                    .ToList();

                sideDistances.RemoveAll(x => x.Distance < 0 || x.Distance.IsDoublesEqual(0));

                sideDistances.RemoveAll(x => !x.Segment.Item1.ProfileCurve.HasBeams(_doc));

                sideDistances = sideDistances.OrderBy(x => x.Distance).ToList();
                var line = sideDistances.FirstOrDefault()?.Segment;

                if (line != null)
                {
                    result = line.Item1.ProfileCurve.GetLine();
                }
            }
            catch
            {
            }
            return result;
        }
    }
}
