using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.CopyUtils
{
    public static class CopyElementUtils
    {
        /// <summary>
        /// Copies the elements into the other document in a transaction of its own; duplicate type
        /// names take the destination's types. With copyParameters the source's project parameter
        /// bindings missing in the destination are bound there first, so the copies keep their values.
        /// </summary>
        public static ICollection<ElementId> DuplicateElementsAcrossDocuments(Document fromDocument, List<ElementId> elementIds, Document toDocument, bool copyParameters = true)
        {
            using (var transaction = new Transaction(toDocument, "Copy elements"))
            {
                transaction.Start();
                if (copyParameters)
                {
                    DefinitionBindingMapIterator iterator = fromDocument.ParameterBindings.ForwardIterator();
                    while (iterator.MoveNext())
                        if (!toDocument.ParameterBindings.Contains(iterator.Key))
                            toDocument.ParameterBindings.Insert(iterator.Key, (Binding)iterator.Current);
                }
                var options = new CopyPasteOptions();
                options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());
                ICollection<ElementId> copies = ElementTransformUtils.CopyElements(fromDocument, elementIds, toDocument, Transform.Identity, options);
                transaction.Commit();
                return copies;
            }
        }
    }
}
