using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// King studs of a joined opening, placed by a king block.
    /// </summary>
    public class KingStudManagerWithCustomBlock : KingStudManager
    {
        public CustomKingType CustomKingType { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public KingStudManagerWithCustomBlock() { }

        public KingStudManagerWithCustomBlock(int count, CustomKingType customKingType) : base(count)
        {
            CustomKingType = customKingType;
        }
    }
}
