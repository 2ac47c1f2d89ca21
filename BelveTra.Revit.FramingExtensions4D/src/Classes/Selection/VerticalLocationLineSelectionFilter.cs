/*
 * Selection filter that accepts family instances whose location line is vertical by the geometry
 * helper's test; every reference pick is refused.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class VerticalLocationLineSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                    return false;
                if (element is FamilyInstance)
                {
                    var fam = element as FamilyInstance;
                    if (fam != null)
                        try
                        {
                            // A missing location line makes this throw, and the catch turns it
                            // into a rejection.
                            return fam.GetVectorOfElementLocationLine().IsVertical();
                        }
                        catch
                        {
                            return false;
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
