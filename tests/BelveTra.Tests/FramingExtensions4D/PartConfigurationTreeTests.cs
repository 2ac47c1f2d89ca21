/*
 * Checks the tree of nodes and tabs that the part and sheathing configuration windows build from
 * their settings view models, and how GLOBAL_STATE.FRAME_HOST_TYPE hides nodes on floors. Node
 * visibility depends on the global host type, so each test sets it before building the tree. The
 * floor test restores WallFrame in a finally block so later tests see a wall.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class PartConfigurationTreeTests
    {
        [Fact]
        public void ThePartConfigurationWindowBuildsOneNodePerSettingsGroupWithItsTabsBoundToTheSettings()
        {
            // Set before construction because node visibility depends on it.
            GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.WallFrame;
            var settings = new PartConfigurationVM();

            var tree = new PartOrSheathingConfigurationTreeWindowVM<PartConfigurationVM>(settings);

            // Ten nodes in a fixed order; LOutterCornerInner appears twice, so tags are not unique
            // and the L node is reached by index.
            Assert.Equal(new[] { "SheatingDimensions", "SheathingLayout", "DivisionProfile", "SheathingMark", "Opening", "LOutterCornerInner", "LOutterCornerInner", "FConnection", "TConnection", "SheathingCncNailing" },
                tree.TreeNodes.Select(n => n.TAG));
            // The layout node holds the layout tab and the split tab; the split tab gets split settings to edit.
            var layout = tree.TreeNodes[1];
            // Assert.Same checks that the tabs hold the very settings objects, so edits made in
            // the window change the settings themselves.
            Assert.Same(settings.SheatingLayoutSettings, layout.TabsProvider[0].Data);
            Assert.Same(settings.SplitSettings, layout.TabsProvider[1].Data);
            Assert.NotNull(settings.SplitSettings.SplitS);
            // The L node shows the inner corner first, then the outer corner.
            Assert.Equal(new object[] { settings.LConnectionSettings.InnerCorner, settings.LConnectionSettings.OuterCorner }, tree.TreeNodes[5].TabsProvider.Select(t => t.Data));
            // On a wall the connection nodes show; CNC nailing only when the whole tree is opened.
            Assert.All(tree.TreeNodes.Take(9), n => Assert.True(n.IsVisible));
            Assert.False(tree.TreeNodes.Last().IsVisible);
        }

        [Fact]
        public void OnAFloorTheConnectionNodesAndTheStartEndTabAreHidden()
        {
            GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.FloorFrame;
            try
            {
                var tree = new PartOrSheathingConfigurationTreeWindowVM<PartConfigurationVM>(new PartConfigurationVM());

                var hidden = tree.TreeNodes.Where(n => !n.IsVisible).Select(n => n.TAG).ToList();
                // Both L nodes, TConnection and SheathingCncNailing are hidden on a floor, while
                // FConnection stays visible.
                Assert.Equal(new[] { "LOutterCornerInner", "LOutterCornerInner", "TConnection", "SheathingCncNailing" }, hidden);
                // The free end node stays, only its start-end tab is hidden.
                var freeEnd = tree.TreeNodes.Single(n => n.TAG == "FConnection");
                // The start-end tab is the first of the free end node's three tabs.
                Assert.Equal(new[] { false, true, true }, freeEnd.TabsProvider.Select(t => t.IsVisible));
            }
            finally
            {
                GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.WallFrame;
            }
        }

        [Fact]
        public void TheSheathingConfigurationWindowBuildsAnInnerAndAnOuterTabPerNode()
        {
            GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.WallFrame;
            var settings = new SheathingConfigurationVM();

            // The same tree class built from the sheathing view model gives its layout and mark
            // nodes two tabs each, inner sheathing first.
            var tree = new PartOrSheathingConfigurationTreeWindowVM<SheathingConfigurationVM>(settings);

            var layout = tree.TreeNodes.Single(n => n.TAG == "SheathingLayout");
            Assert.Equal(new object[] { settings.SheatingLayoutSettings.InnerSheathing, settings.SheatingLayoutSettings.OuterSheathing }, layout.TabsProvider.Select(t => t.Data));
            var marks = tree.TreeNodes.Single(n => n.TAG == "SheathingMark");
            Assert.Equal(new object[] { settings.SheatingMarkSettings.InnerSheathing, settings.SheatingMarkSettings.OuterSheathing }, marks.TabsProvider.Select(t => t.Data));
        }
    }
}
