/*
 * Limits picking to elements a hanger may attach to: roofs, floors, structural foundations,
 * structural framing and reference planes. A category filter built from the static list makes the
 * first cut. AllowElement then narrows two categories: foundations must be a Floor whose type is a
 * foundation slab, and only ReferencePlane instances are accepted from the lines category.
 * Exceptions and references are both rejected.
 */
using BelveTra.ElementUtils.SelectionFilter;
using ElementCategoryFilter = BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.Extentions.MEP.Common
{
    public class HangerAttachesToFilter : ISelectionFilter
    {
        private ElementCategoryFilter _categoryFilter;
        /// <summary>
        /// Shared by all instances and read when each filter is constructed.
        /// </summary>
        public static BuiltInCategory[] _allowedCategories =
        { 
            BuiltInCategory.OST_Roofs, 
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_StructuralFoundation,
            BuiltInCategory.OST_StructuralFraming,  
            BuiltInCategory.OST_CLines
        };
        public HangerAttachesToFilter()
        {
            _categoryFilter = new ElementCategoryFilter(_allowedCategories, false);
        }

        public bool AllowElement(Element elem)
        {
            try
            {
                if (_categoryFilter.AllowElement(elem))
                {
                    // A foundation family instance such as a footing is not a Floor, so it ends at
                    // the return false below.
                    if (elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFoundation)
                    {
                        // In Revit 2021.0 there are problems with Floor type selection inside Family:
                        // Revit API doesn't work for Floor type though Revit UI works fine for Floor type.
                        // So We are forced to allow select foundation floor only
                        if (elem is Floor floor)
                        {
                            if (floor.FloorType is not null)
                            {
                                if (floor.FloorType.IsFoundationSlab)
                                    return true;
                            }
                        }
                        return false;
                    }
                    // Other elements in this category are rejected; only reference planes pass.
                    if (elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_CLines)
                    {
                        if (elem is not ReferencePlane)
                            return false;
                    }

                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Only whole elements can be picked.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
        /// <summary>
        /// The text is fixed and not built from _allowedCategories, so any change to that array
        /// needs a matching edit here.
        /// </summary>
        public string GetCategoryListAsString()
        {
            return "Roofs, Floors, Structural Foundations, Structural Framing, RefrecePlane";
        }
    }
}
