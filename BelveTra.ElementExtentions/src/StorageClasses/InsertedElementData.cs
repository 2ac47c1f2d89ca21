using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions.StorageClasses
{
    /// <summary>
    /// The elements an insert run has placed, each with the element it was placed for.
    /// </summary>
    public class InsertedElementData
    {
        public List<InsertedElementDataItem> Items = new List<InsertedElementDataItem>();

        public InsertedElementDataItem AddItem(Element relatedElement, Element insertedElement)
        {
            var item = new InsertedElementDataItem { RelatedElement = relatedElement, InsertedElement = insertedElement };
            Items.Add(item);
            return item;
        }

        /// <summary>Records an element placed without a related element.</summary>
        public InsertedElementDataItem Insert(Element insertedElement) => AddItem(null, insertedElement);

        /// <summary>Forgets every item that holds the given inserted element.</summary>
        public void Delete(Element insertedElement) =>
            Items.RemoveAll(x => x.InsertedElement != null && insertedElement != null && x.InsertedElement.Id == insertedElement.Id);
    }
}
