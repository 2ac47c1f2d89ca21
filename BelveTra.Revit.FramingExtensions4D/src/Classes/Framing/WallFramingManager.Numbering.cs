using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    // Piece of WallFramingManager: numbering of the frame and of the host's parts after framing
    // (the original calls of OnLayerFrameFinishedOrUpdated). Needs the Mark/Sort numbering
    // subsystem; it is in the build only when that subsystem builds.
    public partial class WallFramingManager
    {
        partial void NumberFrameAndPartsByNumberingSetup()
        {
            SortMarkSingleFrameByNumberingSetup.ProcessSingleFrameByNumberingSetup(this);
            SingleHostPartSorter.ProcessSingleHostPartsByNumberingSetup(this);
        }
    }
}
