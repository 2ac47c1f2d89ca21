/*
 * Returns an element's category as its integer id, which is comparable with BuiltInCategory values
 * cast to int. An element without a category throws.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.ElementValueProviders
{
    public class ElementCategoryProvider : IValueProvider<Element, int>
    {
        public int Provide(Element item)
        {
            return item.Category.Id.IntegerValue;
        }
    }
}
