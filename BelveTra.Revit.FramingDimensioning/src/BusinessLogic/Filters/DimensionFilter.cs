/*
 * Limits interactive selection to elements that carry an extensible-storage entity of the provided
 * schema whose named field holds a Guid-to-string dictionary; AllowElement checks the field
 * "name", while AllowReference accepts every reference.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Filters
{
    public class DimensionFilter : ISelectionFilter
    {
        private IProvider<Schema> _schemaProvider;

        public DimensionFilter(IProvider<Schema> schemaProvider)
        {
            _schemaProvider = schemaProvider;
        }

        public bool AllowElement(Element elem)
        {
            return ContainsMapping(elem, "name");
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }

        protected bool ContainsMapping(Element element, string name)
        {
            Entity entity = GetEntity(element);
            // Elements with no entity of the schema are rejected before any field is read.
            if (entity == null)
                return false;
            return entity.Get<IDictionary<Guid, String>>(name) != null; 
        }

        protected Entity GetEntity(Element element)
        {
            // The schema is fetched from the provider on each call rather than cached.
            Schema schema = _schemaProvider.Provide();
            return element.GetEntity(schema);
        }
    }
}
