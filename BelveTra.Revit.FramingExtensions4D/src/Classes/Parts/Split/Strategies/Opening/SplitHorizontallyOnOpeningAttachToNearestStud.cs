/*
 * Takes the top and bottom opening split lines made by the base class and moves the ends of each
 * straight line onto the nearest vertical frame lines on its left and right. A finder chosen by
 * the split type supplies those lines. The finder and the frame vectors both come from the first
 * frame only and are reused for the curves of every frame. Curves that are not lines pass through
 * unchanged.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.OtherElements;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.Opening
{
    public class SplitHorizontallyOnOpeningAttachToNearestStud : SplitHorizontalyOnOpeningTopBottomBase, ISplitHorizontalyOnOpeningTopBottom
    {
        private readonly INearestStudFinder _finder;
        private readonly FrameVectorBase _fv;

        public SplitHorizontallyOnOpeningAttachToNearestStud(IEnumerable<SplitByFrame> splitByFrames, Document doc, SplitVerticalyNearOpeningType splitType, OpeningOffsets additionalOffsets = null) : base(splitByFrames, additionalOffsets)
        {
            _finder = SplitPartsNearestStudByOpeningFactory.Create(splitByFrames.FirstOrDefault()?.Frame, doc, splitType);
            _fv = splitByFrames.FirstOrDefault()?.Frame.CommonWallFrameInfo.FrameV;
        }

        public List<SplittingCurve> Generate()
        {
            return CreateOpeningSplitLines();
        }

        protected override List<SplittingCurve> CreateOpeningSplitLines()
        {
            var result = base.CreateOpeningSplitLines();
            return Lengthen(result);
        }

        /// <summary>
        /// Curves are replaced in place. If anything throws, the loop stops: earlier curves stay
        /// adjusted and later ones keep the base-class shape.
        /// </summary>
        private List<SplittingCurve> Lengthen(List<SplittingCurve> result)
        {
            try
            {
                foreach (var sp in result)
                {
                    if (sp.SplitCurve is Line line)
                    {
                        // The start point searches against LeftToRight and the end point along it,
                        // so end 0 is treated as the left end. A null result leaves that side as
                        // it is.
                        var left = _finder.FindNearest(sp.SplitCurve.GetEndPoint(0), _fv.LeftToRight.Negate());
                        var right = _finder.FindNearest(sp.SplitCurve.GetEndPoint(1), _fv.LeftToRight);

                        sp.SplitCurve = Lengthen(sp.SplitCurve as Line, left, right);
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// The split line is first extended by 1000 at each end, so a stud beyond the original ends
        /// can still be intersected. Both intersections are taken on that extended line, in the
        /// plane through the start point with the frame normal. The left hit replaces the start and
        /// the right hit replaces the end. If a step throws, the line is returned as far as it was
        /// already changed.
        /// </summary>
        private Line Lengthen(Line splitLine, Line studOnLeft, Line studOnRight)
        {
            try
            {
                var plane = Plane.CreateByNormalAndOrigin(_fv.Normal, splitLine.GetEndPoint(0));
                var lineLengthened = splitLine.LengthenLine(1000, 1000);

                if (studOnLeft != null)
                {
                    XYZ intersection = IntersectionUtils.GetLinesIntersectionPointOnPlane(plane, studOnLeft, lineLengthened);

                    if (intersection != null)
                    {
                        splitLine = LineUtils.NewLineBound(intersection, splitLine.GetEndPoint(1));

                    }
                }

                if (studOnRight != null)
                {
                    XYZ intersection = IntersectionUtils.GetLinesIntersectionPointOnPlane(plane, studOnRight, lineLengthened);

                    if (intersection != null)
                    {
                        splitLine = LineUtils.NewLineBound(splitLine.GetEndPoint(0), intersection);
                    }
                }
            }
            catch
            {
            }
            return splitLine;
        }
    }
}
