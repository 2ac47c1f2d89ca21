namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area
{
    /// <summary>
    /// One way of calculating the area of a frame (AssemblyAreaCalculator).
    /// </summary>
    public interface ICalculator
    {
        double Calculate();
    }
}
