using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost
{
    /// <summary>
    /// Фильтр для выбора валидого хоста, который может быть уже с фреймом, но так же, может быть и без него.
    /// </summary>
    public class ValidFrameHostFramedOrUnframedFilter : ISelectionFilter
    {
        /// <summary>
        /// Category ids of the tool stored as integers, so AllowElement can match a category
        /// without further lookups.
        /// </summary>
        private readonly List<int> _builtinCategoriesOfToolInt;

        public ValidFrameHostFramedOrUnframedFilter()
        {
            _builtinCategoriesOfToolInt = GLOBAL_STATE.GetBuiltinCategoriesOfToolInt(true);
        }
        
        /// <summary>
        /// Accepts any element whose category is in the tool's list, whether framed or not. An
        /// element without a category throws inside the try and is rejected.
        /// </summary>
        public bool AllowElement(Element element)
        {
            try
            {
                if (element != null)
                {
                    return _builtinCategoriesOfToolInt.Contains(element.Category.Id.IntegerValue);
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Returns false for every reference, so only whole elements can be picked, never faces or
        /// edges.
        /// </summary>
        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
