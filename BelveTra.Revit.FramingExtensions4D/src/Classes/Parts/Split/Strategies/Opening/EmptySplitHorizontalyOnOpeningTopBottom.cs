/*
 * Empty strategy: Generate always returns a new empty list, so no opening splits are added.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.Opening
{
    public class EmptySplitHorizontalyOnOpeningTopBottom : ISplitHorizontalyOnOpeningTopBottom
    {
        public List<SplittingCurve> Generate()
        {
            return new List<SplittingCurve>();
        }
    }
}
