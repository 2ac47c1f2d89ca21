using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;

/// <summary>
/// Divides one part along the given curves and gives back the part maker of the division.
/// </summary>
public interface IPartSplitter
{
    PartMaker Split(Part part, List<SplittingCurve> splitCurves);
}
