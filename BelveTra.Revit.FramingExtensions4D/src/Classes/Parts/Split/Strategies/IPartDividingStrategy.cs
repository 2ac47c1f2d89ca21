using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    /// <summary>
    /// A way of dividing a part: gives the curves the part is to be divided along.
    /// </summary>
    public interface IPartDividingStrategy
    {
        List<SplittingCurve> GenerateDivisionCurves(Part part);
    }
}
