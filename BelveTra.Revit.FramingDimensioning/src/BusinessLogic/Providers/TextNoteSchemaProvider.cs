/*
 * Supplies the extensible-storage schema for text notes under one fixed GUID: a schema already
 * registered under that id is reused, and only when the lookup finds none is the injected factory
 * asked to build it.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
	public class TextNoteSchemaProvider : IProvider<Schema>
	{
		private const string _schemaID = "AB83E8D0-3671-4D89-8CD8-C3B98888F6AF";

		private static readonly Guid _id;

		private IFactory<Schema, Guid> _schemaFactory;

		/// <summary>
		/// The GUID string is parsed once per type, so every instance looks up and creates the same
		/// id.
		/// </summary>
		static TextNoteSchemaProvider()
		{
			_id = Guid.Parse(_schemaID);
		}

		public TextNoteSchemaProvider(IFactory<Schema, Guid> schemaFactory)
		{
			_schemaFactory = schemaFactory;
		}

		public Schema Provide()
		{
			return GetSchema();
		}

		private Schema GetSchema()
		{
			var schema = Schema.Lookup(_id);
			if (schema == null)
			{
				schema = _schemaFactory.Create(_id);
			}

			return schema;
		}
	}
}
