using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions
{
    /// <summary>
    /// ElementInfoCS under the name and argument order the VB-converted code uses
    /// (element, initFull, linked documents, linked documents information).
    /// </summary>
    public class ElementInfo : ElementInfoCS
    {
        public ElementInfo(Element element, bool initFull, List<Document> linkedDocuments = null, List<DocumentInfo> linkedDocumentsInformation = null)
            : base(element, linkedDocuments, initFull, linkedDocumentsInformation)
        {
        }

        /// <summary>
        /// Takes the level object from the level name read for the element: the level of that
        /// name in the element's document.
        /// </summary>
        public void SetLevelObjectByName()
        {
            if (string.IsNullOrEmpty(Level) || Element == null)
                return;
            var level = new FilteredElementCollector(Element.Document).OfClass(typeof(Level)).Cast<Level>()
                .FirstOrDefault(l => l.Name == Level);
            if (level != null)
                LevelObject = level;
        }
    }
}
