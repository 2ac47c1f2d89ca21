using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.StorageClasses
{
    /// <summary>
    /// An element with the elements found related to it (for example the doors around a room);
    /// AdditionalObject tells which kind of relation the list holds.
    /// </summary>
    public class RelatedElementsList
    {
        public Element MainElement;
        public List<Element> RelatedElements = new List<Element>();
        public object AdditionalObject;

        public RelatedElementsList(Element mainElement)
        {
            MainElement = mainElement;
        }

        public void AddRelatedElement(Element element)
        {
            RelatedElements.Add(element);
        }
    }
}
