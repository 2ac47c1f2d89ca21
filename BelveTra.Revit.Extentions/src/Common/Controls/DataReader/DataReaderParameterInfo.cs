namespace BelveTra.Revit.Extentions.Common.Controls.DataReader
{
    /// <summary>What a data file says of one of its parameters (the plain text table says nothing more than its name).</summary>
    public class DataReaderParameterInfo
    {
    }
}
