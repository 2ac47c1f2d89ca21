using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;

/// <summary>
/// Area of the frame outline minus the total area of its openings, clamped at zero. For example, an
/// outline of 12 and openings of 14 gives 0, not -2.
/// </summary>
public class FrameAreaExcludingOpeningsCalculator : ICalculator
{
    private readonly FramingHost _frameHost;
    private readonly TotalFrame _frame;

    public FrameAreaExcludingOpeningsCalculator(FramingHost frameHost, TotalFrame frame)
    {
        _frameHost = frameHost;
        _frame = frame;
    }


    public double Calculate()
    {
        var total = new FrameAreaIncludingOpeningsCalculator(_frameHost, _frame).Calculate();
        var openings = new FrameOpeningsAreaCalculator(_frameHost, _frame).Calculate();

        var res = total - openings;
        if (res < 0) res = 0;

       return res;
    }
}
