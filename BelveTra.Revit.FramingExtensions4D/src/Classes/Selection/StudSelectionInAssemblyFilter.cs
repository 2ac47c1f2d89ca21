/*
 * Selection filter that accepts family instances in an allowed category that belong to an assembly
 * and carry stud info; every reference pick is refused.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class StudSelectionInAssemblyFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                    return false;
                // Categories outside the global list of allowed category ids are rejected before
                // any stud data is read.
                if (!GLOBAL_PARAMETERS.allowedCategoriesInt.Contains(element.Category.Id.IntegerValue))
                    return false;
                // Elements not placed in any assembly have an invalid assembly id and are
                // rejected.
                if (element.AssemblyInstanceId == ElementId.InvalidElementId)
                    return false;
                if (element is FamilyInstance)
                {
                    var fam = element as FamilyInstance;
                    if (fam != null)
                    {
                        try
                        {
                            // An exception from the stud info check counts the same as having no
                            // stud info.
                            if (StudInfo.HasStudInfo(fam)) return true;
                        }
                        catch
                        {
                        }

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
