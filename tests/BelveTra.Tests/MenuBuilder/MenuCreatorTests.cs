/*
 * Tests the model-driven ribbon creator. A helper builds a Panel model holding one drop-down with
 * two commands around a separator, and each command is given only one image size.
 * MenuCreator.Create turns this model into a Revit panel on a tab. The checks cover which tab is
 * used when two ids are passed, how the missing image size is produced, and that each model
 * command keeps the button created for it. They also cover that a second Create on the same tab
 * reuses and updates the panel, and the bundled TestMenu.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using BelveTra.Revit.MenuBuilder;
using Xunit;
using Panel = BelveTra.Revit.MenuBuilder.Panel;

namespace BelveTra.Tests.MenuBuilder
{
    public class MenuCreatorTests
    {
        /// <summary>
        /// The prefix keeps tab, panel and item ids apart between tests, because
        /// ComponentManager.Ribbon is a static object shared by every test.
        /// </summary>
        private static Panel Model(string prefix, string wallsClass)
        {
            var panel = new Panel(prefix + "Panel", "Framing");
            var tools = new DropDownButton(prefix + "Tools", "Tools", new Bitmap(32, 32));
            // Walls gets only a 16-pixel small image and Roofs only a 32-pixel large one, so the
            // first test can see each missing size produced from the other.
            tools.Items.Add(new Command(prefix + "Walls", "Walls", "Framing.dll", wallsClass) { SmallImage = new Bitmap(16, 16), ToolTip = "Frame walls" });
            tools.Items.Add(new Separator());
            tools.Items.Add(new Command(prefix + "Roofs", "Roofs", "Framing.dll", "Framing.Roofs", new Bitmap(32, 32)));
            panel.Items.Add(tools);
            return panel;
        }

        /// <summary>
        /// Pixel width tells 16-pixel images from 32-pixel ones. The cast requires the created
        /// images to be bitmap sources.
        /// </summary>
        private static int Width(System.Windows.Media.ImageSource image) => ((BitmapSource)image).PixelWidth;

        [Fact]
        public void PanelIsBuiltOnTheComponentTabWithButtonsClassesAndImagesFilledFromTheOtherSize()
        {
            var app = new UIControlledApplication();
            Panel model = Model("MC1.", "Framing.Walls");

            // Two tab ids are passed. The checks show the panel lands on the second, component
            // tab, and the first tab is never created.
            MenuCreator.Create(app, model, "MC1.PackageTab", "MC1.ComponentTab");

            Assert.Contains(ComponentManager.Ribbon.Tabs, t => t.Id == "MC1.ComponentTab");
            Assert.DoesNotContain(ComponentManager.Ribbon.Tabs, t => t.Id == "MC1.PackageTab");
            Autodesk.Revit.UI.RibbonPanel panel = Assert.Single(app.GetRibbonPanels("MC1.ComponentTab"));
            Assert.Equal("Framing", panel.Title);
            var tools = Assert.IsType<PulldownButton>(Assert.Single(panel.GetItems()));
            Assert.Equal("Tools", tools.ItemText);
            // The drop-down was given only a 32-pixel image, yet its small image comes out 16
            // pixels wide.
            Assert.Equal(16, Width(tools.Image));
            Assert.Equal(32, Width(tools.LargeImage));
            var commands = tools.GetItems();
            Assert.Equal(new[] { "Framing.Walls", "Framing.Roofs" }, commands.Select(c => c.ClassName));
            Assert.Equal(new[] { "Walls", "Roofs" }, commands.Select(c => c.ItemText));
            Assert.Equal("Frame walls", commands[0].ToolTip);
            Assert.Equal(32, Width(commands[0].LargeImage));
            Assert.Equal(16, Width(commands[1].Image));
            // Create writes the created button back onto the model command, so the model leads
            // straight to its ribbon button.
            Assert.Same(commands[0], ((Command)model.Items[0].Items[0]).CreatedButton);
        }

        [Fact]
        public void SecondBuildOnAnExistingTabReusesPanelAndButtonsAndUpdatesThem()
        {
            var app = new UIControlledApplication();
            MenuCreator.Create(app, Model("MC2.", "Framing.Walls"), "MC2.Tab");

            // Same ids, but Walls now has a different class name. One panel and one drop-down
            // remain, and the Walls button points at the new class.
            MenuCreator.Create(app, Model("MC2.", "Framing.WallsV2"), "MC2.Tab");

            Autodesk.Revit.UI.RibbonPanel panel = Assert.Single(app.GetRibbonPanels("MC2.Tab"));
            var tools = Assert.IsType<PulldownButton>(Assert.Single(panel.GetItems()));
            Assert.Equal(new[] { "Framing.WallsV2", "Framing.Roofs" }, tools.GetItems().Select(c => c.ClassName));
        }

        [Fact]
        public void TestMenuPutsItsPanelOnTheAddInsTabWithTheEmbeddedImages()
        {
            var app = new UIControlledApplication();

            TestMenu.Create(app);

            Autodesk.Revit.UI.RibbonPanel panel = app.GetRibbonPanels().Single(p => p.Name == "RibbonPanel.Name");
            Assert.Equal("RibbonPanel.Title", panel.Title);
            var pulldown = Assert.IsType<PulldownButton>(Assert.Single(panel.GetItems()));
            PushButton push = Assert.Single(pulldown.GetItems());
            Assert.Equal("PushButtonData.ClassName", push.ClassName);
            // The one-pixel widths are those of TestMenu's embedded images, and the panel name,
            // title and class name are the literal strings TestMenu uses.
            Assert.Equal(1, Width(push.Image));
            Assert.Equal(1, Width(pulldown.ToolTipImage));
        }
    }
}
