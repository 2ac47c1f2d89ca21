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

        /// <summary>The element's parameters by name (the first of each name).</summary>
        public Dictionary<string, Parameter> Parameters => ByName(Element);

        /// <summary>The parameters of the element's type by name.</summary>
        public Dictionary<string, Parameter> TypeParameters => ByName(Element?.Document.GetElement(Element.GetTypeId()));

        private static Dictionary<string, Parameter> ByName(Element element)
        {
            var result = new Dictionary<string, Parameter>();
            foreach (var parameter in element?.GetOrderedParameters() ?? new List<Parameter>())
                if (!result.ContainsKey(parameter.Definition.Name))
                    result.Add(parameter.Definition.Name, parameter);
            return result;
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
