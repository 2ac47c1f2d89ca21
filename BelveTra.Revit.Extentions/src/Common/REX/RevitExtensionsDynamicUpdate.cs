/*
 * Looks up an extensible-storage schema by a fixed GUID and, when the document's project
 * information already carries an entity of that schema, switches it off. It does this by setting
 * its EnableDynamicUpdate field to false, replacing its per-extension map with four keys all set
 * to false, and writing the entity back. Nothing is created when the schema or entity is absent,
 * and any exception is caught so the caller sees nothing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.REX
{
	public class RevitExtensionsDynamicUpdate
	{
		public static string ExtensionsDynamicUpdateSchemaGUID = "a374c6a6-0384-41a3-b052-7947262d222f";
		public static string FieldEnableDynamicUpdate = "EnableDynamicUpdate";
		public static string FieldEnableDynamicUpdateExtensions = "DynamicUpdateExtensions";
		/// <summary>
		/// SetEntity modifies the document, so Revit requires an open transaction around this call;
		/// without one the exception is caught and nothing changes.
		/// </summary>
		public static void TurnOffRevitExtensionsDynamicUpdate(Document doc)
		{
			try
			{
				Schema schema = GetRevitExtensionsDynamicUpdateSchema();

				if (schema != null)
				{
					if (doc != null)
					{
                        if (doc.ProjectInformation != null)
                        {
							Entity readEntity = doc.ProjectInformation.GetEntity(schema);
							if (readEntity != null)
							{
								if (readEntity.IsValid())
								{
									readEntity.Set(FieldEnableDynamicUpdate, false);

									IDictionary<string, bool> enableDynamicUpdateExtensions = new Dictionary<string, bool>();
									enableDynamicUpdateExtensions["DReinfBeam"] = false;
									enableDynamicUpdateExtensions["DReinfColumn"] = false;
									enableDynamicUpdateExtensions["DReinfFootingSpread"] = false;
									enableDynamicUpdateExtensions["DReinfWall"] = false;

									readEntity.Set(FieldEnableDynamicUpdateExtensions, enableDynamicUpdateExtensions);


									doc.ProjectInformation.SetEntity(readEntity);
								}
							}

						}
					}
				}


			}
			catch (Exception ex)
			{

			}

		}

		public static Schema GetRevitExtensionsDynamicUpdateSchema()
		{
			return Schema.Lookup(new Guid(ExtensionsDynamicUpdateSchemaGUID));
		}
	}

}
