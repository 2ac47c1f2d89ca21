/*
 * Defines the Revit extensible-storage schema that holds inserted hip/valley info: one
 * string-to-string map field named "Info", with public read and write access, under a fixed GUID.
 * GetOrCreateSchema builds the schema only when a lookup by GUID finds none, while GetSchema only
 * looks it up.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
	public class HipValleySchema
	{
		private static System.Guid _schemaGuid = new System.Guid("59BC8DF2-7168-4697-9F00-F18AAEC47B03");
		private static readonly string _schemaName = "t4r_RoofHipValleyInfo";
		private static readonly string _documentation = "Schema for inserted hip/valley rafter info";
		private static readonly string _fieldName = "Info";

		public static string FieldName
		{
			get { return _fieldName; }
		}

		public static Guid SchemaGuid
		{
			get { return _schemaGuid; }
			// Changing the GUID redirects every later lookup and creation to a different schema.
			set { _schemaGuid = value; }
		}

		private static Schema CreateSchema()
		{
			var schemaBuilder = new SchemaBuilder(_schemaGuid);

			schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
			schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
			schemaBuilder.SetVendorId("AGAC");
			schemaBuilder.SetSchemaName(_schemaName);

			if (_documentation != null)
			{
				schemaBuilder.SetDocumentation(_documentation);
			}

			// Map field with string keys and string values, so each entry stores its data as text.
			var fieldBuilder = schemaBuilder.AddMapField(_fieldName, typeof(string), typeof(string));
			fieldBuilder.SetDocumentation(_documentation);

			Schema schema = schemaBuilder.Finish();

			return schema;
		}

		/// <summary>
		/// Returns null both when no schema with this GUID is registered yet and when the lookup
		/// throws.
		/// </summary>
		public static Schema GetSchema()
		{
			try
			{
				Schema schema = Schema.Lookup(_schemaGuid);

				return schema;
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Returns null if lookup or creation throws.
		/// </summary>
		public static Schema GetOrCreateSchema()
		{
			try
			{
				Schema schema = Schema.Lookup(_schemaGuid);

				if (schema == null)
				{
					schema = CreateSchema();
				}

				return schema;
			}
			catch { }

			return null;
		}
	}
}
