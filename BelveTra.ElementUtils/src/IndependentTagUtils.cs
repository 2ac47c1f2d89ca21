/*
 * Creates independent tags for elements in a view and finds tag family types whose tag category
 * name is derived from an element's category name. The two static methods share no state and need
 * no call order.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils;

public static class IndependentTagUtils
{
    public static IndependentTag CreateTag(this Document doc, View currentView, Element element,
        bool useLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ point)
    {
        Reference reference;
        IList<Subelement> subelements;
        try
        {
            reference = new Reference(element);
            // Rebar is tagged through the reference of its first subelement when it has one;
            // otherwise the whole element's reference is used.
            if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rebar)
            {
                subelements = element.GetSubelements();
                if (subelements.Count > 0)
                    reference = subelements.FirstOrDefault()!.GetReference();
            }

            return IndependentTag.Create(doc, currentView.Id,
                reference, useLeader, tagMode, tagOrientation, point);
        }
        catch { }
        // Any exception while building the reference or creating the tag is swallowed, so callers
        // must handle a null result.
        return null;
    }
        
    public static List<FamilySymbol> GetTagCategoryForElement(Element element)
    {
        string cName = element.Category.Name;
        // The first try treats the last character as a plural s, so Walls gives Wall Tags.
        List<FamilySymbol> tagCategories = new FilteredElementCollector(element.Document)
            .OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
            .Where(f => f.Family.FamilyCategory.IsTagCategory && f.Family.FamilyCategory.Name == cName.Remove(cName.Length - 1) + " Tags")
            .ToList();
        if (tagCategories.Count == 0)
        {
            // Names ending in ies become ys, so Assemblies gives Assemblys and then Assembly Tags.
            if (cName.EndsWith("ies"))
            {
                cName = cName.Remove(cName.Length - 3) + "ys";
                tagCategories = new FilteredElementCollector(element.Document)
                    .OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                    .Where(f => f.Family.FamilyCategory.IsTagCategory && f.Family.FamilyCategory.Name == cName.Remove(cName.Length - 1) + " Tags")
                    .ToList();
            }
        }
        // The last try appends Tags to the current name, as in Structural Rebar Tags; an empty
        // list means no match.
        if (tagCategories.Count == 0)
        {
            tagCategories = new FilteredElementCollector(element.Document)
                .OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(f => f.Family.FamilyCategory.IsTagCategory && f.Family.FamilyCategory.Name == cName + " Tags")
                .ToList();
        }
        return tagCategories;
    }
}
