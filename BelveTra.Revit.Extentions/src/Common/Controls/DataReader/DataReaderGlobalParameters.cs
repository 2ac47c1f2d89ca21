/*
 * Holds the shared string names the data reader uses: the XML file names for its saved parameter
 * selection and filter settings, and the column name and header used to identify rows.
 */
namespace BelveTra.Revit.Extentions.Common.Controls.DataReader
{
    /// <summary>Names the data reader keeps its files and columns under.</summary>
    public static class GlobalParametersDataReader
    {
        public static string XML_DataReaderSelectedParameters_DataFile = "DataReaderSelectedParameters.xml";
        public static string XML_ReadDataConfigureFilter_DataFile = "ReadDataConfigureFilter.xml";
    }

    public static class DataReaderGlobalParameters
    {
        public static string columnName_Guid = "Guid";
        public static string header_ID = "ID";
    }
}
