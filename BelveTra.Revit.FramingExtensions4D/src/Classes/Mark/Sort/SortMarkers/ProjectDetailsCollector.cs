/*
 * Collects the structural connection instances in a document that belong to this tool's frame
 * host. An element matches when its instance or type parameter named "Framing" equals the
 * frame-host string read once when the collector is created.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.Revit.FramingExtensions4D.GLOBAL_STATE;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.SortMarkers
{
    public class ProjectDetailsCollector
    {
        private readonly string _frameHostString = GetToolFrameHostString();

        public IEnumerable<Element> GetAllProjectDetails(Document doc)
        {
            // The result is deferred, so each enumeration runs the collector and the filter again.
            return new FilteredElementCollector(doc).
                OfCategory(BuiltInCategory.OST_StructConnections).
                WhereElementIsNotElementType().
                Where(IsDetailPassingFilterForSortMark);
        }

        /// <summary>
        /// The instance value is checked first, and the type value is read only when the instance
        /// value does not match.
        /// </summary>
        public bool IsDetailPassingFilterForSortMark(Element detail)
        {
            return
            ParameterUtilsAc.GetParameterValueString(detail, "Framing") == _frameHostString
            ||
            ParameterUtilsAc.GetTypeParameterValueString(detail, "Framing") == _frameHostString;
        }
    }
}
