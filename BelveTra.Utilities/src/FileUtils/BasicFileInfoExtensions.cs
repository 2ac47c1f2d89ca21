/*
 * Returns the document version reported by a Revit BasicFileInfo, converted to a string.
 */
using System;
using Autodesk.Revit.DB;

namespace BelveTra.Utilities.FileUtils
{
    #region Extension

    public static class BasicFileInfoExtensions
    {
        public static String GetSavedInVersion(this BasicFileInfo bfi)
        {
            return bfi.GetDocumentVersion().ToString();
        }
    }

    #endregion
}
