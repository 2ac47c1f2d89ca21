namespace BelveTra.Revit.UnitUtilities
{
    /// <summary>
    /// How a unit-aware value is kept and shown by the converters and config items: a length in
    /// internal units (Double), a plain count (Integer), a flag (Boolean), a length or a text
    /// (DoubleOrString), or a filter entry (Filter).
    /// </summary>
    public enum StorageEnum
    {
        Double,
        Integer,
        Boolean,
        DoubleOrString,
        Filter
    }
}
