using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Bottom trimmer studs of a joined opening, placed by one side's bottom trimmer block and
    /// attached to one shared sill segment.
    /// </summary>
    public class BottomTrimmerStudManagerWithCustomBlock : BottomTrimmerStudManager
    {
        public CustomConnectionBase CustomTrimmerType { get; set; }

        /// <summary>
        /// Uid of the shared segment the studs stand under.
        /// </summary>
        public string AttachedToUid { get; set; } = "";

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public BottomTrimmerStudManagerWithCustomBlock() { }

        public BottomTrimmerStudManagerWithCustomBlock(int count, CustomConnectionBase customTrimmerType) : base(count)
        {
            CustomTrimmerType = customTrimmerType;
        }
    }
}
