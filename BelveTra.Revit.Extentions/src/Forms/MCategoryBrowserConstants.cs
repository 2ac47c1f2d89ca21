/*
 * Holds two public static strings, "Title" and "HashCode", for use as column names.
 */
using System;

namespace BelveTra.Revit.Extentions.Forms
{
    public class MCategoryBrowserConstants
    {
        public MCategoryBrowserConstants()
        {
        }

        public static string ColumnName_Title = "Title";

        public static string ColumnName_HashCode = "HashCode";
        
    }
}
