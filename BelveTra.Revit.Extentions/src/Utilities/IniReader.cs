using System;
using System.IO;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Reads values from an ini file ("[Section]" lines and "Key=Value" lines below them).
    /// </summary>
    public class IniReader
    {
        private readonly string _fileName;

        public IniReader(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>The key's value in the section, or the default when the file, section or key is missing.</summary>
        public string ReadString(string section, string key, string defaultValue)
        {
            if (!File.Exists(_fileName))
                return defaultValue;
            string current = null;
            foreach (var raw in File.ReadAllLines(_fileName))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    var name = line.Substring(0, line.IndexOf('=')).Trim();
                    if (string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
