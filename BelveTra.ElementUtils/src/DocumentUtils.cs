/*
 * Helpers for finding, comparing, opening and deleting Revit documents and elements. Documents are
 * identified by comparing PathName strings exactly, so two documents count as the same, and an
 * element counts as unlinked, when the paths match, including when both paths are empty. Linked
 * documents are found by reading the type names of the link instances in a host document and
 * matching them against the titles of every document open in the application. The delete overloads
 * all end in Document.Delete on one id or an id collection, return the ids Revit reports as
 * deleted, and turn failures into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.ElementUtils
{
    public static class DocumentUtils
    {
        /// <summary>The truss types of the document.</summary>
        public static List<Autodesk.Revit.DB.Structure.TrussType> GetTrussTypes(this Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Autodesk.Revit.DB.Structure.TrussType)).Cast<Autodesk.Revit.DB.Structure.TrussType>().ToList();

        /// <summary>
        /// Returns only the file name with its extension, without the folder. For a workshared
        /// model the central model path is preferred, so a central model stored as Models\Tower.rvt
        /// yields Tower.rvt. If that path is missing, blank or throws, the local PathName is used
        /// instead, and an unsaved document gives an empty string.
        /// </summary>
        public static string GetDocFileName(Document document)
        {
            string fileTitle = string.Empty;
            try
            {
                if (document.IsWorkshared)
                {
                    try
                    {
                        var val = document.GetWorksharingCentralModelPath();
                        if (val != null)
                        {
                            string pathFile = ModelPathUtils.ConvertModelPathToUserVisiblePath(val);
                            if (!string.IsNullOrWhiteSpace(pathFile))
                            {
                                fileTitle = System.IO.Path.GetFileName(pathFile);
                            }
                        }
                    }   
                    catch 
                    {
                        fileTitle = string.Empty;
                    }
                }
                else
                {
                    fileTitle = System.IO.Path.GetFileName(document.PathName);
                }

                // Reached for workshared files whose central path produced nothing; for
                // non-workshared files it repeats the lookup done just above.
                if (string.IsNullOrWhiteSpace(fileTitle))
                {
                    fileTitle = System.IO.Path.GetFileName(document.PathName);
                }
            }
            catch
            {

            }
            return fileTitle;
        }

        public static DisplayUnit GetDocumentDisplayUnits(Document doc)
        {
            // A null document falls back to IMPERIAL instead of throwing.
            if (doc != null)
                return doc.DisplayUnitSystem;

            return DisplayUnit.IMPERIAL;
        }

        /// <summary>
        /// Delegates to the Document overload; a null uiDocument throws inside the try and gives
        /// false.
        /// </summary>
        public static bool IsElementLinked(Element element, UIDocument uiDocument)
        {
            try
            {
                return IsElementLinked(element, uiDocument.Document);
            }
            catch
            {
            }
            return false;
        }

        public static bool IsDocumentLinked(Document doc, Document projectDocument)
        {
            try
            {
                if (doc != null)
                {
                    // Any PathName that differs from the project's counts as linked. The
                    // comparison is exact and case-sensitive, so paths that differ only in letter
                    // case also count as linked. A null doc gives false, and a null
                    // projectDocument throws inside the try and also gives false.
                    if (doc.PathName != projectDocument.PathName)
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public static bool IsElementLinked(this Element element, Document projectDocument)
        {
            try
            {
                if (element != null &&
                    element.Document != null)
                {
                    // Applies the IsDocumentLinked rule to the element's owning document: an
                    // element of the host document returns false, and an element read from a
                    // linked document returns true.
                    if (element.Document.PathName != projectDocument.PathName)
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public static bool IsDocumentOpenedInRevit(Document doc, string documentName)
        {
            try
            {
                if (doc != null)
                {
                    // Matches Title against the name both as given and with ".rfa" appended, so
                    // "Door" finds an open document titled "Door" or "Door.rfa". Every document
                    // open in doc's application is checked, not only doc.
                    string docNameRFA = documentName + ".rfa";
                    foreach (Document docIterator in doc.Application.Documents)
                    {
                        if (docIterator.Title == documentName ||
                            docIterator.Title == docNameRFA)
                            return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Метод найдет, при вероятности, документ, открытый в Revit
        /// Если его нет, то откроет документ, используя путь до документа
        /// </summary>
        /// <param name="documentPath">Путь до документа</param>
        /// <param name="application"></param>
        /// <param name="found">true - документ был найден уже открытым в Revit</param>
        /// <returns></returns>
        public static Document FindOrOpenDocument(string documentPath, Autodesk.Revit.ApplicationServices.Application application, ref bool found)
        {
            try
            {
                // Open documents are matched by exact PathName. Unsaved ones, whose PathName is
                // blank, are skipped so that a blank documentPath cannot match them.
                foreach (Document doc in application.Documents)
                {
                    if (!(string.IsNullOrWhiteSpace(doc.PathName)) &&
                        doc.PathName == documentPath)
                    {
                        // found is only ever set to true. When the document is opened rather than
                        // found, or on failure, found keeps the caller's value, so the caller must
                        // set it to false beforehand.
                        found = true;
                        return doc;
                    }
                }
                // A file that is not yet open is loaded into the application; any failure here is
                // swallowed and null is returned.
                return application.OpenDocumentFile(documentPath);
            }
            catch
            {

            }
            return null;
        }

        public static bool IsActiveUIDocument(UIApplication application, Document document)
        {
            // There are no guards here, so a null document or a missing active UI document throws
            // to the caller.
            return document.PathName == application.ActiveUIDocument.Document.PathName;
        }

        public static bool IsActiveUIDocument(Document documentMain, Document documentChild)
        {
            // Compares by exact PathName, so two unsaved documents, both with an empty path,
            // compare as equal.
            return documentChild.PathName == documentMain.PathName;
        }

        public static Document GetDocument(Document document, string documentPathName)
        {
            //Получить все документы
            List<Document> allDocs = GetAllDocuments(document);
            // Searches the linked documents first and the host document last, and returns the
            // first exact PathName match or null.
            foreach (Document doc in allDocs)
            {
                if (doc.PathName == documentPathName)
                    return doc;
            }
            return null;
        }

        /// <summary>
        /// Возвращает все экземпляры вставок ревит-моедлей
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static List<Element> GetLinkedDocumentsInstances(this Document document)
        {
            FilteredElementCollector allLinkedModel =
                new FilteredElementCollector(document);
            // Category OST_RvtLinks combined with class Instance selects the placed link
            // instances, not the link types, so each placement of the same linked model appears
            // separately.
            allLinkedModel.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(Autodesk.Revit.DB.Instance));
            return allLinkedModel.ToElements().ToList();
        }

        public static Dictionary<string, List<Instance>>
            GetLinkedDocumentsFromLinkElements(IList<Element> linkElements, Document currentDocument)
        {
            Dictionary<string, List<Instance>> resultInstancesName = new Dictionary<string, List<Instance>>();
            if (linkElements != null) // Найти имя вставки
            {
                foreach (Element myInstance in linkElements)
                {
                    // Elements that are not link instances are skipped, so a mixed collection can
                    // be passed in.
                    if (myInstance != null &&
                        myInstance.Category != null &&
                        myInstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_RvtLinks)
                    {
                        Instance reviteInstance = myInstance as Instance;
                        if (reviteInstance != null)
                        {
                            ElementId elementType = reviteInstance.GetTypeId();
                            if (elementType != null)
                            {
                                ElementType elementTypeInstance =
                                    CollectorUtils.GetElement(currentDocument, elementType) as ElementType;
                                try
                                {
                                    // Instances are grouped by the name of their link type, so two
                                    // placements of the same linked model share one key. If the
                                    // type cannot be resolved, reading its Name throws, and the
                                    // catch below skips that instance.
                                    if (!resultInstancesName.ContainsKey(elementTypeInstance.Name)) //если еще нет
                                        resultInstancesName.Add(elementTypeInstance.Name,
                                            new List<Instance>() { reviteInstance });
                                    else
                                    {
                                        // The Id check keeps each list free of repeats when the
                                        // same instance appears twice in linkElements.
                                        if (!resultInstancesName[elementTypeInstance.Name].Any(x => x.Id == reviteInstance.Id))
                                            resultInstancesName[elementTypeInstance.Name].Add(reviteInstance);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            return resultInstancesName;
        }

        public static List<Document> GetAllDocuments(this Document document)
        {
            // Linked documents come first and the host document is appended, so the host is always
            // the last item.
            List<Document> allDocs = GetLinkedDocuments(document);
            allDocs.Add(document);
            return allDocs;
        }

        /// <summary>
        /// List[0] == document 
        /// </summary>
        /// <param name="document"></param>
        /// <param name="curentDocFirst">List[0] == document if true</param>
        /// <returns></returns>
        public static List<Document> GetAllDocuments(this Document document, bool curentDocFirst)
        {
            List<Document> allDocs = GetLinkedDocuments(document);
            if (curentDocFirst)
            {
                // Inserting at index 0 shifts every linked document one place, so the host comes
                // first.
                allDocs.Insert(0,document);
            }
            else
            {
                allDocs.Add(document);
            }
            return allDocs;
        }

        public static List<Document> GetLinkedDocuments(this Document document)
        {
            //имена всех вставок
            List<string> docInstanceNames = new List<string>();
            foreach (Instance linkDoc in GetLinkedDocumentsInstances(document))
            {
                ElementId elementTypeId = linkDoc.GetTypeId();
                if (elementTypeId != null)
                {
                    ElementType elementType = CollectorUtils.GetElement(document, elementTypeId) as ElementType;
                    // This line is not guarded: if a type id does not resolve to an ElementType,
                    // reading Name throws out of this method.
                    docInstanceNames.Add(elementType.Name);
                }
            }

            List<Document> resultLink = new List<Document>();
            foreach (Document doc in document.Application.Documents)
            {
                // Link type names and document titles may or may not carry the ".rvt" suffix, so
                // each title is tried as is, with the suffix stripped, and with it added. For a
                // link type named "Tower.rvt" and an open document titled "Tower", the stripped
                // form "Tower" does not match but the added form "Tower.rvt" does. Replace removes
                // every ".rvt" in the title, not only a trailing one.
                string docTitleWithoutRvt = doc.Title?.Replace(".rvt", "");
                var docTitleWithRvt = docTitleWithoutRvt + ".rvt";
                // The loop runs over open documents, so a matching document is added once even
                // when several instances link it, and a linked model absent from
                // Application.Documents is not returned.
                if ((docInstanceNames.Contains(doc.Title) ||
                   docInstanceNames.Contains(docTitleWithoutRvt)) || docInstanceNames.Contains(docTitleWithRvt))
                {
                    resultLink.Add(doc);
                }
            }
            return resultLink;
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <returns>List of Deleting Elements Ids</returns>
        public static ICollection<ElementId> DeleteElement(this Element element)
        {
            try
            {
                // Deletes through the element's own Document, so the element may come from any
                // open document.
                if (element != null)
                    return DeleteElement(element.Document, element.Id);
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <returns>List of Deleting Elements Ids</returns>
        public static ICollection<ElementId> DeleteElement(this Document document, Element element)
        {
            try
            {
                // The delete goes to the document argument, not to element.Document, so the
                // element must belong to that document.
                if (document != null &&
                    element != null)
                    return DeleteElement(document, element.Id);
            }
            catch (Exception ex)
            {

            }
            return null;
        }


        /// <summary>
        /// DELETE ELEMENT
        /// </summary>
        /// <param name="elementId">element for deleting.</param>
        /// <returns>List of Deleting Elements Ids because Autodesk inside family thinking</returns>
        public static ICollection<ElementId> DeleteElement(Document document, ElementId elementId)
        {
            try
            {
                // Document.Delete also removes elements that depend on the given one, which is why
                // a collection of ids comes back. It throws outside an open transaction, and that
                // failure becomes null.
                if (document != null &&
                    elementId != null)
                    return document.Delete(elementId);
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <returns>List of Deleting Elements Ids</returns>
        public static ICollection<ElementId> DeleteElement(Document document, ICollection<ElementId> elementIds)
        {
            try
            {
                // An empty collection returns null without calling Delete, so callers get null
                // both when there is nothing to do and when the delete fails.
                if (document != null &&
                        elementIds != null &&
                        elementIds.Count > 0)
                    return document.Delete(elementIds);
            }
            catch (Exception exR)
            {

            }
            return null;
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <param name="elements">Elements for deleting.</param>
        /// <returns>List of Deleting Elements Ids</returns>
        public static ICollection<ElementId> DeleteElement(Document document, ElementSet elements)
        {
            try
            {
                if (document != null &&
                    elements != null && elements.Size > 0)
                {
                    // Null entries are skipped and each id is added once before the single batch
                    // delete; the List.Contains check makes this quadratic in the size of the set.
                    List<ElementId> deleteElementsID = new List<ElementId>();
                    foreach (Element ownElement in elements)
                    {
                        if (ownElement != null &&
                            ownElement.Id != null &&
                                !deleteElementsID.Contains(ownElement.Id))
                            deleteElementsID.Add(ownElement.Id);
                    }
                    return DeleteElement(document, deleteElementsID);
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// DELETE ELEMENT BY UNIQUE ID
        /// </summary>
        /// <returns>List of Deleting Elements Ids</returns>
        public static ICollection<ElementId> DeleteElement(Document document, string uid)
        {
            try
            {
                // The element is looked up by UniqueId and then deleted through the element
                // overload, which uses element.Document.
                Element element = CollectorUtils.GetElement(document, uid);
                if (element != null)
                    return DeleteElement(element);
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// DELETE ELEMENT BY ID
        /// </summary>
        /// <returns>List of Deleting Elements Ids</returns>
        public static ICollection<ElementId> DeleteElement(Document document, int id)
        {
            try
            {
                Element element = CollectorUtils.GetElement(document, id);
                if (element != null)
                    return DeleteElement(element);
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <param name="ids">List of ElementId for deleting</param>
        /// <returns>List of Deleting Elements Ids</returns>
        public static List<ElementId> DeleteElements(List<ElementId> ids, Document doc)
        {
            try
            {
                List<ElementId> outDeleteElementIdList = new List<ElementId>();
                // Ids are deleted one at a time, so a failure on one id does not stop the rest. An
                // id already removed as a dependent of an earlier one yields null and adds
                // nothing. The returned list joins every id Revit reported, dependents included.
                foreach (ElementId id in ids)
                {
                    try
                    {
                        var collElementIds = DeleteElement(doc, id);
                        if (collElementIds != null)
                        {
                            foreach (ElementId elementId in collElementIds)
                                outDeleteElementIdList.Add(elementId);
                        }
                    }
                    catch
                    {
                    }
                }
                return outDeleteElementIdList;
            }
            catch (Exception ex)
            {
                // Reached when ids itself is null, because the foreach throws before any deletion.
                return null;
            }
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <param name="uids">List of UniqueId for deleting</param>
        /// <returns>List of Deleting Elements Ids</returns>
        public static List<ElementId> DeleteElements(Document document, List<string> uids)
        {
            try
            {
                List<ElementId> outDeleteElementIdList = new List<ElementId>();
                // Uses the same one-at-a-time scheme as the ElementId overload, keyed by UniqueId.
                foreach (string uid in uids)
                {
                    try
                    {
                        var collElementIds = DeleteElement(document, uid);
                        if (collElementIds != null)
                        {
                            foreach (ElementId elementId in collElementIds)
                                outDeleteElementIdList.Add(elementId);
                        }
                    }
                    catch
                    {
                    }
                }
                return outDeleteElementIdList;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <param name="elements">Elements for deleting</param>
        public static void Delete<T>(List<T> elements, Document doc)
            where T : Element
        {
            List<ElementId> ids = new List<ElementId>();
            // This loop is outside the try, so a null list throws to the caller. The ids then go
            // to one batch delete whose returned ids are discarded.
            foreach (T element in elements)
            {
                Element myElement = element;
                if (myElement != null)
                {
                    ids.Add(myElement.Id);
                }
            }
            try
            {
                DeleteElement(doc, ids);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <param name="elements">Elements for deleting</param>
        public static void DeleteElements<T>(List<T> elements, Document doc)
            where T : Element
        {
            List<ElementId> ids = new List<ElementId>();
            // Behaves like Delete<T>: a null list throws here, and otherwise one batch delete runs
            // with its result discarded.
            foreach (var element in elements)
            {
                Element myElement = element;
                if (myElement != null)
                {
                    ids.Add(myElement.Id);
                }
            }
            try
            {
                DeleteElement(doc, ids);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <param name="elements">Elements for deleting</param>
        public static void DeleteElementsOneByOne(List<Element> elements, Document doc)
        {
            if (elements != null)
            {
                foreach (Element element in elements)
                {
                    try
                    {
                        // IsValidObject becomes false once Revit has removed the element, for
                        // instance as a dependent of one deleted earlier in this loop, so such
                        // elements are skipped.
                        if (element != null && element.IsValidObject)
                        {
                            DeleteElement(doc, element);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// DELETE ELEMENTS. IT IS NOT MY GOAL TO REMOVE SPECIFIC FAMILYINSTANCE!!! 
        /// Need to DELETE its DEPENDENCIES, so decided to delete elementIDS.
        /// </summary>
        /// <param name="elements">List of ElementIds</param>
        /// <param name="doc"></param>
        public static void DeleteElementsOneByOne(List<ElementId> elements, Document doc)
        {
            if (elements != null)
            {
                foreach (ElementId element in elements)
                {
                    try
                    {
                        // Each id is deleted separately, so a failure on one id does not prevent
                        // the others, and ids already removed as dependents simply fail and are
                        // ignored.
                        DeleteElement(doc, element);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// DELETE ELEMENTS
        /// </summary>
        /// <param name="elements">Family instances for deleting</param>
        public static void DeleteElements(this List<FamilyInstance> elements, Document doc)
        {
            // Null entries are skipped. All ids go to Revit in one batch call, and a failure of
            // that call is swallowed.
            List<ElementId> ids = new List<ElementId>();
            foreach (var element in elements)
            {
                try
                {
                    if (element != null)
                    {
                        ids.Add(element.Id);
                    }
                }
                catch
                {
                }
            }
            try
            {
                DeleteElement(doc, ids);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Открывает документ. Если не получается, то возвращает
        /// документ null
        /// </summary>
        /// <param name="application"></param>
        /// <param name="fullPathToRvt">Путь к документу</param>
        /// <returns>Открывает документ. Если не получается, то возвращает
        /// документ null</returns>
        public static Document OpenDocument(Autodesk.Revit.ApplicationServices.Application application, string fullPathToRvt)
        {
            try
            {
                // Returns null without trying to open when the path is blank or the application is
                // null, and also when opening throws.
                if (!string.IsNullOrWhiteSpace(fullPathToRvt) && application != null)
                    return application.OpenDocumentFile(fullPathToRvt);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// true if documets are equal (Document.PathName == Document.PathName)
        /// </summary>
        /// <param name="firstDocument"></param>
        /// <param name="secondDocument"></param>
        /// <returns>true if documets are equal (Document.PathName == Document.PathName)</returns>
        public static bool IsDocumentsEqual(this Document firstDocument, Document secondDocument)
        {
            try
            {
                // Either argument being null gives false; otherwise only the two PathName strings
                // are compared.
                return firstDocument != null &&
                    secondDocument != null &&
                    firstDocument.PathName == secondDocument.PathName;
            }
            catch
            {
            }
            return false;
        }
    }
}
