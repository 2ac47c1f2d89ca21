namespace BelveTra.Revit.FramingDimensioning.Common.Searching.Filters
{
    /// <summary>
    /// Passes values whose text equals the criterion.
    /// </summary>
    public class TextEqualFilter : IFilter
    {
        private readonly string _text;

        public TextEqualFilter(string text)
        {
            _text = text;
        }

        public bool Belongs(object value)
        {
            return value?.ToString() == _text;
        }
    }
}
