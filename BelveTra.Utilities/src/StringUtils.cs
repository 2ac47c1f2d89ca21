using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Utilities
{
    /// <summary>
    /// File name checks and the letter/number suffixes of type names ("Type-1", "Type-A", "Type-a").
    /// </summary>
    public static class StringUtils
    {
        /// <summary>True when the text reads as a number (current culture).</summary>
        public static bool IsNumeric(this string text) => double.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out _);

        // Characters Windows does not allow anywhere in a path.
        private static readonly char[] InvalidPathChars = "<>\"|?*".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        // ... and those a single file name can't hold besides.
        private static readonly char[] InvalidNameChars = InvalidPathChars.Concat(":\\/").ToArray();

        /// <summary>
        /// Trims the name (or full path) and replaces the characters a path can't hold with '_'.
        /// Drive and folder separators are kept.
        /// </summary>
        public static string PrepareFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return fileName;
            return new string(fileName.Trim().Select(c => InvalidPathChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// True when the name is blank or holds a character a file name can't hold (010's
        /// StringUtilities.CheckForValidName rejects a name on true).
        /// </summary>
        public static bool CheckForValidName(string name)
            => string.IsNullOrWhiteSpace(name) || name.IndexOfAny(InvalidNameChars) >= 0;

        public static List<string> Clone(List<string> list) => list == null ? null : new List<string>(list);

        /// <summary>
        /// True when text starts with start (ordinal); false when either is null.
        /// </summary>
        public static bool CompareByLeft(string text, string start)
            => text != null && start != null && text.StartsWith(start, StringComparison.Ordinal);

        /// <summary>
        /// Splits a list kept in one string (items separated by ';' or new lines) into its trimmed items.
        /// </summary>
        public static string[] GetParsedStringData(string data)
            => (data ?? string.Empty).Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();

        /// <summary>
        /// The part of name after the last separator; empty when there is no separator or nothing after it.
        /// </summary>
        public static string getSymbolsAfterSeparator(string name, string separator)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(separator)) return string.Empty;
            int i = name.LastIndexOf(separator, StringComparison.Ordinal);
            return i < 0 ? string.Empty : name.Substring(i + separator.Length);
        }

        public static bool IsLower(string symbol) => !string.IsNullOrEmpty(symbol) && symbol.All(c => c >= 'a' && c <= 'z');

        public static bool IsUpper(string symbol) => !string.IsNullOrEmpty(symbol) && symbol.All(c => c >= 'A' && c <= 'Z');

        /// <summary>
        /// Column-style rank of an upper case suffix: A = 1, Z = 26, AA = 27.
        /// </summary>
        public static int LetterToNumber(string symbol) => symbol.Aggregate(0, (n, c) => n * 26 + (c - 'A' + 1));

        public static int LetterToNumberLower(string symbol) => LetterToNumber(symbol.ToUpperInvariant());

        /// <summary>
        /// The suffix after symbol: "1" gives "2", "A" gives "B", "Z" gives "AA", "az" gives "ba".
        /// Anything else gets "1" appended.
        /// </summary>
        public static string getNextSymbolFromSymbol(string symbol)
        {
            if (int.TryParse(symbol, out int number)) return (number + 1).ToString();
            bool upper = IsUpper(symbol);
            if (!upper && !IsLower(symbol)) return symbol + "1";
            int n = LetterToNumber(symbol.ToUpperInvariant()) + 1;
            string result = string.Empty;
            for (; n > 0; n = (n - 1) / 26) result = (char)('A' + (n - 1) % 26) + result;
            return upper ? result : result.ToLowerInvariant();
        }
    }
}
