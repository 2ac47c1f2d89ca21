using System.Collections.Generic;
using Ac = Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions.StorageClasses
{
    /// <summary>
    /// Links an inserted element with its related room or space, its host and its connectors.
    /// </summary>
    public class InsertedElementDataItem
    {
        public Ac.Element RelatedElement;
        public Ac.Element InsertedElement;
        public Ac.Element HostElement;
        public List<Ac.Connector> Connectors;
    }
}
