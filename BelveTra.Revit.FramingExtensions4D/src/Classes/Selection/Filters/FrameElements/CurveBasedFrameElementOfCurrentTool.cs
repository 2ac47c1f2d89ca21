/*
 * Combines a FrameHostStudSelectionFilter, built with a null argument, with a curve-based check:
 * an element passes only when both accept it, and references are never accepted.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.FrameElements
{
    public class CurveBasedFrameElementOfCurrentTool : ISelectionFilter
    {
        private readonly FrameHostStudSelectionFilter _currentToolFrameElement = new FrameHostStudSelectionFilter(null);

        public bool AllowElement(Element elem)
        {
            // The && short-circuits, so the curve-based test runs only for elements the stud
            // filter has already accepted.
            return _currentToolFrameElement.AllowElement(elem) && elem.IsElementCurveBased();
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
