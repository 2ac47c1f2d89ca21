/*
 * Repositories that keep DimensionGroup objects in extensible storage on a view, all built on
 * ViewDependantElementRepository. The provider creates a fresh DimensionGroupEntityRepository on
 * each Provide call. Each one is bound either to the active view of the active document or to a
 * given view, uses the schema from a factory named DimensionRepository, and keys each group by its
 * ID. ViewDependantElementRepository changes Delete so that removing a group also deletes the
 * dimension elements it lists.
 */
using System;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementUtils;
using BelveTra.Utilities.SerializationUtils;
using System.Collections.Generic;
using BelveTra.Repository.Repositories.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories
{
    public class DimensionGroupEntityRepository : ViewDependantElementRepository
    {
        public DimensionGroupEntityRepository(IProvider<Element> viewProvider, IProvider<Schema> schemaProvider, Func<DimensionGroup,Guid> idProvider) : 
            base(viewProvider, schemaProvider, idProvider)
        {
        }
    }

    public class DimensionGroupEntityRepositoryProvider : IProvider<DimensionGroupEntityRepository>
    {
        private readonly UIApplication _uiApp;
        private readonly IProvider<Element> _activeViewProvider;

        public DimensionGroupEntityRepositoryProvider(UIApplication uiApp)
        {
            this._uiApp = uiApp;

            this._activeViewProvider = new ActiveViewProvider(_uiApp.ActiveUIDocument);
            
        }

        public DimensionGroupEntityRepositoryProvider(UIApplication uiApp, View view)
        {
            _uiApp = uiApp;
            _activeViewProvider = new QuickProvider<Element>(view);
        }

        public DimensionGroupEntityRepository Provide()
        {
            // A new repository is built on each call. Since EntityRepository resolves its element
            // in its constructor, each repository is tied to the view the provider returns at that
            // moment.
            return new DimensionGroupEntityRepository(_activeViewProvider, new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), dg => dg.ID);
        }
    }

    /// <summary>
    /// Shares all behaviour with the base class and also stores DimensionGroup objects; only the
    /// type differs.
    /// </summary>
    public class TagEntityRepository : ViewDependantElementRepository
    {
        public TagEntityRepository(IProvider<Element> viewProvider, IProvider<Schema> schemaProvider, Func<DimensionGroup,Guid> idProvider) : 
            base(viewProvider, schemaProvider, idProvider)
        {
        }
    }

    public class TextNotesGroupEntityRepository : ViewDependantElementRepository
    {
        public TextNotesGroupEntityRepository(IProvider<Element> viewProvider, IProvider<Schema> schemaProvider, Func<DimensionGroup,Guid> idProvider) : 
            base(viewProvider, schemaProvider, idProvider)
        {
        }
    }

    public class ViewDependantElementRepository : EntityRepository.EntityRepository<DimensionGroup>
    {
        readonly ElementId _viewId;

        public ViewDependantElementRepository(IProvider<Element> viewProvider, IProvider<Schema> schemaProvider, Func<DimensionGroup, Guid> idProvider) : 
            base(viewProvider, schemaProvider, idProvider)
        {
            // Read from the provider once more at construction. It is used in Delete to tell
            // whether a view-specific element belongs to this view.
            _viewId = viewProvider.Provide()?.Id;
        }


        public override void Delete(object id)
        {
            var key = (Guid)id;
            var mapping = this.GetMapping();
            if (!mapping.ContainsKey(key)) return;

            // The stored XML is read back before the entry is removed, because the group's
            // Dimensions list is needed to find the elements to delete.
            var dimensionGroup = Serializer.DeserializeXml(mapping[key], typeof(DimensionGroup), true) as DimensionGroup;

            mapping.Remove(key);

            if(dimensionGroup != null)
            {
                foreach(var dim in dimensionGroup.Dimensions)
                {
                    // Entries whose element no longer exists in the document are skipped.
                    var elem = CollectorUtils.GetElement(this._doc, dim);
                    if(elem != null)
                    {
                        // Elements that are not view-specific are always deleted. View-specific
                        // ones are deleted only when this view owns them, so annotations in other
                        // views survive.
                        if(!elem.ViewSpecific || elem.OwnerViewId == _viewId)
                        {
                            DocumentUtils.DeleteElement(elem);

                        }
                    }
                }
            }

            // The reduced mapping is written back only after the elements are deleted. Like the
            // deletions, SetEntity changes the document, so an open Revit transaction is needed.
            this.SetMapping(mapping);
        }
    }
}
