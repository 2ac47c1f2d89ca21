using BelveTra.Revit.FramingExtensions4D.Classes.Parts;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    // Piece of WallFramingManager (moved from WallFramingManager.Parts.cs, which keeps the part
    // splitting steps): hiding the host's parts that the frame stands in.
    public partial class WallFramingManager
    {
        partial void HidePartsOfFrameHost()
        {
            PartResetManager.HideParts(FrameHost);
        }
    }
}
