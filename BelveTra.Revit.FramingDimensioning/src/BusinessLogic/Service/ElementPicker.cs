/*
 * Wraps Revit's interactive selection on one UIDocument. PickElement prompts for a single element
 * and Provide for several, and both pass the optional selection filter given at construction to
 * the prompt. Cancelling a prompt is not treated as an error: the single pick returns null and the
 * multiple pick yields an empty list. Picked references are resolved in the active document and
 * wrapped with that document, whatever includeFromLinked says.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Service
{
    /// <summary>
    /// Lets the user pick one element, or the elements to dimension, in the active document.
    /// </summary>
    public class ElementPicker : IElementPicker, IValueProvider<bool, IEnumerable<ElementOrLinkedElement>>
    {
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// Optional; when it is null the prompts accept any element.
        /// </summary>
        private readonly ISelectionFilter _filter;

        public ElementPicker(UIDocument uiDoc) : this(uiDoc, null)
        {
        }

        public ElementPicker(UIDocument uiDoc, ISelectionFilter filter)
        {
            _uiDoc = uiDoc;
            _filter = filter;
        }

        public Element PickElement()
        {
            try
            {
                Reference reference = _filter == null
                    ? _uiDoc.Selection.PickObject(ObjectType.Element)
                    : _uiDoc.Selection.PickObject(ObjectType.Element, _filter);
                return _uiDoc.Document.GetElement(reference);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Pressing Escape at a Revit pick prompt throws OperationCanceledException, so
                // null here tells the caller that nothing was picked.
                return null;
            }
        }

        /// <summary>
        /// The picked elements of the active document; elements of linked models are not picked
        /// here.
        /// </summary>
        public IEnumerable<ElementOrLinkedElement> Provide(bool includeFromLinked)
        {
            Document doc = _uiDoc.Document;
            IList<Reference> references;
            try
            {
                references = _filter == null
                    ? _uiDoc.Selection.PickObjects(ObjectType.Element)
                    : _uiDoc.Selection.PickObjects(ObjectType.Element, _filter);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // A cancelled prompt continues with no references, so the method returns an empty
                // list rather than throwing.
                references = new List<Reference>();
            }
            // References that no longer resolve are dropped. ToList builds the result once, so
            // later enumeration does not call GetElement again.
            return references
                .Select(r => doc.GetElement(r))
                .Where(e => e != null)
                .Select(e => new ElementOrLinkedElement(e, doc))
                .ToList();
        }
    }
}
