namespace BelveTra.Revit.Extentions.IFC
{
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    /// <summary>
    /// Lets the user pick only imported objects (family instances) of the given categories; native
    /// pipes and ducts are allowed too when allowMepCurves is set.
    /// </summary>
    public class IfcFilter : ISelectionFilter
    {
        private readonly BuiltInCategory[] _categories;
        private readonly bool _allowMepCurves;

        public IfcFilter(BuiltInCategory[] categories, bool allowMepCurves)
        {
            _categories = categories;
            _allowMepCurves = allowMepCurves;
        }

        public bool AllowElement(Element elem)
        {
            if (elem.Category == null || !_categories.Any(c => (int)c == elem.Category.Id.IntegerValue))
            {
                return false;
            }
            return elem is FamilyInstance || (_allowMepCurves && elem is MEPCurve);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
