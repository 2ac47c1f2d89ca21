/*
 * Keeps objects of type T as XML strings in a Guid-to-string map stored in one extensible storage
 * entity on a Revit element, normally a view. Every write reads the whole map with GetMapping,
 * changes it in memory and writes it all back with SetMapping, so each call is a full
 * read-modify-write of the entity. Keys come from the supplied id function, and Get and Delete
 * expect the same Guid values.
 */
using System;
using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Utilities.SerializationUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository
{
    public class EntityRepository<T> : IRepository<T>
        where T : class

    {
        protected readonly Document _doc;
        private readonly Element _element;

        private readonly IProvider<Schema> _schemaProvider;
        readonly Func<T, Guid> _idProvider;

        /// <summary>
        /// Uses the default schema from a factory named DimensionRepository.
        /// </summary>
        public EntityRepository(IProvider<Element> viewProvider, Func<T,Guid> idProvider)
            : this(viewProvider, new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), idProvider)
        { }

        public EntityRepository(IProvider<Element> viewProvider, IProvider<Schema> schemaProvider, Func<T, Guid> idProvider)
        {
            if(viewProvider == null)
            {
                throw new ArgumentNullException("element");
            }

            if(schemaProvider == null)
            {
                throw new ArgumentNullException("schemaFactory");
            }

            // The element is resolved once here, so the repository stays bound to it even if the
            // provider would later return another element.
            _element = viewProvider.Provide();
            _schemaProvider = schemaProvider;
            _doc = _element.Document;
            _idProvider = idProvider;
        }

        public List<T> Get()
        {
            var mapping = GetMapping();
            // Order follows the stored dictionary; an empty map gives an empty list.
            var objects = new List<T>(mapping.Count);

            foreach (var item in mapping.Values)
            {
                var deserializedObj = Serializer.DeserializeXml(item, typeof(T)) as T;
                objects.Add(deserializedObj);
            }

            return objects;
        }

        public Maybe<T> Get(string id)
        {
            // Guid.Parse throws on text that is not a Guid instead of returning None.
            var guidSearch = Guid.Parse(id);
            var mapping = GetMapping();
            if (!mapping.ContainsKey(guidSearch))
            {
                return Maybe<T>.None();
            }

            return Maybe<T>.Some(Serializer.DeserializeXml(mapping[guidSearch], typeof(T)) as T);
        }

        public virtual void Delete(object id)
        {
            var key = (Guid)id;
            var mapping = GetMapping();
            if (mapping.ContainsKey(key))
            {
                mapping.Remove(key);
            }

            // The map is written back even when the key was absent, which still sets the entity on
            // the element.
            SetMapping(mapping);

        }

        public virtual void Save(T obj)
        {

            var mapping = this.GetMapping();

            // Indexer assignment adds or replaces, so saving an object whose id already exists
            // overwrites its earlier XML.
            mapping[this._idProvider(obj)] = Serializer.SerializeXml(obj);

            this.SetMapping(mapping);

        }

        protected IDictionary<Guid, string> GetMapping()
        {
            var entity = GetEntity();
            // The map lives in the schema field called name.
            return entity.Get<IDictionary<Guid, string>>("name");
        }

        protected Entity GetEntity()
        {
            var schema =_schemaProvider.Provide();
            Entity entity = _element.GetEntity(schema);
            // When the element holds no entity for this schema, the returned entity has no schema,
            // so a new one is created to write into.
            if (entity.Schema == null)
            {
                entity = new Entity(schema);
            }

            return entity;
        }

        protected void SetMapping(IDictionary<Guid, string> mapping)
        {
            Entity entity = this.GetEntity();
            entity.Set<IDictionary<Guid, string>>("name", mapping);
            _element.SetEntity(entity);
        }

        private void Add(T obj, Guid id)
        {
            var mapping = this.GetMapping();

            if (mapping.ContainsKey(id))
            {
                // Unlike Save, adding under an existing id throws instead of overwriting.
                throw new InvalidOperationException("Cannot add object. Another object already exist with same id");
            }

            mapping.Add(id, Serializer.SerializeXml(obj));

            this.SetMapping(mapping);
        }
    }
}
