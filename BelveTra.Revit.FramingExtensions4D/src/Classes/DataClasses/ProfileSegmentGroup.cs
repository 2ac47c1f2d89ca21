using BelveTra.Revit.FramingExtensions4D.Frame;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The plate segments of one side of the frame profile, in order.
    /// </summary>
    public class ProfileSegmentGroup<T>
    {
        public List<T> Segments { get; set; } = new List<T>();

        public FrameSide Side { get; set; }
    }
}
