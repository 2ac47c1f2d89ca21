/*
 * Accepts family instances whose stud info leads to a framing host whose ParentHost passes the
 * global frame-host predicate. The cheaper checks run first: excluded ids, a missing category, and
 * a category id outside GLOBAL_PARAMETERS.allowedCategoriesInt. Only then comes the stud-info
 * lookup, and any exception it throws counts as a rejection.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

using System.Collections.Generic;
using System.Linq;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost
{
    public class FrameHostStudSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Settable after construction; each element id is compared with == against the whole
        /// sequence on every call.
        /// </summary>
        public IEnumerable<ElementId> ExcludeIDs { get; set; }

        /// <summary>
        /// The predicate returned when the filter is created is used for the filter's whole
        /// lifetime.
        /// </summary>
        readonly System.Predicate<Element> _frameTypePredicate = GLOBAL_STATE.IsValidFrameHostPredicate();

        public FrameHostStudSelectionFilter(IEnumerable<ElementId> excludeIDs = null) => ExcludeIDs = excludeIDs;

        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (ExcludeIDs != null && ExcludeIDs.Any(x => x == element.Id))
                    return false;

                if (element.Category == null)
                    return false;

                if (!GLOBAL_PARAMETERS.allowedCategoriesInt.Contains(element.Category.Id.IntegerValue))
                    return false;

                if (element is FamilyInstance fi)
                {
                    try
                    {
                        StudInfo studInfo = StudInfo.GetStudInfoFromElement(element);
                        // The null-conditional call lets elements without stud info fall through
                        // to false without throwing.
                        FramingHost framingHost = studInfo?.GetFrameHost(element.Document);
                        if (framingHost != null && _frameTypePredicate(framingHost.ParentHost))
                            return true;
                    }
                    catch { }

                    return false;
                }
                else
                    return false;
            }
            return false;
        }

        public bool AllowReference(Reference refer, XYZ point) => false;
    }
}
