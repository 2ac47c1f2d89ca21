using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.Opening
{
    /// <summary>
    /// Gives the horizontal split lines at the top and bottom of openings.
    /// </summary>
    public interface ISplitHorizontalyOnOpeningTopBottom
    {
        List<SplittingCurve> Generate();
    }
}
