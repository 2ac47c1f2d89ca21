/*
 * Decides which elements the user may pick when selecting framing assemblies. It accepts an
 * assembly instance that has extended data. It also accepts, when enabled, an element inside an
 * assembly whose instance has extended data. References are never restricted.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly
{
    public class FramingAssemblySelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// When false, only the assembly elements themselves can be picked, not their members.
        /// </summary>
        readonly bool _allowAssemblyNestedElements;
        public FramingAssemblySelectionFilter(bool allowAssemblyNestedElements)
        {
            _allowAssemblyNestedElements = allowAssemblyNestedElements;
        }


        public bool AllowElement(Element elem)
        {
            try
            {
                // A null element, or one without a category, falls through and is rejected.
                if (elem?.Category != null)
                {
                    if (CategoryUtils.IsElementOfCategory(elem, BuiltInCategory.OST_Assemblies))
                    {
                        if (elem.HasExtendedData())
                            return true;
                    }
                    else if (_allowAssemblyNestedElements
                      && elem.AssemblyInstanceId != ElementId.InvalidElementId
                      && CollectorUtils.GetElement(elem.Document, elem.AssemblyInstanceId) is AssemblyInstance assemblyInstance
                      && assemblyInstance.HasExtendedData())
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }


        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
