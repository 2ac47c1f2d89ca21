/*
 * Builds the bid data table for three walls and checks its shape: one row per wall, a Comments
 * column, and a Level column whose values group the rows, two on Level 1 and one on Level 2.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BIDGUI.BidDataTableBuilder;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Three walls, two on level 1 and one on level 2, each with a comment; the bid data table is
    /// built with the bid grouping columns switched on.
    /// </summary>
    public class ToolsBidDataTableTests
    {
        [Fact]
        public void TheTableHoldsAGroupingColumnPerElementAndGroupsByIt()
        {
            var doc = new Document();
            Level level1 = Level.Create(doc, 0);
            level1.Name = "Level 1";
            Level level2 = Level.Create(doc, 10);
            level2.Name = "Level 2";
            var type = new WallType(doc) { Name = "Wall", Width = 1 };
            // The walls are 5 ft apart in Y, each at its level's elevation, so the third sits on
            // Level 2 at 10 ft.
            var walls = new[] { level1, level1, level2 }.Select((level, i) =>
                Wall.Create(doc, Line.CreateBound(new XYZ(0, i * 5, level.Elevation), new XYZ(10, i * 5, level.Elevation)), type.Id, level.Id, 10, 0, false, false)).ToList();
            for (int i = 0; i < walls.Count; i++)
                walls[i].AddParameter(new Parameter("Comments", StorageType.String, "wall " + i));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            var all = new List<ParameterInfo>();
            var common = new List<ParameterInfo>();
            var hidden = new List<string>();
            // No parameters are selected; the all, common and hidden lists are passed by
            // reference.
            DataTable table = new TableBuilder(false).BuildTableBySelectedParametersWithAllParametersExtraction(
                walls.Select(w => new ElementInfoCS(w, true)).ToList(), new List<ParameterInfo>(), ref all, ref common,
                new DocumentContainer(uiApp), ref hidden, false);

            Assert.Equal(3, table.Rows.Count);
            Assert.Contains("Comments", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Rows are counted per Level value: 2 for Level 1 and 1 for Level 2.
            var byLevel = table.Rows.Cast<DataRow>().GroupBy(r => r["Level"].ToString()).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(new Dictionary<string, int> { { "Level 1", 2 }, { "Level 2", 1 } }, byLevel);
        }
    }
}
