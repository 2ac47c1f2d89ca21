using Autodesk.Revit.DB;

namespace BelveTra.WorkshopDrawings.TextNote
{
    /// <summary>
    /// A created dimension with the tag placed for it.
    /// </summary>
    public class DimensionAndTag
    {
        public DimensionAndTag(Dimension dimension, IndependentTag tag)
        {
            Dimension = dimension;
            Tag = tag;
        }

        public Dimension Dimension { get; }

        public IndependentTag Tag { get; }
    }
}
