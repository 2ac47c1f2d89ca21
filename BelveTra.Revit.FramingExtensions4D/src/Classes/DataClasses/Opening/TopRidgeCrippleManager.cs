using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The ridge cripples of an opening's header (or sill) frame.
    /// </summary>
    public class TopRidgeCrippleManager
    {
        public List<VerticalFrameSegment> CrippleRidges { get; set; } = new List<VerticalFrameSegment>();
    }
}
