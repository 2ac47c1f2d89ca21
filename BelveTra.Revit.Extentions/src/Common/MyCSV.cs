/*
 * Reads a tab-separated text file into a list of rows, each row a dictionary from column name to a
 * typed value. ReadFile loads the whole file as text and passes it to Read. Read takes the first
 * line as column names, the second as column types and every later line as data. Each line is
 * split on tabs, and ReadLineToRow converts every cell by the type found for its column, using
 * PrepareNumericValue for numbers. A null result means the file or its first two lines could not
 * be used, and rows missing a required value are dropped without notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.Common {
    public class MyCSV {
        /// <summary>
        ///     Чтение данных из CSV-файла и разбор в таблицу (коллекцию). Поддерживаются форматы ячеек: string (по умолчанию),
        ///     integer, double, decimal, boolean.
        ///     Требуется, чтобы строка с именами столбцов была следующей за основной, а на третьей находилась строка с типом
        ///     данных.
        /// </summary>
        /// <param name="fileName">Путь к файлу.</param>
        /// <param name="requiredColumns">
        ///     Столбцы обязательны к заполнению и сохраняются только в строках, в которых заполнены все
        ///     указанные столбцы.
        /// </param>
        /// <returns>
        ///     Таблица прочитанных данных с указанием в заголовках столбцов соответствующих типов данных: List[Dictionary[string,
        ///     object]].
        /// </returns>
        public static List<Dictionary<string, object>> ReadFile(string fileName, List<string> requiredColumns = null) {
            string summaryData = null;

            // Any exception while opening or reading, such as a missing or locked file, is caught
            // and turned into a null result; the reader picks the text encoding from a byte order
            // mark when one is present.
            try {
                System.IO.FileStream   fileStream   = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.StreamReader streamReader = new System.IO.StreamReader(fileStream, true);
                summaryData = streamReader.ReadToEnd();
                streamReader.Close();
                fileStream.Close();
            } catch (Exception ex) {
                return null;
            }

            return Read(summaryData, requiredColumns);
        }

        private static List<Dictionary<string, object>> Read(string fileContents, List<string> requiredColumns = null) {
            List<Dictionary<string, object>> systemTable = new List<Dictionary<string, object>>();


            // Only the exact pair CRLF separates lines, so text with bare LF line ends stays one
            // line and fails the two-line check below; a final CRLF leaves an empty last line.
            string[]     arrayOfLines = fileContents.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            List<string> columnNames  = ReadLineToHeader(arrayOfLines[0]);
            if (columnNames == null) return null;

            // Every required name must appear in the header, compared exactly and
            // case-sensitively, or the whole read returns null.
            if (requiredColumns != null) {
                foreach (string item in requiredColumns) {
                    if (columnNames.Contains(item) == false) return null;
                }
            }

            // The input must have at least two lines; otherwise the read returns null.
            if (arrayOfLines.Length < 2) return null;
            Dictionary<string, string> columnTypes = ReadLineToTypes(arrayOfLines[1], columnNames);
            if (columnTypes == null) return null;

            // Data starts at the third line. An empty line, such as the one after a final CRLF,
            // becomes a row of nulls and is kept unless a required column is given, in which case
            // it is dropped.
            for (int i = 2; i <= arrayOfLines.Length - 1; i++) {
                string line = arrayOfLines[i];
                Dictionary<string, object> row = ReadLineToRow(line, columnNames, columnTypes, requiredColumns);
                if (row != null) systemTable.Add(row);
            }

            return systemTable;
        }

        /// <summary>
        /// Names are trimmed, so a name with a trailing space and the same name without one
        /// collide, and any duplicate makes the method return null; two empty header cells also
        /// count as duplicates.
        /// </summary>
        private static List<string> ReadLineToHeader(string line) {
            List<string> result = new List<string>();
            string[]     names  = line.Split((char)9);
            for (int i = 0; i <= names.Length - 1; i++) {
                string item = names[i];
                item = item.Trim();
                if (result.Contains(item) == false)
                    result.Add(item);
                else
                    return null;
            }

            return result;
        }

        /// <summary>
        /// Pairs each type cell with the header name at the same position, running to the longer of
        /// the two lists, and names extra type cells Untitled plus their index. Example: header A,
        /// B with types Integer, double, string gives A=integer, B=double, Untitled2=string.
        /// </summary>
        private static Dictionary<string, string> ReadLineToTypes(string line, List<string> columnNames) {
            Dictionary<string, string> result = new Dictionary<string, string>();

            string[] columnTypes = line.Split((char)9);

            for (int i = 0; i <= Math.Max(columnTypes.Length - 1, columnNames.Count - 1); i++) {
                string columnName = null;
                if (i < columnNames.Count)
                    columnName = columnNames[i];
                else
                    columnName = "Untitled" + i.ToString();

                string strColumnType = null;
                if (i < columnTypes.Length) strColumnType = columnTypes[i].Trim().ToLower();
                // A blank type cell still adds its column to the map, with null as the type, so
                // ReadLineToRow matches no case and every value in that column becomes null.
                if (string.IsNullOrEmpty(strColumnType)) strColumnType = null;

                result[columnName] = strColumnType;
            }

            return result;
        }

        /// <summary>
        /// Builds one row with an entry for every position up to the longer of the header and the
        /// cell list, or returns null when a required column has no converted value.
        /// </summary>
        private static Dictionary<string, object> ReadLineToRow(string                     line,
                                                                List<string>               columnNames,
                                                                Dictionary<string, string> columnTypes,
                                                                List<string>               requiredColumns) {
            Dictionary<string, object> result = new Dictionary<string, object>();

            string[] values = line.Split((char)9);

            for (int i = 0; i <= Math.Max(values.Length - 1, columnNames.Count - 1); i++) {
                string columnName = null;

                if (i < columnNames.Count)
                    columnName = columnNames[i];
                else
                    columnName = "Untitled" + i.ToString();

                string strColumnType = null;

                // Only positions past both the header and the type line are missing from the map,
                // and they are read as strings; a type name the switch does not list, like text,
                // leaves the value null.
                if (columnTypes.ContainsKey(columnName))
                    strColumnType = columnTypes[columnName];
                else
                    strColumnType = "string";

                string strValue = null;
                if (i < values.Length) strValue = values[i].Trim();
                if (string.IsNullOrEmpty(strValue)) strValue = null;

                // преобразование существующих значений в точные типы данных
                object value = null;

                switch (strColumnType) {
                        case "string":
                            // A cell wrapped in double quotes loses one quote at each end, so a
                            // cell written as "ab" with its quotes becomes ab; a lone quote
                            // character is kept.
                            if (strValue != null && strValue.Length > 1 && strValue.First() == '"' & strValue.Last() == '"')
                                value = strValue.Substring(1, strValue.Length - 2);
                            else
                                value = strValue;
                            break;

                        case "integer":
                            // The cell is parsed with the current culture after
                            // PrepareNumericValue; an empty cell or one that fails to parse stays
                            // null.
                            string valueToParseInteger = PrepareNumericValue(strValue);
                            int    intValue;
                            if (int.TryParse(valueToParseInteger, out intValue)) value = intValue;
                            break;

                        case "double":
                            string valueToParseDouble = PrepareNumericValue(strValue);
                            double doubleValue;
                            if (double.TryParse(valueToParseDouble, out doubleValue))
                                value = doubleValue;
                            break;

                        case "decimal":
                            string valueToParseDecimal = PrepareNumericValue(strValue);
                            decimal decimalValue;
                            if (decimal.TryParse(valueToParseDecimal, out decimalValue))
                                value = decimalValue;
                            break;

                        case "boolean":
                            bool boolValue;
                            // bool.TryParse accepts True or False in any letter case; values such
                            // as 1, 0, yes or no give null.
                            if (bool.TryParse(strValue, out boolValue)) value = boolValue;
                            break;
                }

                // Если колонка обязательна, то её невозможно прочитать - вернем null
                bool oIsRequiredСolumn = false;
                // A required column whose value is null, because its cell is empty, unparsable or
                // of a blank or unknown type, discards the whole row.
                if (requiredColumns != null && requiredColumns.Contains(columnName))
                    oIsRequiredСolumn = true;

                if (oIsRequiredСolumn)
                    // если значение обязательно, то пустую строку не записываем
                    if (value == null)
                        return null;

                // Every header column gets a key even when its cell is missing, with null as the
                // value; extra cells add Untitled keys.
                result[columnName] = value;
            }

            return result;
        }

        /// <summary>
        /// Turns both dot and comma into the current culture's decimal separator. Example: under a
        /// comma culture 2.5 becomes 2,5, and under a dot culture 2,5 becomes 2.5; a value like
        /// 1,234.5 becomes 1.234.5 under a dot culture and does not parse.
        /// </summary>
        private static string PrepareNumericValue(string strValue) {
            string result = strValue;

            if (result != null) {
                string decimalSeparator =
                    System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                if (decimalSeparator != ".") result = result.Replace(".", decimalSeparator);
                if (decimalSeparator != ",") result = result.Replace(",", decimalSeparator);
            }

            return result;
        }
    }
}
