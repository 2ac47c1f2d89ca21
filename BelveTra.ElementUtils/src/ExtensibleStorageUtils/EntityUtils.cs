/*
 * Copies extensible-storage entities between elements. GetAllEntities probes every schema listed
 * in the session and collects each valid entity the element holds. The SetEntities overloads write
 * such a list onto one element or onto each element of a list, and skip entities whose schema GUID
 * is in an exclusion list. The list overloads only forward each item to the single-element
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.ElementUtils.ExtensibleStorageUtils
{
    public class EntityUtils
    {
        public static List<Entity> GetAllEntities(Element element)
        {
            var entities = new List<Entity>();
            if (element != null)
            {
                var schemas = Schema.ListSchemas();
                if (schemas != null)
                {
                    foreach (var schema in schemas)
                    {
                        if (schema != null)
                        {
                            // GetEntity returns an entity that is not valid when the element
                            // stores no data for the schema, so IsValid filters those out.
                            var entity = element.GetEntity(schema);
                            if (entity != null && entity.IsValid())
                            {
                                entities.Add(entity);
                            }
                        }
                    }
                }
            }
            return entities;
        }

        public static void SetEntities(List<Element> elements, List<Entity> entities, List<string> excludeEntityGuids)
        {
            if (elements != null && entities != null)
            {
                foreach (var element in elements)
                {
                    SetEntities(element, entities, excludeEntityGuids);
                }
            }
        }

        public static void SetEntities(List<FamilyInstance> elements, List<Entity> entities, List<string> excludeEntityGuids)
        {
            if (elements != null && entities != null)
            {
                // Typing the loop variable as Element picks the single-element overload rather
                // than recursing into a list overload.
                foreach (Element element in elements)
                {
                    SetEntities(element, entities, excludeEntityGuids);
                }
            }
        }

        public static void SetEntities(Element element, List<Entity> entities, List<string> excludeEntityGuids)
        {
            if (element != null && entities != null)
            {
                foreach (var entity in entities)
                {
                    if (entity != null && entity.IsValid())
                    {
                        try
                        {
                            // Both sides are upper-cased, so "ab12..." and "AB12..." match;
                            // entries must use the hyphenated form Guid.ToString produces.
                            if (excludeEntityGuids != null && excludeEntityGuids.Count > 0
                              && excludeEntityGuids.Any(x => x.ToUpper() == entity.Schema.GUID.ToString().ToUpper()))
                            {
                                continue;
                            }
                            // Any exception here is swallowed, so a failure on one entity does not
                            // stop the remaining entities being written.
                            element.SetEntity(entity);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
