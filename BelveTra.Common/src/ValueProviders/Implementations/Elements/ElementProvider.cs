/*
 * Wraps one element of type T as a provider by handing it to the QuickProvider<Element> base.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Elements
{
    public class ElementProvider<T> : QuickProvider<Element> where T : Element
    {
        public ElementProvider(T item) : base(item)
        {

        }
    }
}
