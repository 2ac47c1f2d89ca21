namespace BelveTra.Revit.Extentions.Common
{
    /// <summary>
    /// Where the values of a rule parameter's list come from.
    /// </summary>
    public enum DataSourceDataType
    {
        DataTable,
        DataSet,
    }
}
