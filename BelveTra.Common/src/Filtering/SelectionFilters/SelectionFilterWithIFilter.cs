/*
 * Limits interactive Revit element picking to elements that pass several checks and then a
 * supplied IFilter. Elements already selected are rejected, as are elements without a valid
 * category. When they have entries, the category list and the unique-id list also act as
 * allow-lists.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Utilities;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Common.Filtering.SelectionFilters
{
  public class SelectionFilterWithIFilter : ISelectionFilter
  {
    /// <summary>
    /// These entries are compared with Element.UniqueId, so they must hold unique ids, not
    /// ElementId values.
    /// </summary>
    public List<string> AlreadySelectedGuids { get; set; } = new List<string>();
    public List<string> AvailableElementUID { get; set; } = new List<string>();
    public List<BuiltInCategory> AvailableCategories { get; set; } = new List<BuiltInCategory>();

    private IFilter<Element> _filter;

    public SelectionFilterWithIFilter (IFilter<Element> filter) { _filter = filter; }

    public bool AllowElement (Element elem)
    {
      try {
        // This rejects null elements, elements without a category, elements whose category id is
        // invalid, and elements whose UniqueId is already in AlreadySelectedGuids.
        if (elem?.Category == null || elem.Category.Id == ElementId.InvalidElementId || !AlreadySelectedGuids.All (x => x != elem.UniqueId))
          return false;
        // The category id's integer value is cast to BuiltInCategory for the comparison, so only
        // built-in categories can pass this list.
        if (!AvailableCategories.IsNullOrEmptyIList() && AvailableCategories.All(bic=> bic != (BuiltInCategory)elem.Category.Id.IntegerValue))
          return false;
        if (!AvailableElementUID.IsNullOrEmptyIList() && AvailableElementUID.All (uid => uid != elem.UniqueId))
          return false;

        return _filter.Belongs (elem);
      } catch { }
      return false;
    }
    /// <summary>
    /// Always false, so only whole elements can be picked and references cannot.
    /// </summary>
    public bool AllowReference (Reference reference, XYZ position) => false;
  }
}
