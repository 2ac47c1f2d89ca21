/*
 * Orders a frame's openings along its left-to-right direction and numbers them from 1 by their
 * place in that order. Get picks the separated single openings or the frame's own openings,
 * depending on a tool setting. The constructor sorts once, so GetOpeningNumber only looks up an
 * opening's OpeningUID in the stored list.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;
using System.Linq;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark {
    /// <summary>
    /// Используется для сортировки и нумерации проемов (wpID) при разметке. Т.к. мне нужно именно исходный список проемов упорядочить.
    /// </summary>
    public class FrameOpeningsNumberer {
        private readonly List<FrameOpening> _frameOpenings;
        private readonly XYZ _frameLeftToRightDirection;
        private readonly List<FrameOpeningInfo> _orderedOpeningInfos;

        public static FrameOpeningsNumberer Get(TotalFrame frame) {
            if(frame.CommonWallFrameInfo.ToolsSettings.SeparateJoinedOpeningsFmModules) {
                return new FrameOpeningsNumberer(frame.GetSingleFrameOpenings(), frame.CommonWallFrameInfo.FrameV.LeftToRight);
            }
            return new FrameOpeningsNumberer(frame.FrameOpenings, frame.CommonWallFrameInfo.FrameV.LeftToRight);
        }

        public FrameOpeningsNumberer(List<FrameOpening> frameOpenings, XYZ frameLeftToRightDirection) {
            _frameLeftToRightDirection = frameLeftToRightDirection;
            _frameOpenings = frameOpenings; 
            // The order is built once here, so later changes to the passed list are not reflected
            // in the numbers.
            _orderedOpeningInfos = GetOrderedOpeningInfos();
        }

        private List<FrameOpeningInfo> GetOrderedOpeningInfos() {
            var comparer = new XYZ_ByDirectionComparer(_frameLeftToRightDirection);

            // Openings without a LocationPoint are left out, so they never get a position.
            List<FrameOpeningInfo> orderedOpenings = (from x in _frameOpenings
                    select x.OpeningInfo into x
                    where x.LocationPoint != null
                    select x).OrderBy(x => x.LocationPoint.GetXYZ(), comparer)
                .ToList();
            return orderedOpenings;
        }

        public int GetOpeningNumber(FrameOpening fOpening) {
            if(fOpening == null) {
                return 1;
            }
            try {
                // An OpeningUID missing from the ordered list gives FindIndex -1, so the result is
                // 0; the first opening gets 1.
                return _orderedOpeningInfos.FindIndex(x => x.OpeningUID == fOpening.OpeningInfo.OpeningUID) + 1;
            }
            catch {
                // Any exception falls back to 1, the same as null input, so that number can
                // repeat.
                return 1;
            }
        }
    }
}
