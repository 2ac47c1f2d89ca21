/*
 * Searches the frame's king lines, fetched once at construction, for the nearest one lying
 * strictly ahead of a point along a given direction. Each distance is the signed distance along
 * that direction from the point to the start of a king line.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.OtherElements
{
    public class NearestKingFinder : INearestStudFinder
    {
        private readonly Document _doc;
        private readonly List<LineBeamAndSegmentUID> _studSegments;

        public NearestKingFinder(TotalFrame frame, Document doc)
        {
            _doc = doc;
            _studSegments = GetKings(frame, doc);
        }

        /// <summary>
        /// Returns null when no line lies ahead, or when anything throws. Example: distances -2, 0,
        /// 3 and 5 become 3 and 5 once negatives and near-zero values are removed, so the line at 3
        /// wins. On equal distances the stable OrderBy keeps the line fetched first.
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

        /// <summary>
        /// The settings start with nothing selected and enable only king openings, so only king
        /// lines are fetched from the frame.
        /// </summary>
        public static List<LineBeamAndSegmentUID> GetKings(TotalFrame frame, Document doc)
        {
            FetchVerticalLinesAndBeamsSettings fetchSettings = FetchVerticalLinesAndBeamsSettings.GetNoneSettings();
            fetchSettings.OpeningSettings.King = true;
            fetchSettings.OpeningSettings.None = false;

            return frame.GetVerticalLinesAndBeams(doc, null, fetchSettings, true);
        }
    }
}
