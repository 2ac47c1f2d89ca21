/*
 * Creates, finds, writes, reads and erases Revit extensible-storage schemas and the entities that
 * hold their data on elements. Schemas are located in one of two ways: by GUID through
 * Schema.Lookup, or by scanning elements for a valid entity whose schema carries a given name.
 * When neither finds one, a SchemaBuilder is configured and finished. Every builder stamps the
 * shared static VendorId, which the vendor-write variants depend on. The setters resolve or create
 * the schema first and then replace the element's entity, so they need an open transaction. Most
 * methods swallow exceptions and return null or do nothing instead of throwing.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.ElementUtils.ExtensibleStorageUtils
{
    public class SchemaUtils
    {
        /// <summary>
        /// Vendor write access on schemas below is tied to this id; changing it changes which
        /// add-in may write existing data.
        /// </summary>
        public static string VendorId = "NORSATIA";

        /// <summary>
        /// Schema.Lookup returns null when no schema with this GUID is loaded in the session.
        /// ProceedOldSchemas and EraseSchemaAndAllEntities(string, Document) pass that null
        /// straight on.
        /// </summary>
        public static Schema GetSchema(Guid guid)
        {
            return Schema.Lookup(guid);
        }

        /// <summary>
        /// Returns an existing schema with this GUID untouched, even if its name or field differ
        /// from the arguments.
        /// </summary>
        public static Schema CreateAccesSchema(string schemaName, Guid guid, string schemaField)
        {
            Schema schema = Schema.Lookup(guid);
            if (schema == null)
            {
                // A schema is built only after Lookup has missed. Reaching the builder with a GUID
                // that is already registered is not guarded against here.
                schema = CreateSchema(schemaName, guid, schemaField);
            }
            return schema;
        }

        /// <summary>
        /// Builds a schema with one string field, public read access and vendor-only write access.
        /// It does no lookup, so callers are expected to go through CreateAccesSchema when the GUID
        /// may already exist.
        /// </summary>
        public static Schema CreateSchema(string SchemaName, Guid guid, string schemaField)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(guid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
            // Vendor write access requires a vendor id on the builder. Finish validates the
            // builder, so leaving out SetVendorId for a Vendor-write schema makes schema creation
            // fail.
            schemaBuilder.SetVendorId(VendorId);
            FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(schemaField, typeof(string));
            schemaBuilder.SetSchemaName(SchemaName);
            return schemaBuilder.Finish();
        }

        /// <summary>
        /// A fresh GUID is made on every call, so repeated calls create distinct schemas with the
        /// same name.
        /// </summary>
        public static Schema CreateSchema(string schemaName, string[] fieldNames, string documentation)
        {
            // Because every call mints a new GUID, name-based lookups are the only way to find
            // this schema again. GetSchemaByNameAndValidEntityByElements does that matching.
            var schemaGuid = Guid.NewGuid();
            var schemaBuilder = new SchemaBuilder(schemaGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
            schemaBuilder.SetVendorId(VendorId);
            schemaBuilder.SetSchemaName(schemaName);
            if (documentation != null)
            {
                schemaBuilder.SetDocumentation(documentation);
            }
            // A null array throws here. The document-based GetOrCreateSchema catches it and
            // returns null, but a direct call lets it propagate.
            foreach (var fieldName in fieldNames)
            {
                var fieldBuilder = schemaBuilder.AddSimpleField(fieldName, typeof(string));
            }
            return schemaBuilder.Finish();
        }

        /// <summary>
        /// Write access is public here, unlike the vendor-only variants. The unit spec is applied
        /// only to non-string fields; without a field name and type the schema has no fields.
        /// </summary>
        public static Schema CreateSchema(string schemaName, Guid schemaGuid, ForgeTypeId unitType = null, string fieldName = null, string documentation = null, Type type = null)
        {
            // A null unit spec falls back to Number. It is used only if the field type needs
            // units.
            if (unitType == null)
            {
                unitType = SpecTypeId.Number;
            }
            var schemaBuilder = new SchemaBuilder(schemaGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetVendorId(VendorId);
            schemaBuilder.SetSchemaName(schemaName);
            if (documentation != null)
            {
                schemaBuilder.SetDocumentation(documentation);
            }
            // Both the field name and the type are required. Supplying only one silently produces
            // a fieldless schema.
            if (fieldName != null && type != null)
            {
                var fieldBuilder = schemaBuilder.AddSimpleField(fieldName, type);
                // The same documentation string is applied both to the schema and to its single
                // field.
                if (documentation != null)
                {
                    fieldBuilder.SetDocumentation(documentation);
                }
                // NeedsUnits is true for measurable field types such as double. For string, int or
                // ElementId fields no spec is set, so a unitType passed in is ignored.
                if (fieldBuilder.NeedsUnits())
                {
                    fieldBuilder.SetSpec(unitType);
                }
            }
            return schemaBuilder.Finish();
        }

        /// <summary>
        /// Identical to the public-write CreateSchema overload except that writing is restricted to
        /// the add-in whose vendor id matches VendorId.
        /// </summary>
        public static Schema CreateSchemaAccessLevelVendor(string schemaName, Guid schemaGuid, ForgeTypeId unitType = null, string fieldName = null, string documentation = null, Type type = null)
        {
            if (unitType == null)
            {
                unitType = SpecTypeId.Number;
            }
            var schemaBuilder = new SchemaBuilder(schemaGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
            schemaBuilder.SetVendorId(VendorId);
            schemaBuilder.SetSchemaName(schemaName);
            if (documentation != null)
            {
                schemaBuilder.SetDocumentation(documentation);
            }
            if (fieldName != null && type != null)
            {
                var fieldBuilder = schemaBuilder.AddSimpleField(fieldName, type);
                if (documentation != null)
                {
                    fieldBuilder.SetDocumentation(documentation);
                }
                if (fieldBuilder.NeedsUnits())
                {
                    fieldBuilder.SetSpec(unitType);
                }
            }
            return schemaBuilder.Finish();
        }

        /// <summary>
        /// Defaults to a string field, so the length spec passed on is never applied.
        /// </summary>
        public static Schema GetOrCreateSchema(string schemaName, Guid guid, string fieldName, string documentation)
        {
            // Length is passed because the full overload wants a spec, but with typeof(string) the
            // NeedsUnits check skips it.
            return GetOrCreateSchema(schemaName, guid, SpecTypeId.Length, fieldName, documentation, typeof(string));
        }

        /// <summary>
        /// Any failure during lookup or creation yields null instead of an exception.
        /// </summary>
        public static Schema GetOrCreateSchema(string schemaName, Guid guid, ForgeTypeId unitType, string fieldName, string documentation, Type type)
        {
            try
            {
                var schema = Schema.Lookup(guid);
                if (schema == null)
                {
                    // An existing schema with this GUID is returned as is, even if its name, field
                    // or access level differ from the arguments.
                    schema = CreateSchema(schemaName, guid, unitType, fieldName, documentation, type);
                }
                return schema;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// A schema is reused only if some non-type element of the given categories already holds
        /// data for one with this name; otherwise a new GUID is minted.
        /// </summary>
        public static Schema GetOrCreateSchema(string schemaName, Document document, BuiltInCategory[] builtInCategories, string[] fieldNames, string documentation, bool createIfNotExist = true)
        {
            try
            {
                Schema schema = null;
                // A schema only counts as existing here if it has data on a non-type element of
                // one of the categories. A registered schema with no entities yet is not found,
                // and a fresh one is created with a new GUID.
                schema = GetSchemaByNameAndValidEntityByElements(schemaName, document, builtInCategories);
                if (schema == null && createIfNotExist)
                {
                    schema = CreateSchema(schemaName, fieldNames, documentation);
                }
                return schema;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Same reuse rule, limited to the given elements; a null array is caught and yields null.
        /// </summary>
        public static Schema GetOrCreateSchema(string schemaName, Element[] elements, ForgeTypeId unitType = null, string fieldName = null, string documentation = null, Type type = null)
        {
            try
            {
                // The default Number spec is passed on to CreateSchema, which applies it only to
                // unit-bearing field types.
                if (unitType == null)
                {
                    unitType = SpecTypeId.Number;
                }
                Schema schema = null;
                // The array is copied into a List because the name-based lookup overload for
                // elements takes a List.
                var elems = new List<Element>();
                foreach (var element in elements)
                {
                    elems.Add(element);
                }
                schema = GetSchemaByNameAndValidEntityByElements(schemaName, elems);
                if (schema == null)
                {
                    // Each fallback uses a new GUID. Two calls over elements that hold no data
                    // therefore register two schemas with the same name.
                    schema = CreateSchema(schemaName, Guid.NewGuid(), unitType, fieldName, documentation, type);
                }
                return schema;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Loops schemas outermost and re-collects the category elements for each one, so cost
        /// grows with schemas times elements.
        /// </summary>
        public static Schema GetSchemaByNameAndValidEntityByElements(string schemaName, Document document, BuiltInCategory[] builtInCategories)
        {
            try
            {
                // The outer loop runs over every schema in the session, not just those with the
                // requested name. The name is checked only after an element is found that holds
                // data for the schema.
                var schemas = Schema.ListSchemas().ToList();
                if (schemas != null && schemas.Count > 0)
                {
                    foreach (Schema schema in schemas)
                    {
                        foreach (var builtInCategorie in builtInCategories)
                        {
                            var collector = new FilteredElementCollector(document);
                            // Element types are excluded, so entities stored on type elements
                            // never cause a match.
                            collector.OfCategory(builtInCategorie).WhereElementIsNotElementType();
                            foreach (var element in collector)
                            {
                                if (element != null)
                                {
                                    try
                                    {
                                        // GetEntity throws for schemas this add-in may not read.
                                        // The per-element catch skips that element and the scan
                                        // continues.
                                        var entity = element.GetEntity(schema);
                                        if (entity.IsValid())
                                        {
                                            // The name comparison is case-sensitive and ordinal.
                                            // When several schemas share a name, the first one in
                                            // ListSchemas order that has data on some element
                                            // wins.
                                            if (schemaName.Equals(schema.SchemaName))
                                            {
                                                return schema;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Looks for the first schema with the given name that has a valid entity on any of the
        /// supplied elements. The search is limited to schemas owned by VendorId or readable by
        /// this add-in.
        /// </summary>
        public static Schema GetSchemaByNameAndValidEntityByElements(string schemaName, List<Element> elements)
        {
            // A null or empty name, or a null or empty element list, returns null without listing
            // schemas.
            if (!string.IsNullOrEmpty(schemaName) && elements != null && elements.Count > 0)
            {
                try
                {
                    var schemas = Schema.ListSchemas().ToList();
                    if (schemas != null && schemas.Count > 0)
                    {
                        foreach (Schema schema in schemas)
                        {
                            if (schema != null)
                            {
                                // Schemas of other vendors are examined only when this add-in has
                                // read access, avoiding exceptions from GetEntity.
                                if (schema.VendorId == "NORSATIA" || schema.ReadAccessGranted())
                                {
                                    for (int i = 0; i < elements.Count; i++)
                                    {
                                        if (elements[i] != null)
                                        {
                                            try
                                            {
                                                // Failures on one element are skipped, so a single
                                                // bad element does not stop the search across the
                                                // remaining elements.
                                                var entity = elements[i].GetEntity(schema);
                                                if (entity.IsValid())
                                                {
                                                    if (schemaName.Equals(schema.SchemaName))
                                                    {
                                                        return schema;
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // A failure in ListSchemas or in the outer loop returns null, the same result
                    // as no match.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The GUID string must parse, or new Guid throws; the entity replaces any existing one of
        /// that schema on the element.
        /// </summary>
        public static void SetStringSchemaEntity(Element element, string Data, string schemaName, string schemaGuid, string schemaField)
        {
            // The GUID string must parse, and an already registered schema is reused. schemaField
            // must therefore name a string field of whatever schema comes back, or Set fails with
            // no catch here.
            var schema = CreateAccesSchema(schemaName, new Guid(schemaGuid), schemaField);
            if (schema != null)
            {
                var entity = new Entity(schema);
                Field field = schema.GetField(schemaField);
                entity.Set<string>(schemaField, Data);
                // SetEntity replaces any entity of this schema already on the element and requires
                // an open transaction.
                element.SetEntity(entity);
            }
        }

        /// <summary>
        /// Resolves the schema by GUID string, creating a single string-field schema if none
        /// exists, then delegates the typed write to the other SetSchemaEntity overload.
        /// </summary>
        public static void SetSchemaEntity(Element element, string schemaField, object fieldData, string schemaName, string schemaGuid)
        {
            // A schema created here has a string field, so a non-string fieldData only fits when
            // the GUID names an existing schema whose field has a matching type.
            var schema = CreateAccesSchema(schemaName, new Guid(schemaGuid), schemaField);
            SetSchemaEntity(schema, element, schemaField, fieldData);
        }

        /// <summary>
        /// Nothing is written unless the document is in a modifiable state. A value of a type not
        /// listed still writes an empty entity, clearing existing field data.
        /// </summary>
        public static void SetSchemaEntity(Schema schema, Element element, string schemaField, object fieldData)
        {
            // IsModifiable holds only while a transaction is open on the document. Otherwise the
            // call returns silently with nothing written.
            if (schema != null && element != null && element.Document.IsModifiable)
            {
                var entity = new Entity(schema);
                Field field = schema.GetField(schemaField);
                // The runtime type must match exactly. A boxed long or decimal matches no branch
                // and falls through to writing an empty entity.
                if (fieldData is int)
                {
                    entity.Set<int>(schemaField, (int)fieldData);
                }
                else if (fieldData is short)
                {
                    entity.Set<short>(schemaField, (short)fieldData);
                }
                else if (fieldData is byte)
                {
                    entity.Set<byte>(schemaField, (byte)fieldData);
                }
                else if (fieldData is double)
                {
                    // A double is treated as a value in Revit internal units. field is null when
                    // schemaField is not in the schema, and then the plain Set below is used.
                    var spec = field?.GetSpecTypeId();
                    if (spec != null && !spec.Empty() && Autodesk.Revit.DB.UnitUtils.IsMeasurableSpec(spec))
                    {
                        // The first valid unit of the spec is chosen. For example, if it were
                        // millimeters on a length field, an internal value of 1 (foot) is
                        // converted to 304.8 and passed with millimeters, so Revit stores the same
                        // length.
                        var unit = Autodesk.Revit.DB.UnitUtils.GetValidUnits(spec).First();
                        entity.Set<double>(schemaField, Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits((double)fieldData, unit), unit);
                    }
                    else
                    {
                        // The plain Set is used for fields without a measurable spec, such as
                        // Number.
                        entity.Set<double>(schemaField, (double)fieldData);
                    }
                }
                else if (fieldData is float)
                {
                    entity.Set<float>(schemaField, (float)fieldData);
                }
                else if (fieldData is bool)
                {
                    entity.Set<bool>(schemaField, (bool)fieldData);
                }
                else if (fieldData is string)
                {
                    entity.Set<string>(schemaField, (string)fieldData);
                }
                else if (fieldData is Guid)
                {
                    entity.Set<Guid>(schemaField, (Guid)fieldData);
                }
                else if (fieldData is ElementId)
                {
                    entity.Set<ElementId>(schemaField, (ElementId)fieldData);
                }
                else if (fieldData is XYZ)
                {
                    entity.Set<XYZ>(schemaField, (XYZ)fieldData);
                }
                else if (fieldData is UV)
                {
                    entity.Set<UV>(schemaField, (UV)fieldData);
                }
                // Runs for every branch, including an unmatched type, so the element's previous
                // entity for this schema is always replaced.
                element.SetEntity(entity);
            }
        }

        /// <summary>
        /// Erases two fixed schemas with all their data when either is present; each erase fails
        /// quietly on its own, e.g. when one is null.
        /// </summary>
        public static void ProceedOldSchemas(Document document)
        {
            // Both GUIDs are looked up separately, and either may be null.
            var schema01 = GetSchema(new Guid("d8606e35-d975-41b4-b394-5f9717b4980d"));
            var schema02 = GetSchema(new Guid("97ec7e5e-dd9d-4a64-b0d0-dfedd85e4b63"));
            if (schema01 != null || schema02 != null)
            {
                try
                {
                    // Each erase has its own try, so a null or failing first schema does not
                    // prevent the second from being erased.
                    Schema.EraseSchemaAndAllEntities(schema01, false);
                }
                catch
                {
                }
                try
                {
                    Schema.EraseSchemaAndAllEntities(schema02, false);
                }
                catch
                {
                }
                // Regeneration runs once after both erase attempts, and only when at least one of
                // the schemas was found.
                DocumentRefreshUtils.RegenerateDocument(document);
            }
        }

        /// <summary>
        /// Erasure uses the overwrite flag, and any error, including an unparsable GUID, is
        /// ignored.
        /// </summary>
        public static void EraseSchemaAndAllEntities(string guidString, Document doc)
        {
            try
            {
                // An unparsable string or an unknown GUID (null schema) ends in the catch without
                // effect.
                var guid = new Guid(guidString);
                var schema = GetSchema(guid);
                Schema.EraseSchemaAndAllEntities(schema, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when the element has no data for the schema or the field read fails.
        /// </summary>
        public static string GetEntityValueString(Schema schema, Element element, string fieldName)
        {
            try
            {
                // For an element with no data for the schema, GetEntity gives an entity that is
                // not valid, which leads to the null return below.
                Entity entity = element.GetEntity(schema);
                if (entity != null && entity.IsValid())
                {
                    // A fieldName that is not in the schema, or a field that is not a string,
                    // throws here and is turned into null.
                    return entity.Get<string>(fieldName);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Throws nothing; returns null if a schema with this GUID already exists or building
        /// fails.
        /// </summary>
        public static Schema CreateSchemaPublicString(string SchemaName, Guid guid, string schemaField)
        {
            try
            {
                // Unlike the vendor-write builders, this one is wrapped in try, so any builder or
                // Finish failure becomes a null result.
                var schemaBuilder = new SchemaBuilder(guid);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.SetVendorId(VendorId);
                FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(schemaField, typeof(string));
                schemaBuilder.SetSchemaName(SchemaName);
                return schemaBuilder.Finish();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a public-read, public-write schema with one string field per name. A null array
        /// or a field name the builder rejects makes the method return null, and an empty array
        /// yields a fieldless schema.
        /// </summary>
        public static Schema CreateSchemaPublicString(string SchemaName, Guid guid, string[] schemaFields)
        {
            try
            {
                var schemaBuilder = new SchemaBuilder(guid);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.SetVendorId(VendorId); //"NORSATIA"
                // Field order follows the array. All fields are strings, so values are read back
                // with Get<string>.
                foreach (var schemaField in schemaFields)
                {
                    FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(schemaField, typeof(string));
                }
                schemaBuilder.SetSchemaName(SchemaName);
                return schemaBuilder.Finish();
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
