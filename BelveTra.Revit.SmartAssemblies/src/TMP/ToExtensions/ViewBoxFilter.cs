/*
 * Gathers the ids of non-type elements in a view once, at construction, then answers whether a
 * given element is among them.
 */
using System.Linq;
using System.Collections.Generic;
using System;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.SmartAssemblies.TMP.ToExtensions
{
  public class ViewBoxFilter
  {
      readonly List<ElementId> _visibleIds;
      public ViewBoxFilter(View v)
      {
          try
          {
              _visibleIds = (new FilteredElementCollector(v.Document, v.Id)
                .WhereElementIsNotElementType()
                .ToElementIds()).ToList();
          }
          catch
          {
          }
      }
      public bool Allow(Element element)
      {
          try
          {
              if (element != null)
              {
                  return _visibleIds.Contains(element.Id);
              }
          }
          catch
          {
          }

          // A null element, or any exception such as a failed collection leaving the id list null,
          // ends up allowing the element.
          return true;
      }
  }
}
