/*
 * Checks file names against Path.GetInvalidFileNameChars, shows localized message boxes listing
 * bad names, and replaces invalid characters with underscores.
 */
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace BelveTra.Utilities.FileUtils
{
    public static class FileNameUtils
    {
        public static bool IsFileNameValid(string fileName, bool showDialog = true)
        {
            bool validName = IsValidFileName(fileName);
            // The invalid characters are joined from an empty seed, so the list starts with a
            // separator. For < and > it reads ", <, >".
            if (!validName & showDialog)
            {
                MessageBox.Show(String.Format(Localization.GetString("globalMessageFileNameIsNotValid"), fileName,
                    Path.GetInvalidFileNameChars().Aggregate("", (x, y) => x + ", " + y)));
            }

            return validName;
        }

        static bool IsValidFileName(string fileName)
        {
            // Null or empty names are invalid, as is any name containing an invalid file name
            // character.
            return !String.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static void ShowInvalidFilesMassage(List<string> invalidFileNames)
        {
            // Needs at least one name, because the first one seeds the list. Names are quoted and
            // comma-separated, so a and b give "a", "b".
            string messageWindow = String.Format(Localization.GetString("globalMessageFileNamesAreInvalid"),
                                    invalidFileNames.Skip(1).Aggregate("\"" + invalidFileNames[0] + "\"", (x, y) => x + ", \"" + y + "\""),
                                    Path.GetInvalidFileNameChars().Aggregate("", (x, y) => x + ", " + y));
            MessageBox.Show(messageWindow);
        }

        public static string FixFileNameValid(string fileName)
        {
            try
            {
                string newName = "";
                foreach (char c in fileName)
                {
                    // Each invalid character becomes one underscore, so the length is kept: a?b
                    // becomes a_b.
                    if (Path.GetInvalidFileNameChars().Any(x => x == c))
                    {
                        newName += "_";
                    }
                    else
                    {
                        newName += c;
                    }
                }
                return newName;
            }
            catch
            {
            }
            // Reached if the loop throws, for example on a null name, which is then returned
            // unchanged.
            return fileName;
        }
    }
}
