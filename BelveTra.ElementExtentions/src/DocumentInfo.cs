/*
 * Pairs open Revit documents with the link instances placed in a host document, so that points and
 * vectors can be moved between a link's coordinates and the host's. Link instances are collected
 * from the host and keyed by their type name in lower case. Those keys are matched against the
 * titles of every document open in the application, either as they stand or with ".rvt" appended.
 * Each match becomes one DocumentInfo holding the document and its instance, and the host can be
 * added with no instance. Lookups find an entry by path name or by the instance's unique id, then
 * use the instance's transform to map coordinates, while an entry without an instance leaves
 * coordinates unchanged.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementExtentions
{
    /// <summary>
    /// Holds one document together with the link instance through which it appears in the host; a
    /// null instance marks the host document itself.
    /// </summary>
    public class DocumentInfo
    {
        /// <summary>
        /// Set from the document's title when the object is built; TransformPointToLinkedDocument
        /// matches against this value rather than re-reading the document.
        /// </summary>
        public string DocTitle { get; set; }
        public Document Doc { get; set; }
        /// <summary>
        /// Its transform maps link coordinates into host coordinates, and every conversion method
        /// below is built on it.
        /// </summary>
        public Instance LinkDocInst { get; set; }

        public DocumentInfo(Document document, Instance instance = null)
        {
            Doc = document;
            LinkDocInst = instance;
            DocTitle = document.Title;
        }

        /// <summary>
        /// Returns the link entries and, when includeCurrentDoc is set, a host entry with no
        /// instance, placed first if currentDocFirst is set and last otherwise. For example,
        /// includeCurrentDoc true with currentDocFirst false gives [links..., host]. Any exception
        /// yields null rather than a partial list.
        /// </summary>
        public static List<DocumentInfo> GetAllDocumentsInformation(Document document, bool includeCopyPastedLinkInstances = false,
            bool currentDocFirst = false, bool includeCurrentDoc = true)
        {
            try
            {
                List<DocumentInfo> info = new List<DocumentInfo>();
                if (includeCurrentDoc & currentDocFirst)
                {
                    info.Add(new DocumentInfo(document, null));
                }

                if (!includeCopyPastedLinkInstances)
                {
                    info.AddRange(GetLinkedDocumentsInformation(document));
                }
                else
                {
                    info.AddRange(GetLinkedDocumentsInformationIncludeCopyPastedLinks(document));
                }

                if (includeCurrentDoc && !currentDocFirst)
                {
                    info.Add(new DocumentInfo(document, null));
                }
                return info;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns the link entries with the host entry always appended last, extending the list
        /// returned by the gathering method itself; null on any exception.
        /// </summary>
        public static List<DocumentInfo> GetAllDocumentsInformation(Document document, bool includeCopyPastedLinkInstances = false)
        {
            try
            {
                List<DocumentInfo> info = new List<DocumentInfo>();
                if (!includeCopyPastedLinkInstances)
                {
                    info = GetLinkedDocumentsInformation(document);
                }
                else
                {
                    info = GetLinkedDocumentsInformationIncludeCopyPastedLinks(document);
                }

                info.Add(new DocumentInfo(document, null));
                return info;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Reads the element's location point and, if the element's document has an entry with an
        /// instance in the list, maps the point into host coordinates. If the lookup or transform
        /// throws, the untransformed point is returned.
        /// </summary>
        public static XYZ GetLocationPointPoint(Element element, List<DocumentInfo> linkedDocumentInformation)
        {
            XYZ pnt = Geometry.LocationUtils.GetLocationPointPoint(element);
            try
            {
                if (linkedDocumentInformation != null)
                {
                    DocumentInfo doc = GetLinkedDocument(linkedDocumentInformation, element);
                    if (doc != null)
                    {
                        Transform t = doc.LinkDocInst.GetTransform();
                        pnt = t.OfPoint(pnt);
                    }
                }
            }
            catch (Exception) { }
            return pnt;
        }

        /// <summary>
        /// Maps a host-coordinate point into this link's coordinates through the inverse transform;
        /// a host entry returns the point as is, and an exception gives null.
        /// </summary>
        public XYZ OfPointInInstance(XYZ point)
        {
            try
            {
                return LinkDocInst == null ? point : LinkDocInst.GetTransform().Inverse.OfPoint(point);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Vector form of OfPointInInstance; OfVector applies only the rotation part, so the link's
        /// translation does not affect the result.
        /// </summary>
        public XYZ OfVectorInInstance(XYZ vector)
        {
            try
            {
                return LinkDocInst == null ? vector : LinkDocInst.GetTransform().Inverse.OfVector(vector);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Maps a link-coordinate point into host coordinates; with inverse set, it behaves like
        /// OfPointInInstance instead.
        /// </summary>
        public XYZ OfPointInMainDocument(XYZ point, bool inverse = false)
        {
            try
            {
                return LinkDocInst == null ? point : (inverse ? LinkDocInst.GetTransform().Inverse.OfPoint(point) : LinkDocInst.GetTransform().OfPoint(point));
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Rotates a link-coordinate vector into host orientation; translation is not applied.
        /// </summary>
        public XYZ OfVectorInMainDocument(XYZ vector)
        {
            try
            {
                return LinkDocInst == null ? vector : LinkDocInst.GetTransform().OfVector(vector);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns the first entry with an instance whose document has the same PathName; host
        /// entries are skipped because they carry no instance. When a link is placed several times,
        /// only the first placement is returned, while GetLinkedDocumentEPP returns every
        /// placement.
        /// </summary>
        public static DocumentInfo GetLinkedDocument(List<DocumentInfo> linkedDocuments, Document doc)
        {
            try
            {
                if (linkedDocuments == null)
                {
                    return null;
                }
                if (doc == null)
                {
                    return null;
                }
                foreach (var x in linkedDocuments)
                {
                    if (x.LinkDocInst != null && x.Doc.PathName == doc.PathName)
                    {
                        return x;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        public static DocumentInfo GetLinkedDocument(List<DocumentInfo> linkedDocuments, Element element)
        {
            // Matches on the document that owns the element.
            return GetLinkedDocument(linkedDocuments, element.Document);
        }

        /// <summary>
        /// Keeps one instance per link type: the first instance seen for each lower-cased type name
        /// wins, and later placements are ignored. Lower-casing keeps the later title match
        /// case-insensitive.
        /// </summary>
        public static List<DocumentInfo> GetLinkedDocumentsInformation(Document document)
        {
            Dictionary<string, Instance> linkedInstances = new Dictionary<string, Instance>();
            var instances = DocumentUtils.GetLinkedDocumentsInstances(document);
            foreach (Instance instance in instances)
            {
                var typeId = instance.GetTypeId();
                if (typeId != null)
                {
                    var elementType = CollectorUtils.GetElement(document, typeId) as ElementType;
                    // If the type cannot be read as an ElementType or has no name, the exception
                    // is swallowed and this instance is skipped.
                    try
                    {
                        if (!linkedInstances.ContainsKey(elementType.Name.ToLower()))
                        {
                            linkedInstances.Add(elementType.Name.ToLower(), instance);
                        }
                    }
                    catch (Exception) { }
                }
            }

            return GetLinkedDocumentsInformation(document, linkedInstances);
        }

        /// <summary>
        /// Keeps every placement of each link type, so a link placed or copy-pasted several times
        /// yields one entry per instance.
        /// </summary>
        public static List<DocumentInfo> GetLinkedDocumentsInformationIncludeCopyPastedLinks(Document document)
        {
            Dictionary<string, List<Instance>> linkedInstances = new Dictionary<string, List<Instance>>();
            var instances = DocumentUtils.GetLinkedDocumentsInstances(document);
            foreach (Instance instance in instances)
            {
                var typeId = instance.GetTypeId();
                if (typeId != null)
                {
                    var elementType = CollectorUtils.GetElement(document, typeId) as ElementType;
                    try
                    {
                        // The Id check keeps the same instance from being stored twice under one
                        // key.
                        if (!linkedInstances.ContainsKey(elementType.Name.ToLower()))
                        {
                            linkedInstances.Add(elementType.Name.ToLower(), new List<Instance>() { instance });
                        }
                        else if (!linkedInstances[elementType.Name.ToLower()].Any(x => x.Id == instance.Id))
                        {
                            linkedInstances[elementType.Name.ToLower()].Add(instance);
                        }
                    }
                    catch (Exception) { }
                }
            }

            return GetLinkedDocumentsInformation(document, linkedInstances);
        }

        /// <summary>
        /// Walks all documents open in the application and pairs each one whose lower-cased title
        /// matches a key, either directly or with ".rvt" appended. For example, a type named
        /// "Site.rvt" matches a document titled "Site". A link instance whose document is not open
        /// produces no entry.
        /// </summary>
        public static List<DocumentInfo> GetLinkedDocumentsInformation(Document document, Dictionary<string, Instance> linkedInstances)
        {
            List<DocumentInfo> documents = new List<DocumentInfo>();
            foreach (Document doc in document.Application.Documents)
            {
                if (linkedInstances.ContainsKey(doc.Title.ToLower()) || linkedInstances.ContainsKey(doc.Title.ToLower() + ".rvt"))
                {
                    // When both keys exist, the exact-title key takes precedence over the ".rvt"
                    // key.
                    documents.Add(new DocumentInfo(doc, linkedInstances.ContainsKey(doc.Title.ToLower()) ? linkedInstances[doc.Title.ToLower()] : linkedInstances[doc.Title.ToLower() + ".rvt"]));
                }
            }
            return documents;
        }

        /// <summary>
        /// Uses the same title matching as the single-instance overload but adds one entry per
        /// stored instance.
        /// </summary>
        public static List<DocumentInfo> GetLinkedDocumentsInformation(Document document, Dictionary<string, List<Instance>> linkedInstances)
        {
            List<DocumentInfo> documents = new List<DocumentInfo>();
            foreach (Document doc in document.Application.Documents)
            {
                if (linkedInstances.ContainsKey(doc.Title.ToLower()) || linkedInstances.ContainsKey(doc.Title.ToLower() + ".rvt"))
                {
                    var instances = linkedInstances.ContainsKey(doc.Title.ToLower()) ? linkedInstances[doc.Title.ToLower()] : linkedInstances[doc.Title.ToLower() + ".rvt"];
                    foreach (var instance in instances)
                    {
                        documents.Add(new DocumentInfo(doc, instance));
                    }
                }
            }
            return documents;
        }

        /// <summary>
        /// Builds link entries from the link-element helper in DocumentUtils and returns the
        /// instance of the first entry whose path matches elementDoc. Returns null if nothing
        /// matches or anything throws.
        /// </summary>
        public static Instance GetDocumentInstance(Document currentDoc, Document elementDoc)
        {
            try
            {
                List<DocumentInfo> linkedImportedDocuments = GetLinkedDocumentsInformation(currentDoc,
                    DocumentUtils.GetLinkedDocumentsFromLinkElements(DocumentUtils.GetLinkedDocumentsInstances(currentDoc), currentDoc));
                if (linkedImportedDocuments != null && linkedImportedDocuments.Count > 0)
                {
                    List<DocumentInfo> linkedDocuments = DocumentInfo.GetLinkedDocumentEPP(linkedImportedDocuments, elementDoc);
                    if (linkedDocuments != null && linkedDocuments.Count > 0)
                    {
                        return linkedDocuments[0].LinkDocInst;
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Recovers the document behind a given instance by comparing unique ids across all
        /// entries, copy-pasted placements included; null if none match.
        /// </summary>
        public static Document GetLinkedDocument(Instance inst)
        {
            try
            {
                List<DocumentInfo> linkedDocuments = GetLinkedDocumentsInformationIncludeCopyPastedLinks(inst.Document);
                string targetInstanceUniqueId = inst.UniqueId;
                foreach (var x in linkedDocuments)
                {
                    if (x.LinkDocInst.UniqueId == targetInstanceUniqueId)
                    {
                        return x.Doc;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Collects every entry with an instance whose document PathName matches, which covers all
        /// placements of one link. The result is empty when nothing matches, and an exception
        /// mid-loop keeps the entries found before it.
        /// </summary>
        public static List<DocumentInfo> GetLinkedDocumentEPP(List<DocumentInfo> linkedDocuments, Document elementDocument)
        {
            List<DocumentInfo> result = new List<DocumentInfo>();
            try
            {
                if (linkedDocuments == null && elementDocument == null)
                {
                    return null;
                }
                foreach (var x in linkedDocuments)
                {
                    if (x.LinkDocInst != null && x.Doc.PathName == elementDocument.PathName)
                    {
                        result.Add(x);
                    }
                }
            }
            catch (Exception) { }
            return result;
        }

        public static List<DocumentInfo> GetLinkedDocumentEPP(List<DocumentInfo> linkedDocuments, Element element)
        {
            // Matches on the document that owns the element.
            return GetLinkedDocumentEPP(linkedDocuments, element.Document);
        }

        /// <summary>
        /// Returns the first entry whose instance has the given unique id, or null.
        /// </summary>
        public static DocumentInfo GetLinkedDocument(List<DocumentInfo> linkedDocuments, string instanceUniqueId)
        {
            try
            {
                if (linkedDocuments == null)
                {
                    return null;
                }
                foreach (var x in linkedDocuments)
                {
                    if (x.LinkDocInst != null && x.LinkDocInst != null && x.LinkDocInst.UniqueId == instanceUniqueId)
                    {
                        return x;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Converts a host-coordinate point into the linked document's coordinates in place,
        /// through the ref parameter. The link is found by comparing titles case-insensitively, and
        /// only the first match is used. The point is left unchanged if nothing matches or an error
        /// occurs.
        /// </summary>
        public static void TransformPointToLinkedDocument(Document doc, Document linkedDocument, ref XYZ point)
        {
            try
            {
                List<DocumentInfo> oProjInformation = null;
                try
                {
                    // Asks for no copy-pasted placements, current document first and host
                    // excluded, so only link entries are returned.
                    oProjInformation = DocumentInfo.GetAllDocumentsInformation(doc, false, true, false);
                }
                catch
                {
                    oProjInformation = null;
                }

                if (oProjInformation != null && linkedDocument != null && linkedDocument.Title != null)
                {
                    foreach (var oProj in oProjInformation)
                    {
                        if (oProj.Doc != null && oProj.LinkDocInst != null && linkedDocument.Title.ToLower() == oProj.DocTitle.ToLower())
                        {
                            var transform = oProj.LinkDocInst.GetTransform();
                            if (transform != null && transform.Origin != null)
                            {
                                // The inverse is used because the transform maps link to host. For
                                // example, with a link offset by (10,0,0), the host point (12,0,0)
                                // becomes (2,0,0).
                                point = transform.Inverse.OfPoint(point);
                            }
                            break;
                        }

                    }
                }
            }
            catch { }

        }

    }
}
