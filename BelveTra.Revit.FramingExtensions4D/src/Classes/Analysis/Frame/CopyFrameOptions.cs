/*
 * Holds the switches for frame copying and the controller that handles assemblies around it.
 * GetDefaultOptions turns on replacing existing frames and skipping unique destinations, and adds
 * a new controller.
 */
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    public class CopyFrameOptions
    {
        public bool ReplaceExistingFrames { get; set; }
        public bool DontCopyIfIsUniqueFrame { get; set; }
        public CopyFrameController CopyController { get; set; }
        public CopyFrameOptions() { }

        public static CopyFrameOptions GetDefaultOptions(UIDocument uiDoc) => new CopyFrameOptions()
        {
            ReplaceExistingFrames = true,
            DontCopyIfIsUniqueFrame = true,
            CopyController = new Frame.CopyFrameController(uiDoc),
        };
    }
}
