/*
 * Maps a family instance to the Family of its symbol. Elements that are not instances, missing
 * symbols, and exceptions all give null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Elements
{
    public class ElementAsFamilyProvider : IValueProvider<Element, Element>
    {
        public Element Provide(Element item)
        {
            try
            {
                return (item as FamilyInstance)?.Symbol?.Family;
            }
            catch
            { }
            return null;
        }
    }
}
