using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit
{
    /// <summary>
    /// Splits the noggings of a frame automatically while they are created or updated; it works
    /// on the frame of the given framing manager.
    /// </summary>
    public class AutoNoggingSplitter
    {
        public WallFramingManager FrameManager { get; }

        public AutoNoggingSplitter(WallFramingManager frameManager)
        {
            FrameManager = frameManager;
        }
    }
}
