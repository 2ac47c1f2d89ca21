using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    /// <summary>
    /// Copies a detail type, found by its unique id or else by family and type name, from another
    /// document (the template project) into the current one, inside the given transaction.
    /// </summary>
    public class TypesFromOtherDocumentProvider
    {
        private readonly Document _sourceDoc;
        private readonly Transaction _transaction;

        public TypesFromOtherDocumentProvider(Document sourceDoc, Transaction transaction)
        {
            _sourceDoc = sourceDoc;
            _transaction = transaction;
        }

        /// <summary>
        /// Null when the source holds no such type of the valid categories.
        /// </summary>
        public Element CopyTypeFamilyToCurrentDocument(Document currentDoc, string typeUid, string familyName, string typeName, IEnumerable<BuiltInCategory> validCategories)
        {
            var types = new FilteredElementCollector(_sourceDoc).WhereElementIsElementType().Cast<ElementType>()
                                                                .Where(x => CategoryUtils.IsElementOfCategory(x, validCategories)).ToList();
            ElementType type = types.FirstOrDefault(x => x.UniqueId == typeUid)
                               ?? types.FirstOrDefault(x => x.FamilyName == familyName && x.Name == typeName);
            if (type == null)
            {
                return null;
            }

            bool started = _transaction != null && !_transaction.HasStarted();
            if (started) _transaction.Start();
            ICollection<ElementId> copied = ElementTransformUtils.CopyElements(_sourceDoc, new List<ElementId> { type.Id }, currentDoc, null, new CopyPasteOptions());
            if (started) _transaction.Commit();
            return currentDoc.GetElement(copied.First());
        }
    }
}
