namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// When a member's start and end are extended into the member they meet.
    /// </summary>
    public class ExtendEndsData
    {
        public ExtendEndType ExtendStart { get; set; } = ExtendEndType.DontExtend;

        public ExtendEndType ExtendEnd { get; set; } = ExtendEndType.DontExtend;

        /// <summary>
        /// Neither end extended.
        /// </summary>
        public static ExtendEndsData GetDefault()
        {
            return new ExtendEndsData();
        }
    }
}
