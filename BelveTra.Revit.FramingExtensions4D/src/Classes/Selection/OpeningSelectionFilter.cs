/*
 * Decides which elements may be picked as openings. An element must be in a valid opening category
 * and, by default, must not be joined. A family instance must also sit on a host in one of the
 * tool's categories, and that host must carry frame info. Sub-element references are always
 * refused.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class OpeningSelectionFilter : ISelectionFilter
    {
        public OpeningSelectionFilter() { }
        /// <summary>
        /// Fixed at true, so family instances always go through the host check below.
        /// </summary>
        private readonly bool _checkHost = true;

        public bool DontAllowJoinedOpeninings = true;

        public bool AllowElement(Element element)
        {
            if (element is null || element.Category is null)
            {
                return false;
            }

            if (GlobalOpeningSettings.IsValidOpeningCategory(element))
            {
                if (DontAllowJoinedOpeninings)
                {
                    // Any non-blank Joined Opening value counts as joined and rejects the element.
                    if (!string.IsNullOrWhiteSpace(element.GetParameterValueString("Joined Opening")))
                        return false;
                }

                if (element is FamilyInstance)
                {
                    var openingFamily = (FamilyInstance)element;
                    if (!_checkHost)
                    {
                        return true;
                    }

                    if (openingFamily.Host != null &&
                        GLOBAL_STATE.GetBuiltinCategoriesOfToolInt().Contains(openingFamily.Host.Category.Id.IntegerValue))
                    {
                        return openingFamily.Host.HasFrameInfo();
                    }
                }
                else if (element is Opening)
                {
                    // Opening elements are accepted without the host check.
                    return true;
                }
            }

            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
