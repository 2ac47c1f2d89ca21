/*
 * Wraps a Revit element together with a DocumentInfo so the element can travel with details of its
 * document, and turns a whole element list into such pairs. ConvertToList builds each pair through
 * the one-argument constructor, then assigns the shared docInfo.
 */
using System.Collections.Generic;
using Ut = BelveTra.Utilities;

namespace BelveTra.ElementExtentions.StorageClasses
{
    using Ac = Autodesk.Revit.DB;
    /// <summary>
    /// Pairs an element with information about its document.
    /// </summary>
    public class ElementAndDocumentInformation
    {
        public Ac.Element oElement { get; set; }
        public DocumentInfo DocInfo { get; set; }

        public ElementAndDocumentInformation() { }
        /// <summary>
        /// DocInfo stays null here, so callers must assign it afterwards, as ConvertToList does.
        /// </summary>
        public ElementAndDocumentInformation(Ac.Element element)
        {
            this.oElement = element;
        }
        public ElementAndDocumentInformation(Ac.Element element, DocumentInfo docInfo)
        {
            this.oElement = element;
            this.DocInfo = docInfo;
        }
        /// <summary>
        /// Returns an empty list when the elements are null or empty. Every item shares the same
        /// docInfo instance.
        /// </summary>
        public static List<ElementAndDocumentInformation> ConvertToList(DocumentInfo docInfo, List<Ac.Element> elements)
        {
            List<ElementAndDocumentInformation> resultList = new List<ElementAndDocumentInformation>();
            // Any exception is swallowed, so the caller receives the items added before the
            // failure, e.g. two of five.
            try
            {
                if (!Ut.CollectionUtils.IsNullOrEmptyIList(elements))
                {
                    // Null entries are not skipped; each becomes a pair whose oElement is null.
                    foreach (Ac.Element el in elements)
                    {
                        ElementAndDocumentInformation item = new ElementAndDocumentInformation(el);
                        item.DocInfo = docInfo;
                        resultList.Add(item);
                    }

                }
            }
            catch { }
            return resultList;
        }

    }
}
