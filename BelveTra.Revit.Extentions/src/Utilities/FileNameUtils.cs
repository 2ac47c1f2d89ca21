using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Utilities
{
    public static class FileNameUtils
    {
        /// <summary>
        /// Determines whether [is file name valid] [the specified file name].
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static bool IsFileNameValid(this string fileName, bool showDialog = true)
        {
            // An empty or null name counts as invalid, so the warning also shows for a blank name.
            var isValid = IsValidFileName(fileName);
            // The non-short-circuit & is harmless here because both sides are plain bools.
            if (!isValid & showDialog)
            {
                // The aggregate starts from an empty string, so the list shown begins with ", "
                // before the first character.
                var invalidSymbols = Path.GetInvalidFileNameChars().Aggregate("", (x, y) => $"{x}, {y}");
                var message = string.Format(Localization.GetString("globalMessageFileNameIsNotValid"), invalidSymbols);
                MessageBoxUtilities.ShowMessage1(message, MessageBoxIcon.Exclamation, true, false);
            }

            return isValid;
             
        }

        /// <summary>
        /// Determines whether [is file name valid] [the specified file name].
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private static bool IsValidFileName(string fileName)
        {
            return !String.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Shows the invalid files massage.
        /// </summary>
        /// <param name="invalidFileNames">The invalid file names.</param>
        public static void ShowInvalidFilesMassage(List<string> invalidFileNames)
        {
            var invalidSymbols = Path.GetInvalidFileNameChars().Aggregate("", (x, y) => string.Concat(x, ", ", y));
            // The first name seeds the aggregate and the rest are appended, so an empty list
            // throws on index 0 instead of showing a message.
            var invalidNames = invalidFileNames.Skip(1).Aggregate("\"" + invalidFileNames[0] + "\"", (x, y) => $"{x}, \"{y}\"");
            var message = string.Format(Localization.GetString("globalMessageFileNamesAreInvalid"), invalidNames, invalidSymbols);
            MessageBoxUtilities.ShowMessage1(message, MessageBoxIcon.Exclamation, true, false);
        }

        /// <summary>
        /// Fixes the file name valid.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static string FixFileNameValid(string fileName)
        {
            // If anything fails, for example a null name, the input is returned unchanged.
            try
            {
                var newName = "";
                foreach (var t in fileName)
                {
                    var symbol = t;
                    // Each invalid character is replaced one for one by "_", so the length stays
                    // the same; "a:b" becomes "a_b".
                    if (Path.GetInvalidFileNameChars().Any(x => x == symbol))
                    {
                        newName += "_";
                    }
                    else
                    {
                        newName += symbol.ToString();
                    }
                }
                return newName;
            }
            catch
            {
                // ignored
            }

            return fileName;
        }
    }
}
