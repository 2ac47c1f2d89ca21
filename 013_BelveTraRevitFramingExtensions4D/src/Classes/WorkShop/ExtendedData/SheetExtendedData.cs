using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData
{
    /// <summary>
    /// The views placed on an assembly's sheet from its template sheet (legends, drafting
    /// views...), kept on the sheet so that those the template no longer holds are taken off.
    /// </summary>
    public class SheetExtendedData
    {
        private static readonly Guid SchemaGuid = new Guid("3F7A9C2E-6B14-4D58-8E03-B9C5D1A2E476");
        private const string FieldName = "SheetViews";

        public List<int> ViewIds { get; set; } = new List<int>();

        /// <summary>Null when the sheet holds no record.</summary>
        public static SheetExtendedData GetPersisted(ViewSheet sheet)
        {
            var schema = Schema.Lookup(SchemaGuid);
            var entity = schema == null ? null : sheet.GetEntity(schema);
            string xml = entity != null && entity.IsValid() ? entity.Get<string>(FieldName) : null;
            if (string.IsNullOrEmpty(xml))
                return null;
            using (var reader = new StringReader(xml))
                return (SheetExtendedData)new XmlSerializer(typeof(SheetExtendedData)).Deserialize(reader);
        }

        public void Add(View view)
        {
            if (!ViewIds.Contains(view.Id.IntegerValue))
                ViewIds.Add(view.Id.IntegerValue);
        }

        /// <summary>
        /// Deletes the viewports of the recorded views that are not among the given views, and
        /// drops those views from the record.
        /// </summary>
        public void DeleteViewPortsNotPresentInPassedViews(ViewSheet sheet, List<View> views)
        {
            var kept = views.Select(v => v.Id.IntegerValue).ToList();
            var dropped = ViewIds.Where(id => !kept.Contains(id)).ToList();
            var viewports = new FilteredElementCollector(sheet.Document).OfClass(typeof(Viewport)).Cast<Viewport>()
                .Where(v => v.SheetId == sheet.Id && dropped.Contains(v.ViewId.IntegerValue)).Select(v => v.Id).ToList();
            if (viewports.Count > 0)
                sheet.Document.Delete(viewports);
            ViewIds.RemoveAll(dropped.Contains);
        }

        public void PersistOn(ViewSheet sheet)
        {
            var schema = Schema.Lookup(SchemaGuid);
            if (schema == null)
            {
                var builder = new SchemaBuilder(SchemaGuid);
                builder.SetReadAccessLevel(AccessLevel.Public);
                builder.SetWriteAccessLevel(AccessLevel.Public);
                builder.SetSchemaName("SheetExtendedData");
                builder.AddSimpleField(FieldName, typeof(string));
                schema = builder.Finish();
            }
            var entity = new Entity(schema);
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(SheetExtendedData)).Serialize(writer, this);
                entity.Set(FieldName, writer.ToString());
            }
            sheet.SetEntity(entity);
        }
    }
}
