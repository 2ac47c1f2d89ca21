/*
 * Selection filter accepting elements of one built-in category that carry
 * CreatedPanelPersistanceSchema host data; every reference is allowed.
 */
using BelveTra.SplitExtentions.Persistance.Schemas;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.SplitExtentions.Selection.SelectionFilters;

public class HasSidePanelPersistance : ISelectionFilter
{
    private BuiltInCategory _category;

    public HasSidePanelPersistance(BuiltInCategory category)
    {
        _category = category;
    }

    public bool AllowElement(Element element)
    {
        // Category is null-checked before its Id is read, because some Revit elements have no
        // category; the enum is cast to its integer id for comparison.
        if (element != null &&
            CreatedPanelPersistanceSchema.HasHostInfo(element) &&
            element.Category != null &&
            element.Category.Id.IntegerValue == (int)_category)
        {
            return true;
        }

        return false;
    }

    public bool AllowReference(Reference r, XYZ point)
    {
        // Unlike the layout-curve filters, references are never rejected here.
        return true;
    }
}
