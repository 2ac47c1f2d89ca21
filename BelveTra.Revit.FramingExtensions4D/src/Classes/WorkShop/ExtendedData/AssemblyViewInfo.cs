/*
 * Records how an assembly view was built (its config item, view type, layer type and template ids)
 * and keeps that record on a Revit element such as a view, schedule or sheet. PersistOn serializes
 * the object to XML and stores it under the single key "ViewInfo" in a string map held by a schema
 * of its own, keeping any other keys already in that map. GetPersisted reverses this, and while
 * UseCache is true both directions go through CacheManager under a key made of the element's
 * UniqueId plus "AssemblyViewInfo", so a value just written is the one read back.
 * AssemblyViewInfoDataPersistance defines that schema the same way AssemblyPersistance does, but
 * with its own GUID and field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.SerializationUtils;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData
{
    /// <summary>
    /// Assembly view info class
    /// </summary>
    public class AssemblyViewInfo
    {
        /// <summary>
        /// The config item the view was built from; GetViewTemplateName resolves the template
        /// through it.
        /// </summary>
        public AssemblyViewConfigItem AssemblyViewConfigItem;
      
        /// <summary>
        /// Stays Invalid on a default-constructed instance; the config constructor copies the real
        /// type in.
        /// </summary>
        public RevitAssemblyViewType AssemblieViewType = RevitAssemblyViewType.Invalid;
        
        public FrameLayerType LayerType = BelveTra.Revit.FramingExtensions4D.Frame.Layers.FrameLayerType.INVALID;
        
        public AssemblyViewInfo hostView = null;
        /// <summary>
        /// -1 means no template; only ViewTemplateId is set in this class, and only when the config
        /// item has a template.
        /// </summary>
        public int ViewTemplateId = -1;
        public int ScheduleTemplateId = -1;

        /// <summary>
        /// Leaves view and layer types Invalid and both template ids at -1.
        /// </summary>
        public AssemblyViewInfo()
        {

        }

        /// <summary>
        /// Accepts any IViewConfigItem; when it is not the concrete AssemblyViewConfigItem,
        /// template, view type and view number are copied into a new one, so the field always holds
        /// the concrete type.
        /// </summary>
        public AssemblyViewInfo(IViewConfigItem assemblyViewConfigItem,bool isMakeshifAssembly = false)
        {
            IsMakeshiftAssemblyView = isMakeshifAssembly;
            AssemblyViewConfigItem conf = assemblyViewConfigItem as AssemblyViewConfigItem;
            if (conf == null)
            {
                conf = new AssemblyViewConfigItem()
                {
                    ViewTemplate = assemblyViewConfigItem.ViewTemplate,
                    AssemblieViewType = assemblyViewConfigItem.AssemblieViewType,
                    ViewNumber = assemblyViewConfigItem.ViewNumber,
                };
            }
            AssemblyViewConfigItem = conf;
            // View type and layer type come from the argument itself, not from conf, so LayerType
            // is kept even when the copy made above does not carry it.
            AssemblieViewType = assemblyViewConfigItem.AssemblieViewType;
            // Without a template ViewTemplateId stays -1.
            if (assemblyViewConfigItem.ViewTemplate != null)
            {
                ViewTemplateId = assemblyViewConfigItem.ViewTemplate.ViewTemplateID;
            }
            LayerType = assemblyViewConfigItem.LayerType;
        }
        
        public bool IsMakeshiftAssemblyView
        {
            get
            {
                return _isMakeshiftAssemblyView;
            }
            set
            {
                _isMakeshiftAssemblyView = value;
            }
        }
        public bool _isMakeshiftAssemblyView = false;
        /// <summary>
        /// Persists AssemblyViewInfo on provided element
        /// </summary>
        /// <param name="element">Element to presist data.
        /// Will md ost likely be ViewSchedule or ViewSheet</param>
        public void PersistOn(Element element)
        {
            // Reuses the element's existing entity and map when present, so other keys stay and
            // only the "ViewInfo" entry is replaced.
            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Schema schema = AssemblyViewInfoDataPersistance.GetOrCreateSchema();
                if (schema != null)
                {
                    Autodesk.Revit.DB.ExtensibleStorage.Entity entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(schema);
                    Autodesk.Revit.DB.ExtensibleStorage.Entity entityOld = element.GetEntity(schema);
                    IDictionary<string, string> dictionary = new Dictionary<string, string>();
                    Autodesk.Revit.DB.ExtensibleStorage.Field field = schema.GetField(AssemblyViewInfoDataPersistance.FieldName);
                    // An invalid old entity means the element holds no data yet; the new entity
                    // and the empty dictionary are written instead.
                    if (entityOld.IsValid())
                    {
                        entity = entityOld;
                        dictionary = entity.Get<IDictionary<string, string>>(field);
                    }
                    // Dictionary.Add throws on an existing key, so this branch lets the same
                    // element be persisted again.
                    if (dictionary.ContainsKey(AssemblyViewInfoDataPersistance.FieldName))
                    {
                        dictionary[AssemblyViewInfoDataPersistance.FieldName] = Extentions.Utilities.Serializer.SerializeXml(this);
                    }
                    else
                    {
                        dictionary.Add(AssemblyViewInfoDataPersistance.FieldName, Extentions.Utilities.Serializer.SerializeXml(this));
                    }

                    entity.Set(field, dictionary);
                    // SetEntity changes the document and needs an open transaction; any exception,
                    // that one included, ends in the empty catch, and then the cache is not
                    // updated either.
                    element.SetEntity(entity);
                    if (UseCache)
                    {
                        // Same key GetPersisted uses: for UniqueId "abc-1" the key is
                        // "abc-1AssemblyViewInfo", so a following read gets this instance without
                        // deserializing.
                        CacheManager.Set(element.UniqueId + "AssemblyViewInfo", this);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Gets AssemblyVierInfo from provided element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static AssemblyViewInfo GetPersisted(Element element)
        {
            // Null is returned for a null element or when anything throws.
            AssemblyViewInfo assemblyViewInfo = null;
            try
            {
                if (element != null)
                {
                    if(UseCache)
                    {
                        // GetPersistedInner is passed as the loader for the key PersistOn sets;
                        // how a miss is handled is up to CacheManager.
                        return CacheManager.Get<AssemblyViewInfo>(element.UniqueId + "AssemblyViewInfo",()=> GetPersistedInner(element));
                    }
                    return GetPersistedInner(element);
                   
                }
            }
            catch { }
            return assemblyViewInfo;
        }
        private static AssemblyViewInfo GetPersistedInner(Element element)
        {
            AssemblyViewInfo assemblyViewInfo = null;
            try
            {
                if (element != null)
                {
                    // Only looks the schema up, so reading never creates it.
                    Autodesk.Revit.DB.ExtensibleStorage.Schema schema = AssemblyViewInfoDataPersistance.GetSchema();
                    if (schema != null)
                    {
                        Autodesk.Revit.DB.ExtensibleStorage.Entity entity = element.GetEntity(schema);
                        if (entity != null)
                        {
                            if (entity.IsValid())
                            {
                                IDictionary<string, string> dictionary = entity.Get<IDictionary<string, string>>(AssemblyViewInfoDataPersistance.FieldName);
                                try
                                {
                                    // A map without the "ViewInfo" key makes the indexer throw;
                                    // the inner catch then leaves the result null.
                                    assemblyViewInfo = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(dictionary[AssemblyViewInfoDataPersistance.FieldName],typeof(AssemblyViewInfo), true) as AssemblyViewInfo;
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch { }
            return assemblyViewInfo;
        }

        /// <summary>
        /// Static, so the switch is shared by every caller; false makes PersistOn skip the cache
        /// and GetPersisted deserialize from storage on each call.
        /// </summary>
        public static bool UseCache = true;

        /// <summary>
        /// Hands the list of all templates to the config's ViewTemplate, filtered by this view
        /// type, then resolves the template against the document and returns its name.
        /// </summary>
        internal string GetViewTemplateName(Document document, List<ElementAndIdAndName> AllTemplates)
        {
            try
            {
                if (AssemblyViewConfigItem != null && AssemblyViewConfigItem.ViewTemplate != null)
                {
                    AssemblyViewConfigItem.ViewTemplate.SetAllViewTemplates(document, AllTemplates, AssemblyViewConfigItem.AssemblieViewType);
                    var template = AssemblyViewConfigItem.ViewTemplate.GetTemplate(document);
                    if (template != null) return template.Name;
                }
            }
            catch { }
            // An empty string, not null, comes back when there is no config, no template, no match
            // or an exception.
            return "";
        }
    }

    /// <summary>
    /// Assembly views data persistance
    /// </summary>
    public static class AssemblyViewInfoDataPersistance
    {
        /// <summary>
        /// A GUID separate from AssemblyPersistance, so view data sits in its own schema apart from
        /// assembly data.
        /// </summary>
        private static Guid _schemaGuid = new Guid("DFCEA917-D086-4591-827B-3EFE1152086F");
        
       /// <summary>
       /// Schema name
       /// </summary>
        private static string _schemaName = "tools4Revit_AssemblyViewInfo";
        private static string _documentation = "Schema for assmebly views created with tools4Revit tools.";
        /// <summary>
        /// "ViewInfo" names both the schema field and the only key PersistOn writes into its map.
        /// </summary>
        private static string _fieldName = "ViewInfo";
        public static string FieldName
        {
            get
            {
                return _fieldName;
            }
        }
        /// <summary>
        /// Create schema
        /// </summary>
        /// <returns></returns>
        private static Autodesk.Revit.DB.ExtensibleStorage.Schema CreateSchema()
        {
            // Same layout as AssemblyPersistance: one map field of string keys and string values.
            var schemaBuilder = new Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder(_schemaGuid);

            // set read and write access levels
            schemaBuilder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);

            // set a vendor id
            schemaBuilder.SetVendorId("NORSATIA");

            // set schema name
            schemaBuilder.SetSchemaName(_schemaName);

            // set documentation (optional)
            if ((_documentation != null))
            {
                schemaBuilder.SetDocumentation(_documentation);
            }

            // create a field
            var fieldBuilder = schemaBuilder.AddMapField(_fieldName, typeof(string), typeof(string));

            // set documentation (optional)
            fieldBuilder.SetDocumentation(_documentation);

            // finish
            return schemaBuilder.Finish();
        }
        /// <summary>
        /// Get schema
        /// </summary>
        /// <returns></returns>
        public static Autodesk.Revit.DB.ExtensibleStorage.Schema GetSchema()
        {
            try
            {
                // Returns null while the schema is not registered in this session.
                return Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(_schemaGuid);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Get or create schema
        /// </summary>
        /// <returns></returns>
        public static Autodesk.Revit.DB.ExtensibleStorage.Schema GetOrCreateSchema()
        {
            try
            {
                var schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(_schemaGuid);
                // Created only when Lookup finds nothing, so PersistOn reuses a registered schema.
                if (schema == null)
                {
                    schema = CreateSchema();
                }
                return schema;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
