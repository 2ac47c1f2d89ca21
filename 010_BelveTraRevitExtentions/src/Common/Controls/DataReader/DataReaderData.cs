using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls.DataReader
{
    /// <summary>
    /// A data table kept as a text file (normatives, data to import): tab-separated, the first
    /// line naming the columns.
    /// </summary>
    public class DataReaderData
    {
        private readonly string[] _lines;

        public DataReaderData(string fileName)
        {
            _lines = File.Exists(fileName) ? File.ReadAllLines(fileName).Where(l => l.Trim().Length > 0).ToArray() : new string[0];
        }

        public DataReaderData(Document document, string fileName) : this(fileName)
        {
        }

        /// <summary>The file was read and names its columns.</summary>
        public bool GoodFormat => _lines.Length > 0;

        /// <summary>The rows of the file as text values under its column names.</summary>
        public DataTable ToDataTable(Document document)
        {
            var table = new DataTable();
            foreach (string name in _lines[0].Split('\t'))
                table.Columns.Add(name.Trim());
            foreach (string line in _lines.Skip(1))
                table.Rows.Add(line.Split('\t').Take(table.Columns.Count).Select(v => (object)v.Trim()).ToArray());
            return table;
        }
    }
}
