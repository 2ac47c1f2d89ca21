/*
 * Collects the distinct category, family and type name triples of all non-type elements in the
 * active document. ElementCategoryFamilyType carries one such triple as three public string
 * fields.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.UValue
{
    public class ElementCategoryFamilyType
    {
        public string elementCategory;
        public string familyName;
        public string familyType;
    }

    public static class ElementGetter
    {
        /// <summary>
        /// Category, family and type of every placed element of the active model, each combination once.
        /// </summary>
        public static List<ElementCategoryFamilyType> GetAllModelCategoriesFamiliesAndTypes(UIApplication uiApp)
        {
            Document document = uiApp.ActiveUIDocument.Document;
            var result = new List<ElementCategoryFamilyType>();
            // Names, not ids, form the key, so types that share all three names appear once. The
            // result keeps the order in which the collector first met each triple.
            var seen = new HashSet<(string, string, string)>();

            foreach (Element element in new FilteredElementCollector(document).WhereElementIsNotElementType())
            {
                ElementType type = document.GetElement(element.GetTypeId()) as ElementType;

                // Elements with no category, or whose type id doesn't resolve to an ElementType
                // (for example an invalid id), are skipped.
                if (element.Category == null || type == null)
                    continue;

                // HashSet.Add returns false for a triple already seen, so each combination is
                // added only once.
                if (seen.Add((element.Category.Name, type.FamilyName, type.Name)))
                    result.Add(new ElementCategoryFamilyType { elementCategory = element.Category.Name, familyName = type.FamilyName, familyType = type.Name });
            }

            return result;
        }
    }
}
