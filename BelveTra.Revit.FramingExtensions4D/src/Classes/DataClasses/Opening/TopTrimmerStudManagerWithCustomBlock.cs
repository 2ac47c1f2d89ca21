using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Top trimmer studs of a joined opening, placed by a top trimmer block and attached to one
    /// shared header segment.
    /// </summary>
    public class TopTrimmerStudManagerWithCustomBlock : TopTrimmerStudManager
    {
        public CustomTopBottomTrimmerType CustomTopTrimmerType { get; set; }

        /// <summary>
        /// Uid of the shared segment the studs stand on.
        /// </summary>
        public string AttachedToUid { get; set; } = "";

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public TopTrimmerStudManagerWithCustomBlock() { }

        public TopTrimmerStudManagerWithCustomBlock(int count, CustomTopBottomTrimmerType customTopTrimmerType) : base(count)
        {
            CustomTopTrimmerType = customTopTrimmerType;
        }
    }
}
