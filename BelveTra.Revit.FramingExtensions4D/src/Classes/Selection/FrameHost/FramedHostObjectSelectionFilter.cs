/*
 * Adapts FramedHostObejctSelectionFilter to a constructor with optional arguments and forwards
 * both selection checks to it unchanged.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost
{
    public class FramedHostObjectSelectionFilter : ISelectionFilter
    {
        private readonly ISelectionFilter _filter;

        public FramedHostObjectSelectionFilter(bool skipFramedHostChecking = false, 
            IEnumerable<ElementId> excludeIDs = null, bool checkPartsForFrame = false)
        {
            // The skip flag goes to the inner filter's constructor, while the excluded ids and the
            // parts flag are set as its properties; a null excludeIDs is passed on as is.
            _filter = new FramedHostObejctSelectionFilter(skipFramedHostChecking)
            {
                ExcludeIDs = excludeIDs, 
                CheckParts = checkPartsForFrame
            };
        }
        
        public bool AllowElement(Element element)
        {
            return _filter.AllowElement(element);
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return _filter.AllowReference(refer, point);
        }
    }
}
