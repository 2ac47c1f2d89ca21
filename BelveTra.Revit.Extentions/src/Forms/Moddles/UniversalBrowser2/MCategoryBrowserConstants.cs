/*
 * Holds the Title and HashCode column names as static fields that any code can reassign.
 */
using System;
using System.Runtime.Versioning;

namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{
    public class MCategoryBrowserConstants
    {
        public static string ColumnName_Title = "Title";
        public static string ColumnName_HashCode = "HashCode";

    }
}
