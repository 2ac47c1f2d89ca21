namespace BelveTra.Revit.FramingDimensioning.Common.Structures
{
    /// <summary>
    /// One link of a chain; the last link has no next one.
    /// </summary>
    public class ChainElement
    {
        public ChainElement(ChainElement next)
        {
            Next = next;
        }

        public ChainElement Next { get; }
    }
}
