/*
 * Reads the elements currently selected in the Revit UI and wraps each in an element-and-document
 * holder. A filtered variant drops entries whose id or category id is the invalid id.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.BimCore.Models.BimElement;

namespace BelveTra.BimCore.Utils;

public class SelectionUtils
{
    public static IEnumerable<ElementAndDocInstance> GetValidSelectedElements(UIDocument uiDocument)
        => GetSelectedElements(uiDocument)
            .Where(e => e?.E?.Id != ElementId.InvalidElementId && e?.E?.Category?.Id != ElementId.InvalidElementId);

    public static IEnumerable<ElementAndDocInstance> GetSelectedElements(UIDocument uiDocument)
    {
        // The selection is read only when enumeration begins, and invalid ids are skipped before
        // any element lookup.
        var selectionIds = uiDocument.Selection.GetElementIds(); // узнаем id выбранных элемнтов

        if (!selectionIds.IsNullOrEmpty())
        {
            foreach (var id in selectionIds)
            {
                if (id != ElementId.InvalidElementId)
                {
                    yield return new ElementAndDocInstance { E = CollectorUtils.GetElement(uiDocument, id) };
                }
            }
        }
    }
}
