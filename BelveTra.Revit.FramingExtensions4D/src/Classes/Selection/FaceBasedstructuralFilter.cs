/*
 * Selection filter that accepts only structural framing or structural connection family instances
 * whose family is face-hosted; every reference pick is refused.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class FaceBasedstructuralFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            if (element != null && element.Category != null)
            {
                if (element is FamilyInstance)
                {
                    var fam = element as FamilyInstance;
                    // Category is compared by integer id against the two built-in categories.
                    if (fam != null && (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming ||
                                        element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructConnections))
                        try
                        {
                            // If reading the hosting behaviour throws, execution falls through to
                            // return false.
                            return fam.Symbol.GetFamilyHostingBehavior() == FamilyHostingBehavior.Face;
                        }
                        catch
                        {
                        }
                }

                return false;
            }

            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
