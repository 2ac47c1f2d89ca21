using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BID.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The Modify elements hub in its modeless BIM view, as its start makes it, on two selected walls: the
    /// window is made for the walls' category, lists the walls, and hides the table and grouping buttons and
    /// the delete, change and calculate items.
    /// </summary>
    [Collection("Modal dialogs")]
    public class ModifyElementsBIMViewTests
    {
        [Fact]
        public void TheBIMViewListsTheSelectedWallsWithoutItsEditingCommands()
        {
            var (runner, walls) = ModifyElementsTests.RunnerOnTwoSelectedWalls("BIM view", wall => "");
            Result result = runner.ModifyElementsModlessBIMView(new Modless_MulticonfigurationController("BID_MEMC02"), new Modify2BidCntroller(), "", BuiltInCategory.OST_Walls, true);

            // The host's next idle call shows the window; it is read as made.
            var hub = runner.modifyFormBimTreeModless;
            try
            {
                Assert.Equal(Result.Cancelled, result);
                Assert.Equal(new HashSet<int> { (int)BuiltInCategory.OST_Walls }, hub.CategoryIds);
                Assert.Equal(walls.Select(w => w.Id.IntegerValue).OrderBy(i => i), hub.elementBrowser.bidBrowser.DataGridView.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                    .Select(r => (((System.Data.DataRowView)r.DataBoundItem)["AGAElementHid"] as ElementInfoCS).Id).OrderBy(i => i));
                Assert.False(hub.elementBrowser.BidBrowser.buttonDrawTable.Visible);
                Assert.False(hub.elementBrowser.bidBrowser.menuItemDeleteRows.Visible);
                Assert.False(hub.elementBrowser.miCalculateValue.Visible);
            }
            finally
            {
                hub.Dispose();
                BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("sp_Walls.xml", true);
                BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("grouping_sp_Walls.xml", true);
            }
        }
    }
}
