/*
 * Accepts elements that the inherited stud filter allows and whose stud info records a StudUid
 * other than the element's own UniqueId.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class CopiedFrameElementFilter : StudSelectionFilter
    {
        public override bool AllowElement(Element element)
            => base.AllowElement(element)
            && StudInfo.GetStudInfoFromElement(element).StudUid != element.UniqueId;
    }
}
