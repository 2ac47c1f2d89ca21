/*
 * Small helpers over Revit elements and element containers: resolving an element's type, copying
 * an ElementSet or ElementArray into a List, and testing an element's category against an optional
 * predicate.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.ExtensionMethods
{
    public static class ElementExtensionMethods
    {
        public static ElementType GetTypeElement(this Element e)
        {
            return ElementInfoUtils.GetElementType(e);
        }

        public static List<Element> ConvertToList(this ElementSet elSet)
        {
            var elementList = new List<Element>();
            // Any exception during enumeration is swallowed, so the list holds only the elements
            // read before the failure, possibly none.
            try
            {
                foreach (Element e in elSet) elementList.Add(e);
            }
            catch { }

            return elementList;
        }

        public static bool IsValidCategory(this Element e, Predicate<Category> predicate)
        {
            bool isValid = false;

            try
            {
                // False when the element or its category is null or the category id is
                // InvalidElementId; otherwise the predicate decides, or true if none is given, and
                // a throwing predicate also gives false.
                if (e?.Category != null && e?.Category?.Id != ElementId.InvalidElementId)
                {
                    isValid = true;

                    if (predicate != null)
                    {
                        isValid = predicate(e.Category);
                    }
                }
            }
            catch {}

            return isValid;
        }

        public static List<Element> ConvertToList(this ElementArray elArray)
        {
            var elementList = new List<Element>();
            try
            {
                foreach (Element e in elArray) elementList.Add(e);
            }
            catch { }

            return elementList;
        }
    }
}
