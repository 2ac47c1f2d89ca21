using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData
{
    /// <summary>
    /// The views placed on an assembly's sheet from its template sheet (legends, drafting
    /// views...), kept on the sheet so that those the template no longer holds are taken off.
    /// </summary>
    public class SheetExtendedData
    {
        private static readonly GeneralElementSchema<SheetExtendedData> Storage = new GeneralElementSchema<SheetExtendedData>(
            new Guid("3F7A9C2E-6B14-4D58-8E03-B9C5D1A2E476"), "SheetExtendedData", "The template views placed on an assembly sheet", "SheetViews");

        public List<int> ViewIds { get; set; } = new List<int>();

        /// <summary>Null when the sheet holds no record.</summary>
        public static SheetExtendedData GetPersisted(ViewSheet sheet) => Storage.GetInfo(sheet);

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

        public void PersistOn(ViewSheet sheet) => Storage.SaveInfo(sheet, this);
    }
}
