namespace BelveTra.Common.ValueConverter.Interfaces
{
    /// <summary>
    /// Converts a value, e.g. between the API value and the text shown to the user.
    /// </summary>
    public interface IValueConverter<in TIn, out TOut>
    {
        TOut Convert(TIn val, bool appendUnitSymbol = true);
    }
}
