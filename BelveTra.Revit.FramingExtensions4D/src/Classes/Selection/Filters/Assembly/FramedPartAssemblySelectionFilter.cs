/*
 * Lets the user pick only assembly elements whose stored frame-assembly info marks them as framed
 * parts; reference picking is always refused.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly
{
    public class FramedPartAssemblySelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            try
            {
                if (CategoryUtils.IsElementOfCategory(elem, BuiltInCategory.OST_Assemblies))
                {
                    // If Get returns null, the null-conditional comparison is false and the
                    // assembly is rejected.
                    var info = FrameAssemblyInfoExtensions.Get(elem);
                    if (info?.FrameAssemblyType == FrameAssemblyType.FramedPart)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            // Any exception thrown while checking the category or reading the stored info is
            // swallowed, so the element is treated as not selectable.
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
