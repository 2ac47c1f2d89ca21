/*
 * Selection filter that accepts an element only when its own frame, found through its stud data,
 * lists it as a horizontal stud; the document is used for that search.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class OnlyHorizontalStudWithFrameDataSelectionFilter : ISelectionFilter
    {
        private readonly Document _doc;

        public OnlyHorizontalStudWithFrameDataSelectionFilter(Document doc)
        {
            _doc = doc;
        }

        public bool AllowElement(Element elem)
        {
            try
            {
                if (elem != null)
                {
                    // The frame comes from the element itself through `GetFrameFromStud`, so no
                    // frame has to be supplied when the filter is created.
                    var frame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(elem);
                    if (frame != null)
                        if (frame.SearchAnyHorizontalStud(elem.UniqueId, _doc) != null)
                            return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
