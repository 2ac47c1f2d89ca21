using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes
{
    /// <summary>
    /// Class for turn off RevitExtensions dynamic update.
    /// </summary>
    public class RevitExtensionsDynamicUpdate
    {
        /// <summary>
        /// GUID of the RevitExtensions dynamic update schema.
        /// </summary>
        public static string ExtensionsDynamicUpdateSchemaGUID = "a374c6a6-0384-41a3-b052-7947262d222f";

        /// <summary>
        /// Name of the field which enables dynamic update.
        /// </summary>
        public static string FieldEnableDynamicUpdate = "EnableDynamicUpdate";

        /// <summary>
        /// Name of the field with dynamic update extensions.
        /// </summary>
        public static string FieldEnableDynamicUpdateExtensions = "DynamicUpdateExtensions";

        /// <summary>
        /// Method for turn off RevitExtensions dynamic update.
        /// </summary>
        /// <param name="doc">Active Revit Document.</param>
        public static void TurnOffRevitExtensionsDynamicUpdate(Document doc)
        {
            try
            {
                // If the other add-in's schema is not registered in this session, the lookup
                // returns null and nothing is changed.
                Schema schema = GetRevitExtensionsDynamicUpdateSchema();
                if (schema is { } && doc is { } && doc.ProjectInformation is { })
                {
                    // Only projects that already hold an entity for this schema are changed. No
                    // new entity is created.
                    Entity entityInProject = doc.ProjectInformation.GetEntity(schema);

                    if (entityInProject is { } && entityInProject.IsValid())
                    {
                        // Both the global switch and each per-element switch are turned off, so no
                        // reinforcement category stays enabled.
                        entityInProject.Set(FieldEnableDynamicUpdate, false);

                        IDictionary<string, bool> dynamicUpdateExtensions = new Dictionary<string, bool>
                        {
                            ["DReinfBeam"] = false,
                            ["DReinfColumn"] = false,
                            ["DReinfFootingSpread"] = false,
                            ["DReinfWall"] = false
                        };

                        entityInProject.Set(FieldEnableDynamicUpdateExtensions, dynamicUpdateExtensions);
                        // Set only changes the in-memory entity. The change reaches the document
                        // only through SetEntity, which needs an open transaction from the caller.
                        doc.ProjectInformation.SetEntity(entityInProject);

                    }
                }
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Get RevitExtensions dynamic update schema.
        /// </summary>
        /// <returns>RevitExtensions dynamic update schema.</returns>
        public static Schema GetRevitExtensionsDynamicUpdateSchema()
        {
            return Schema.Lookup(new Guid(ExtensionsDynamicUpdateSchemaGUID));
        }
    }
}
