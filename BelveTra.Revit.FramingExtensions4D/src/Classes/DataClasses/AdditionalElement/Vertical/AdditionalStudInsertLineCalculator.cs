using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical
{
    /// <summary>
    /// Where an additional vertical of a frame may start: the frame's start and end points
    /// (core ends for a wall), on the frame's datum plane.
    /// </summary>
    public static class AdditionalStudInsertLineCalculator
    {
        public static void GetStartPointForAdditionalVertical(WallFramingManager frameManager, out XYZ start, out XYZ end)
        {
            frameManager.Init(out XYZ leftDir, out _);
            frameManager.GetFrameStartEndPointSimple(frameManager.Frame, leftDir, out start, out end);
        }
    }
}
