/*
 * Base for opening-related selection filters. It accepts family instances in the allowed
 * categories whose stud info names an opening, when the predicate given to the cached-frames base
 * finds them in a cached frame. On a cache miss it loads the element's frame host into the cache
 * once and checks again. Derived classes supply the predicate and may override AllowElement.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Openings
{
    public class ElementHasOpeningInfoBase : CachedFramesFilter, ISelectionFilter
    {
        public ElementHasOpeningInfoBase(Func<TotalFrame, Element, bool> existInFrame) : base(existInFrame)
        {
        }

        public virtual bool AllowElement(Element element)
        {
            // Invalid or uncategorized elements, and categories outside the global allowed list,
            // are rejected before any stud info is read.
            if (element != null && element.IsValidObject && element.Category != null &&
                GLOBAL_PARAMETERS.allowedCategoriesInt.Contains(element.Category.Id.IntegerValue))
            {
                if (element is FamilyInstance)
                {
                    try
                    {
                        StudInfo studInfo = StudInfo.GetStudInfoFromElement(element);
                        if (!string.IsNullOrWhiteSpace(studInfo?.OpeningUID))
                        {
                            if (CheckInCache(element))
                            {
                                return true;
                            }
                            else
                            {
                                // The host is resolved from the stud info, not from the element
                                // itself.
                                FramingHost host = studInfo.GetFrameHost(element.Document);
                                if (host != null)
                                {
                                    // A host already in the cache is not loaded again, so an
                                    // element that is missing from a cached host is rejected
                                    // without a second lookup.
                                    if (!IsInCache(host.UniqueId))
                                    {
                                        AddToCache(host);
                                        return CheckInCache(element);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Any failure while reading stud info or loading the host also ends here, as not
            // selectable.
            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
