/*
 * Searches the vertical segments used for extending openings, fetched once from the frame, for the
 * nearest one strictly ahead of a point along a direction. Distance is taken to each segment
 * line's start point.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.OtherElements
{
    public class NearestVerticalElementFinder : INearestStudFinder
    {
        private readonly Document _doc;
        private readonly List<LineBeamAndSegmentUID> _studSegments;

        public NearestVerticalElementFinder(TotalFrame frame, Document doc)
        {
            _doc = doc;
            _studSegments = ExtendOpeningUtils.GetVerticalSegmentToExtendOpeningsTo(frame, doc, false);
        }

        /// <summary>
        /// Points behind the start or at near-zero distance are excluded. The closest remaining
        /// line is returned, or null if none is left or an exception occurs. Equal distances keep
        /// the fetch order.
        /// </summary>
        public Line FindNearest(XYZ point, XYZ side)
        {
            Line result = null;
            try
            {
                var sideDistances = _studSegments
                    .Select(x => new { Line = x.SegmentLine, Distance = PointUtils.GetDistanceInVerctorWithSign(point, x.SegmentLine.GetEndPoint(0), side) })
                    .ToList();

                sideDistances.RemoveAll(x => x.Distance < 0 || x.Distance.IsDoublesEqual(0));

                sideDistances = sideDistances.OrderBy(x => x.Distance).ToList();
                var line = sideDistances.FirstOrDefault()?.Line;

                if (line != null)
                {
                    result = line;
                }
            }
            catch
            {

            }
            return result;
        }
    }
}
