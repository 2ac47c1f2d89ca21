using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.Number
{
    /// <summary>
    /// Numbers the members of each frame in sequence from the frame's start to its end (FM Number 1, 2, ...).
    /// </summary>
    public class SortNumberElementsInFrameManager
    {
        private readonly Document _doc;
        private readonly string _progressCaption;

        public SortNumberElementsInFrameManager(Document doc, string progressCaption)
        {
            _doc = doc;
            _progressCaption = progressCaption;
        }

        public Result SortNumberElementsFromStartToEnd(List<TotalFrame> frames)
        {
            foreach (var frame in frames)
            {
                if (Progress.IsShown && Progress.WasTerminatedByUser) return Result.Cancelled;
                Progress.SetStatus(_progressCaption);
                GetElementsFromStartToEnd(frame).ForEach(x => FramingParameterUtils.SetParameterValue(x.Element, GLOBAL_PARAMETERS.SIDING_NUMBER, x.Number));
            }
            DocumentRefreshUtils.RegenerateDocument(_doc);
            return Result.Succeeded;
        }

        /// <summary>
        /// The frame's members ordered by their middle along the frame's left-to-right direction, the lower
        /// one first where two stand at the same place, numbered from 1.
        /// </summary>
        private List<ElementAndNumber> GetElementsFromStartToEnd(TotalFrame frame)
        {
            var fv = frame.CommonWallFrameInfo.FrameV;
            int number = 1;
            return frame.GetAllFrameBeams(_doc, false)
                .Where(x => x.GetLocationCurveCurve() != null)
                .Select(x => new { Beam = x, Middle = x.GetLocationCurveCurve().Evaluate(0.5, true) })
                .OrderBy(x => Math.Round(x.Middle.DotProduct(fv.LeftToRight), 6))
                .ThenBy(x => Math.Round(x.Middle.DotProduct(fv.BottomToTop), 6))
                .Select(x => new ElementAndNumber(x.Beam, number++))
                .ToList();
        }
    }
}
