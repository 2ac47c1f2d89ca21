/*
 * Selection filter that accepts elements with a categorised location line, by default only family
 * instances; every reference pick is refused.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class LocationLineSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Public and mutable, so a caller can set it to false before picking to allow other
        /// element kinds with a location line.
        /// </summary>
        public bool OnlyFamilyInstance = true;

        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                    return false;
                if (OnlyFamilyInstance)
                    if (!(element is FamilyInstance))
                        return false;
                // An element whose location line cannot be read, because it returns null or
                // throws, is rejected.
                try
                {
                    return element.GetLocationCurveLineAsCopy() != null;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
