using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    /// <summary>
    /// A segment of the top plates (top plate, cover) along the top of the frame profile.
    /// </summary>
    public class TopProfileSegment : ProfileSegment
    {
    }
}
