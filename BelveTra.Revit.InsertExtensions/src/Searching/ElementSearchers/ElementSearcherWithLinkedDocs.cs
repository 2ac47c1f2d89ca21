/*
 * Collects intersecting elements from the main model, its linked models, or both, as the settings'
 * document scope requires. One bounding-box searcher is built per link instance, carrying that
 * instance's transform. Another is built for the main document with the identity transform. Link
 * results are gathered first and main-model results after, all in one list. Each element reaches
 * the caller's selector with the transform of the document it came from.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.InsertExtensions.Searching.ElementSearchers
{
    public class ElementSearcherWithLinkedDocs : IElementSearcher
    {
        private Document _mainDoc;
        private ConnTypeSettings _connectionSettings;
        private ElementHost _host;

        public ElementSearcherWithLinkedDocs(
            ElementHost host,
            Document document,
            ConnTypeSettings connectionSettings)
        {
            _mainDoc = document;
            _connectionSettings = connectionSettings;
            _host = host;
        }

        public IEnumerable<T> GetIntersectingElements<T>(System.Func<Element, Transform, T> selector)
        {
            var searchers = new List<DocumentSearcher>();
            if(_connectionSettings.SearchConnectedElementInDocument.IncludesLinkedDocuments())
            {
                // Each instance gets its own searcher, so a linked file placed twice is searched
                // twice, once per placement transform.
                var linkedDocumentInstances = _mainDoc.GetLinkedDocumentsInstances().WhereNotNullCastExt<RevitLinkInstance>();
                
                searchers.AddRange(linkedDocumentInstances.Select(li =>
                    new DocumentSearcher(li.GetTransform(),
                            new ElementByBoundingBoxSearcher(_host, li.GetLinkDocument(),
                                _connectionSettings, 
                                li.GetTransform(),
                                _mainDoc))));
            }

            // The current document is searched after the links, so its results come last in the
            // list.
            if(_connectionSettings.SearchConnectedElementInDocument.IncludesCurrentDocument())
            {
                searchers.Add(new DocumentSearcher(Transform.Identity,
                    new ElementByBoundingBoxSearcher(_host, _mainDoc, _connectionSettings, Transform.Identity, _mainDoc)));
            }

            var collector = new List<T>();
            foreach (var searcher in searchers)
            {
                // AddRange enumerates each lazy result at once, and the selector gets the
                // transform stored beside the searcher rather than the one passed in.
                collector.AddRange(searcher.Searcher.GetIntersectingElements(((e, t) => selector.Invoke(e, searcher.Transform))));
            }

            return collector;

        }

        /// <summary>
        /// Pairs a per-document searcher with the transform handed to the caller's selector for
        /// that document's elements.
        /// </summary>
        public class DocumentSearcher
        {
            public Transform Transform { get; }
            public ElementByBoundingBoxSearcher Searcher { get; }
            public DocumentSearcher(
                Transform transform,
                ElementByBoundingBoxSearcher searcher)
            {
                Transform = transform;
                Searcher = searcher;
            }
        }
    }
}
