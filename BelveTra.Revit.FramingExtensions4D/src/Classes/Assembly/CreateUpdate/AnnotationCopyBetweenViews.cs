/*
 * Copies generic annotation elements from one Revit view into another and removes earlier copies,
 * using extensible-storage markers to tell copies apart from annotations placed by hand. Process
 * chooses the path. The copy path first deletes the destination's marked elements, then copies the
 * source view's annotations and stamps each new element with a CopiedElementFromViewToViewInfo.
 * The delete path removes only elements that carry that stamp. The two supporting classes define
 * the storage schema and read and write the stamp through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate
{
    public class AnnotationCopyBetweenViews
    {
        /// <summary>
        /// Shared by the copy and delete paths: one stamps new copies, the other finds them again
        /// through HasInfo.
        /// </summary>
        private readonly CopiedElementFromViewToViewProvider _copiedViewsPersistence;

        public AnnotationCopyBetweenViews()
        {
            _copiedViewsPersistence = new CopiedElementFromViewToViewProvider();
        }

        /// <summary>
        /// When the flag is false, earlier copies are only removed and nothing is copied. When it
        /// is true, the copy path clears earlier copies itself before copying.
        /// </summary>
        public void Process(View source, View destination, bool copyAnnotationViewsFromTemplate)
        {
            if (copyAnnotationViewsFromTemplate)
            {
                CopyAnnotationViews(source, destination);
            }
            else
            {
                DeleteCopiedViews(destination);
            }
        }

        private void CopyAnnotationViews(View source, View destination)
        {
            try
            {
                // Runs before the null check so that running the copy again replaces the earlier
                // copies instead of adding duplicates. A null destination makes this call throw
                // inside its own try, so that failure is swallowed there.
                DeleteCopiedViews(destination);
                if (source != null && destination != null)
                {
                    var copiedElementIds = ElementTransformUtils.CopyElements(source, GetAnnotationElementsFromView(source),
                        destination, Transform.Identity, new CopyPasteOptions());
                    var copiedElements = CollectorUtils.GetElements(destination.Document, copiedElementIds);
                    // The stored UniqueId is the new copy's own id. HasInfo only checks whether a
                    // stamp exists, so the delete path does not depend on this value.
                    copiedElements.ForEach(x =>
                        _copiedViewsPersistence.SetValue(x, new CopiedElementFromViewToViewInfo(x.UniqueId)));
                }
            }
            catch
            {
            }
        }

        private void DeleteCopiedViews(View view)
        {
            try
            {
                // Only stamped generic annotations owned by this view are picked, so annotations a
                // user placed by hand stay. An empty view gives an empty list.
                var copiedElementIdsFromViewTemplate =
                    GetAnnotationElementsFromView(view)
                        .Where(v => _copiedViewsPersistence.HasInfo(view.Document.GetElement(v)))
                        .ToList();
                DocumentUtils.DeleteElements(copiedElementIdsFromViewTemplate, view.Document);
            }
            catch
            {
            }
        }

        public static ICollection<ElementId> GetAnnotationElementsFromView(View ownerView)
        {
            // The collector is scoped to the view, and OwnedByView narrows it further to
            // view-specific elements. The result is limited to the generic annotation category.
            var collector = new FilteredElementCollector(ownerView.Document, ownerView.Id);
            return collector.OwnedByView(ownerView.Id).OfCategory(BuiltInCategory.OST_GenericAnnotation).ToElementIds();
        }
    }

    public class CopiedElementFromViewToViewInfo
    {
        public CopiedElementFromViewToViewInfo()
        {
        }

        public CopiedElementFromViewToViewInfo(string originalViewUid)
        {
            OriginalViewUid = originalViewUid;
        }

        public string OriginalViewUid { get; set; }
    }

    public class CopiedElementFromViewToViewInfoSchemaProvider :
        Common.ValueProviders.Interfaces.IProvider<GeneralElementSchema<CopiedElementFromViewToViewInfo>>
    {
        public GeneralElementSchema<CopiedElementFromViewToViewInfo> Provide()
        {
            // Each call builds a new schema object, but the Guid and names are fixed, so every
            // provider instance addresses the same stored entity.
            return new GeneralElementSchema<CopiedElementFromViewToViewInfo>(
                new Guid("784412A7-16DE-4FF2-A9FA-472A757CDD26"),
                "Tools4Revit_Copied_Element_From_View_Schema",
                "Entity for persisting copied element infos",
                "Info");
        }
    }

    public class CopiedElementFromViewToViewProvider :
        InfoFromExtendedDataSchemaProvider<CopiedElementFromViewToViewInfo>,
        Common.ValueProviders.Interfaces.IValueSetter<Element, CopiedElementFromViewToViewInfo>
    {
        public CopiedElementFromViewToViewProvider() : base(new CopiedElementFromViewToViewInfoSchemaProvider())
        {
        }

        /// <summary>
        /// Returns true even when PersistanceSchemaProvider is null and nothing is saved.
        /// </summary>
        public bool SetValue(Element element, CopiedElementFromViewToViewInfo info)
        {
            PersistanceSchemaProvider?.Provide().SaveInfo(element, info);
            return true;
        }

        public bool ClearPersistedData(Element element)
        {
            PersistanceSchemaProvider?.Provide().DeleteAllFrom(element);
            return true;
        }

        public bool HasInfo(Element element)
        {
            // Returns false, not null, when either the provider or the schema it provides is null.
            return PersistanceSchemaProvider?.Provide()?.HasInfo(element) == true;
        }
    }
}
