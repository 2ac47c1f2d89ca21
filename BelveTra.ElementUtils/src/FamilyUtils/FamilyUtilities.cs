/*
 * Maps elements to their Revit families: an element that is itself a Family is kept as is, a
 * FamilySymbol contributes its Family, and anything else is set aside. ExtractUniqueFamilies runs
 * the same extraction and then keeps one family per Id.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelveTra.Utilities;
using System.Windows.Documents;
using BelveTra.CollectionExtensions;

namespace BelveTra.ElementUtils.FamilyUtils
{
    public static class FamilyUtilities
    {
        public static List<Autodesk.Revit.DB.Family> ExtractUniqueFamilies<T>(List<T> elements)
            where T : Autodesk.Revit.DB.Element
        {
            // The list of non-family elements is discarded here. Example: two FamilySymbols of the
            // same family give two entries from ExtractFamilies but one after the Id-based
            // distinct.
            var families =
                ExtractFamilies(elements,
                    out var notBelongingToFamily);

            return families.DistinctByExt(x => x.Id).ToList();
        }

        public static List<Autodesk.Revit.DB.Family> ExtractFamilies<T>(List<T> elements,
            out List<Element> notBelongingToFamily)
            where T : Autodesk.Revit.DB.Element
        {
            var uniqueFamilies = new List<Autodesk.Revit.DB.Family>();
            notBelongingToFamily = new List<Element>();
            // A null input list gives two empty lists; null or non-family items land in
            // notBelongingToFamily, and duplicate families are kept.
            if (elements != null)
                foreach (var element in elements)
                {
                    var family = ExtractFamily(element);
                    if (family != null)
                        uniqueFamilies.Add(family);
                    else
                        notBelongingToFamily.Add(element);
                }

            return uniqueFamilies;
        }

        private static Autodesk.Revit.DB.Family ExtractFamily(Element element)
        {
            Autodesk.Revit.DB.Family family = null;
            if (element != null)
            {
                family = element as Autodesk.Revit.DB.Family;
                if (family is null)
                {
                    var fs = element as Autodesk.Revit.DB.FamilySymbol;
                    if (fs != null) family = fs.Family;
                }
            }

            return family;
        }
    }
}
