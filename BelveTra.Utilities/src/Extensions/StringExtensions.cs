/*
 * String helpers for culture-aware containment and equality, date validation, spacing before
 * capitals and capitalizing the first letter.
 */
using System;
using System.Text;

namespace BelveTra.Utilities.Extensions
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comparison)
        {
            if (toCheck == null)
            {
                return false;
            }
            
            // A null toCheck returned false above, but an empty one matches at index 0 and gives
            // true. A null source throws here.
            return source.IndexOf(toCheck, comparison) >= 0;
        }
        
        public static bool CaseNotSensitiveEquality(this string source, string other)
        {
            return source.Equals(other, StringComparison.InvariantCultureIgnoreCase);
        }
        
        public static bool IsValidDate(this string source)
        {
            DateTime date;
            // Parses with the current culture and discards the parsed value, since only success
            // matters.
            return DateTime.TryParse(source, out date);
        }

        /// <summary>
        /// Inserts a space before every uppercase letter after the first character, even one
        /// already preceded by a space. HelloWorld gives Hello World, but Hello World gives two
        /// spaces between the words.
        /// </summary>
        public static string AddSpacesBeforeUppers(this string source)
        {
            if (source.Length == 0)
            {
                return source;
            }

            StringBuilder sb = new StringBuilder(source.Length);
            sb.Append(source[0]);
            for (int i = 1; i < source.Length; i++)
            {
                if (char.IsUpper(source[i]))
                {
                    sb.Append(' ');
                }

                sb.Append(source[i]);
            }

            return sb.ToString();
        }
        
        public static string AddSapcesBeforeUpper(this string str)
        {
            if (str == "")
            {
                return "";
            }

            StringBuilder newStr = new StringBuilder(str.Length * 2);
            newStr.Append(str[0]);
            for (int i = 1; i < str.Length; i++)
            {
                // Unlike AddSpacesBeforeUppers, no space is added when the previous character is
                // already a space. Hello World stays unchanged, while HelloWorld becomes Hello
                // World.
                if (char.IsUpper(str[i]) && (str[i - 1] != ' '))
                {
                    newStr.Append(' ');
                }

                newStr.Append(str[i]);
            }

            return newStr.ToString();
        }
        
        public static string FirstLetterToUpper(this string str)
        {
            if (str == null)
                return null;

            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            // Strings of length 0 or 1 are upper-cased whole, so an empty string stays empty.
            return str.ToUpper();
        }
    }
}
