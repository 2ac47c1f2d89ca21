using System.Collections.Generic;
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

        /// <summary>Tool tips of the columns by column name; the plain text table has none.</summary>
        public Dictionary<string, string> ColumnsToolTipsDictionary { get; } = new Dictionary<string, string>();
        /// <summary>The columns the configurator shows: all columns of the file.</summary>
        public List<string> ControlerFields => _lines.Length > 0 ? _lines[0].Split('\t').Select(n => n.Trim()).ToList() : new List<string>();
        public Dictionary<string, DataReaderParameterInfo> DataReaderParameterInfo { get; } = new Dictionary<string, DataReaderParameterInfo>();

        /// <summary>Writes a table in the same tab-separated form.</summary>
        public void SaveToFile(DataTable table, string fileName)
        {
            var lines = new List<string> { string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) };
            lines.AddRange(table.Rows.Cast<DataRow>().Select(r => string.Join("\t", r.ItemArray)));
            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// What a data file's name tells, its parts split by dots: the category whose id is one of
        /// the parts ("set.-2000011.walls.txt").
        /// </summary>
        public class FileNameInfoData
        {
            public BuiltInCategory Category { get; private set; } = BuiltInCategory.INVALID;

            /// <summary>Null for a name that holds no category id.</summary>
            public static FileNameInfoData Init(string fileName)
            {
                foreach (string part in Path.GetFileNameWithoutExtension(fileName).Split('.'))
                    if (int.TryParse(part, out int id) && id < 0)
                        return new FileNameInfoData { Category = (BuiltInCategory)id };
                return null;
            }

            /// <summary>The first file of the folder with the prefix whose name holds the parameter's name as a part.</summary>
            public static string GetFileNameByCalculationParameterName(string directory, string searchPattern, string prefix, string parameterName)
            {
                return Directory.GetFiles(directory, searchPattern).FirstOrDefault(f => Path.GetFileName(f).StartsWith(prefix)
                    && Path.GetFileNameWithoutExtension(f).Split('.').Contains(parameterName));
            }
        }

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
