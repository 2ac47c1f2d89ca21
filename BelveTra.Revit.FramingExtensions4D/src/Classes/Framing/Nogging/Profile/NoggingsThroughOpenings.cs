using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile
{
    /// <summary>
    /// The side lines of the openings a nogging row passes, with neighbouring openings closer than
    /// the nogging's join distance taken together as one (from the first one's left side to the
    /// last one's right side).
    /// </summary>
    public class NoggingsThroughOpenings
    {
        private readonly NoggingInfo _noggingInfo;

        public NoggingsThroughOpenings(NoggingInfo noggingInfo)
        {
            _noggingInfo = noggingInfo;
        }

        public List<OpeningBounds> GetBounds(List<FrameOpening> frameOpenings, FrameVectorBase fv)
        {
            var bounds = new List<OpeningBounds>();
            foreach (FrameOpening fOpening in frameOpenings)
            {
                FrameOpening leftOpening = fOpening.IsJoinedOpening() ? fOpening.JoinedOpening.GetMostLeftOpening() : fOpening;
                FrameOpening rightOpening = fOpening.IsJoinedOpening() ? fOpening.JoinedOpening.GetMostRightOpening() : fOpening;

                // The sides are lengthened by 50 so they cross the plates.
                bounds.Add(new OpeningBounds
                {
                    Left = leftOpening.OpeningInfo.GetLeftCurveWithOpeningOffset(fv, leftOpening, true, true).LengthenLine(50, 50),
                    Right = rightOpening.OpeningInfo.GetRightCurveWithOpeningOffset(fv, rightOpening, true, true).LengthenLine(50, 50),
                    OpeningUid = fOpening.OpeningInfo.OpeningUID
                });
            }

            return Join(bounds.OrderBy(x => x.Left.GetEndPoint(0).DotProduct(fv.LeftToRight)).ToList(),
                (previous, next) => (next.Left.GetEndPoint(0) - previous.Right.GetEndPoint(0)).DotProduct(fv.LeftToRight),
                (previous, next) => new OpeningBounds { Left = previous.Left, Right = next.Right, OpeningUid = previous.OpeningUid });
        }

        /// <summary>
        /// Each bound is joined into the one before it while the gap between them is below the
        /// join distance.
        /// </summary>
        internal List<T> Join<T>(List<T> ordered, System.Func<T, T, double> gap, System.Func<T, T, T> joined)
        {
            var result = new List<T>();
            foreach (T bound in ordered)
            {
                if (result.Any() && _noggingInfo.Limits.IsJoinOpeningsEnabled() && gap(result.Last(), bound) < _noggingInfo.Limits.JoinOpeningsIfDistanceLessThan)
                {
                    result[result.Count - 1] = joined(result.Last(), bound);
                }
                else
                {
                    result.Add(bound);
                }
            }
            return result;
        }

        public class OpeningBounds
        {
            public Line Left;
            public Line Right;
            public string OpeningUid;
        }
    }
}
