using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile
{
    /// <summary>
    /// The vertical members at the sides of the openings a nogging row passes: where neighbouring
    /// openings are joined (closer than the join distance), the members between them are left
    /// out and only the outer ones bound the joined group.
    /// </summary>
    public class NoggingsThroughOpeningsVertical
    {
        private readonly NoggingsThroughOpenings _joiner;

        public NoggingsThroughOpeningsVertical(NoggingInfo noggingInfo)
        {
            _joiner = new NoggingsThroughOpenings(noggingInfo);
        }

        public List<FrameAsCurveModel.VerticalOpeningNoggingBounds> GetBounds(List<FrameAsCurveModel.VerticalOpeningNoggingBounds> bounds, FrameVectorBase fv)
        {
            var complete = bounds.Where(x => x?.Left?.Item1?.ProfileCurve != null && x.Right?.Item1?.ProfileCurve != null)
                .OrderBy(x => x.Left.Item1.ProfileCurve.GetStartPoint().DotProduct(fv.LeftToRight)).ToList();

            // Bounds with a side missing cannot be joined and are kept as they are.
            return _joiner.Join(complete,
                (previous, next) => (next.Left.Item1.ProfileCurve.GetStartPoint() - previous.Right.Item1.ProfileCurve.GetStartPoint()).DotProduct(fv.LeftToRight),
                (previous, next) => new FrameAsCurveModel.VerticalOpeningNoggingBounds { Left = previous.Left, Right = next.Right })
                .Concat(bounds.Where(x => x != null && !complete.Contains(x))).ToList();
        }
    }
}
