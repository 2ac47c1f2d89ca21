/*
 * Plain opening split: takes the base class's top and bottom lines and extends each straight line
 * by 1000 at both ends through LengthenLine. Curves that are not lines are kept as they are.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.Opening
{
    public class SplitHorizontalyOnOpeningTopBottom : SplitHorizontalyOnOpeningTopBottomBase, ISplitHorizontalyOnOpeningTopBottom
    {
        public SplitHorizontalyOnOpeningTopBottom(IEnumerable<SplitByFrame> splitByFrames, OpeningOffsets additionalOffsets = null): base(splitByFrames, additionalOffsets)
        {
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
        /// Curves are replaced in place. An exception stops the loop, leaving earlier curves
        /// lengthened and later ones as the base class made them.
        /// </summary>
        private List<SplittingCurve> Lengthen(List<SplittingCurve> result)
        {
            try
            {
                foreach (var sp in result)
                {
                    if (sp.SplitCurve is Line line)
                    {
                        sp.SplitCurve = (sp.SplitCurve as Line).LengthenLine(1000, 1000);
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
