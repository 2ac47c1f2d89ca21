/*
 * Builds horizontal split curves above and below each single opening of every frame that has
 * openings. The curves include the opening offsets and can be pushed further out by optional
 * additional offsets. Subclasses override CreateOpeningSplitLines, call this version, and then
 * post-process the list it returns.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.Opening
{
    public class SplitHorizontalyOnOpeningTopBottomBase
    {
        private readonly IEnumerable<SplitByFrame> _splitByFrames;
        private readonly OpeningOffsets _additionalOffsets;

        public SplitHorizontalyOnOpeningTopBottomBase(IEnumerable<SplitByFrame> splitByFrames, OpeningOffsets additionalOffsets = null)
        {
            _splitByFrames = splitByFrames;
            _additionalOffsets = additionalOffsets;
        }

        /// <summary>
        /// Produces one top curve and one bottom curve per single opening, in that order, all
        /// tagged "HorizontalSplittingThroughout" with the same flags. No frames or no openings
        /// give an empty list. Any exception ends collection and returns what was gathered so far.
        /// </summary>
        protected virtual List<SplittingCurve> CreateOpeningSplitLines()
        {
            var result = new List<SplittingCurve>();
            try
            {
                foreach (var frame in _splitByFrames)
                {
                    if (frame.Frame.HasFrameOpenings())
                    {
                        foreach (var frameOp in frame.Frame.FrameOpenings)
                        {
                            foreach (var singleOpening in frameOp.GetSingleFrameOpenings(false))
                            {
                                var vector = frame.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
                                // The top point is set from the frame's up vector on the shared
                                // opening info before either curve is read from it.
                                singleOpening.OpeningInfo.SetTopPoint(vector);
                                var topLine = singleOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets(frame.Frame.CommonWallFrameInfo.FrameV, singleOpening, true, true, true);
                                var bottomLine = singleOpening.OpeningInfo.GetBottomCurveWithBothOpeningOffsets(frame.Frame.CommonWallFrameInfo.FrameV, singleOpening, true, true, true);

                                // The top line moves along BottomToTop and the bottom line against
                                // it, so positive offsets spread the two lines apart. With a null
                                // offsets object the lines stay at their computed positions.
                                if (_additionalOffsets != null)
                                {
                                    topLine = topLine.MoveLine(frame.Frame.CommonWallFrameInfo.FrameV.BottomToTop * _additionalOffsets.TopOffset);
                                    bottomLine = bottomLine.MoveLine(frame.Frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate() * _additionalOffsets.BottomOffset);
                                }

                                result.Add(new SplittingCurve(topLine, "HorizontalSplittingThroughout", false, false, null));
                                result.Add(new SplittingCurve(bottomLine, "HorizontalSplittingThroughout", false, false, null));
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return result;
        }
    }
}
