// Stand-in for the Revit host (RevitAPI): extensible storage (Autodesk.Revit.DB.ExtensibleStorage).
// Schemas live in a session-wide in-memory registry by GUID; an Entity holds field values by name;
// elements keep copies of their entities (Element.GetEntity/SetEntity/DeleteEntity); DataStorage is
// a plain element that only carries entities.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Field
    {
        internal Field(string name, Type valueType, Type keyType) { FieldName = name; ValueType = valueType; KeyType = keyType; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public Type KeyType { get; }
        public string Documentation { get; internal set; }
        public ForgeTypeId Spec { get; internal set; }
        public ForgeTypeId GetSpecTypeId() => Spec ?? new ForgeTypeId();
    }

    public class FieldBuilder
    {
        internal FieldBuilder(Field field) { Field = field; }
        internal Field Field { get; }
        public FieldBuilder SetDocumentation(string documentation) { Field.Documentation = documentation ?? throw new ArgumentNullException(nameof(documentation)); return this; }
        public FieldBuilder SetSpec(ForgeTypeId spec) { Field.Spec = spec; return this; }
        /// <summary>Only floating-point values (and points, vectors) are kept with units.</summary>
        public bool NeedsUnits() => Field.ValueType == typeof(double) || Field.ValueType == typeof(float) || Field.ValueType == typeof(XYZ) || Field.ValueType == typeof(UV);
    }

    public class SchemaBuilder
    {
        private readonly Schema _schema;
        public SchemaBuilder(Guid guid) { _schema = new Schema(guid); }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { _schema.ReadAccessLevel = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { _schema.WriteAccessLevel = level; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { _schema.VendorId = vendorId; return this; }
        public SchemaBuilder SetSchemaName(string name) { _schema.SchemaName = name; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { _schema.Documentation = documentation; return this; }
        public FieldBuilder AddSimpleField(string name, Type type) => AddField(new Field(name, type, null));
        public FieldBuilder AddMapField(string name, Type keyType, Type valueType) => AddField(new Field(name, valueType, keyType));
        private FieldBuilder AddField(Field field)
        {
            if (_schema.GetField(field.FieldName) != null) throw new ArgumentException("Field already added: " + field.FieldName);
            _schema.Fields.Add(field);
            return new FieldBuilder(field);
        }

        /// <summary>Registers the schema for the session; a GUID already registered throws, as in the host.</summary>
        public Schema Finish()
        {
            if (string.IsNullOrEmpty(_schema.SchemaName)) throw new InvalidOperationException("The schema has no name.");
            if (Schema.Registry.ContainsKey(_schema.GUID)) throw new InvalidOperationException("A schema with this GUID already exists.");
            Schema.Registry[_schema.GUID] = _schema;
            return _schema;
        }
    }

    public class Schema
    {
        internal static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
        internal readonly List<Field> Fields = new List<Field>();
        internal readonly HashSet<Element> Carriers = new HashSet<Element>();
        internal Schema(Guid guid) { GUID = guid; }
        public Guid GUID { get; }
        public string SchemaName { get; internal set; }
        public string VendorId { get; internal set; }
        public string Documentation { get; internal set; }
        public AccessLevel ReadAccessLevel { get; internal set; }
        public AccessLevel WriteAccessLevel { get; internal set; }
        /// <summary>
        /// Vendor and Application levels always deny read here; Revit grants them to the add-in
        /// whose vendor id or application id matches the schema.
        /// </summary>
        public bool ReadAccessGranted() => ReadAccessLevel == AccessLevel.Public;
        public Field GetField(string name) => Fields.FirstOrDefault(f => f.FieldName == name);
        public static Schema Lookup(Guid guid) => Registry.TryGetValue(guid, out var s) ? s : null;
        public static IList<Schema> ListSchemas() => Registry.Values.ToList();

        /// <summary>Removes the schema from the session and its entities from every element.</summary>
        public static void EraseSchemaAndAllEntities(Schema schema, bool overrideWriteAccessWithUserPermission)
        {
            // The overrideWriteAccessWithUserPermission flag is ignored here, and write access is
            // never checked, unlike Revit.
            if (schema == null) throw new ArgumentNullException(nameof(schema));
            foreach (var element in schema.Carriers.ToList()) element.DeleteEntity(schema);
            Registry.Remove(schema.GUID);
        }
    }

    public class Entity
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        internal Entity(Entity other) { Schema = other.Schema; foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }
        public Schema Schema { get; }
        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
        public bool IsValid() => Schema != null;

        private Field FieldOf(string name) =>
            (Schema ?? throw new InvalidOperationException("The entity is not valid.")).GetField(name) ?? throw new ArgumentException("No field " + name + " in the schema.");

        public T Get<T>(string fieldName) => Get<T>(FieldOf(fieldName));

        /// <summary>An unset field reads as the type's default; an unset map reads as an empty map.</summary>
        public T Get<T>(Field field)
        {
            FieldOf(field.FieldName);
            if (Values.TryGetValue(field.FieldName, out var value)) return (T)value;
            if (field.KeyType != null) return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
            return default(T);
        }

        public void Set<T>(string fieldName, T value) => Set(FieldOf(fieldName), value);
        /// <summary>
        /// Any value is stored here, whatever its type; Revit throws when T does not match the
        /// field's type, or when a field that needs units is set without a unit.
        /// </summary>
        public void Set<T>(Field field, T value) { FieldOf(field.FieldName); Values[field.FieldName] = value; }
        /// <summary>A double is given in the unit and kept in internal units.</summary>
        public void Set<T>(string fieldName, T value, ForgeTypeId unitTypeId) => Set(fieldName, value is double d ? (T)(object)UnitUtils.ConvertToInternalUnits(d, unitTypeId) : value);
    }
}

namespace Autodesk.Revit.DB
{
    using Autodesk.Revit.DB.ExtensibleStorage;

    public partial class Element
    {
        private Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();

        /// <summary>A copy of the element's entity of this schema, or an invalid entity when it has none.</summary>
        public Entity GetEntity(Schema schema)
        {
            if (schema == null) throw new ArgumentNullException(nameof(schema));
            return _entities.TryGetValue(schema.GUID, out var e) ? new Entity(e) : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            // No open transaction is needed here to set or delete an entity; Revit requires one.
            if (entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid.");
            _entities[entity.SchemaGUID] = new Entity(entity);
            entity.Schema.Carriers.Add(this);
        }

        public bool DeleteEntity(Schema schema)
        {
            schema.Carriers.Remove(this);
            return _entities.Remove(schema.GUID);
        }
    }

    public class DataStorage : Element
    {
        public DataStorage(Document document) : base(document) { }
        public static DataStorage Create(Document document) => new DataStorage(document);
    }
}
