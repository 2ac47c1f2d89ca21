using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls.SortGrids
{
    /// <summary>
    /// Renames grids in order: the grids running up the plan are numbered 1, 2, ... from left to
    /// right, those running across are lettered A, B, ... from bottom to top.
    /// </summary>
    public class SortGrids
    {
        public static void Sort(Document document, bool inTransaction, SortGridsSettings settings, List<Element> elements)
        {
            List<Grid> grids = (elements ?? new FilteredElementCollector(document).OfClass(typeof(Grid)).ToList()).OfType<Grid>().Where(g => g.Curve is Line).ToList();
            var vertical = grids.Where(g => IsVertical(g)).OrderBy(g => g.Curve.GetEndPoint(0).X).ToList();
            var horizontal = grids.Where(g => !IsVertical(g)).OrderBy(g => g.Curve.GetEndPoint(0).Y).ToList();
            // Temporary names first, so that no new name meets an old one still in use.
            foreach (Grid grid in grids)
                grid.Name = "~" + grid.Id.IntegerValue;
            for (int i = 0; i < vertical.Count; i++)
                vertical[i].Name = (i + 1).ToString();
            for (int i = 0; i < horizontal.Count; i++)
                horizontal[i].Name = SortMarkClasses.Controllers.SMNumbering.NumberToLetter(i + 1);
        }

        private static bool IsVertical(Grid grid)
        {
            XYZ direction = ((Line)grid.Curve).Direction;
            return System.Math.Abs(direction.Y) > System.Math.Abs(direction.X);
        }
    }

    /// <summary>The settings a sorting of grids is saved with, under a code.</summary>
    public class SortGridsSettings
    {
    }
}
