using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.CopyUtils
{
    /// <summary>
    /// Copies elements from one project into another (a template into the open model) and tells
    /// which copy came from which element.
    /// </summary>
    public static class TransfferBetweenProjects
    {
        /// <summary>Each element copied on its own, so that the map pairs the source id with its copy.</summary>
        public static Dictionary<ElementId, ElementId> DuplicateElementsAcrossDocuments(Document fromDocument, List<ElementId> elementIds, Document toDocument, bool copyParameters)
        {
            var map = new Dictionary<ElementId, ElementId>();
            foreach (ElementId id in elementIds)
            {
                foreach (ElementId copy in CopyElementUtils.DuplicateElementsAcrossDocuments(fromDocument, new List<ElementId> { id }, toDocument, copyParameters))
                {
                    map[id] = copy;
                }
            }
            return map;
        }

        /// <summary>Copies view-specific elements (legend content) from one view into a view of the other project.</summary>
        public static ICollection<ElementId> DuplicateElementsAcrossViews(View fromView, List<ElementId> elementIds, View toView, bool copyParameters)
        {
            using (var transaction = new Transaction(toView.Document, "Copy view elements"))
            {
                transaction.Start();
                if (copyParameters)
                {
                    DefinitionBindingMapIterator iterator = fromView.Document.ParameterBindings.ForwardIterator();
                    while (iterator.MoveNext())
                        if (!toView.Document.ParameterBindings.Contains(iterator.Key))
                            toView.Document.ParameterBindings.Insert(iterator.Key, (Binding)iterator.Current);
                }
                var options = new CopyPasteOptions();
                options.SetDuplicateTypeNamesHandler(new HideAndAcceptDuplicateTypeNamesHandler());
                ICollection<ElementId> copies = ElementTransformUtils.CopyElements(fromView, elementIds, toView, Transform.Identity, options);
                transaction.Commit();
                return copies;
            }
        }
    }
}
