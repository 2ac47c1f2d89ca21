/*
 * Accepts host elements that are in the tool's built-in categories, match the global frame-host
 * predicate, and are themselves framed. An element counts as framed when its frame info names its
 * own UniqueId. With CheckParts on and no frame info on the element, it also counts when any of
 * its parts carries frame info. skipFramedWallChecking accepts every category-and-predicate match
 * without the framing or exclusion checks.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.ElementUtils.PartUtilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost
{
    public class FramedHostObejctSelectionFilter : ISelectionFilter
    {
        readonly bool _skipFramedWallChecking;
        /// <summary>
        /// Integer category ids read once from global state in the constructor and compared with
        /// Category.Id.IntegerValue.
        /// </summary>
        readonly List<int> _builtinCategoriesOfToolInt;


        public IEnumerable<ElementId> ExcludeIDs { get; set; }
        /// <summary>
        /// Consulted only when the element itself has no frame info.
        /// </summary>
        public bool CheckParts { get; set; }

        readonly System.Predicate<Element> _frameTypePredicate = GLOBAL_STATE.IsValidFrameHostPredicate();

        public FramedHostObejctSelectionFilter(bool skipFramedWallChecking = false)
        {
            _skipFramedWallChecking = skipFramedWallChecking;
            _builtinCategoriesOfToolInt = GLOBAL_STATE.GetBuiltinCategoriesOfToolInt();
        }

        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                    return false;

                if (!_builtinCategoriesOfToolInt.Contains(element.Category.Id.IntegerValue))
                    return false;

                if (_frameTypePredicate(element))
                {
                    // This early return also bypasses ExcludeIDs.
                    if (_skipFramedWallChecking)
                        return true;

                    if (ExcludeIDs != null && ExcludeIDs.Any(x => x == element.Id))
                        return false;

                    try
                    {
                        if (TotalFrameUtils.HasFrameInfo(element, out string frameUid))
                        {
                            // Frame info that points to another element's UniqueId is rejected,
                            // and parts are then not checked, because the else branch is skipped.
                            if (element.UniqueId == frameUid)
                                return true;
                        }
                        // дополнительная проверка частей элемента
                        // при имении такового режима `CheckParts`
                        else if (CheckParts)
                        {
                            // Each part is wrapped in a FramingHost for the frame-info test, and
                            // the first part with frame info accepts the host.
                            foreach (var part in element.GetAllParts())
                                if (TotalFrameUtils.HasFrameInfo(new FramingHost(part), out _))
                                    return true;
                        }
                    }
                    catch { }

                    // Reached when neither check accepts the element or any lookup throws.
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
