using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// One group of joined openings: the unique ids of the openings framed together.
    /// </summary>
    public class JoinedOpenig
    {
        public List<string> JoinedOpenings { get; set; } = new List<string>();
    }
}
