using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.AssemblyDimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;

/// <summary>
/// Area of the frame's outer profile with openings not subtracted. The profile comes from
/// FrameOuterProfileWithoutOpenings and is measured by PolygonAreaCalculator, which yields 0 on
/// failure.
/// </summary>
public class FrameAreaIncludingOpeningsCalculator : ICalculator
{
    private readonly FramingHost _frameHost;
    private readonly TotalFrame _frame;

    public FrameAreaIncludingOpeningsCalculator(FramingHost frameHost, TotalFrame frame)
    {
        _frameHost = frameHost;
        _frame = frame;
    }


    public double Calculate()
    {
        var profileBase = new FrameOuterProfileWithoutOpenings(_frameHost, _frame);
        var calculator = new PolygonAreaCalculator(profileBase.GetProfile());
        return calculator.Calculate();
    }
}
