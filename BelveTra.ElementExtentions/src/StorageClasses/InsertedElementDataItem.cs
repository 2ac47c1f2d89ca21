/*
 * Groups the related, inserted and host elements and the connectors of one record. The spatial
 * search reads fields named RelatedElement and InsertedElement from each item.
 */
using System.Collections.Generic;

namespace BelveTra.ElementExtentions.StorageClasses
{
    using Ac = Autodesk.Revit.DB;
    public class InsertedElementDataItem
    {
        public Ac.Element RelatedElement;
        public Ac.Element InsertedElement;
        public Ac.Element HostElement;
        public List<Ac.Connector> Connectors;
    }
}
