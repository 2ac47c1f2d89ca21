using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator
{
    /// <summary>
    /// Calculates the stud lines of a frame, left and right of its centre (StudsCalculatorFactory).
    /// </summary>
    public interface IStudsCalculator
    {
        void GetLeftRightStudGroups(out VerticalFrameSegmentGroup leftVerticalSegmentGroup,
            out VerticalFrameSegmentGroup rightVerticalSegmentGroup);
    }
}
