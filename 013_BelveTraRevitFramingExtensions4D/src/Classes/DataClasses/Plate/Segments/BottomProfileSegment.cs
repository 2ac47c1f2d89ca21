using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    /// <summary>
    /// A segment of the bottom plates (bottom plate, pad) along the bottom of the frame profile.
    /// </summary>
    public class BottomProfileSegment : ProfileSegment
    {
    }
}
