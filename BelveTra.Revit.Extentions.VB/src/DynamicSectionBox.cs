using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// The section box of the active 3D view while a group of the quantity analysis is chosen: from
    /// the group's level up to the next level, across the grids; off again when the analysis ends.
    /// The caller holds the transaction.
    /// </summary>
    internal static class DynamicSectionBox
    {
        internal static void ResetSectionBox(UIDocument uiDocument)
        {
            if (uiDocument.ActiveView is View3D view && view.IsSectionBoxActive)
                view.IsSectionBoxActive = false;
        }

        internal static void BoxLevelsWithSelectedElements(UIDocument uiDocument, ElementFilterInfo filter, IEnumerable<ElementInfo> grids)
        {
            if (!(uiDocument.ActiveView is View3D view) || filter?.Level == null)
                return;
            var levels = new FilteredElementCollector(uiDocument.Document).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).ToList();
            int index = levels.FindIndex(l => l.Name == filter.Level);
            var points = grids.Select(g => (g.Element as Grid)?.Curve).Where(c => c != null).SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            if (index < 0 || points.Count == 0)
                return;
            // The top level's box is as high as the storey below it.
            double bottom = levels[index].Elevation;
            double top = index + 1 < levels.Count ? levels[index + 1].Elevation : index > 0 ? 2 * bottom - levels[index - 1].Elevation : bottom;
            view.SetSectionBox(new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), bottom),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), top)
            });
        }
    }
}
