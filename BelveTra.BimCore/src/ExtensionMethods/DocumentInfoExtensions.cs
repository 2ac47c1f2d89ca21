/*
 * Finds the Revit Category for a built-in category by asking each document in turn and returning
 * the first non-null result.
 */
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.ExtensionMethods
{
    public static class DocumentInfoExtensions
    {
        public static Category GetCategory(this IEnumerable<DocumentInfo> docInfos, BuiltInCategory bic)
        {
            try
            {
                // Documents are tried in sequence order, and entries whose Doc is null are
                // skipped.
                foreach (var doc in docInfos)
                {
                    if (doc.Doc != null)
                    {
                        Category cat = Category.GetCategory(doc.Doc, bic);
                        if (cat != null)
                        {
                            return cat;
                        }
                    }
                }
            }
            catch
            {
            }
            // Reached when no document yields the category, when the sequence is empty, or after
            // any exception, including a null docInfos.
            return null;
        }
    }
}
