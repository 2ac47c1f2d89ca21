using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;

/// <summary>
/// Calculates the area written into an assembly's parameters.
/// </summary>
public interface IAssemblyAreaCalculator
{
    double Calculate(AssemblyInstance assembly);

    bool IsValidElementForCalculation(Element element);
}
