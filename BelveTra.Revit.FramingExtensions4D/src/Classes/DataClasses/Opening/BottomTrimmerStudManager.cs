namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The trimmer studs below an opening's sill row, between the sill and the bottom frame.
    /// </summary>
    public class BottomTrimmerStudManager : TrimmerStudManager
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
        public BottomTrimmerStudManager() { }

        public BottomTrimmerStudManager(int count) : base(count) { }
    }
}
