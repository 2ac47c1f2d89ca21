/*
 * Reads a file's last write time in local time. When the file is missing or the read fails, it
 * returns a sentinel instead of throwing.
 */
using System;
using System.IO;

namespace BelveTra.Utilities.FileUtils
{
    public static class FileInfoUtils
    {
        /// <summary>
        /// Gets the file last write time.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="format">The format.(d - should use DateTime pattern)</param>
        /// <returns></returns>
        public static String GetFileLastWriteTime(string filePath, string format = "")
        {
            try
            {
                if (InputOutputUtilities.FileExists(filePath))
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(filePath);
                    // A null, empty or whitespace format uses default formatting. Any other format
                    // goes to ToString, and an invalid one throws into the catch, giving an empty
                    // string.
                    if (String.IsNullOrWhiteSpace(format))
                    {
                        return lastWriteTime.ToString();
                    }
                    return lastWriteTime.ToString(format);
                }
            }
            catch
            {
            }

            return String.Empty;
        }

        public static DateTime GetLastWriteTime(string filePath)
        {
            try
            {
                if (InputOutputUtilities.FileExists(filePath))
                {
                    return File.GetLastWriteTime(filePath);
                }
            }
            catch
            {
            }

            // DateTime.MinValue stands for a missing file or a failed read.
            return DateTime.MinValue;
        }
    }
}
