namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The trimmer studs above (or below) an opening's header row, between the header and the
    /// top frame.
    /// </summary>
    public class TopTrimmerStudManager : TrimmerStudManager
    {
        /// <summary>
        /// The first stud of each side is turned by 180 degrees.
        /// </summary>
        public bool Rotate180First { get; set; }

        /// <summary>
        /// Rows of studs; -1 when the count is taken from the block.
        /// </summary>
        public int RowCount { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public TopTrimmerStudManager() { }

        public TopTrimmerStudManager(int count) : base(count) { }
    }
}
